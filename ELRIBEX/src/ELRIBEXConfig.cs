/*
 * Loads the application's settings from the Windows registry and from an XML file in the utilities
 * folder, holds them in fields exposed through properties, and writes them back. GetSettings must
 * run first. It reads the machine-wide key that sets the data, utilities and working folders,
 * which GetHKCUSharedValues, LoadXML and the directory properties then build on. It also creates
 * any missing registry keys so SaveSettings can later open them for writing. Later reads override
 * earlier ones, so per-user ELRIBEX values win over the same names in the Settings key. LoadXML
 * turns the catalog and symbol XML files into two DataTables.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Security;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Windows.Forms;

using Microsoft.Win32;

namespace ELRIBEX
{
	/// <summary>
	/// One instance carries all settings, and most setters change only memory; nothing persists
	/// until SaveSettings runs. The proxy, connection string, report format, web flag and download
	/// URL properties are neither read from nor written to the registry here. They keep their field
	/// defaults unless a caller sets them during the session.
	/// </summary>
	public class ELRIBEXConfig
	{
		#region Private Variables
		/// <summary>
		/// Main window bounds, read from the MainFrame key and written back by SaveSettings; these
		/// defaults stay when that key is missing.
		/// </summary>
		private int m_top = 0;
		private int m_left = 0;
		private int m_height = 200;
		private int m_width = 400;
		/// <summary>
		/// GetSettings falls back to 100 only when the Settings key exists but lacks SplitterY;
		/// with no Settings key at all, this 0 stays.
		/// </summary>
		private int m_splitterY = 0;
        private bool m_hierarchyXML = false;
        /// <summary>
        /// When false, GetSettings skips reading UpdateDaysToWait and NextUpdateDate, so those keep
        /// their defaults or whatever an earlier key supplied.
        /// </summary>
        private bool m_checkForUpdates = false;
        private bool m_enablePreview = true;										
		private bool m_symbolOnDemand = false;										
        private bool m_autoReload = false;
		private bool m_Developer = false;
        private bool m_NetworkMaster = false;
        private bool m_NetworkClient = false;
        /// <summary>
        /// Replaced by the ECATs key's All_3d value when that key exists, whose absent value counts
        /// as off; web and nia installs then force it back to true.
        /// </summary>
        private bool m_threeDSymbolsInstall = true;
        private bool m_logExceptions = false;
		private int m_lastTab = 0;
        private int m_updateDaysToWait = 30;
		private bool m_Is64Bit = false;
        private bool m_ExcelAvailable = false;
        private bool m_TraceExecution = false;
        
        private byte[] ENCRYPT_KEY = new byte[32];
		private byte[] ENCRYPT_IV = new byte[16];

		/// <summary>
		/// The same path is opened under HKEY_LOCAL_MACHINE for install paths, version and flags,
		/// and under HKEY_CURRENT_USER for per-user preferences, so this one constant names two
		/// different keys.
		/// </summary>
		private string m_elribexKey = @"Software\Fenvalor\ELRIBEX";
		private string m_mainFrameKey = @"Software\Fenvalor\ELRIBEX\MainFrame";
		private string m_settingsKey = @"Software\Fenvalor\ELRIBEX\Settings";
		private string m_ecatsKey = @"Software\Fenvalor\ELRIBEX\ECATs";
		
		/// <summary>
		/// Not loaded or saved by this class; it holds only what a caller sets.
		/// </summary>
		private string m_connectStr = "";
		
		private double m_Scale = 1.0;
		/// <summary>
		/// Derived by GetSettings from the machine-wide DataDir and PublicDocuments values; the
		/// properties return these with doubled backslashes collapsed.
		/// </summary>
		private string m_UtilsDir = "";
		private string m_dataDir = "";
		private string m_commonAppDataFolder = "";
		private string m_previousInstallDataDir = "";
		
		private string m_symbolDir = "";
		private string m_hierarchyDir = "";
		private string m_workingDir = "";
		private string m_userSymbolDir = "";
		private string m_installationDir = "";
		private string m_outputDir = "";
		
		private string m_lastCatalog = "Answer Furniture System";
        private string m_lastCatalogCode = "TSA";
        private string m_exceptionCaption = "Fenvalor Furniture Symbol Library";
		private string m_fslVersion = "2.51";
		private string m_lastSelection = "";
	    private string m_supportLink = "http://fsl.fenvalor.example";
        private string m_fenvalorLink = "http://www.fenvalor.example/";
        private string m_helpLink = "http://fsl.fenvalor.example/help/";
        private string m_cloudFrontSymbolsUrl = "http://fslcdn.fenvalor.example/updatesv2/";
        private string m_cloudFrontSymbolsOnDemandUrl = "http://fslcdn.fenvalor.example/updatesv2/symbolsondemand/";
        private string m_cloudFrontLineArtUrl = "http://fslcdn.fenvalor.example/Graphics";
        private string m_supportNumber = "555-555-0100";								
		private string m_sodLocalFolder = "";												
	    private string m_cadPlatform = "Microstation";
		
		/// <summary>
		/// Both hold a fixed early default until GetSettings or GetHKCUSharedValues replaces them.
		/// </summary>
		private DateTime m_lastUpdate = new DateTime(2004, 1, 1);
		private DateTime m_nextUpdateDate = new DateTime(2004, 1, 1);
		/// <summary>
		/// FirstRun and InstalledCats are persisted in FSLUpdate.xml in the utilities folder, not
		/// in the registry.
		/// </summary>
		private bool m_FirstRun = true;
		private string m_InstalledCats = ""; 
		/// <summary>
		/// Read from the machine key; GetSettings compares it case-insensitively with "web" and
		/// "nia".
		/// </summary>
		private string m_InstallType = "CD";

        private string m_ExcelPath = "";
        /// <summary>
        /// Starts with a backslash because WriteTraceLog appends it directly to DataDirectory.
        /// </summary>
        private string m_traceFile = "\\ELRIBEXTraceLog.txt";

        /// <summary>
        /// Persisted under the Settings key by SaveSettings; each falls back to 100 when the key
        /// exists but the value does not.
        /// </summary>
        private int m_styleCol1Width = 100;
        private int m_styleCol2Width = 100;
        private int m_styleCol3Width = 100;
        private int m_styleCol4Width = 100;

        private int m_hierarchyCol1Width = 100;
        private int m_hierarchyCol2Width = 100;
        private int m_hierarchyCol3Width = 100;
        private int m_hierarchyCol4Width = 100;

        private int m_searchCol1Width = 100;
        private int m_searchCol2Width = 100;
        private int m_searchCol3Width = 100;
        private int m_searchCol4Width = 100;
        private int m_searchCol5Width = 100;
        
        private int m_generalCol1Width = 100;
        private int m_generalCol2Width = 100;
        	
        /// <summary>
        /// Written only by SaveEditFormSettings. GetSettings uses a different fallback for each
        /// column when the Settings key exists, while these 100 defaults apply only when that key
        /// is missing.
        /// </summary>
        private int m_editColA1Width = 100;
        private int m_editColA2Width = 100;
        private int m_editColA3Width = 100;
        private int m_editColA4Width = 100;
        private int m_editColA5Width = 100;
        private int m_editColA6Width = 100;
        private int m_editColB1Width = 100;
        private int m_editColB2Width = 100;
        private int m_editColB3Width = 100;
        private int m_editColB4Width = 100;

        /// <summary>
        /// Stored in the registry as the strings "True" and "False" because SetValue receives a
        /// bool, and read back by comparing with "True".
        /// </summary>
        private bool m_reportQuantity = true;
        private bool m_reportStyle = true;
        private bool m_reportStyleQualifier = false;
        private bool m_reportSymbolName = false;
        private bool m_reportDescription = true;
        private bool m_reportCatalog = true;
        private bool m_reportTag1 = false;
        private bool m_reportTag2 = false;
        private bool m_reportSpecial = false;
        private bool m_reportStyleQualifierDescription = false;

        /// <summary>
        /// Memory only, like WebPresent below; neither is read from or written to the registry
        /// here.
        /// </summary>
        private int m_reportFormat = 0;
        private bool m_webPresent = false;

		/// <summary>
		/// These start with no columns. LoadXML replaces each with a new table, so a reference
		/// taken earlier keeps pointing at the cleared and disposed old table.
		/// </summary>
		private DataTable m_dtCatalogs = new DataTable();
		private DataTable m_dtSymbols = new DataTable();
		#endregion

		#region Constructor/Destructor
        public ELRIBEXConfig()
		{
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Reads every persisted setting and returns true. On the first exception it logs and
        /// reports the error and returns false, keeping whatever fields were set before the
        /// failure. loadData controls whether LoadXML runs at the end, and it runs only if every
        /// earlier step succeeded.
        /// </summary>
        public bool GetSettings(bool loadData)
		{
			try
			{
				// The machine-wide key is read first because the folders it yields are used by
				// GetHKCUSharedValues, by the Settings fallbacks and by the spreadsheet probe
				// below.
				RegistryKey rkElribex = Registry.LocalMachine.OpenSubKey(m_elribexKey);
                if (rkElribex != null)
				{
					// Only the exact string "1" turns this on; a missing value reads as "0".
					m_logExceptions = (rkElribex.GetValue("LogExceptions", "0").ToString().ToUpper() == "1");

					// When InstallationDir or DataDir is absent, the placeholder text itself
					// becomes the path, and every folder built from it will not exist on disk.
					m_installationDir  = RemoveTrailingSlashes (rkElribex.GetValue("InstallationDir", "[Registry value not set]").ToString());
					m_dataDir  = RemoveTrailingSlashes (rkElribex.GetValue("DataDir", "[Registry value not set]").ToString());
					// The previous-install and public folders fall back to the data folder when
					// their values are absent.
					m_previousInstallDataDir = RemoveTrailingSlashes (rkElribex.GetValue("DataDirPreviousInstall", m_dataDir).ToString());
					m_commonAppDataFolder  = RemoveTrailingSlashes (rkElribex.GetValue("PublicDocuments", m_dataDir).ToString());
					m_commonAppDataFolder += @"FenvalorFSL";
					m_symbolDir = m_dataDir + @"symbols";
					m_hierarchyDir = m_dataDir + @"Hierarchy";
					m_UtilsDir = m_dataDir + @"Utils";
					m_workingDir = m_commonAppDataFolder + @"\Working";
					m_fenvalorLink = rkElribex.GetValue("FenvalorLink", m_fenvalorLink).ToString() + @"/";
					m_supportLink = rkElribex.GetValue("FenvalorLink", m_supportLink).ToString() + @"/";
					m_helpLink = rkElribex.GetValue("FenvalorLink", m_helpLink).ToString() + @"/help/";
					m_fslVersion = rkElribex.GetValue("FSLVersion", 	m_fslVersion).ToString();
                    m_InstallType = rkElribex.GetValue("InstallType", m_InstallType).ToString();
					// Example: Network = "1" makes this a master only, "0" a client only, and an
					// absent value (read as "") leaves both flags false.
					m_NetworkMaster = (rkElribex.GetValue("Network", "").ToString().ToUpper() == "1");
					m_NetworkClient = (rkElribex.GetValue("Network", "").ToString().ToUpper() == "0");
					m_TraceExecution = (rkElribex.GetValue("Trace", "0").ToString().ToUpper() == "1");

                    // Lower-casing FSLType makes "64-Bit" or "64-BIT" count too; any other or
                    // missing value leaves the flag false.
                    m_Is64Bit = (rkElribex.GetValue("FSLType", "").ToString().ToLower().Contains("64-bit"));
					rkElribex.Close();
				}
				else
				{
					// Creating the empty key lets the next run find it. Under HKEY_LOCAL_MACHINE
					// this can throw without administrative rights, which sends control to the
					// catch.
					Registry.LocalMachine.CreateSubKey(m_elribexKey);
				}

				RegistryKey rkMainFrame = Registry.CurrentUser.OpenSubKey(m_mainFrameKey);
				if (rkMainFrame != null)
				{
					// The casts require DWORD values. A value stored as a string throws
					// InvalidCastException and aborts the rest of GetSettings.
					m_top 		= (int)rkMainFrame.GetValue("Top", 0);
					m_left 		= (int)rkMainFrame.GetValue("Left",0);
					m_height 	= (int)rkMainFrame.GetValue("Height",200);
					m_width 	= (int)rkMainFrame.GetValue("Width",400);
					rkMainFrame.Close();
				}
				else
				{
					// Creating the missing key lets SaveSettings open it for writing later,
					// because OpenSubKey returns null for an absent key.
					Registry.CurrentUser.CreateSubKey(m_mainFrameKey);
				}

				RegistryKey rkSettings = Registry.CurrentUser.OpenSubKey(m_settingsKey);
				if (rkSettings != null)
				{
					// A missing value reads as 0, so update checks stay off unless 1 is stored.
					m_checkForUpdates 	= ((int)rkSettings.GetValue("CheckForUpdates", 0) == 1);
					
					if (m_checkForUpdates)
					{
						m_updateDaysToWait = (int) rkSettings.GetValue("UpdateDaysToWait", 30);
						
						// DateTime.Parse uses the current culture, matching the ToShortDateString
						// form SaveSettings writes; a malformed value throws and ends GetSettings.
						m_nextUpdateDate = DateTime.Parse(rkSettings.GetValue("NextUpdateDate", "05/09/2021").ToString());
					}
					
					// Called here, after the machine key has set UtilsDirectory, because it reads
					// FSLUpdate.xml from that folder.
					GetHKCUSharedValues();

					// The fallbacks depend on DataDirectory, so with nothing stored these become
					// the Output and User folders under the data folder.
					m_outputDir 		= rkSettings.GetValue("OutputDir", DataDirectory + @"\Output").ToString();
					m_userSymbolDir		= rkSettings.GetValue("UserSymbolDir", DataDirectory + @"\User").ToString();
					m_Scale				= Convert.ToDouble(rkSettings.GetValue("Scale", 1.0));
					m_enablePreview		= (int)rkSettings.GetValue("EnablePreview", 1) == 1;
					m_autoReload 		= (int)rkSettings.GetValue("AutoReload", 0) == 1;
					// Convert.ToBoolean accepts a stored string such as "True", or a DWORD where
					// any nonzero value means true.
					m_Developer			= Convert.ToBoolean(rkSettings.GetValue("Developer", m_Developer));
					
					m_lastCatalog		= rkSettings.GetValue("LastCatalog", "Answer Furniture Systems").ToString();
					m_lastCatalogCode	= rkSettings.GetValue("LastCatalogCode", "TSA").ToString();
					m_lastTab			= (int)rkSettings.GetValue("LastTab", 0);
					m_lastSelection		= rkSettings.GetValue("LastSelection", "").ToString();

                    m_styleCol1Width = (int)rkSettings.GetValue("styleCol1Width", 100);
                    m_styleCol2Width = (int)rkSettings.GetValue("styleCol2Width", 100);
                    m_styleCol3Width = (int)rkSettings.GetValue("styleCol3Width", 100);
                    m_styleCol4Width = (int)rkSettings.GetValue("styleCol4Width", 100);

                    m_hierarchyCol1Width = (int)rkSettings.GetValue("hierarchyCol1Width", 100);
                    m_hierarchyCol2Width = (int)rkSettings.GetValue("hierarchyCol2Width", 100);
                    m_hierarchyCol3Width = (int)rkSettings.GetValue("hierarchyCol3Width", 100);
                    m_hierarchyCol4Width = (int)rkSettings.GetValue("hierarchyCol4Width", 100);

                    m_searchCol1Width = (int)rkSettings.GetValue("searchCol1Width", 100);
                    m_searchCol2Width = (int)rkSettings.GetValue("searchCol2Width", 100);
                    m_searchCol3Width = (int)rkSettings.GetValue("searchCol3Width", 100);
                    m_searchCol4Width = (int)rkSettings.GetValue("searchCol4Width", 100);
                    m_searchCol5Width = (int)rkSettings.GetValue("searchCol5Width", 100);

                    m_generalCol1Width = (int)rkSettings.GetValue("generalCol1Width", 100);
                    m_generalCol2Width = (int)rkSettings.GetValue("generalCol2Width", 100);

                    // These per-column fallbacks differ from the 100 field defaults and apply only
                    // when the key exists but the value is missing.
                    m_editColA1Width = (int)rkSettings.GetValue("editColA1Width", 59);
                    m_editColA2Width = (int)rkSettings.GetValue("editColA2Width", 64);
                    m_editColA3Width = (int)rkSettings.GetValue("editColA3Width", 57);
                    m_editColA4Width = (int)rkSettings.GetValue("editColA4Width", 100);
                    m_editColA5Width = (int)rkSettings.GetValue("editColA5Width", 37);
                    m_editColA6Width = (int)rkSettings.GetValue("editColA6Width", 321);
                    m_editColB1Width = (int)rkSettings.GetValue("editColB1Width", 83);
                    m_editColB2Width = (int)rkSettings.GetValue("editColB2Width", 446);
                    m_editColB3Width = (int)rkSettings.GetValue("editColB3Width", 55);
                    m_editColB4Width = (int)rkSettings.GetValue("editColB4Width", 36);
					
                    m_splitterY = (int)rkSettings.GetValue("SplitterY", 100);
                    m_hierarchyXML = (int)rkSettings.GetValue("HierarchyXML", 0) == 1;

                    // GetValue returns the stored string, and object.Equals compares it with
                    // "True" by value. A value stored as a DWORD would come back as an int and
                    // never equal it.
                    m_reportQuantity = rkSettings.GetValue("ReportQuantity", "True").Equals("True");
                    m_reportStyle = rkSettings.GetValue("ReportStyle", "True").Equals("True");
                    m_reportStyleQualifier = rkSettings.GetValue("ReportStyleQualifier", "False").Equals("True");
                    m_reportSymbolName = rkSettings.GetValue("ReportSymbolName", "False").Equals("True");
                    m_reportDescription = rkSettings.GetValue("ReportDescription", "True").Equals("True");
                    m_reportCatalog = rkSettings.GetValue("ReportCatalog", "True").Equals("True");
                    m_reportTag1 = rkSettings.GetValue("ReportTag1", "False").Equals("True");
                    m_reportTag2 = rkSettings.GetValue("ReportTag2", "False").Equals("True");
                    m_reportSpecial = rkSettings.GetValue("ReportSpecial", "False").Equals("True");
                    m_reportStyleQualifierDescription = rkSettings.GetValue("ReportStyleQualifierDescription", "False").Equals("True");
                    rkSettings.Close();
				}
				else
				{
					Registry.CurrentUser.CreateSubKey(m_settingsKey);
				}

				// Read after the Settings key, so any of these names present in both keys ends
				// with the per-user ELRIBEX value; SaveSettings writes them to this key.
				RegistryKey rkFSLSettings = Registry.CurrentUser.OpenSubKey(m_elribexKey);
				if (rkFSLSettings != null)
				{
					m_checkForUpdates 	= ((int)rkFSLSettings.GetValue("CheckForUpdates", 0) == 1);
					
					if (m_checkForUpdates)
					{
						m_updateDaysToWait = (int) rkFSLSettings.GetValue("UpdateDaysToWait", 30);

						m_nextUpdateDate = DateTime.Parse(rkFSLSettings.GetValue("NextUpdateDate", "05/09/2021").ToString());
					}


					m_outputDir 		= rkFSLSettings.GetValue("OutputDir", DataDirectory + @"\Output").ToString();
					m_userSymbolDir		= rkFSLSettings.GetValue("UserSymbolDir", DataDirectory + @"\User").ToString();
					m_Scale				= Convert.ToDouble(rkFSLSettings.GetValue("Scale", 1.0));
					m_enablePreview		= (int)rkFSLSettings.GetValue("EnablePreview", 1) == 1;
					m_autoReload 		= (int)rkFSLSettings.GetValue("AutoReload", 0) == 1;
					m_Developer			= Convert.ToBoolean(rkFSLSettings.GetValue("Developer", m_Developer));
					rkFSLSettings.Close();
				}
				else
				{
					Registry.CurrentUser.CreateSubKey(m_elribexKey);
				}

				RegistryKey rkECATSettings = Registry.CurrentUser.OpenSubKey(m_ecatsKey);
				if (rkECATSettings != null)
				{
					// Only the string "1" enables 3D symbols; a missing value reads as "0".
					m_threeDSymbolsInstall = rkECATSettings.GetValue("All_3d", "0").ToString().Equals("1");
					rkECATSettings.Close();
				}
				else
				{
					Registry.CurrentUser.CreateSubKey(m_ecatsKey);
				}

                // Web and nia installs always get 3D symbols regardless of the ECATs value;
                // ToLower makes the match case-insensitive.
                if (m_InstallType.ToLower().Equals("web") || m_InstallType.ToLower().Equals("nia"))
                {
                    m_threeDSymbolsInstall = true;
                }

                // Writes a throwaway .xls file so the executable associated with that extension
                // can be looked up. The working folder must already exist, or CreateText throws
                // and GetSettings returns false without loading data.
                StreamWriter test = File.CreateText(m_workingDir + "\\test.xls");
                test.WriteLine("test");
                test.Close();

                // ExcelAvailable becomes true only when the returned path names a file that
                // exists.
                ExcelPath = BriteRex.FindExe.FindExecutable(m_workingDir + "\\test.xls");
                ExcelAvailable = File.Exists(ExcelPath);

                File.Delete(m_workingDir + "\\test.xls");


                // Loading the tables is optional, so callers that only need paths and preferences
                // avoid parsing the data files.
                if (loadData)
                    LoadXML();

				return (true);
			}
			catch (Exception err)
			{
                // Logs with the method name as a prefix, then passes the exception and caption to
                // BriteRex.VALDEVIOExceptionMessage; control then falls through to return false.
                ELRIBEXErrorLog log = new ELRIBEXErrorLog(this);
                log.WriteErrorToLog("(GetSettings) - " + err.Message);
				new BriteRex.VALDEVIOExceptionMessage(err, m_exceptionCaption); 
			}

			return (false); 
		}
		
		/// <summary>
		/// Rebuilds dtCatalogs and dtSymbols from Catalogs2.4.xml and Symbols2.4.xml in the data
		/// folder. It first extracts each matching zip into that folder when present, so the XML
		/// read next can come from the archive. A table is rebuilt only when its XML file exists;
		/// otherwise the previous table stays as it was.
		/// </summary>
		public void LoadXML()
		{
			if (File.Exists(DataDirectory + "Catalogs2.4.zip"))
			{
				ELRIBEXZip zipTool = new ELRIBEXZip(this);
				zipTool.ExtractAllFiles(DataDirectory + "Catalogs2.4.zip",  DataDirectory);
			}							

			if (File.Exists(DataDirectory + "Catalogs2.4.xml"))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(DataDirectory + "Catalogs2.4.xml");

				// Clearing and disposing the old table before replacing it means anyone still
				// holding the old reference sees an empty table.
				m_dtCatalogs.Clear();
				m_dtCatalogs.Dispose();
				m_dtCatalogs = new DataTable();
				m_dtCatalogs.Columns.Add("CatalogCode",  System.Type.GetType("System.String"));
				m_dtCatalogs.Columns.Add("CatalogName",  System.Type.GetType("System.String"));

				// The root must be a Catalogs element. Otherwise SelectSingleNode returns null and
				// the next call throws to the caller, which GetSettings catches.
				XmlNode catalogs = doc.SelectSingleNode("Catalogs");
				XmlNodeList catalogNodes = catalogs.SelectNodes("Catalog");
				foreach (XmlNode catalog in catalogNodes)
				{
					// Positions follow the column order added above: cc fills CatalogCode and cn
					// fills CatalogName, and a missing attribute becomes an empty string.
					string[] rowData = new string[2];
					rowData[0] = GetAttributeValue(catalog, "cc");
					rowData[1] = GetAttributeValue(catalog, "cn");

					m_dtCatalogs.Rows.Add(rowData);
				}
			}	
			
			if (File.Exists(DataDirectory + "Symbols2.4.zip"))
			{
				ELRIBEXZip zipTool = new ELRIBEXZip(this);
				zipTool.ExtractAllFiles(DataDirectory + "Symbols2.4.zip",  DataDirectory);
			}

			if (File.Exists(DataDirectory + "Symbols2.4.xml"))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(DataDirectory + "Symbols2.4.xml");

				m_dtSymbols.Clear();
				m_dtSymbols.Dispose();
				m_dtSymbols = new DataTable();
				m_dtSymbols.Columns.Add("VIRTUALCATALOG",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("STYLENO",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("STYLEDESCR",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("STYLEQUAL",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("CATALOG",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("SYMBOLNAME",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("SYMBOLDESCR",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("CATALOGGROUP",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("QUALIFIERDESC",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("DEFAULT",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("VENDORCODE",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("SYMBOLZIP2D",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("SYMBOLZIP3D",  System.Type.GetType("System.String"));
				m_dtSymbols.Columns.Add("CULLNOTE",  System.Type.GetType("System.String"));

				// The root must be a Symbols element, for the same reason as Catalogs above.
				XmlNode symbols = doc.SelectSingleNode("Symbols");
				XmlNodeList symbolNodes = symbols.SelectNodes("Symbol");
				foreach (XmlNode symbol in symbolNodes)
				{
					// The 14 entries map by position to the 14 columns. For example, vc fills
					// VIRTUALCATALOG and cn fills CULLNOTE, so cn means something different here
					// than on a Catalog element.
					string[] rowData = new string[14];
					rowData[0] = GetAttributeValue(symbol, "vc");
					rowData[1] = GetAttributeValue(symbol, "sn");
					rowData[2] = GetAttributeValue(symbol, "sd");
					rowData[3] = GetAttributeValue(symbol, "sq");
					rowData[4] = GetAttributeValue(symbol, "ca");
					rowData[5] = GetAttributeValue(symbol, "syn");
					rowData[6] = GetAttributeValue(symbol, "syd");
					rowData[7] = GetAttributeValue(symbol, "cg");
					rowData[8] = GetAttributeValue(symbol, "qd");
					rowData[9] = GetAttributeValue(symbol, "d");
					rowData[10] = GetAttributeValue(symbol, "vec");
					rowData[11] = GetAttributeValue(symbol, "Zip2d");
					rowData[12] = GetAttributeValue(symbol, "Zip3d");
					rowData[13] = GetAttributeValue(symbol, "cn");

					m_dtSymbols.Rows.Add(rowData);
				}
			}		
		}
        #endregion

        #region Private Methods
        /// <summary>
        /// Fills buffer from the start in reads of up to 100 bytes until Read returns 0, and
        /// returns the total. Each Read asks for 100 bytes at the current offset, so the buffer
        /// needs 100 spare bytes past the data at every call. A 250-byte stream reads 100, 100 and
        /// 50, then asks for 100 at offset 250, so it needs at least 350 bytes or Read throws.
        /// </summary>
        private static int ReadAllBytesFromStream(Stream stream, byte[] buffer)
		{
			// This method is used to read all bytes from a stream.
			int offset = 0;
			int totalCount = 0;
			while (true)
			{
				int bytesRead = stream.Read(buffer, offset, 100);
				if (bytesRead == 0) break;
				offset += bytesRead;
				totalCount += bytesRead;
			}
			return totalCount;
		}

		/// <summary>
		/// Lets callers pass a lookup result straight in: a null node yields an empty string
		/// instead of throwing.
		/// </summary>
		private string GetNodeValue (XmlNode node)
		{
			if (node == null)
				return "";
			else
				return node.InnerText;
		}

		/// <summary>
		/// Gives every row cell a string, using empty for an absent attribute. node must be an
		/// element, since Attributes is null for other node kinds.
		/// </summary>
		private string GetAttributeValue (XmlNode node, string attrName)
		{

			XmlAttribute attr = node.Attributes[attrName];

			if (attr != null)
				return attr.Value;
			else
				return "";
		}
		
		/// <summary>
		/// Loads the first-run flag, installed catalog list, last update date, on-demand flag and
		/// on-demand folder from FSLUpdate.xml in the utilities folder. Without the file it resets
		/// the first three to fresh-install values and leaves the on-demand settings as they were.
		/// </summary>
		private void GetHKCUSharedValues()
		{
			if (File.Exists (UtilsDirectory + @"\FSLUpdate.xml"))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load (UtilsDirectory + @"\FSLUpdate.xml");
			
				// Takes the first FSL_HKCU_SharedValues element at any depth. If there is none,
				// node is null and reading ChildNodes throws, which GetSettings catches.
				XmlNodeList hkcu_shared = doc.GetElementsByTagName("FSL_HKCU_SharedValues");
				XmlNode node = hkcu_shared[0];
				XmlNodeList group = node.ChildNodes;
				foreach (System.Xml.XmlNode n in group)
				{
					// Names match case-insensitively, and only the text "1" counts as a first run;
					// any other text, including empty, means false.
					if (String.Compare(n.Name,"FirstRun",true) == 0)
					{
						if (n.InnerText == "1")
						{	m_FirstRun = true; }
						else
						{	m_FirstRun = false; }
					}

					if (String.Compare(n.Name,"InstalledCats",true) == 0)
					{	m_InstalledCats = n.InnerText; }
				
					if (String.Compare(n.Name,"lastUpdate",true) == 0)
					{
						String lastUpdate = n.InnerText;
						if (lastUpdate.Equals(""))
						{
							// An empty date becomes now minus 31 days, one day beyond the default
							// 30-day wait.
							m_lastUpdate = DateTime.Now.AddDays(-31);
						}
						else
						{
							try
							{
								// Parses in the current culture what SaveHKCUSharedValues wrote
								// with ToShortDateString; any parse failure falls back the same
								// way as an empty value.
								m_lastUpdate = DateTime.Parse(lastUpdate);
							}
							catch (System.Exception)
							{
								m_lastUpdate = DateTime.Now.AddDays(-31); 
							}
						}
					}

					if (String.Compare(n.Name,"SymbolOnDemand",true) == 0)
					{	m_symbolOnDemand = n.InnerText.ToLower().Equals("true"); }

					if (String.Compare(n.Name, "SODLocalFolder", true) == 0)
					{   m_sodLocalFolder = n.InnerText;  }
				}
			}
			else
			{
				// With no file, the last update date takes a fixed early value, and the on-demand
				// settings keep their current values.
				m_FirstRun = true;
				m_InstalledCats = "";
				m_lastUpdate = new DateTime(2004, 10, 1);
			}
		}
		
		/// <summary>
		/// Builds an upper-cased list of the .xml file names in the hierarchy folder, each followed
		/// by a space. For example, abc.xml and Tsa.xml give "ABC TSA ". The order is whatever
		/// Directory.GetFiles returns, and a missing folder throws.
		/// </summary>
		private string GetCatList()
		{
			string temp = "";

			string[] catFiles = Directory.GetFiles(m_hierarchyDir, "*.xml", SearchOption.TopDirectoryOnly);
			foreach (string idx in catFiles)
			{
				temp = temp + Path.GetFileNameWithoutExtension(idx).ToUpper() + " ";
			}

			return temp;
		}
		
		/// <summary>
		/// Persists the shared XML values first, then the per-user ELRIBEX, MainFrame and Settings
		/// keys, and finally the edit-form widths. All three keys must already exist, as
		/// GetSettings ensures; an absent one makes OpenSubKey return null and the first SetValue
		/// throw. An exception skips the remaining registry writes, but SaveEditFormSettings still
		/// runs because it sits after the catch.
		/// </summary>
		public void SaveSettings()
		{
			try
			{
				SaveHKCUSharedValues();

				using (RegistryKey rkFSLSettings = Registry.CurrentUser.OpenSubKey(m_elribexKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
				{
					// Days to wait and next date are written only while checking is on; when it is
					// off, the values stored earlier remain in the key.
					if (m_checkForUpdates)
					{
						rkFSLSettings.SetValue("CheckForUpdates", 1);
						rkFSLSettings.SetValue("UpdateDaysToWait", m_updateDaysToWait);
						// Stores only the date part as a culture-specific short date string, which
						// GetSettings parses back with DateTime.Parse.
						rkFSLSettings.SetValue("NextUpdateDate", m_nextUpdateDate.Date.ToShortDateString());
					}
					else
					{
						rkFSLSettings.SetValue("CheckForUpdates", 0);
					}
				

					if (m_enablePreview)
					{
						rkFSLSettings.SetValue("EnablePreview", 1);
					}
					else
					{
						rkFSLSettings.SetValue("EnablePreview", 0);
					}

					if (m_autoReload)
					{
						rkFSLSettings.SetValue("AutoReload", 1);
					}
					else
					{
						rkFSLSettings.SetValue("AutoReload", 0);
					}

					rkFSLSettings.SetValue("SupportLink", m_supportLink);
					rkFSLSettings.SetValue("OutputDir", m_outputDir);
					rkFSLSettings.SetValue("UserSymbolDir", m_userSymbolDir);
					rkFSLSettings.SetValue("Scale", m_Scale.ToString());
				}

				using (RegistryKey rkMainFrame = Registry.CurrentUser.OpenSubKey(m_mainFrameKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
				{
					rkMainFrame.SetValue("Top", m_top);
					rkMainFrame.SetValue("Left", m_left);
					rkMainFrame.SetValue("Height", m_height);
					rkMainFrame.SetValue("Width", m_width);
				}

				using (RegistryKey rkSettings = Registry.CurrentUser.OpenSubKey(m_settingsKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
				{
					// Of the values GetSettings reads from this key, Developer and HierarchyXML
					// are never written. The update, preview, reload, folder and scale values go
					// to the per-user ELRIBEX key above instead.
					rkSettings.SetValue("LastCatalog", m_lastCatalog);
					rkSettings.SetValue("LastCatalogCode", m_lastCatalogCode);


					rkSettings.SetValue("LastTab", m_lastTab);
					rkSettings.SetValue("LastSelection", m_lastSelection);

					rkSettings.SetValue("styleCol1Width", m_styleCol1Width);
					rkSettings.SetValue("styleCol2Width", m_styleCol2Width);
					rkSettings.SetValue("styleCol3Width", m_styleCol3Width);
					rkSettings.SetValue("styleCol4Width", m_styleCol4Width);

					rkSettings.SetValue("hierarchyCol1Width", m_hierarchyCol1Width);
					rkSettings.SetValue("hierarchyCol2Width", m_hierarchyCol2Width);
					rkSettings.SetValue("hierarchyCol3Width", m_hierarchyCol3Width);
					rkSettings.SetValue("hierarchyCol4Width", m_hierarchyCol4Width);

					rkSettings.SetValue("searchCol1Width", m_searchCol1Width);
					rkSettings.SetValue("searchCol2Width", m_searchCol2Width);
					rkSettings.SetValue("searchCol3Width", m_searchCol3Width);
					rkSettings.SetValue("searchCol4Width", m_searchCol4Width);
					rkSettings.SetValue("searchCol5Width", m_searchCol5Width);

					rkSettings.SetValue("generalCol1Width", m_generalCol1Width);
					rkSettings.SetValue("generalCol2Width", m_generalCol2Width);

					rkSettings.SetValue("SplitterY", m_splitterY);

                    // Each bool is stored as the string "True" or "False", which is the form
                    // GetSettings compares against.
                    rkSettings.SetValue("ReportQuantity", m_reportQuantity);
                    rkSettings.SetValue("ReportStyle", m_reportStyle);
                    rkSettings.SetValue("ReportStyleQualifier", m_reportStyleQualifier);
                    rkSettings.SetValue("ReportSymbolName", m_reportSymbolName);
                    rkSettings.SetValue("ReportDescription", m_reportDescription);
                    rkSettings.SetValue("ReportCatalog", m_reportCatalog);
                    rkSettings.SetValue("ReportTag1", m_reportTag1);
                    rkSettings.SetValue("ReportTag2", m_reportTag2);
                    rkSettings.SetValue("ReportSpecial", m_reportSpecial);
                    rkSettings.SetValue("ReportStyleQualifierDescription", m_reportStyleQualifierDescription);
                }
			}
			catch (Exception err)
			{
                ELRIBEXErrorLog log = new ELRIBEXErrorLog(this);
                log.WriteErrorToLog("(SaveSettings) - " + err.Message);
				new BriteRex.VALDEVIOExceptionMessage(err, m_exceptionCaption); 
			}

			SaveEditFormSettings();

		}

		/// <summary>
		/// Writes FirstRun, InstalledCats and lastUpdate back into FSLUpdate.xml. An existing file
		/// is edited in place, so other elements such as SymbolOnDemand are kept; otherwise a new
		/// document with just those three elements is built. In an existing file only elements
		/// already present are updated, and a missing one is not added.
		/// </summary>
		private void SaveHKCUSharedValues()
		{
			XmlDocument doc = new XmlDocument();

			XmlNode hkcu_shared = null;
			if (File.Exists (UtilsDirectory + @"\FSLUpdate.xml"))
			{
				doc.Load (UtilsDirectory + @"\FSLUpdate.xml");
				// Looks only for a root element of that name, while GetHKCUSharedValues accepts
				// one at any depth. A null result makes the ChildNodes read below throw, which
				// SaveSettings catches.
				hkcu_shared = doc.SelectSingleNode("FSL_HKCU_SharedValues");
			}
			else
			{
				hkcu_shared = doc.CreateElement("FSL_HKCU_SharedValues");
				doc.AppendChild(hkcu_shared);
	
				XmlNode firstRunNode = doc.CreateElement("FirstRun");
				hkcu_shared.AppendChild(firstRunNode);
	
				XmlNode installedCatsNode = doc.CreateElement("InstalledCats");
				hkcu_shared.AppendChild(installedCatsNode);
		
				XmlNode lastUpdateNode = doc.CreateElement("lastUpdate");
				hkcu_shared.AppendChild(lastUpdateNode);
			}

			XmlNodeList group = hkcu_shared.ChildNodes;
			foreach (System.Xml.XmlNode n in group)
			{
				if (String.Compare(n.Name,"FirstRun",true) == 0)
				{
					// Writes "1" or "0", the same text GetHKCUSharedValues tests for.
					if (m_FirstRun)
					{	n.InnerText = "1"; }
					else
					{	n.InnerText = "0"; }
				}

				else if (String.Compare(n.Name,"InstalledCats",true) == 0)
				{
					n.InnerText = m_InstalledCats;
				}

				else if (String.Compare(n.Name,"lastUpdate",true) == 0)
				{
					// A short date in the current culture, the form GetHKCUSharedValues parses
					// back.
					n.InnerText = m_lastUpdate.ToShortDateString();
				}
			}
			string path = UtilsDirectory + @"\FSLUpdate.xml";
			// Collapses doubled backslashes in the path before saving; Save creates or overwrites
			// the file and throws if the utilities folder does not exist.
			doc.Save(path.Replace("\\\\","\\"));
		}
		
		private string RemoveTrailingSlashes(string inStr)
		{
			if (inStr.EndsWith(@""))
				return inStr;
			while (inStr[inStr.Length-1] == '\\')
				inStr = inStr.Substring(0, inStr.Length - 1);

			return inStr;
		}
		
		/// <summary>
		/// Writes the ten edit-form column widths to the Settings key inside its own try, so it can
		/// be called alone and still runs after SaveSettings has failed. Errors are logged and
		/// reported the same way as in SaveSettings.
		/// </summary>
		public void SaveEditFormSettings()
		{
			try
			{
				using (RegistryKey rkSettings = Registry.CurrentUser.OpenSubKey(m_settingsKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
				{
					rkSettings.SetValue("editColA1Width", m_editColA1Width);
					rkSettings.SetValue("editColA2Width", m_editColA2Width);
					rkSettings.SetValue("editColA3Width", m_editColA3Width);
					rkSettings.SetValue("editColA4Width", m_editColA4Width);
					rkSettings.SetValue("editColA5Width", m_editColA5Width);
					rkSettings.SetValue("editColA6Width", m_editColA6Width);
					rkSettings.SetValue("editColB1Width", m_editColB1Width);
					rkSettings.SetValue("editColB2Width", m_editColB2Width);
					rkSettings.SetValue("editColB3Width", m_editColB3Width);
					rkSettings.SetValue("editColB4Width", m_editColB4Width);
				}
			}
			catch (Exception err)
			{
                ELRIBEXErrorLog log = new ELRIBEXErrorLog(this);
                log.WriteErrorToLog("(SaveEditFormSettings) - " + err.Message);
				new BriteRex.VALDEVIOExceptionMessage(err, m_exceptionCaption); 
			}

		}

        /// <summary>
        /// Appends an entry only when TraceExecution is on, set from the machine key's Trace value
        /// or by the setter. Each entry starts with CRLF, so the file opens with a blank line, for
        /// example "\r\nELRIBEXNET.dll: &lt;local time&gt; - message".
        /// </summary>
        public void WriteTraceLog(string errMsg)
        {
            if (TraceExecution)
            {
                DateTime time = System.DateTime.Now;
                // File.AppendAllText creates the file if it is missing and throws if the data
                // folder does not exist; the timestamp uses the current culture's format.
                File.AppendAllText(DataDirectory + m_traceFile, "\r\nELRIBEXNET.dll: " + time.ToString() + " - " + errMsg);
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Read-only flags filled from the machine key, or from FSLUpdate.xml for SymbolOnDemand;
        /// nothing here changes them after GetSettings.
        /// </summary>
        public bool Is64Bit { get { return m_Is64Bit; } }
        public bool SymbolOnDemand { get {return m_symbolOnDemand;} }
		/// <summary>
		/// Collapses doubled backslashes on read, so a stored "D:\\SOD" returns "D:\SOD"; the
		/// stored text is unchanged.
		/// </summary>
		public string SODLocalFolder { get {return m_sodLocalFolder.Replace(@"\\", @"\"); } }		                

        /// <summary>
        /// Proxy settings live only in memory; this class neither loads nor saves them.
        /// </summary>
        public string ProxyServer { get { return m_proxyServer; } set { m_proxyServer = value; } }
        string m_proxyServer = "";

        public string ProxyPort { get { return m_proxyPort; } set { m_proxyPort = value; } }
        string m_proxyPort = "";

        public bool LogExceptions{get {return m_logExceptions;}}
		/// <summary>
		/// Returns the current table object; after LoadXML replaces it, callers must fetch the
		/// property again to see the new rows.
		/// </summary>
		public DataTable dtCatalogs {get { return m_dtCatalogs;}}
		public DataTable dtSymbols {get { return m_dtSymbols;}}
        /// <summary>
        /// Persisted through FSLUpdate.xml by SaveHKCUSharedValues, not the registry.
        /// </summary>
        public bool FirstRun { get { return m_FirstRun; } set { m_FirstRun = value; } }
        public bool Developer { get { return m_Developer; } }
        public bool IsMaster { get { return m_NetworkMaster; } }
        public bool IsClient { get { return m_NetworkClient; } }
		/// <summary>
		/// Holds space-separated catalog codes or "*" for all, persisted in FSLUpdate.xml.
		/// </summary>
		public string InstalledCatalogs
		{
            get { return m_InstalledCats; }
            set { m_InstalledCats = value; }
        }
        /// <summary>
        /// True when InstalledCatalogs is "*" (all) or lists the code among its space-separated
        /// codes.
        /// </summary>
        public bool IsCatalogInstalled(string catalogCode)
        {
            // Example: with "TSA ABC", padding gives " TSA ABC ", so "ABC" matches but "AB" does
            // not; the comparison is case-sensitive.
            return m_InstalledCats.Trim().Equals("*") || (" " + m_InstalledCats + " ").IndexOf(" " + catalogCode + " ") >= 0;
        }
        public string CADPlatform
        {
            get { return m_cadPlatform; }
            set { m_cadPlatform = value; }
        }
        public string SupportNumber { get { return m_supportNumber; } }
		public bool AutoReload {get { return m_autoReload; }set { m_autoReload = value; }		}

        /// <summary>
        /// Never saved by this class; the next GetSettings reloads it from the ECATs key and the
        /// install type.
        /// </summary>
        public bool ThreeDSymbolsInstalled { get {return m_threeDSymbolsInstall; } set { m_threeDSymbolsInstall = value; }	}
        public string FSLVersion {get { return m_fslVersion; }	}
        public bool ShowPreview { get { return m_enablePreview; } set { m_enablePreview = value; } }
        public string HelpLink {get { return m_helpLink; }}
        public string SupportLink {get {return m_supportLink;}}
        public string FenvalorLink {get { return m_fenvalorLink; }}
        public DateTime LastUpdate {get {return m_lastUpdate; } set { m_lastUpdate = value; } }
        public DateTime NextUpdateDate {get { return m_nextUpdateDate; } set { m_nextUpdateDate = value; } }
        public int UpdateDaysToWait { get { return m_updateDaysToWait; } set { m_updateDaysToWait = value; } }
        /// <summary>
        /// SaveSettings writes this to the per-user ELRIBEX key, together with the days and date
        /// when it is on.
        /// </summary>
        public bool CheckForUpdates {get {return m_checkForUpdates;} set {m_checkForUpdates = value;}	}
        public bool HierarchyXML {get {return m_hierarchyXML;}}
        public int SplitterY { get { return m_splitterY; } set { m_splitterY = value; } }
		/// <summary>
		/// The getter collapses each doubled backslash once, left to right, so three in a row
		/// become two; the setter stores the text as given.
		/// </summary>
		public string OutputDirectory  { get { return (m_outputDir.Replace(@"\\", @"\")); } set { m_outputDir = value; } }
        public double Scale {get {return m_Scale;}set {m_Scale = value;}	}
        public string InstallationDirectory {get {return m_installationDir.Replace(@"\\", @"\");}}
        public string UserSymbolDirectory {get {return m_userSymbolDir.Replace(@"\\", @"\");}set {m_userSymbolDir = value;}	}
        public string HierarchyDirectory {get {return m_hierarchyDir.Replace(@"\\", @"\");}set {m_hierarchyDir = value;}	}
        public string WorkingDirectory {get {return m_workingDir.Replace(@"\\", @"\");}set {m_workingDir = value;}	}
        /// <summary>
        /// Setting this does not rebuild the symbol, hierarchy or utilities folders, which
        /// GetSettings derived once from the registry value.
        /// </summary>
        public string DataDirectory {get {return m_dataDir.Replace(@"\\", @"\");}set {m_dataDir = value;} }
        public string UtilsDirectory {get {return m_UtilsDir.Replace(@"\\", @"\");}set {m_UtilsDir = value;} }
        public string CommonAppDataDirectory { get {return m_commonAppDataFolder.Replace(@"\\", @"\"); } set {m_commonAppDataFolder = value; }}
        public string PreviousInstallDataDirectory { get { return m_previousInstallDataDir.Replace(@"\\", @"\"); } set { m_previousInstallDataDir = value; } }
        public string SymbolDirectory {get {return m_symbolDir.Replace(@"\\", @"\");}set {m_symbolDir = value;}	}
        /// <summary>
        /// Not persisted; it stays empty unless a caller sets it.
        /// </summary>
        public string ConnectStr {get {return m_connectStr;}set {m_connectStr = value;}	}
        public string LastSelection {get {return m_lastSelection;}set {m_lastSelection = value;}	}
        public string LastCatalog {get {return m_lastCatalog;}set {m_lastCatalog = value;}	}
        public string LastCatalogCode {get {return m_lastCatalogCode;}set {m_lastCatalogCode = value;}	}
        public int MainFrameTop {get {return m_top;}set {m_top = value;}}
        public int MainFrameLeft {get {return m_left;}set {m_left = value;}	}
        public int MainFrameHeight {get {return m_height;}set {m_height = value;}	}
        public int MainFrameWidth {get {return m_width;}set {m_width = value;}}
        public int LastTab {get {return m_lastTab;}set {m_lastTab = value;}}

        public int StyleCol1Width { get { return m_styleCol1Width; } set { m_styleCol1Width = value; } }
        public int StyleCol2Width { get { return m_styleCol2Width; } set { m_styleCol2Width = value; } }
        public int StyleCol3Width { get { return m_styleCol3Width; } set { m_styleCol3Width = value; } }
        public int StyleCol4Width { get { return m_styleCol4Width; } set { m_styleCol4Width = value; } }

        public int HierarchyCol1Width { get { return m_hierarchyCol1Width; } set { m_hierarchyCol1Width = value; } }
        public int HierarchyCol2Width { get { return m_hierarchyCol2Width; } set { m_hierarchyCol2Width = value; } }
        public int HierarchyCol3Width { get { return m_hierarchyCol3Width; } set { m_hierarchyCol3Width = value; } }
        public int HierarchyCol4Width { get { return m_hierarchyCol4Width; } set { m_hierarchyCol4Width = value; } }

        public int SearchCol1Width { get { return m_searchCol1Width; } set { m_searchCol1Width = value; } }
        public int SearchCol2Width { get { return m_searchCol2Width; } set { m_searchCol2Width = value; } }
        public int SearchCol3Width { get { return m_searchCol3Width; } set { m_searchCol3Width = value; } }
        public int SearchCol4Width { get { return m_searchCol4Width; } set { m_searchCol4Width = value; } }
        public int SearchCol5Width { get { return m_searchCol5Width; } set { m_searchCol5Width = value; } }

        public int GeneralCol1Width { get { return m_generalCol1Width; } set { m_generalCol1Width = value; } }
        public int GeneralCol2Width { get { return m_generalCol2Width; } set { m_generalCol2Width = value; } }

        public int EditColA1Width { get { return m_editColA1Width; } set { m_editColA1Width = value; } }
        public int EditColA2Width { get { return m_editColA2Width; } set { m_editColA2Width = value; } }
        public int EditColA3Width { get { return m_editColA3Width; } set { m_editColA3Width = value; } }
        public int EditColA4Width { get { return m_editColA4Width; } set { m_editColA4Width = value; } }
        public int EditColA5Width { get { return m_editColA5Width; } set { m_editColA5Width = value; } }
        public int EditColA6Width { get { return m_editColA6Width; } set { m_editColA6Width = value; } }
        public int EditColB1Width { get { return m_editColB1Width; } set { m_editColB1Width = value; } }
        public int EditColB2Width { get { return m_editColB2Width; } set { m_editColB2Width = value; } }
        public int EditColB3Width { get { return m_editColB3Width; } set { m_editColB3Width = value; } }
        public int EditColB4Width { get { return m_editColB4Width; } set { m_editColB4Width = value; } }

        public bool ReportQuantity { get { return m_reportQuantity; } set { m_reportQuantity = value; } }
        public bool ReportStyle { get { return m_reportStyle; } set { m_reportStyle = value; } }
        public bool ReportStyleQualifier { get { return m_reportStyleQualifier; } set { m_reportStyleQualifier = value; } }
        public bool ReportSymbolName { get { return m_reportSymbolName; } set { m_reportSymbolName = value; } }
        public bool ReportDescription { get { return m_reportDescription; } set { m_reportDescription = value; } }
        public bool ReportCatalog { get { return m_reportCatalog; } set { m_reportCatalog = value; } }
        public bool ReportTag1 { get { return m_reportTag1; } set { m_reportTag1 = value; } }
        public bool ReportTag2 { get { return m_reportTag2; } set { m_reportTag2 = value; } }
        public bool ReportSpecial { get { return m_reportSpecial; } set { m_reportSpecial = value; } }
        public bool ReportStyleQualifierDescription { get { return m_reportStyleQualifierDescription; } set { m_reportStyleQualifierDescription = value; } }

        public int ReportFormat { get { return m_reportFormat; } set { m_reportFormat = value; } }

        /// <summary>
        /// Setting this after GetSettings does not reapply the rule that forces 3D symbols on for
        /// web and nia installs.
        /// </summary>
        public string InstallType { get { return m_InstallType; } set { m_InstallType = value; } }
        public bool WebPresent { get { return m_webPresent; } set { m_webPresent = value; } }

        /// <summary>
        /// Both are filled by the probe at the end of GetSettings; the path getter collapses
        /// doubled backslashes.
        /// </summary>
        public bool ExcelAvailable { get { return m_ExcelAvailable; } set { m_ExcelAvailable = value; } }
        public string ExcelPath { get { return m_ExcelPath.Replace(@"\\", @"\"); } set { m_ExcelPath = value; } }

        /// <summary>
        /// Memory-only defaults; this class never reads these URLs from or writes them to the
        /// registry.
        /// </summary>
        public string CloudFrontSymbolsUrl { get { return m_cloudFrontSymbolsUrl; } set { m_cloudFrontSymbolsUrl = value; } }
        public string CloudFrontSymbolsOnDemandUrl { get { return m_cloudFrontSymbolsOnDemandUrl; } set { m_cloudFrontSymbolsOnDemandUrl = value; } }
        public string CloudFrontLineArtUrl { get { return m_cloudFrontLineArtUrl; } set { m_cloudFrontLineArtUrl = value; } }
		
        /// <summary>
        /// Turns WriteTraceLog output on or off for the current session only; the stored Trace
        /// value is not changed here.
        /// </summary>
        public bool TraceExecution { get { return m_TraceExecution; } set { m_TraceExecution = value; } }
        /// <summary>
        /// The stored name is appended to DataDirectory with no separator, so a replacement needs a
        /// leading backslash like the default.
        /// </summary>
        public string TraceFile { get { return m_traceFile.Replace(@"\\", @"\"); } set { m_traceFile = value; } }
        #endregion

    }
}
