using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Data;

using BriteRex; 
 
namespace ELRIBEX
{
	public class VALDEVIOListView : ListViewItemHover
	{
		private ELRIBEXConfig m_config = null;
		private bool m_firstTime = false;
		private int m_selectedIndex = 0;
		private string m_messageCaption = "Fenvalor Furniture Symbol Library";
		private bool m_return = true;
		private string m_lastSelected = "";

		public VALDEVIOListView()
		{
		}

		private void AddItem(ListViewItem lvItem)
		{
			try
			{ 
				this.Items.Add(lvItem);
			}
			catch(Exception ex)
			{
				// Errors are logged and reported without being rethrown, so one failed add does
				// not stop the loop. iIndex still advances, though, so it then runs ahead of
				// Items.
				ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
				eLog.WriteErrorToLog("(AddItem) - " + ex.Message);
				new VALDEVIOExceptionMessage(ex);
			}
		}

		/// <summary>
		/// Two-step selection. While m_firstTime is set, the call only records the index and clears
		/// the flag. The next call ignores its argument and selects the recorded index, which is
		/// how the restored item, or else the first one, gets selected by the closing select(0)
		/// call.
		/// </summary>
		private void selectItem(int index)
		{
			try
			{
				// Each load starts from index 0 and clears m_firstTime before its closing call, so
				// that call selects the restored row, or the first row when none was recorded.
				if (m_firstTime)
				{
					m_firstTime = false; 
					m_selectedIndex=index;
				}
				else
				{
					if (this.Items.Count > m_selectedIndex)
					{
						this.Items[m_selectedIndex].Selected = true;
						this.Items[m_selectedIndex].EnsureVisible();
					}
				}
			}
			catch(Exception ex)
			{
				ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
				eLog.WriteErrorToLog("(selectItem) - " + ex.Message);
				new VALDEVIOExceptionMessage(ex);
			}
		}

		/// <summary>
		/// Returns immediately, before the list is filled, so the result says nothing about whether
		/// loading succeeded. Callers must not read Items right after this returns.
		/// </summary>
		public bool loadSymbolList(ref ELRIBEXConfig config, bool firstTime)
		{
			m_config = config;
			m_firstTime = firstTime;
			m_selectedIndex = 0;
			m_lastSelected = m_config.LastSelection;
			
			System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(buildSymbolList));

			t.Priority = System.Threading.ThreadPriority.Highest; 
			// A background thread does not keep the process alive if the form closes while
			// loading.
			t.IsBackground = true;
			t.Start();

			return m_return;
		}

		/// <summary>
		/// Runs on a worker thread, so every change to the control goes through Invoke; each Invoke
		/// blocks this thread until the UI thread has run the call.
		/// </summary>
		private void buildSymbolList()
		{
			try
			{
				// Doubling single quotes keeps the catalog code inside the SQL string literal. A
				// null code becomes an empty string.
				string catalogCode = (m_config.LastCatalogCode ?? "").Replace("'", "''");
				string sql = string.Format("SELECT * FROM SYMBOLS WHERE " +
											"((([SYMBOLS.CATALOG]) = '{0}')) " +
											"ORDER BY SYMBOLS.SYMBOLNAME, SYMBOLS.DEFAULT DESC",
											catalogCode); //Generate SQL which will return record where condition met and submit to have sorting done
				clsDataAccess csData = new clsDataAccess();
				System.Data.DataTable dtSym = 
					csData.GetSymbolData(	sql, //from string.Format
											"CATALOG=" + "'" + catalogCode + "'", //above criteria
											"SYMBOLNAME, STYLEQUAL, DEFAULT DESC",
											m_config);
					
				int iIndex = 0;
				string lastKey = "";
				string key = "";
				
				foreach(DataRow objRW in dtSym.Rows)
				{
					// The key is the symbol name joined to the style qualifier, e.g. "CHAIR" and
					// "A" give "CHAIRA". The same form must be stored in LastSelection for the
					// restore check below to match.
					key = objRW["SYMBOLNAME"].ToString().Trim() + objRW["STYLEQUAL"].ToString().Trim();
					// Only consecutive rows are compared, so duplicates are skipped only because
					// the sort (SYMBOLNAME, STYLEQUAL) puts equal keys next to each other. With
					// DEFAULT DESC, the kept row of each group is the one with the highest DEFAULT
					// value.
					if (!lastKey.Equals(key))
					{
						lastKey = key;

						SymbolDataStruct sds = new SymbolDataStruct();
		
						sds.VirtualCatalog	= objRW["VIRTUALCATALOG"].ToString().Trim();
						sds.StyleNumber		= objRW["STYLENO"].ToString().Trim();
						sds.StyleQualifier  = objRW["STYLEQUAL"].ToString().Trim();
						sds.StyleDescription= objRW["STYLEDESCR"].ToString().Trim();
						sds.Catalog			= objRW["CATALOG"].ToString().Trim();
						sds.SymbolName		= objRW["SYMBOLNAME"].ToString().Trim();
						sds.SymbolDescription=objRW["SYMBOLDESCR"].ToString().Trim();
						sds.CatalogGroup    = objRW["CATALOGGROUP"].ToString().Trim();
						sds.QualifierDescription = objRW["QUALIFIERDESC"].ToString().Trim();

						//Need to select style item, so do these things in the first list item.
						ListViewItem item = new ListViewItem(objRW["SYMBOLNAME"].ToString().Trim(),iIndex);
						// The struct is boxed into Tag as a copy, so later changes to sds do not
						// reach the item.
						item.Tag = sds;
						item.SubItems.Add(sds.StyleDescription);
						item.SubItems.Add(sds.StyleQualifier);
						item.SubItems.Add(sds.QualifierDescription);

						// Only on a first load. The index is recorded before the item is added,
						// which works because selectItem does not touch Items while m_firstTime is
						// set.
						if (m_lastSelected.Equals(lastKey) && m_firstTime == true)
						{
							try
							{
								SelectItemDelegate del = new SelectItemDelegate(selectItem);
								object[] oParms = { iIndex };
								this.Invoke(del, oParms);
							}
							catch(Exception exs)
							{
								ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
								eLog.WriteErrorToLog("(buildSymbolList) - " + exs.Message);
							}
						}
						try
						{
							AddItemDelegate del = new AddItemDelegate(AddItem);
							object[] oParms = { item };
							this.Invoke(del, oParms);
						}
						catch(Exception ext)
						{
							ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
							eLog.WriteErrorToLog("(buildSymbolList 2) - " + ext.Message);
						}
						iIndex++;
					}
				}

				//If all styles are previously viewed, need to select first item
				//in the list.  Otherwise, will remain at the end from previously
				//selected item and information will be wrong until new attribute
				//selections.
				try
				{
					m_firstTime = false;
					SelectItemDelegate del2 = new SelectItemDelegate(selectItem);
					object[] oParms2 = {0};
					this.Invoke(del2, oParms2);
				}
				catch(Exception ex3)
				{
					ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
					eLog.WriteErrorToLog("(buildSymbolList 3) - " + ex3.Message);
				}
			}
			catch(Exception ex)
			{
				new VALDEVIOExceptionMessage(ex, m_messageCaption);
			}

		}

		public bool loadList(ref ELRIBEXConfig config, bool firstTime)
		{
			m_config = config;
			m_firstTime = firstTime;
			m_selectedIndex = 0;
			m_lastSelected = m_config.LastSelection;
			
			System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(buildList));

			t.Priority = System.Threading.ThreadPriority.Highest; 
			t.IsBackground = true;
			t.Start();

			return m_return;
		}

		private void buildList()
		{
			try
			{
				string catalogCode = (m_config.LastCatalogCode ?? "").Replace("'", "''");
				string sql = string.Format("SELECT * FROM SYMBOLS WHERE " +
											"((([SYMBOLS.CATALOG]) = '{0}')) " +
											"ORDER BY SYMBOLS.STYLENO, SYMBOLS.DEFAULT DESC",
											catalogCode);//Generate SQL which will return record where condition met and submit to have sorting done
				clsDataAccess csData = new clsDataAccess();
				System.Data.DataTable dtSym = 
					csData.GetSymbolData(	sql,//from string.Format
											"CATALOG = " + "'" + catalogCode + "'",//above criteria
											"STYLENO, STYLEQUAL, DEFAULT DESC",
											m_config);
				
				int iIndex = 0;
				string lastKey = "";
				string key = "";
				
				foreach(DataRow objRW in dtSym.Rows)
				{
					// Same rule as in buildSymbolList, but the key is the style number joined to
					// the qualifier, so the sort is STYLENO, STYLEQUAL.
					key = objRW["STYLENO"].ToString().Trim() + objRW["STYLEQUAL"].ToString().Trim();
					if (!lastKey.Equals(key))
					{
						lastKey = key;

						SymbolDataStruct sds = new SymbolDataStruct();
		
						sds.VirtualCatalog	= objRW["VIRTUALCATALOG"].ToString().Trim();
						sds.StyleNumber		= objRW["STYLENO"].ToString().Trim();
						sds.StyleQualifier  = objRW["STYLEQUAL"].ToString().Trim();
						sds.StyleDescription= objRW["STYLEDESCR"].ToString().Trim();
						sds.Catalog			= objRW["CATALOG"].ToString().Trim();
						sds.SymbolName		= objRW["SYMBOLNAME"].ToString().Trim();
						sds.SymbolDescription=objRW["SYMBOLDESCR"].ToString().Trim();
						sds.CatalogGroup    = objRW["CATALOGGROUP"].ToString().Trim();
						sds.QualifierDescription = objRW["QUALIFIERDESC"].ToString().Trim();
						sds.CullNote = objRW["CULLNOTE"].ToString().Trim();

						//Need to select style item, so do these things in the first list item.
						ListViewItem item = new ListViewItem(objRW["STYLENO"].ToString().Trim(),iIndex);
						item.Tag = sds;
						item.SubItems.Add(sds.StyleDescription);
						item.SubItems.Add(sds.StyleQualifier);
						item.SubItems.Add(sds.QualifierDescription);
						// Any non-empty cull note, as stored before trimming, shows the entry in
						// red.
						if(objRW["CULLNOTE"].ToString().Length >0)
						{
							item.ForeColor = Color.Red;
						}
						if (m_lastSelected.Equals(lastKey) && m_firstTime == true)
						{
							try
							{
								SelectItemDelegate del = new SelectItemDelegate(selectItem);
								object[] oParms = { iIndex };
								this.Invoke(del, oParms);
							}
							catch(Exception exs)
							{
								ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
								eLog.WriteErrorToLog("(buildList) - " + exs.Message);
							}
						}
						try
						{
							AddItemDelegate del = new AddItemDelegate(AddItem);
							object[] oParms = { item };
							this.Invoke(del, oParms);
						}
						catch(Exception ext)
						{
							ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
							eLog.WriteErrorToLog("(buildList 2) - " + ext.Message);
						}
						iIndex++;
					}
				}

				//If all styles are previously viewed, need to select first item
				//in the list.  Otherwise, will remain at the end from previously
				//selected item and information will be wrong until new attribute
				//selections.
				try
				{
					m_firstTime = false;
					SelectItemDelegate del2 = new SelectItemDelegate(selectItem);
					object[] oParms2 = {0};
					this.Invoke(del2, oParms2);
				}
				catch(Exception ex3)
				{
					ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
					eLog.WriteErrorToLog("(buildList 3) - " + ex3.Message);
				}
			}
			catch(Exception ex)
			{
				ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
				eLog.WriteErrorToLog("(buildList 4) - " + ex.Message);
				new VALDEVIOExceptionMessage(ex, m_messageCaption);
			}
		}

	}

	/// <summary>
	/// Holds the trimmed column values of one symbol row. NonAttributed and CullNote are never set
	/// by buildSymbolList, so there they keep their default values.
	/// </summary>
	internal struct SymbolDataStruct
	{
		private string m_virtualCatalog;
		private string m_styleNumber;
		private string m_styleQualifier;
		private string m_styleDescription;
		private string m_catalog;
		private string m_symbolName;
		private string m_symbolDescription;
		private string m_catalogGroup;
		private string m_qualifierDescription;
		private string m_CullNote;
		private bool m_nonAttributed;
		public bool NonAttributed
		{
			get { return m_nonAttributed; }
			set { m_nonAttributed = value; }
		}


		public string VirtualCatalog
		{
			get { return m_virtualCatalog; }
			set { m_virtualCatalog = value; }
		}
		public string StyleNumber
		{
			get { return m_styleNumber; }
			set { m_styleNumber = value; }
		}
		public string StyleQualifier
		{
			get { return m_styleQualifier; }
			set { m_styleQualifier = value; }
		}
		public string StyleDescription
		{
			get { return m_styleDescription; }
			set { m_styleDescription = value; }
		}
		public string Catalog
		{
			get { return m_catalog; }
			set { m_catalog = value; }
		}
		public string SymbolName
		{
			get { return m_symbolName; }
			set { m_symbolName = value; }
		}
		public string SymbolDescription
		{
			get { return m_symbolDescription; }
			set { m_symbolDescription = value; }
		}
		public string CatalogGroup
		{
			get { return m_catalogGroup; }
			set { m_catalogGroup = value; }
		}
		public string QualifierDescription
		{
			get { return m_qualifierDescription; }
			set { m_qualifierDescription = value; }
		}
		public string CullNote
		{
			get { return m_CullNote; }
			set { m_CullNote = value; }
		}
	}
}
