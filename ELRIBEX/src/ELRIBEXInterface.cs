using System;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace ELRIBEX
{
    internal class ELRIBEXErrorLog
    {
        private ELRIBEXConfig m_config;
        private string m_errorLogFile = "\\ELRIBEXErrorLog.txt";
        public ELRIBEXErrorLog( ELRIBEXConfig config )
        {
            this.m_config = config;
        }

        public void WriteErrorToLog( string errMsg )
        {
            // Logging is opt-in. When LogExceptions is false the message is dropped silently.
            if ( m_config.LogExceptions )
            {
                DateTime dt = DateTime.Now;
                // Appends to a single shared file, creating it if needed. The leading line break
                // keeps each entry on its own line.
                File.AppendAllText( m_config.CommonAppDataDirectory + m_errorLogFile,
                    "\r\n" + dt.ToString() + " - " + errMsg );
            }
        }
    }

    [Guid( "E7A54B2F-8D41-41f4-A1A1-BD3A569F90E6" )]
    public class ELRIBEXInterface : IELRIBEX
    {
        private mainForm m_mainDlg;
        private ELRIBEXConfig m_config;
        private bool m_alreadyCheckedForUpdates;

        /// <summary>
        /// The FSL Solidworks Add-in interface constructor. Sets up variables, registry keys,
        /// catalog lists, etc.
        /// </summary>
        public ELRIBEXInterface()
        {
            m_config = new ELRIBEXConfig();

            // Passes false for loadData. Full data loading is deferred until LoadData or
            // SetCADPlatform asks for it.
            m_config.GetSettings( false );
        }

        /// <summary>
        /// The FSL Solidworks Add-in interface destructor... Not normally used.
        /// </summary>
        ~ELRIBEXInterface()
        {
            // Delete any working files left over from previous runs.
            if ( Directory.Exists( m_config.WorkingDirectory ) )
            {
                String[] filelist = Directory.GetFiles( m_config.WorkingDirectory );
                foreach ( String filename in filelist )
                {
                    try
                    {
                        File.Delete( filename );
                    }
                    catch ( Exception )
                    { }
                }
            }
        }

        /// <summary>
        /// Return a reference to the configuration object.
        /// </summary>
        public ELRIBEXConfig GetConfig()
        {
            return m_config;
        }

        /// <summary>
        /// Called from the Solidworks interface to place a symbol in the working Solid Model document.
        /// </summary>
        public String Insert()
        {
            m_config.WriteTraceLog( "CheckForUpdates" );

                // If it's time... Check for updates from the web.
            CheckForUpdates();

                // Check to see if this is the firstrun.
            m_config.WriteTraceLog( "CheckForFirstRun" );
            CheckForFirstRun();

            try
            {
                m_config.WriteTraceLog( "new mainForm" );
                // One mainForm is reused across every call. Its Initialized state decides whether
                // any of the interface commands proceed.
                if ( m_mainDlg == null )
                {
                    m_mainDlg = new mainForm( true, ref m_config );
                }

                m_config.WriteTraceLog( "if !m_mainDlg.Initialized" );
                if ( m_mainDlg.Initialized == false )
                {
                    return "";
                }

                m_config.WriteTraceLog( "!m_mainDlg.ShowDialog" );
                // The dialog is modal and reused, so the same form instance can be shown again on
                // the next Insert.
                if ( m_mainDlg.ShowDialog() == DialogResult.OK )
                {
                    m_config.WriteTraceLog( "!m_mainDlg.saveSettings" );
                    m_mainDlg.saveSettings();
                    // Traces the placed symbol's text. An empty value here means the dialog
                    // returned OK without placing a symbol.
                    m_config.WriteTraceLog( m_mainDlg.m_symbolPlaced );
                    return m_mainDlg.m_symbolPlaced;
                }
                else
                {
                    return "";
                }
            }
            catch ( Exception exAny )
            {
                ELRIBEXErrorLog eLog = new ELRIBEXErrorLog( m_config );
                eLog.WriteErrorToLog( "(Insert) - " + exAny.Message );
                new BriteRex.VALDEVIOExceptionMessage( exAny, "Exception" );
                return "";
            }
        }

        /// <summary>
        /// Called from the Solidworks interface to do a Summary Out report.
        /// </summary>
        public void SummaryOut( String xmlFile )
        {
            // If it's time... Check for updates from the web.
            CheckForUpdates();

            // Check to see if this is the firstrun.
            CheckForFirstRun();

            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            if ( m_mainDlg.Initialized == false )
                return;

            VALDEVIOSummaryOut formSummaryOut = new VALDEVIOSummaryOut( ref m_config );
            formSummaryOut.Report( xmlFile );
        }

        /// <summary>
        /// Called from the Solidworks interface to do a CAP SIF Out report.
        /// </summary>
        public void CapSifOut( String xmlFile )
        {
            // If it's time... Check for updates from the web.
            CheckForUpdates();

            // Check to see if this is the firstrun.
            CheckForFirstRun();

            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            if ( m_mainDlg.Initialized == false )
                return;

            STLCCAPSIFOut formCAPSIFOut = new STLCCAPSIFOut( ref m_config );
            formCAPSIFOut.Report( xmlFile );
        }

        /// <summary>
        /// Called from the Solidworks interface to do a SIF Out report.
        /// </summary>
        public void SifOut( String xmlFile )
        {
            // If it's time... Check for updates from the web.
            CheckForUpdates();

            // Check to see if this is the firstrun.
            CheckForFirstRun();

            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            if ( m_mainDlg.Initialized == false )
                return;

            STLCSIFOut formSIFOut = new STLCSIFOut( ref m_config );
            formSIFOut.Report( xmlFile );
        }

        /// <summary>
        /// Called from the Solidworks interface to show the application About box.
        /// </summary>
        public void About()
        {
            // If it's time... Check for updates from the web.
            CheckForUpdates();

            // Check to see if this is the firstrun.
            CheckForFirstRun();

            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            if ( m_mainDlg.Initialized == false )
                return;

            AboutForm dlg = new AboutForm( ref m_config );
            dlg.ShowDialog();
        }

        public bool RepairData()
        {
            return false;
        }


        public bool AutoReload()
        {
            return m_config.AutoReload;
        }


        public bool ThreeDSymbolsInstalled()
        {
            return m_config.ThreeDSymbolsInstalled;
        }

        /// <summary>
        /// Called from the Solidworks interface to show the edit dialog.
        /// Currently the ALT+SHIFT+E keys invoke this dialog.
        /// </summary>
        public String Edit( String xmlFile )
        {
            // If it's time... Check for updates from the web.
            CheckForUpdates();

            // Check to see if this is the firstrun.
            CheckForFirstRun();

            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            if ( m_mainDlg.Initialized == false )
                return "";

            {
                ELRIBEXMultiEdit dlg = new ELRIBEXMultiEdit( xmlFile, ref m_config );
                if ( dlg.ShowDialog() == DialogResult.OK )
                {
                    return dlg.m_xmlFile;
                }
            }

            return "";
        }

        /// <summary>
        /// Called from the Solidworks interface to show the help file.
        /// </summary>
        public void Help()
        {
            // If it's time... Check for updates from the web.
            CheckForUpdates();

            // Check to see if this is the firstrun.
            CheckForFirstRun();

            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            if ( m_mainDlg.Initialized == false )
                return;

            m_mainDlg.Help();
        }

        /// <summary>
        /// Called from the Solidworks interface to show the Technical Support dialog.
        /// </summary>
        public void TechSupport()
        {
            // If it's time... Check for updates from the web.
            CheckForUpdates();

            // Check to see if this is the firstrun.
            CheckForFirstRun();

            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            if ( m_mainDlg.Initialized == false )
                return;

            VALDEVIOSupport dlg = new VALDEVIOSupport( ref m_config );
            dlg.ShowDialog();
        }

        /// <summary>
        /// Called from the Solidworks interface to Empty the working directory.
        /// Used to clear out and old Symbol Models and related files not needed anymore.
        /// </summary>
        public void ClearWorkingDir()
        {
            // Skips the update and first-run checks, so clearing the working directory never
            // triggers network access or setup prompts.
            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            if ( m_mainDlg.Initialized == false )
                return;

            // Delete what's there in the working directory.
            m_mainDlg.emptyWorkingDirectory();
        }

        /// <summary>
        /// Called from the Solidworks interface to get the name of the Zip File associated with
        /// a script file.  ZipFileLocator does the heavy lifting for this method.
        /// </summary>
        public String GetSymbolZipLocation( String symbol, String Rep )
        {
            // If it's time... Check for updates from the web.
            CheckForUpdates();

            // Check to see if this is the firstrun.
            CheckForFirstRun();

            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            if ( m_mainDlg.Initialized == false )
                return "";

            // The zip lookup needs the database connection string and the symbol directory from
            // the current configuration, so SetCADPlatform/LoadData must run first for the
            // platform's data to be in place.
            ZipFileLocator zipFileLoc = new ZipFileLocator(symbol, Rep, m_config.ConnectStr, m_config.SymbolDirectory, ref m_config);
            return zipFileLoc.ZipFile;
        }

        /// <summary>
        /// Called from the Solidworks interface to extract the script for a Symbol Model out
        /// of the Zip file.  It gets copied to pathOut as symbolOut.
        /// </summary>
        public int ExtractSymbolFromZipfile( String zipfile, String symbol, String pathOut, String symbolOut )
        {
            // If it's time... Check for updates from the web.
            CheckForUpdates();

            // Check to see if this is the firstrun.
            CheckForFirstRun();

            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            if ( m_mainDlg.Initialized == false )
                return -1;

            ELRIBEXZip zip = new ELRIBEXZip( m_config );
            // Reports success (the symbol file was written) as 1 and every failure as -1, matching
            // the early return when the form is not initialized.
            if ( zip.GetSymbol( zipfile, symbol, pathOut, symbolOut ) && File.Exists( pathOut + "\\" + symbolOut ) )
                return 1;
            else
                return -1;
        }

        public void Update()
        {
        }

        public void Options()
        {
            // If it's time... Check for updates from the web.
            CheckForUpdates();

            // Check to see if this is the firstrun.
            CheckForFirstRun();

            // Unlike the other commands, Options does not stop when the main form fails to
            // initialize, and loadCatalogs is called on it regardless.
            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            ELRIBEXOptions optDlg = new ELRIBEXOptions( ref m_config );
            optDlg.ShowDialog();

            // Needed to re-load the catalogs to update the icon sizes that got changed
            // in the options!
            m_mainDlg.loadCatalogs();
        }

        /// <summary>
        /// The platform must be set before settings are reloaded, because GetSettings reads it.
        /// </summary>
        public void SetCADPlatform( String cadPlatform, bool loadData )
        {
            m_config.CADPlatform = cadPlatform;
            LoadData( loadData );
        }

        /// <summary>
        /// Re-reads all settings from storage, so unsaved changes in m_config are replaced.
        /// </summary>
        public void LoadData( bool loadData )
        {
            if ( m_config != null )
            {
                m_config.GetSettings( loadData );
            }
        }

        /// <summary>
        /// Called from the interface methods to check on the first run status.
        /// </summary>
        public void CheckForFirstRun()
        {
            if ( m_config.FirstRun )
            {
                // InstallType is compared without regard to case, here and in the test below, so
                // "web" or "WEB" is a web install too.
                if ( m_config.InstallType.ToLower().Equals( "web" ) &&
                    m_config.IsMaster &&
                    !m_config.IsClient)
                {
                    // See if data files from the old FSL version are present... if they are
                    // ask to move them from there to the new data file locations.
                    CheckForOldInstallFilesToMove();
                }
                // Only the web install downloads catalogs on first run. Every other install type
                // is treated as having all catalogs ("*").
                if ( m_config.InstallType.ToLower().Equals( "web" ) )
                {
                    // Cleared first, so for a master or standalone install the list comes only
                    // from what the catalog manager installs next.
                    m_config.InstalledCatalogs = "";
                    VALDEVIOWebCheck webCheck = new VALDEVIOWebCheck( ref m_config );
                    if ( webCheck.WebPresent )
                    {
                        if ( m_config.IsMaster )
                        {
                            MessageBox.Show(
                                  "This is the first time you are running the FSL Application. In the next "
                                + "screen please select the catalogs you wish to download to complete the setup.  "
                                + "You can also access the Catalog Manager via the options menu later. "
                                + "This is a network master install so please choose ALL catalogs necessary for "
                                + "all users.", "Fenvalor Furniture Symbol Library" );

                            VALDEVIOWebUpdateV2 web = new VALDEVIOWebUpdateV2( ref m_config );
                            // The object is not kept, so any setup work must happen inside its
                            // constructor. The same holds for the web update object above.
                            new ELRIBEXCatalogManager( ref m_config, true, "" );
                        }
                        else if ( m_config.IsClient )
                        {
                            MessageBox.Show(
                                    "You have installed a network client version of the FSL Application." + Environment.NewLine +
                                    "This client will use the data located at : " + m_config.DataDirectory + Environment.NewLine +
                                    "Make sure this PC has full access to that location." );
                            // A network client uses the master's data directory, so it marks every
                            // catalog as installed rather than downloading any.
                            m_config.InstalledCatalogs = "*";
                        }
                        else
                        {
                            MessageBox.Show(
                                  "This is the first time you are running the FSL Application. In the next "
                                + "screen please select the catalogs you wish to download to complete the setup.  "
                                + "You can also access the Catalog Manager via the options menu later.",
                                "Fenvalor Furniture Symbol Library" );
                            VALDEVIOWebUpdateV2 web = new VALDEVIOWebUpdateV2( ref m_config );
                            new ELRIBEXCatalogManager( ref m_config, true, "" );
                        }
                    }
                    else
                    {
                        string msg = "This is the first time you are running the FSL Application. The application was unable to verify a ";
                        msg += "connection to the Internet. An Internet connection is required to download catalog data. Check your ";
                        msg += "network status, proxy server and/or disable any firewall software you may be running.  Once catalogs ";
                        msg += "are installed you can execute the application without an Internet connection.";

                        MessageBox.Show( msg,
                            "Internet Connection Not Found!", MessageBoxButtons.OK );
                        // Returns before FirstRun is cleared and settings are saved, so the
                        // first-run prompt shows again on the next call until a connection is
                        // found.
                        return;
                    }
                }
                else
                {
                    m_config.InstalledCatalogs = "*";
                }

                // Setting LastUpdate here means the first periodic update check falls
                // UpdateDaysToWait days after setup.
                m_config.LastUpdate = DateTime.Now;
                m_config.FirstRun = false;
                m_config.SaveSettings();
            }
        }

        private String GetCatalogsInstalled()
        {
            String[] osifs = Directory.GetFiles( m_config.InstallationDirectory );
            string osifsList = "";
            foreach ( String osif in osifs )
            {
                // Assumes every file name has a dot. A file with no extension makes LastIndexOf
                // return -1, and Substring then throws. The entries keep their full directory
                // path, and the list ends with a trailing comma.
                osifsList += osif.Substring( 0, osif.LastIndexOf( "." ) ) + ",";
            }

            return osifsList;
        }

        private void CheckForOldInstallFilesToMove()
        {
            // Nothing is moved when the old and new data directories are the same path. Moving a
            // folder onto itself and then deleting it would destroy the data.
            if ( !m_config.DataDirectory.Equals( m_config.PreviousInstallDataDirectory ) )
            {
                if ( MessageBox.Show( "Data files have been found from a previous installation.\nWould you like those files moved to the new install location?", "Fenvalor Furniture Symbol Library", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
                {
                    MoveExistingDataFiles( m_config.PreviousInstallDataDirectory, m_config.DataDirectory );
                }
            }
        }

        private void MoveExistingDataFiles( String PreviousInstallDataDir, String DataDir )
        {
            try
            {
                // The directory names are appended directly, so PreviousInstallDataDir and DataDir
                // must end with a path separator. The target subfolders must already exist,
                // because File.Move does not create them.
                if ( Directory.Exists( PreviousInstallDataDir + "Hierarchy" ) )
                {
                    String[] hiers = Directory.GetFiles( PreviousInstallDataDir + "Hierarchy", "*.*" );
                    foreach ( String s in hiers )
                    {
                        if ( File.Exists( DataDir + "Hierarchy\\" + Path.GetFileName( s ) ) )
                        {
                            // File.Move fails if the target exists, so a newer file of the same
                            // name is overwritten by the old install's copy.
                            File.Delete( DataDir + "Hierarchy\\" + Path.GetFileName( s ) );
                        }
                        File.Move( s, DataDir + "Hierarchy\\" + Path.GetFileName( s ) );
                    }
                    foreach ( String d in Directory.GetDirectories( PreviousInstallDataDir + "Hierarchy" ) )
                    {
                        Directory.Move( d, DataDir + "Hierarchy\\" + Path.GetFileName( d ) );
                    }
                    // Everything in it has been moved, subfolders too, so nothing is lost.
                    Directory.Delete( PreviousInstallDataDir + "Hierarchy", true );
                }
                if ( Directory.Exists( PreviousInstallDataDir + "Output" ) )
                {
                    String[] output = Directory.GetFiles( PreviousInstallDataDir + "Output", "*.*" );
                    foreach ( String s in output )
                    {
                        if ( File.Exists( DataDir + "Output\\" + Path.GetFileName( s ) ) )
                        {
                            File.Delete( DataDir + "Output\\" + Path.GetFileName( s ) );
                        }
                        File.Move( s, DataDir + "Output\\" + Path.GetFileName( s ) );
                    }
                    foreach ( String d in Directory.GetDirectories( PreviousInstallDataDir + "Output" ) )
                    {
                        Directory.Move( d, DataDir + "Output\\" + Path.GetFileName( d ) );
                    }
                    Directory.Delete( PreviousInstallDataDir + "Output", true );
                }
                if ( Directory.Exists( PreviousInstallDataDir + "symbols" ) )
                {
                    String[] symbols = Directory.GetFiles( PreviousInstallDataDir + "symbols", "*.*" );
                    foreach ( String s in symbols )
                    {
                        if ( File.Exists( DataDir + "symbols\\" + Path.GetFileName( s ) ) )
                        {
                            File.Delete( DataDir + "symbols\\" + Path.GetFileName( s ) );
                        }
                        File.Move( s, DataDir + "symbols\\" + Path.GetFileName( s ) );
                    }
                    foreach ( String d in Directory.GetDirectories( PreviousInstallDataDir + "symbols" ) )
                    {
                        Directory.Move( d, DataDir + "symbols\\" + Path.GetFileName( d ) );
                    }
                    Directory.Delete( PreviousInstallDataDir + "symbols", true );
                }
                if ( Directory.Exists( PreviousInstallDataDir + "User" ) )
                {
                    String[] user = Directory.GetFiles( PreviousInstallDataDir + "User", "*.*" );
                    foreach ( String s in user )
                    {
                        if ( File.Exists( DataDir + "User\\" + Path.GetFileName( s ) ) )
                        {
                            File.Delete( DataDir + "User\\" + Path.GetFileName( s ) );
                        }
                        File.Move( s, DataDir + "User\\" + Path.GetFileName( s ) );
                    }
                    foreach ( String d in Directory.GetDirectories( PreviousInstallDataDir + "User" ) )
                    {
                        Directory.Move( d, DataDir + "User\\" + Path.GetFileName( d ) );
                    }
                    Directory.Delete( PreviousInstallDataDir + "User", true );
                }

            }
            catch ( Exception exAny )
            {
                ELRIBEXErrorLog eLog = new ELRIBEXErrorLog( m_config );
                eLog.WriteErrorToLog( "(MoveExistingDataFiles) - " + exAny.Message );
                MessageBox.Show( exAny.Message,
                    "Fenvalor Furniture Symbol Library", MessageBoxButtons.OK, MessageBoxIcon.Error );
            }
        }

        /// <summary>
        /// Called from the interface methods to check if it's time to check for a software/data update.
        /// </summary>
        public void CheckForUpdates()
        {
            // Runs at most once per instance, and only when CheckForUpdates is on.
            if ( m_alreadyCheckedForUpdates == true ) return;

            if ( m_config.CheckForUpdates )
            {
                DateTime dtLastUpdate = m_config.LastUpdate;
                DateTime dtToUpdate = dtLastUpdate.AddDays( m_config.UpdateDaysToWait );
                // The target date keeps only year, month and day, so the check is due on the
                // calendar day LastUpdate + UpdateDaysToWait, whatever the time. Example:
                // LastUpdate 10:30 on the 3rd with 7 days to wait gives midnight on the 10th, and
                // any call on the 10th qualifies.
                DateTime dtTarget = new DateTime( dtToUpdate.Year,
                    dtToUpdate.Month,
                    dtToUpdate.Day );

                // If it's time for an update...
                if ( DateTime.Today.Date >= dtTarget )
                {
                    // See if there is a new version available...
                    VALDEVIOWebCheck webCheck = new VALDEVIOWebCheck( ref m_config );
                    // Only a result of exactly 1 counts as a new version. Any other value falls
                    // through to the catalog data refresh.
                    if ( webCheck.CheckForNewVersion() == 1 )
                    {
                        string msg =
                            "A new version of the FSL Application is available on the Fenvalor web site. To get the new version" + Environment.NewLine +
                            "un-install the FSL application then download and install the new version.";

                        // Yea... a new version is available.
                        MessageBox.Show( msg,
                            "New version available!", MessageBoxButtons.OK );

                        m_alreadyCheckedForUpdates = true;
                        return;
                    }
                    else
                    {
                        // Update the local catalog data files...
                        if ( webCheck.WebPresent )
                        {
                            VALDEVIOWebUpdateV2 webUpdate = new VALDEVIOWebUpdateV2( ref m_config );
                        }

                        // LastUpdate is moved forward even when the web was not reachable and
                        // nothing was downloaded, so the next attempt waits a full
                        // UpdateDaysToWait period.
                        m_config.LastUpdate = DateTime.Now;
                        m_config.NextUpdateDate = DateTime.Now.AddDays( m_config.UpdateDaysToWait );
                        m_config.SaveSettings();
                    }
                }

                // With CheckForUpdates off, the flag stays false, but the check is skipped anyway.
                m_alreadyCheckedForUpdates = true;
            }
        }


        public void GetSymbolOnDemand( String source, String destination )
        {
            // Also skips the update, first-run and Initialized checks, and calls straight into the
            // main form.
            if ( m_mainDlg == null )
            {
                m_mainDlg = new mainForm( true, ref m_config );
            }

            m_mainDlg.GetSymbolOnDemand( source, destination );
        }

    }
}
