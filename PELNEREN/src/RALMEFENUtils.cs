/*
 * Provides AutoCAD add-in helpers for menus, registry settings, symbol blocks and layers, all
 * acting on the running host session. RunFSLCommand drops a stale elribex partial CUIX entry and
 * loads the per-release CUIX only when no elribex entry remains. It then activates the ribbon tab
 * and, when a user SID is set, copies that user's settings into the current user's registry,
 * restoring from XML if the copy throws. Symbol replacement carries one attribute map from
 * GetAttributeData through GetNewSymbol, ConvertSymbol and UpdateAttributes, and UpdateAttributes
 * must run right after the insert. Layer helpers come in undo and redo pairs that share a
 * caller-owned name list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Customization;
using System.IO;
using System.Xml;
using System.Collections.Specialized;
using Microsoft.Win32;
using System.Windows.Forms;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AcAp = Autodesk.AutoCAD.Interop;

using ELRIBEX;


namespace PELNEREN
{
    /// <summary>
    /// Members used here without a declaration, such as WorkingDir, UtilsDir, DataDir,
    /// CommonAppDataDir, UserSID, SymbolOnDemand and WriteTraceLog, come from Base. The only field
    /// this class changes after construction is m_LastError.
    /// </summary>
    class RALMEFENUtils : Base
    {
        /// <summary>
        /// The 1.0 check looks for a value named after the build number under the policy key. The
        /// 1.1 and later checks read the Install value under each setup key.
        /// </summary>
        private string m_Netfx10RegKeyName = @"Software\Microsoft\.NETFramework\Policy\v1.0";
        private string m_Netfx10RegKeyValue = "3705";
        private string m_Netfx11RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v1.1.4322";
        private string m_Netfx20RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v2.0.50727";
        /// <summary>
        /// The client and full 4.0 fields name the same key, so both 4.0 checks read the same
        /// Install value and give the same answer.
        /// </summary>
        private string m_Netfx40ClientRegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v4";
        private string m_Netfx40FullRegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v4";
        private string m_Netfx11PlusRegValueName = "Install";
        /// <summary>
        /// Written only by the menu group lookups when they catch an exception. It is never reset,
        /// so after a later successful lookup it still holds the old message.
        /// </summary>
        private string m_LastError = "";
        public string LastError
        {
            get
            {
                return m_LastError;
            }

        }
        /// <summary>
        /// Binds to an export of acad.exe, so the call only works inside that host process.
        /// GetEnvironment catches the load or entry-point exception that a call from anywhere else
        /// raises.
        /// </summary>
        [DllImport("acad.exe", EntryPoint = "acedGetEnv")]
        public static extern int acedGetEnv(String strEnvironmentName, System.Text.StringBuilder strReturnValue);

        /// <summary>
        /// Returns the native status code, which SetEnvironment turns into text.
        /// </summary>
        [DllImport("acad.exe", EntryPoint = "acedSetEnv")]
        public static extern int acedSetEnv(String strEnvironmentName, String strNewValue);

        /// <summary>
        /// The order matters. IsFSLCUILoaded counts any entry whose path contains elribex, even one
        /// whose file is gone. Removing a stale entry first lets LoadMenu reload the file instead
        /// of skipping it. The concurrent-user copy runs last and does not depend on the menu
        /// steps.
        /// </summary>
        public void RunFSLCommand()
        {


            RemoveFSLPartialCUI();
            LoadMenu(IsFSLCUILoaded());
            CheckForConcurrentUserInstallation();

        }

        /// <summary>
        /// Returns true only when it removed an entry. At most one stale entry is removed per call.
        /// </summary>
        public bool RemoveFSLPartialCUI()
        {
            // MENUNAME holds the main customization file's path without an extension, so .cuix is
            // appended to open it as a CustomizationSection.
            string menuName = Application.GetSystemVariable("MENUNAME").ToString() + ".cuix";
            CustomizationSection cs = new CustomizationSection(menuName);
            StringCollection myList = cs.PartialCuiFiles;
            foreach (string partialCUIFile in myList)
            {
                // A stale entry is one whose file is gone but whose path still contains "elribex".
                // It is dropped and the main CUIX is saved at once.
                if ((!System.IO.File.Exists(partialCUIFile)) & (partialCUIFile.ToLower().Contains("elribex")))
                {
                    // Returning right after Remove and Save keeps the foreach from advancing over
                    // a collection that has just changed.
                    cs.PartialCuiFiles.Remove(partialCUIFile);
                    cs.Save();
                    return true;
                }
                else if ((System.IO.File.Exists(partialCUIFile)) & (partialCUIFile.ToLower().Contains("elribex")))
                {
                    // An existing elribex partial CUI stops the search, so any stale entries
                    // listed after it are left in place.
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The test looks only at the path text, compared in lower case. It does not check that the
        /// file exists, so a missing file still counts as loaded.
        /// </summary>
        public bool IsFSLCUILoaded()
        {

            string menuName = Application.GetSystemVariable("MENUNAME").ToString() + ".cuix";
            CustomizationSection cs = new CustomizationSection(menuName);
            StringCollection myList = cs.PartialCuiFiles;
            foreach (string partialCUIFile in myList)
            {
                if (partialCUIFile.ToLower().Contains("elribex"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The argument decides only whether _cuiload runs. The ribbon, the registry flag, the
        /// workspace refresh and the tab activation run every time.
        /// </summary>
        public void LoadMenu(bool pPartialCUILoaded)
        {
            
            // The path depends on the host's major and minor version, for example R19_1 for
            // version 19.1. Each release therefore loads its own elribex.cuix.
            string myPath = CommonAppDataDir + string.Format(@"\FenvalorFSL\Acad\R{0}_{1}\elribex.cuix", Application.Version.Major, Application.Version.Minor);

            // FILEDIA 0 makes the commands read file names from the command line instead of
            // opening a file dialog.
            Application.SetSystemVariable("FILEDIA", 0);
            if (!pPartialCUILoaded)
            {
                // The path is wrapped in quotes so that a folder with spaces reaches _cuiload as a
                // single argument.
                CaddZone.ApplicationServices.CommandLine.Command("_cuiload", "\"" + myPath + "\"");
            }
            CaddZone.ApplicationServices.CommandLine.Command("Ribbon");
            // Clears the flag that UnLoadMenu sets to True, so the registry records that the menu
            // is shown again.
            RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex", "UserUnloadedMenu", "False");

            //Reinstall menu into the user's current workspace as the menu works OK until the user changes the workspace
            object ws = Application.GetSystemVariable("WSCURRENT");
            Application.SetSystemVariable("WSCURRENT", ws);
            // FILEDIA is set to 1 here whatever it was before, unlike LoadCui and its siblings,
            // which restore the saved value.
            Application.SetSystemVariable("FILEDIA", 1);

            Autodesk.Windows.RibbonControl uiRibbonControl = Autodesk.Windows.ComponentManager.Ribbon;
            Autodesk.Windows.RibbonTabCollection rtc = uiRibbonControl.Tabs;

            //Make the Fenvalor Ribbon tab active
            for (int t = 0; t < rtc.Count; t++)
            {
                Autodesk.Windows.RibbonTab rt = rtc[t];
                // The title is lowered before comparing, so "Fenvalor FSL" in any case matches.
                // The loop does not stop at the first match, so every tab with that title is set
                // active in turn.
                if (rt.Title.ToLower().Equals("fenvalor fsl"))
                {
                    rt.IsActive = true;
                }
            }
        }

        /// <summary>
        /// Unloads by menu group name rather than by path, then writes True to the same registry
        /// value that LoadMenu resets to False.
        /// </summary>
        public void UnLoadMenu()
        {

            Application.SetSystemVariable("FILEDIA", 0);
            CaddZone.ApplicationServices.CommandLine.Command("_cuiunload", "elribex");
            RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex", "UserUnloadedMenu", "True");
            Application.SetSystemVariable("FILEDIA", 1);
        }

        /// <summary>
        /// MenuGroups.Item throws when no group has that name, so the caught exception is the "not
        /// loaded" answer, and its message is kept in m_LastError.
        /// </summary>
        bool MenuIsLoaded()
        {
            string menuGroupName = "elribex";
            AcAp.AcadApplication acadApp = (AcAp.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            try
            {
                acadApp.MenuGroups.Item(menuGroupName);
                return true;
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The workspace is read before and written back after both steps, so whatever workspace
        /// the loads switch to is replaced by the one the user had.
        /// </summary>
        void LoadMenuAndToolbar(string menuPath)
        {
            //Make sure the original workspace it set as the workspace is not changed by this function
            object myWorkspace=Application.GetSystemVariable("WSCURRENT");

            LoadCui(menuPath);
            LoadToolBars(menuPath);

            Application.SetSystemVariable("WSCURRENT", myWorkspace);
        }

        

        /// <summary>
        /// The group name is the file name without its extension, so "C:\Menus\elribex.cuix" looks
        /// up group "elribex".
        /// </summary>
        void LoadToolBars(string aCuiFile)
        {
            AcAp.AcadApplication acadApp = (AcAp.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            AcAp.AcadMenuGroup acadMenuGroup = null;

            try
            {
                // A failed lookup means the group is not loaded. The catch loads the file through
                // COM and looks the group up again, and a second failure is not caught here.
                acadMenuGroup = acadApp.MenuGroups.Item(Path.GetFileNameWithoutExtension(aCuiFile));
            }
            catch (System.Exception ex)
            {
                m_LastError = ex.Message;
                acadApp.MenuGroups.Load(aCuiFile, Type.Missing);
                acadMenuGroup = acadApp.MenuGroups.Item(Path.GetFileNameWithoutExtension(aCuiFile));
            }

            // Every toolbar in the group is made visible, including toolbars the user had hidden.
            for (int i = 0; i < acadMenuGroup.Toolbars.Count; i++)
            {
                acadMenuGroup.Toolbars.Item(i).Visible = true;
            }

        }

        /// <summary>
        /// The same pattern appears in RemoveCui, LoadMenu(string) and RemoveMenu: save FILEDIA,
        /// set it to 0 so the command takes its argument from the command line, run the command,
        /// then put the saved value back.
        /// </summary>
        void LoadCui(string aCuiFile)
        {
            
            int filedia = Convert.ToInt32(Application.GetSystemVariable("FILEDIA"));
            Application.SetSystemVariable("FILEDIA", 0);

            // Unlike LoadMenu(bool), this passes the path without added quotes.
            CaddZone.ApplicationServices.CommandLine.Command("_CUILOAD", aCuiFile);

            Application.SetSystemVariable("FILEDIA", filedia);

            
        }
        
        void RemoveCui(string aCuiFile)
        {
            int filedia = Convert.ToInt32(Application.GetSystemVariable("FILEDIA"));
            Application.SetSystemVariable("FILEDIA", 0);

            CaddZone.ApplicationServices.CommandLine.Command("_CUIUNLOAD", aCuiFile);

            Application.SetSystemVariable("FILEDIA", filedia);
        }

        /// <summary>
        /// An overload of LoadMenu(bool). The string argument selects this version, which runs
        /// _MENULOAD on the given file and nothing else.
        /// </summary>
        void LoadMenu(string aMenuFile)
        {
            int filedia = Convert.ToInt32(Application.GetSystemVariable("FILEDIA"));
            Application.SetSystemVariable("FILEDIA", 0);

            CaddZone.ApplicationServices.CommandLine.Command("_MENULOAD", aMenuFile);

            Application.SetSystemVariable("FILEDIA", filedia);

        }

        void RemoveMenu(string aMenuFile)
        {
            int filedia = Convert.ToInt32(Application.GetSystemVariable("FILEDIA"));
            Application.SetSystemVariable("FILEDIA", 0);

            CaddZone.ApplicationServices.CommandLine.Command("_MENUUNLOAD", aMenuFile);

            Application.SetSystemVariable("FILEDIA", filedia);
        }

        /// <summary>
        /// Returns false, after showing an alert, when the installed framework version recorded by
        /// Base differs from the one expected. Returns true in every other case, including a config
        /// file without a configuration element, or one with a startup element but no
        /// supportedRuntime or version.
        /// </summary>
        private bool CheckFordotNETFramework()
        {
            // The registry checks are used only when the config file or its startup element is
            // missing. They give the fallback version to compare against.
            bool isNetfx10Installed = IsNetfx10Installed();
            bool isNetfx11Installed = IsNetfx11Installed();
            bool isNetfx20Installed = IsNetfx20Installed();
            string readFrameworkVersion = "";
            string path;
            XmlDocument confDoc;
            XmlNode nodeConfiguration;
            XmlNode nodeStartup;
            XmlNode nodeSupportedRuntime;
            XmlAttribute attrVersion;
            string currentFramework;

            // If the user installed the FSL software outside of our installation software, then there is a possibility
            // that the .NET Framework was installed for AutoCAD and the FSL software, but then the .net framework was
            // updated for the FSL software and left outdated for AutoCAD. Because of this possibility, we need to check
            // the current version of the .NET Framework and compare it to the version indicated in the acad.exe.config file
            // If the two do not match, advise the user to contact Fenvalor with this problem so we can determine if the
            // acad.exe.config file for the version of AutoCAD we are trying to load needs to be updated
            if (isNetfx20Installed)
            {
                readFrameworkVersion = "2.0.50727";
            }
            else if (isNetfx11Installed)
            {
                readFrameworkVersion = "1.1.4322";
            }
            else if (isNetfx10Installed)
            {
                readFrameworkVersion = "1.0.3705";
            }

            currentFramework = FrameWorkVersionAtInstall;

            path = "";

            // Builds text such as "R18.0" from the host version. Only R17.0, R18.0 and R19.0 map
            // to a folder. Any other version leaves path empty, so the lookup becomes
            // "\acad.exe.config".
            string myVersion = string.Format("R{0}.{1}", Application.Version.Major, Application.Version.Minor);

            if (myVersion.Equals("R17.0"))
            {
                path = R17Path;
            }
            else if (myVersion.Equals("R18.0"))
            {
                path = R18Path;
            }
            else if (myVersion.Equals("R19.0"))
            {
                path = R19Path;
            }
            path += @"\acad.exe.config";

            if (File.Exists(path))
            {
                confDoc = new XmlDocument();
                // With XmlResolver set to null, Load does not fetch any DTD or external entity
                // that the file references.
                confDoc.XmlResolver = null;
                confDoc.Load(path);

                // Each level is looked up by its exact element name from the current node, so the
                // chain follows configuration, then startup, then supportedRuntime.
                nodeConfiguration = confDoc.SelectSingleNode("configuration");
                if (nodeConfiguration != null)
                {
                    nodeStartup = nodeConfiguration.SelectSingleNode("startup");
                    if (nodeStartup != null)
                    {
                        nodeSupportedRuntime = nodeStartup.SelectSingleNode("supportedRuntime");
                        if (nodeSupportedRuntime != null)
                        {
                            attrVersion = nodeSupportedRuntime.Attributes["version"];
                            if (attrVersion != null)
                            {
                                // Drops the first character of the attribute. A value such as
                                // "v2.0.50727" becomes "2.0.50727", the same form as
                                // FrameWorkVersionAtInstall.
                                string configFramework = attrVersion.Value.Substring(1);

                                if (!currentFramework.Equals(configFramework))
                                {
                                    Application.ShowAlertDialog("The Fenvalor FSL application was installed to a different version of the .NET framework than AutoCAD is currently configured to use.\nYou may need to modify the acad.exe.config file for the Fenvalor FSL application to work properly.\nPlease contact support@vendor.example for assistance");
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // This branch runs only when the startup element itself is missing. The
                        // config gives no version, so the registry-detected one is compared
                        // instead.
                        if (!currentFramework.Equals(readFrameworkVersion))
                        {
                            Application.ShowAlertDialog("The Fenvalor FSL application was installed to a different version of the .NET framework than AutoCAD is currently configured to use.\nUnable to find supportedRuntime in acad.exe.config.\nPlease contact support@vendor.example for assistance");
                            return false;
                        }
                    }
                }
            }
            else
            {
                // No config file, so the comparison also falls back to the registry-detected
                // version.
                if (!currentFramework.Equals(readFrameworkVersion))
                {
                    Application.ShowAlertDialog("The Fenvalor FSL application was installed to a different version of the .NET framework than AutoCAD is currently configured to use.\nUnable to find acad.exe.config.\nPlease contact support@vendor.example for assistance");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each framework check reads one value under HKEY_LOCAL_MACHINE and counts any value that
        /// does not read back as empty as installed.
        /// </summary>
        private bool IsNetfx10Installed()
        {

            return !RegUtils.GetLocalMachineValue(m_Netfx10RegKeyName, m_Netfx10RegKeyValue,"").Equals("");
        }

        private bool IsNetfx11Installed()
        {

            return !RegUtils.GetLocalMachineValue(m_Netfx11RegKeyName, m_Netfx11PlusRegValueName,"").Equals("");
        }

        private bool IsNetfx20Installed()
        {

            return !RegUtils.GetLocalMachineValue(m_Netfx20RegKeyName, m_Netfx11PlusRegValueName,"").Equals("");
        }

        private bool IsNetfx40ClientInstalled()
        {

            return !RegUtils.GetLocalMachineValue(m_Netfx40ClientRegKeyName, m_Netfx11PlusRegValueName,"").Equals("");
        }

        private bool IsNetfx40FullInstalled()
        {

            return !RegUtils.GetLocalMachineValue(m_Netfx40FullRegKeyName, m_Netfx11PlusRegValueName,"").Equals("");
        }

        /// <summary>
        /// Does nothing when UserSID is empty. Otherwise it opens that user's Elribex key under
        /// HKEY_USERS and copies it into the current user's Software key. It then snapshots the
        /// same key into FSLUpdate.xml. If the source key is absent, neither the copy nor the
        /// fallback runs.
        /// </summary>
        public void CheckForConcurrentUserInstallation()
        {
            if (!UserSID.Equals(""))
            {
                RegistryKey cu_Key = null;
                RegistryKey ralmefen_Key = null;

                try
                {                
                    // OpenSubKey opens read-only and returns null when the key does not exist.
                    // That null is what skips the copy below.
                    cu_Key = Registry.Users.OpenSubKey(UserSID + @"\Software\Fenvalor\Elribex");
                    // CreateSubKey opens the key, or creates it if needed, with write access,
                    // which the copy needs.
                    ralmefen_Key = Registry.CurrentUser.CreateSubKey("Software\\Fenvalor");
                    
                    if (cu_Key != null && ralmefen_Key != null)
                    {
                        // The copy runs before the snapshot, so a failure while copying skips
                        // StoreConcurrentUserData and goes straight to the XML restore.
                        RegUtils.CopyKey(cu_Key, ralmefen_Key, "Elribex");
                        StoreConcurrentUserData(cu_Key);                        
                    }                    
                }
                catch (System.Exception)
                {                    
                    // The restore reads Elribex.xml, not the FSLUpdate.xml written by
                    // StoreConcurrentUserData. If CreateSubKey threw, ralmefen_Key is still null,
                    // and the restore only logs and returns.
                    RetrieveConcurrentUserData(ralmefen_Key);
                }
                finally
                {
                    // Both keys are closed here on every path, including after the fallback
                    // restore.
                    if (cu_Key != null)
                    {
                        cu_Key.Close();
                    }
                    if (ralmefen_Key != null)
                    {
                        ralmefen_Key.Close();
                    }
                }



            }
        }

        /// <summary>
        /// Builds a ConcurrentUserValues tree from the key. It adds that tree to FSLUpdate.xml
        /// under FSL_HKCU_SharedValues only when the file exists and holds no such node yet. The
        /// first snapshot is therefore kept, and later calls leave it unchanged.
        /// </summary>
        private void StoreConcurrentUserData(RegistryKey fromKey)
        {
            if (fromKey == null)
            {
                WriteTraceLog("StoreConcurrentUserData: fromKey is null");
                return;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                XmlNode parentNode = xmlDoc.CreateElement("ConcurrentUserValues");
                
                xmlDoc.AppendChild(parentNode);
                // Fills parentNode with one element per registry value and one nested element per
                // subkey, at any depth.
                RecurseSaveKeyTofile(fromKey, ref xmlDoc, ref parentNode);

                if (File.Exists(UtilsDir + @"\FSLUpdate.xml"))
                {
                    System.Xml.XmlDocument updateXML = new System.Xml.XmlDocument();
                    updateXML.XmlResolver = null;
                    updateXML.Load(UtilsDir + @"\FSLUpdate.xml");

                    // If the file's root element is not FSL_HKCU_SharedValues, this gives null,
                    // and the exception from the next line is only logged.
                    XmlNode updateHKCUValues = updateXML.SelectSingleNode("FSL_HKCU_SharedValues");

                    if (updateHKCUValues.SelectSingleNode("ConcurrentUserValues") != null)
                    {
                        return;
                    }
                    // ImportNode with deep true copies the whole subtree into updateXML. A node
                    // from xmlDoc cannot be appended to another document directly.
                    XmlNode concurrentNode = updateXML.ImportNode(xmlDoc.SelectSingleNode("ConcurrentUserValues"), true);

                    updateHKCUValues.AppendChild(concurrentNode);
                    string xmlPath = UtilsDir + @"\FSLUpdate.xml";
                    // Collapses a doubled backslash, so a UtilsDir ending in "\" still gives a
                    // path such as "C:\Utils\FSLUpdate.xml". The Load above used the path without
                    // this change.
                    updateXML.Save(xmlPath.Replace("\\\\", "\\"));
                }

            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                WriteTraceLog(ex.Message);
            }
            catch (System.Exception ex)
            {
                WriteTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// A value named UserUnloadedMenu holding the string False becomes an element
        /// UserUnloadedMenu with type="String" and val="False". The type text is the
        /// RegistryValueKind name, which is what RetrieveConcurrentUserData compares against.
        /// </summary>
        private void RecurseSaveKeyTofile(RegistryKey sourceKey, ref XmlDocument xmlDoc, ref XmlNode parentNode)
        {
            try
            {
                
                foreach (string s in sourceKey.GetValueNames())
                {
                    object val = sourceKey.GetValue(s);
                    RegistryValueKind rvk = sourceKey.GetValueKind(s);
                    // The element name is the registry value name itself. CreateElement throws for
                    // a name that is not a valid XML name, such as the empty default-value name or
                    // one containing spaces. The catch then logs, and the rest of this key is not
                    // written.
                    XmlNode myNode = xmlDoc.CreateElement(s);

                    XmlAttribute myAttribute = xmlDoc.CreateAttribute("type");
                    myAttribute.Value = rvk.ToString();
                    myNode.Attributes.Append(myAttribute);

                    myAttribute = xmlDoc.CreateAttribute("val");
                    // ToString gives the readable value for strings and numbers. For array kinds
                    // such as Binary or MultiString it gives only the array type name.
                    myAttribute.Value = val.ToString();
                    myNode.Attributes.Append(myAttribute);
                    parentNode.AppendChild(myNode);
                }


                foreach (string ss in sourceKey.GetSubKeyNames())
                {
                    RegistryKey rkss = sourceKey.OpenSubKey(ss);
                    // Key.Name is the full path from the hive. Splitting on backslashes and taking
                    // the last piece leaves only the subkey's own name, for example "Options" from
                    // "HKEY_USERS\...\Elribex\Options".
                    string[] rkssName=rkss.Name.Split('\\');
                    XmlNode newParent = xmlDoc.CreateElement(rkssName[rkssName.GetLength(0) - 1]);

                    parentNode.AppendChild(newParent);

                    RecurseSaveKeyTofile(rkss, ref xmlDoc, ref newParent);
                    // The recursive call catches its own exceptions, so this Close is reached even
                    // when a deeper subkey fails partway.
                    rkss.Close();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                WriteTraceLog(ex.Message);
            }
            catch (System.Exception ex)
            {
                WriteTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// toKey acts only as a precondition. The writes go through RegUtils to the current user's
        /// Elribex key and its direct subkeys.
        /// </summary>
        private void RetrieveConcurrentUserData(RegistryKey toKey)
        {
            if (toKey == null)
            {
                WriteTraceLog("RetrieveConcurrentUserData: toKey is null");
                return;
            }
            if(!System.IO.File.Exists(UtilsDir + @"\Elribex.xml"))
            {
                WriteTraceLog("RetrieveConcurrentUserData: Elribex.xml does not exist");
                return;
            }

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(UtilsDir + @"\Elribex.xml");

            XmlNode topNode = xmlDoc.SelectSingleNode("ConcurrentUserValues");

            // Only two levels are restored. Elements with attributes are values of the Elribex
            // key, and elements without attributes are subkeys whose child elements are values.
            // Deeper nesting is ignored.
            foreach (XmlNode xn in topNode.ChildNodes)
            {
                XmlAttributeCollection nodeAttCol = xn.Attributes;
                if (nodeAttCol.Count > 0)
                {
                    XmlAttribute xn_t = nodeAttCol["type"];
                    XmlAttribute xn_v = nodeAttCol["val"];
                    string xn_name = xn.Name;

                    // Only the DWord and String types are written back. Any other type name in the
                    // file is skipped.
                    if (xn_t.Value.Equals("DWord"))
                    {
                        // The val text is parsed as a 32-bit integer, so val="1" is written as
                        // DWORD 1.
                        RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex", xn_name, Convert.ToInt32(xn_v.Value));                      
                    }
                    else if (xn_t.Value.Equals("String"))
                    {
                        RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex", xn_name, xn_v.Value);                      
                    }
                }
                else
                {
                    // A child without attributes is a subkey. An element named Options with a
                    // child Units type="DWord" val="2" writes value Units = 2 under
                    // Elribex\Options.
                    string xnName = xn.Name;
                    foreach (XmlNode xnn in xn.ChildNodes)
                    {
                        XmlAttributeCollection nodeAttColn = xnn.Attributes;
                        if (nodeAttColn.Count > 0)
                        {
                            XmlAttribute xn_tn = nodeAttColn["type"];
                            XmlAttribute xn_vn = nodeAttColn["val"];
                            string xn_name = xnn.Name;

                            if (xn_tn.Value.Equals("DWord"))
                            {
                                RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex\" + xnName, xn_name, Convert.ToInt32(xn_vn.Value));                              
                            }
                            else if (xn_tn.Value.Equals("String"))
                            {
                                RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex\" + xnName, xn_name, xn_vn.Value);                              
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Prompts for a selection and keeps only block references whose names end in _2d or _3d,
        /// in any case. For each one, it writes the name, handle and eight known attribute tags to
        /// an XML file. Returns that file's full path, or an empty string when the prompt is
        /// cancelled or nothing matches.
        /// </summary>
        public string SelectEntities(string prompt, string filename)
        {
            bool itemsWritten = false;
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode symbols = xmlDoc.CreateElement("FSLSymbols");
            xmlDoc.AppendChild(symbols);

            //open the dwg for transaction
            using (DocumentLock l = doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                PromptSelectionOptions opts = new PromptSelectionOptions();
                opts.MessageForAdding = prompt;
                // AllowDuplicates false stops the same object from being added twice when the user
                // picks it again.
                opts.AllowDuplicates = false;

                PromptSelectionResult res = doc.Editor.GetSelection(opts);
                if (res.Status == PromptStatus.OK)
                {
                    //Get selection
                    SelectionSet selSet = res.Value;

                    //Iterate through the selection, get the attributes from the blocks, and 
                    //write them to an xml file
                    foreach (SelectedObject sel in selSet)
                    {

                        if (!(sel == null))
                        {
                            BlockReference blockRes = tr.GetObject(sel.ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as BlockReference;
                            if (!(blockRes == null))
                            {
                                string blockName = blockRes.Name;
                                int underscoreIdx = blockName.LastIndexOf('_');
                                // The suffix is the block name from its last underscore onward,
                                // so "DESK_2D" gives "_2D". A name with no underscore is kept
                                // whole and then goes through the parenthesis check below.
                                string symbolSuffix = underscoreIdx >= 0 ? blockName.Substring(underscoreIdx) : blockName;
                                if (!(symbolSuffix.ToLower().Equals("_2d") || symbolSuffix.ToLower().Equals("_3d")))
                                {
                                    // The text from the last opening parenthesis on is cut away, so
                                    // "DESK_2D(1)" becomes "DESK_2D" and its last three characters
                                    // can be checked for _2d or _3d.
                                    int openParenIdx = blockName.LastIndexOf('(');

                                    // A parenthesis at position 0 or 1 is not cut. Only the text
                                    // before a later "(" is kept, and that shortened name is what
                                    // goes into the n attribute.
                                    if (openParenIdx > 1)
                                    {
                                        blockName = blockName.Substring(0, openParenIdx);
                                    }

                                    // Names shorter than three characters are kept whole and
                                    // cannot equal _2d or _3d, so they are not written.
                                    symbolSuffix = blockName.Length >= 3 ? blockName.Substring(blockName.Length - 3) : blockName;
                                }

                                if (symbolSuffix.ToLower().Equals("_2d") || symbolSuffix.ToLower().Equals("_3d"))
                                {

                                    // Set only when a block passes the suffix test. It alone
                                    // decides whether a file is saved.
                                    itemsWritten = true;

                                    XmlNode symbol = xmlDoc.CreateElement("Symbol");
                                    symbols.AppendChild(symbol);
                                    XmlAttribute name = xmlDoc.CreateAttribute("n");

                                    name.Value = blockName;
                                    symbol.Attributes.Append(name);

                                    XmlNode id = xmlDoc.CreateElement("ID");
                                    // The handle's text form identifies the block reference in the
                                    // drawing.
                                    id.InnerText = blockRes.Handle.ToString();
                                    symbol.AppendChild(id);

                                    // All eight tag elements are created up front, so every Symbol
                                    // has each of them even when the block has no such attribute.
                                    // The missing ones stay empty.
                                    XmlNode reftag = xmlDoc.CreateElement("REFTAG");
                                    symbol.AppendChild(reftag);

                                    XmlNode style = xmlDoc.CreateElement("STYLE");
                                    symbol.AppendChild(style);

                                    XmlNode sq = xmlDoc.CreateElement("SQ");
                                    symbol.AppendChild(sq);

                                    XmlNode desc1 = xmlDoc.CreateElement("DESC1");
                                    symbol.AppendChild(desc1);

                                    XmlNode desc2 = xmlDoc.CreateElement("DESC2");
                                    symbol.AppendChild(desc2);

                                    XmlNode catlg = xmlDoc.CreateElement("CATLG");
                                    symbol.AppendChild(catlg);

                                    XmlNode tag1 = xmlDoc.CreateElement("TAG1");
                                    symbol.AppendChild(tag1);

                                    XmlNode tag2 = xmlDoc.CreateElement("TAG2");
                                    symbol.AppendChild(tag2);

                                    foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId attId in blockRes.AttributeCollection)
                                    {
                                        AttributeReference attRef = (AttributeReference)tr.GetObject(attId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                                        // CDATA keeps attribute text containing characters such as
                                        // < or & as it is in the XML.
                                        XmlCDataSection cData = xmlDoc.CreateCDataSection(attRef.TextString);
                                        // Tags are compared in upper case. An attribute with any
                                        // other tag is read but not written.
                                        if (attRef.Tag.ToUpper().Equals("REFTAG"))
                                        {
                                            reftag.AppendChild(cData);
                                        }
                                        else if (attRef.Tag.ToUpper().Equals("STYLE"))
                                        {
                                            style.AppendChild(cData);
                                        }
                                        else if (attRef.Tag.ToUpper().Equals("SQ"))
                                        {
                                            sq.AppendChild(cData);
                                        }
                                        else if (attRef.Tag.ToUpper().Equals("DESC1"))
                                        {
                                            desc1.AppendChild(cData);
                                        }
                                        else if (attRef.Tag.ToUpper().Equals("DESC2"))
                                        {
                                            desc2.AppendChild(cData);
                                        }
                                        else if (attRef.Tag.ToUpper().Equals("CATLG"))
                                        {
                                            catlg.AppendChild(cData);
                                        }
                                        else if (attRef.Tag.ToUpper().Equals("TAG1"))
                                        {
                                            tag1.AppendChild(cData);
                                        }
                                        else if (attRef.Tag.ToUpper().Equals("TAG2"))
                                        {
                                            tag2.AppendChild(cData);
                                        }

                                        attRef.Dispose();
                                    }

                                }

                            }

                        }

                    }
                  
                }
               
            }

            if (itemsWritten)
            {
                // Saving to an existing name replaces that file.
                xmlDoc.Save(WorkingDir + @"\" + filename);
                return WorkingDir + @"\" + filename;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Keys are the attribute tags in upper case, plus seven placement keys. Position, rotation
        /// and scale are stored as text in the current culture, and ConvertSymbol parses them back
        /// with the same culture. Rotation stays in radians. Duplicate tags, or a tag equal to one
        /// of the placement keys, make Add throw.
        /// </summary>
        public Dictionary<string, string> GetAttributeData(BlockReference acBlockRef)
        {
            //Get Attribute Collection
            Dictionary<string, string> attrMap = new Dictionary<string, string>();
            AttributeCollection attCol = acBlockRef.AttributeCollection;

            foreach (ObjectId objId in attCol)
            {
                // ObjectId.GetObject works through the top transaction, so the caller must already
                // have one open. The final true lets the attribute open even on a locked layer.
                AttributeReference attRef = (AttributeReference)objId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite, false, true);
                attrMap.Add(attRef.Tag.ToUpper(), attRef.TextString);
            }

            attrMap.Add("XPOSITION", acBlockRef.Position.X.ToString());
            attrMap.Add("YPOSITION", acBlockRef.Position.Y.ToString());
            attrMap.Add("ZPOSITION", acBlockRef.Position.Z.ToString());
            attrMap.Add("ROTATION", acBlockRef.Rotation.ToString());
            attrMap.Add("XSCALE", acBlockRef.ScaleFactors.X.ToString());
            attrMap.Add("YSCALE", acBlockRef.ScaleFactors.Y.ToString());
            attrMap.Add("ZSCALE", acBlockRef.ScaleFactors.Z.ToString());

            return attrMap;


        }

        /// <summary>
        /// Looks for SYMBOL_DIM.dwg in WorkingDir. For example, symbol "desk" with dimension "2d"
        /// gives DESK_2D.dwg. An existing file returns true at once. Otherwise the file comes from
        /// a zip archive, or from the symbols-on-demand source when SymbolOnDemand is set. It
        /// returns true only if the file then exists. attrMap must contain a CATLG key, or the
        /// lookup throws.
        /// </summary>
        public bool GetNewSymbol(ref string dimension, ref string workingDir, Dictionary<string, string> attrMap, string symbol, ELRIBEXConfig config)
        {
            string dataDir = DataDir + "Symbols";
            string catlg = attrMap["CATLG"];

            string symbolPath = WorkingDir;
            string symbolFilename = symbol.ToUpper() + "_" + dimension.ToUpper() + ".dwg";

            string symbolAndPath = symbolPath + @"\" + symbolFilename;
            if (!File.Exists(symbolAndPath))
            {
                if (!SymbolOnDemand)
                {
                    ZipFileLocator zipFileLocator = new ZipFileLocator(symbol, dimension, config.ConnectStr, dataDir, ref config);
                    String zipFileName = zipFileLocator.ZipFile;
                    // The entry is looked up as the symbol name plus ".dwg" in the case given. It
                    // is extracted into WorkingDir under the upper-case file name built above.
                    ELRIBEXZip symbolZip = new ELRIBEXZip(config);
                    // If GetSymbol returns false, it has shown its own error and false is returned
                    // without an alert.
                    if (symbolZip.GetSymbol(zipFileName, symbol + ".dwg", symbolPath, symbolFilename))
                    {
                        // A true result from GetSymbol is checked again against the disk, so a
                        // missing extracted file still gives an alert and false.
                        if (File.Exists(symbolAndPath))
                        {
                            return true;
                        }
                        else
                        {
                            Application.ShowAlertDialog(string.Format("Unable to extract {0} from zipfile\nContact support@vendor.example for an updated symbol file.", symbol));
                            return false;
                        }
                    }
                    return false;
                }
                else
                {
                    string file = "";
                    mainForm frm = new mainForm(true,ref config);

                    try
                    {
                        // Only "2D", in any case, selects the 2d folder. Any other dimension uses
                        // the 3d folder.
                        if (dimension.ToUpper().Equals("2D"))
                        {
                            // The base folder or URL is joined without adding a separator, so it
                            // must already end with one. For example, a local folder "D:\Sym\"
                            // gives "D:\Sym\2d\DESK.dwg".
                            if (!config.SODLocalFolder.Equals(""))
                            {
                                file = string.Format(@"{0}2d\{1}.dwg", config.SODLocalFolder, symbol);
                            }
                            else
                            {
                                file = string.Format(@"{0}2d/{1}.dwg", config.CloudFrontSymbolsOnDemandUrl, symbol);
                            }
                        }
                        else
                        {
                            if (!config.SODLocalFolder.Equals(""))
                            {
                                file = string.Format(@"{0}3d\{1}.dwg", config.SODLocalFolder, symbol);
                            }
                            else
                            {
                                file = string.Format(@"{0}3d/{1}.dwg", config.CloudFrontSymbolsOnDemandUrl, symbol);
                            }
                        }

                        // Only AutoCAD runtime exceptions are caught here. Any other exception
                        // leaves the method. Success is judged solely by the file check that
                        // follows.
                        frm.GetSymbolOnDemand(file, symbolAndPath);

                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception)
                    {

                    }


                    if (File.Exists(symbolAndPath))
                    {
                        return true;
                    }
                    else
                    {
                        Application.ShowAlertDialog(string.Format("Unable to locate {0}.\nContact support@vendor.example for assistance.",file));
                        return false;
                    }
                }
            }

            return true;

        }

        /// <summary>
        /// Saves eight system variables and sets values for the insert. It inserts the block from
        /// the map's position, X and Y scale and rotation, then restores every saved value. ATTREQ
        /// 0 keeps the insert from prompting for attribute values, which UpdateAttributes fills in
        /// afterwards. The three INSUNITS settings of 0 stop unit scaling. OSMODE 0 stops running
        /// snaps from moving the typed point. The method returns true in every case that does not
        /// throw.
        /// </summary>
        public bool ConvertSymbol(string symbol, Dictionary<string, string> attrMap)
        {
            //Save system variables
            int attReqSVar = Convert.ToInt32(Application.GetSystemVariable("ATTREQ"));
            int insUnitsSVar = Convert.ToInt32(Application.GetSystemVariable("INSUNITS"));
            int insUnitDefSourceSVar = Convert.ToInt32(Application.GetSystemVariable("INSUNITSDEFSOURCE"));
            int insUnitsDefTargetSVar = Convert.ToInt32(Application.GetSystemVariable("INSUNITSDEFTARGET"));
            int osmodeSVar = Convert.ToInt32(Application.GetSystemVariable("OSMODE"));
            double elevationSVar = Convert.ToDouble(Application.GetSystemVariable("ELEVATION"));
            int osnapzSVar = Convert.ToInt32(Application.GetSystemVariable("OSNAPZ"));
            int osmode3DSVar = Convert.ToInt32(Application.GetSystemVariable("3DOSMODE"));

            //Set to Autocad system variables as required for placing the symbols
            Application.SetSystemVariable("ATTREQ", 0);
            Application.SetSystemVariable("INSUNITS", 0);
            Application.SetSystemVariable("INSUNITSDEFSOURCE", 0);
            Application.SetSystemVariable("INSUNITSDEFTARGET", 0);
            Application.SetSystemVariable("OSMODE", 0);
            Application.SetSystemVariable("ELEVATION", 0);
            Application.SetSystemVariable("OSNAPZ", 1);
            Application.SetSystemVariable("3DOSMODE", 1);

            //_insert as per AutoCAD command instruction, which reads a decimal point whatever the culture
            string position = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", Convert.ToDouble(attrMap["XPOSITION"]), Convert.ToDouble(attrMap["YPOSITION"]), Convert.ToDouble(attrMap["ZPOSITION"]));

            // ZSCALE from the map is not passed. Only X and Y scale are given to _insert.
            double xScale = Convert.ToDouble(attrMap["XSCALE"]);
            double yScale = Convert.ToDouble(attrMap["YSCALE"]);

            // The rotation is stored in radians and passed to the command in degrees.
            double rotation = GetRotation(attrMap);

            CaddZone.ApplicationServices.CommandLine.Command("_insert", symbol, position, xScale, yScale, rotation);

            //Restore original AutoCAD system variables
            Application.SetSystemVariable("ATTREQ", attReqSVar);
            Application.SetSystemVariable("INSUNITS", insUnitsSVar);
            Application.SetSystemVariable("INSUNITSDEFSOURCE", insUnitDefSourceSVar);
            Application.SetSystemVariable("INSUNITSDEFTARGET", insUnitsDefTargetSVar);
            Application.SetSystemVariable("OSMODE", osmodeSVar);
            Application.SetSystemVariable("ELEVATION", elevationSVar);
            Application.SetSystemVariable("OSNAPZ", osnapzSVar);
            Application.SetSystemVariable("3DOSMODE", osmode3DSVar);      
            

            return true;


        }

        /// <summary>
        /// Multiplies by 180 / π. For example, a stored "1.5707963" gives about 90.
        /// </summary>
        private double GetRotation(Dictionary<string, string> attrMap)
        {
            string rads = attrMap["ROTATION"];
            double degs = (Convert.ToDouble(rads)) * (180 / Math.PI);
            return degs;
        }

        /// <summary>
        /// The same conversion for a radian value already parsed, so π gives 180.
        /// </summary>
        private double GetRotation(double radians)
        {

            double degs = (radians) * (180 / Math.PI);
            return degs;
        }

        /// <summary>
        /// Writes the map's values into the eight known attribute tags of the last created block
        /// reference, then commits. Other tags keep their text. For every known tag the block has,
        /// the map must hold that key, or the indexer throws and nothing is committed.
        /// </summary>
        public void UpdateAttributes(Dictionary<string, string> attrMap)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Editor ed = doc.Editor;


            //open the dwg for transaction
            using (DocumentLock l = doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // SelectLast picks the most recently created object. This must run right after
                // ConvertSymbol, or another entity would be updated. An empty drawing gives
                // nothing to update.
                PromptSelectionResult res = ed.SelectLast();
                if (res.Status != PromptStatus.OK)
                {
                    // Returning inside the using disposes the transaction without a Commit, so
                    // nothing changes.
                    return;
                }

                //Only update attributes on the block just placed. Do not try to update 
                //other attributes on SLBs, because that would include all the symbols just placed
                //since this is the last time the command to place it was called.
                SelectionSet selSet = res.Value;
                foreach (SelectedObject sel in selSet)
                {
                    if (!(sel == null))
                    {
                        // If the last object is not a block reference, this is null and it is
                        // skipped.
                        BlockReference blockRes = tr.GetObject(sel.ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as BlockReference;
                        if (blockRes == null)
                        {
                            continue;
                        }

                        foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId attId in blockRes.AttributeCollection)
                        {
                            AttributeReference attRef = (AttributeReference)tr.GetObject(attId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
                            if (attRef.Tag.ToUpper().Equals("REFTAG"))
                            {
                                attRef.TextString = attrMap["REFTAG"];
                            }
                            else if (attRef.Tag.ToUpper().Equals("STYLE"))
                            {
                                attRef.TextString = attrMap["STYLE"];
                            }
                            else if (attRef.Tag.ToUpper().Equals("SQ"))
                            {
                                attRef.TextString = attrMap["SQ"];
                            }
                            else if (attRef.Tag.ToUpper().Equals("DESC1"))
                            {
                                attRef.TextString = attrMap["DESC1"];
                            }
                            else if (attRef.Tag.ToUpper().Equals("DESC2"))
                            {
                                attRef.TextString = attrMap["DESC2"];
                            }
                            else if (attRef.Tag.ToUpper().Equals("CATLG"))
                            {
                                attRef.TextString = attrMap["CATLG"];
                            }
                            else if (attRef.Tag.ToUpper().Equals("TAG1"))
                            {
                                attRef.TextString = attrMap["TAG1"];
                            }
                            else if (attRef.Tag.ToUpper().Equals("TAG2"))
                            {
                                attRef.TextString = attrMap["TAG2"];
                            }

                            // Logs every attribute, including ones whose text was left as it was.
                            WriteTraceLog(string.Format("Attribute: {0}:{1} ", attRef.Tag.ToUpper(), attRef.TextString));
                            attRef.Dispose();
                        }

                    }

                }
                // Without this Commit, disposing the transaction would discard the attribute
                // edits.
                tr.Commit();
            }

        }

        /// <summary>
        /// Each call builds a new ELRIBEXInterface and loads its data before the check, so no state
        /// carries over between calls.
        /// </summary>
        public void CheckForUpdates()
        {
            ELRIBEXInterface elribexInterface = new ELRIBEXInterface();          

            elribexInterface.LoadData(false);
            elribexInterface.CheckForUpdates();

        }

        public void CheckFirstRun()
        {
            ELRIBEXInterface elribexInterface = new ELRIBEXInterface();

            elribexInterface.LoadData(false);
            elribexInterface.CheckForFirstRun();


        }

        /// <summary>
        /// Clears the list, then adds the name of each locked layer while unlocking it. Pass the
        /// same list to ReLockLayers to restore the locks. The document lock is released only after
        /// the transaction ends.
        /// </summary>
        public void UnlockLockedLayers(ref List<string> lockedLayers)
        {
            lockedLayers.Clear();
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;

            //open the dwg for transaction
            DocumentLock l = doc.LockDocument();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                // The two true arguments let erased records and records on locked layers open.
                // Write mode is needed because IsLocked is changed below.
                LayerTable lt = tr.GetObject(db.LayerTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite
                        , true, true) as LayerTable;

                foreach (ObjectId lyrId in lt)
                {
                    LayerTableRecord lyr = tr.GetObject(lyrId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite
                        , true, true) as LayerTableRecord;
                    if (lyr.IsLocked == true)
                    {
                        WriteTraceLog(string.Format("Unlocking {0}", lyr.Name));
                        lockedLayers.Add(lyr.Name);
                        lyr.IsLocked = false;
                    }
                }
                tr.Commit();
            }
            l.Dispose();

        }

        /// <summary>
        /// Relocks layers whose names are in the list, matched exactly and case-sensitively. A
        /// layer renamed between the two calls, for example by ConvertLayersForDOD, is not found
        /// and stays unlocked.
        /// </summary>
        public void ReLockLayers(ref List<string> lockedLayers)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Editor ed = doc.Editor;

            //open the dwg for transaction
            DocumentLock l = doc.LockDocument();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                LayerTable lt = tr.GetObject(db.LayerTableId,Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite
                        , true, true) as LayerTable;

                foreach (ObjectId lyrId in lt)
                {
                    LayerTableRecord lyr = tr.GetObject(lyrId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite
                        , true, true) as LayerTableRecord;
                    if (lockedLayers.Contains(lyr.Name))
                    {
                        WriteTraceLog(string.Format("Locking {0}", lyr.Name));
                        lyr.IsLocked = true;
                    }
                }
                tr.Commit();
            }
            l.Dispose();
        }

        /// <summary>
        /// Mirrors UnlockLockedLayers for the frozen state. It clears the list, records each frozen
        /// layer name and thaws the layer, so that ReFreezeLayers can freeze the same names again.
        /// </summary>
        public void UnFreezeFrozenLayers(ref List<string> frozenLayers)
        {
            frozenLayers.Clear();
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Editor ed = doc.Editor;

            //open the dwg for transaction
            DocumentLock l = doc.LockDocument();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                LayerTable lt = tr.GetObject(db.LayerTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite
                        , true, true) as LayerTable;

                foreach (ObjectId lyrId in lt)
                {
                    LayerTableRecord lyr = tr.GetObject(lyrId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite
                        , true, true) as LayerTableRecord;
                    if (lyr.IsFrozen == true)
                    {
                        WriteTraceLog(string.Format("Thawing {0}", lyr.Name));
                        frozenLayers.Add(lyr.Name);
                        lyr.IsFrozen = false;
                    }
                }
                tr.Commit();
            }
            l.Dispose();

        }

        /// <summary>
        /// Freezes each layer whose name is in the list, using the same exact name match as
        /// ReLockLayers.
        /// </summary>
        public void ReFreezeLayers(ref List<string> frozenLayers)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Editor ed = doc.Editor;

            //open the dwg for transaction
            DocumentLock l = doc.LockDocument();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                LayerTable lt = tr.GetObject(db.LayerTableId,Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite
                        , true, true) as LayerTable;

                foreach (ObjectId lyrId in lt)
                {
                    LayerTableRecord lyr = tr.GetObject(lyrId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite
                        , true, true) as LayerTableRecord;
                    if (frozenLayers.Contains(lyr.Name))
                    {
                        WriteTraceLog(string.Format("Freezing {0}", lyr.Name));
                        lyr.IsFrozen = true;
                    }
                }
                tr.Commit();
            }
            l.Dispose();
        }

        /// <summary>
        /// Searches the given database, not necessarily the active one, in its own transaction.
        /// blockId keeps its incoming value when no record matches.
        /// </summary>
        public bool IsBlockAlreadyDefined(Autodesk.AutoCAD.DatabaseServices.Database acCurDb, string symbolName, ref ObjectId blockId)
        {
            //Look in database for the symbol name
            WriteTraceLog("Entered IsBlockAlreadyDefined");
            bool blockExists = false;
            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl = trans.GetObject(acCurDb.BlockTableId,
                                                             Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead,
                                                             true, true) as BlockTable;

                foreach (ObjectId blkID in acBlkTbl)
                {

                    BlockTableRecord blkTblRcd =
                        trans.GetObject(blkID, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, true, true) as BlockTableRecord;
                    // The name match is exact and case-sensitive. The loop does not stop at the
                    // first match. The blockId parameter is set to the matching record.
                    if (blkTblRcd.Name.Equals(symbolName))
                    {
                        blockExists = true;
                        blockId = blkID;
                    }

                }
                trans.Commit();
            }
            WriteTraceLog("Exiting IsBlockAlreadyDefined");

            return blockExists;
        }

        /// <summary>
        /// The 1024-character buffer sets the starting capacity that acedGetEnv writes into. The
        /// native status is not checked here.
        /// </summary>
        public string GetEnvironment(string strEnvironmentName)
        {
            System.Text.StringBuilder strReturnValue = new System.Text.StringBuilder(1024);

            try
            {
                // acedGetEnv writes into the buffer passed to it, and the result is read from that
                // buffer.
                acedGetEnv(strEnvironmentName, strReturnValue);

                return strReturnValue.ToString();
            }
            catch (System.Exception e)
            {
                // Failure to reach the export comes back as text starting with "Error " instead of
                // an exception.
                return ("Error " + e.Message);
            }
        }

        public string SetEnvironment(string strEnvironmentName, string strNewValue)
        {

            try
            {
                int status = acedSetEnv(strEnvironmentName, strNewValue);
                // acedSetEnv answers RTNORM (5100) when the variable was set.
                return status == 5100 ? "OK" : "Error " + status;
            }
            catch (System.Exception e)
            {
                return ("Error " + e.Message);
            }
        }


        /// <summary>
        /// Needs an active document. Every rename is made in one transaction and takes effect only
        /// at the Commit. Locked layers keep their "A-" names.
        /// </summary>
        public void ConvertLayersForDOD()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;

            //open the dwg for transaction
            using (DocumentLock l = doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                LayerTable lt = tr.GetObject(db.LayerTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite
                        , true, true) as LayerTable;

                foreach (ObjectId lyrId in lt)
                {
                    LayerTableRecord lyr = tr.GetObject(lyrId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite
                        , true, true) as LayerTableRecord;

                    // Only unlocked layers whose names begin with "A-" are renamed, and only that
                    // prefix changes: "A-WALL-A-1" becomes "I-WALL-A-1". A clash with an existing
                    // name makes the commit fail.
                    if ((lyr.IsLocked == false) && (lyr.Name.Length > 1) && (lyr.Name.Substring(0,2).Equals("A-")))
                    {
                        WriteTraceLog(string.Format("Renaming {0}", lyr.Name));
                        lyr.Name = "I-" + lyr.Name.Substring(2);
                    }

                }
                tr.Commit();
            }

        }
    }
}
