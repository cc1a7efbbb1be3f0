/*
 * Serves catalog and symbol rows from DataTables held in the config rather than from a database.
 * Each method first checks that the matching XML file exists under DataDirectory. If it is
 * missing, the method shows an error box and returns null. Otherwise it filters and sorts the
 * in-memory table with DataTable.Select and copies the rows by position into a new table with
 * fixed column names.
 */
using System;
using System.Data;
using BriteRex;

namespace ELRIBEX
{
	internal class clsDataAccess
	{
		private string m_messageCaption = "Fenvalor Furniture Symbol Library Data Access";

		public DataTable GetCatalogData(string sql, string filter, string sort, ELRIBEXConfig config)
		{
			// DataDirectory is joined without a separator, so it must end with one.
			string ccatalogs = config.DataDirectory + "Catalogs2.4.xml";

			if (System.IO.File.Exists(ccatalogs) == false)
			{
                new VALDEVIOErrorMessageBox(null, string.Format("Unable to locate {0}. Please contact support@symbol-library.example for assistance.", ccatalogs), m_messageCaption);
				return null;
			}

			// The filter and sort strings use DataTable expression syntax; an empty filter matches
			// every row.
			DataRow[] dataRows = config.dtCatalogs.Select(filter, sort);
			DataTable dt = new DataTable("return");
			//Create Table Columns
			dt.Columns.Add("CatalogCode");
			dt.Columns.Add("CatalogName");

			//Copy over the row data
			foreach(DataRow dr in dataRows)
			{
				// Values are copied by position, so source columns must be in this order; a source
				// row with more values than the two columns here makes Add throw.
				dt.Rows.Add(dr.ItemArray);
			}
			return dt;
		}
		
		public DataTable GetSymbolData(string sql, string filter, string sort, ELRIBEXConfig config)
		{
			string csymbols = config.DataDirectory + "Symbols2.4.xml";

			if (System.IO.File.Exists(csymbols) == false)
			{
                new VALDEVIOErrorMessageBox(null, string.Format("Unable to locate {0}. Please contact support@symbol-library.example for assistance.", csymbols), m_messageCaption);
				return null;
			}

			// This copies all matching rows, while the column layout below must match dtSymbols
			// column for column.
			DataRow[] dataRows = config.dtSymbols.Select(filter, sort);
			DataTable dt = new DataTable("return");
			//Create Table Columns
			dt.Columns.Add("VIRTUALCATALOG");
			dt.Columns.Add("STYLENO");
			dt.Columns.Add("STYLEDESCR");
			dt.Columns.Add("STYLEQUAL");
			dt.Columns.Add("CATALOG");
			dt.Columns.Add("SYMBOLNAME");
			dt.Columns.Add("SYMBOLDESCR");
			dt.Columns.Add("CATALOGGROUP");
			dt.Columns.Add("QUALIFIERDESC");
			dt.Columns.Add("DEFAULT");
			dt.Columns.Add("VENDORCODE");
			dt.Columns.Add("SYMBOLZIP2D");
			dt.Columns.Add("SYMBOLZIP3D");
            dt.Columns.Add("CULLNOTE");

			//Copy over the row data
			foreach(DataRow dr in dataRows)
			{
				dt.Rows.Add(dr.ItemArray);
			}

			return dt;
		}


		public DataTable GetDistinctSymbolData(string sql, string filter, string sort, string distinctColumn, ELRIBEXConfig config)
		{
			string csymbols = config.DataDirectory + "Symbols2.4.xml";
			if (System.IO.File.Exists(csymbols) == false)
			{
                new VALDEVIOErrorMessageBox(null, string.Format("Unable to locate {0}. Please contact support@symbol-library.example for assistance.", csymbols), m_messageCaption);
				return null;
			}

			//Get Datatable To work with
			DataRow[] dataRows = config.dtSymbols.Select(filter, sort);
			DataTable dt = new DataTable("return");
			//Create Table Columns
			dt.Columns.Add("VIRTUALCATALOG");
			dt.Columns.Add("STYLENO");
			dt.Columns.Add("STYLEDESCR");
			dt.Columns.Add("STYLEQUAL");
			dt.Columns.Add("CATALOG");
			dt.Columns.Add("SYMBOLNAME");
			dt.Columns.Add("SYMBOLDESCR");
			dt.Columns.Add("CATALOGGROUP");
			dt.Columns.Add("QUALIFIERDESC");
			dt.Columns.Add("DEFAULT");
			dt.Columns.Add("VENDORCODE");
			dt.Columns.Add("SYMBOLZIP2D");
			dt.Columns.Add("SYMBOLZIP3D");
            dt.Columns.Add("CULLNOTE");

			//Copy over the row data
			foreach(DataRow dr in dataRows)
			{
				dt.Rows.Add(dr.ItemArray);
			}

			//Find Distinct Data
			if (!distinctColumn.Equals(""))
			{
				// This returns one column holding each distinct value once; for example, three
				// rows with catalog values A, A and B give two rows, A and B. A null
				// distinctColumn throws here instead of returning the full table.
				return dt.DefaultView.ToTable(true, new string[] {distinctColumn});
			}
			else
			{
				return dt;
			}
		}

	}
}
