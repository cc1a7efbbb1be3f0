/*
 * Looks up the zip file name for one symbol in the 2D or 3D view and joins it to a folder path.
 * The result is read through ZipFile and stays empty when nothing matches or the lookup fails.
 */
using System;
using BriteRex;

namespace ELRIBEX
{
	public class ZipFileLocator
	{
        private ELRIBEXConfig m_config;
		private string m_zipFile		= "";
		private string m_messageCaption	= "Fenvalor Furniture Symbol Library";

		/// <summary>
		/// Constructor
		/// </summary>
        public ZipFileLocator(string symbol, string view, string connectString, string path, ref ELRIBEXConfig config)
		{
            m_config = config;

			try
			{
				// Single quotes are doubled for the filter expression, for example O'Neil becomes
				// 'O''Neil'.
				string safeSymbol = (symbol ?? "").Replace("'", "''");
				string sqlString;
				// Only the exact text "2D" selects the 2D column; any other view uses 3D.
				if (view.Equals("2D"))
				{
					sqlString = string.Format("SELECT SymbolZip2D FROM Symbols WHERE Symbolname =  '{0}'", safeSymbol);
				}
				else
				{
					sqlString = string.Format("SELECT SymbolZip3D FROM Symbols WHERE Symbolname =  '{0}'", safeSymbol);
				}

				string filter	= string.Format("Symbolname =  '{0}'", safeSymbol);

				clsDataAccess da = new clsDataAccess();
				System.Data.DataTable table = da.GetSymbolData(sqlString, filter, "", m_config);
				if (table.Rows.Count > 0)	
				{
					// When several rows match, the last one wins.
					foreach (System.Data.DataRow row in table.Rows)	
					{
						if (view.Equals("2D"))
						{
							m_zipFile = path + "\\" + row["SymbolZip2D"].ToString().Trim();
						}
						else
						{
							m_zipFile = path + "\\" + row["SymbolZip3D"].ToString().Trim();
						}
					}
				}
			}
			catch ( Exception e)
			{
				// A missing symbol data file makes GetSymbolData return null, so Rows throws and
				// ends up here.
				new VALDEVIOExceptionMessage(e, m_messageCaption);
				m_zipFile = "";
			}
		}

        /// <summary>
        /// Gets the ZipFile from the database
        /// </summary>
        public string ZipFile
        {
            get{return m_zipFile;}
        }
	}
}
