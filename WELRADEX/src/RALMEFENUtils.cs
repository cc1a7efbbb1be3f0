/*
 * Keeps the add-in's partial CUI and ribbon tab loaded in AutoCAD, checks the .NET runtime against
 * acad.exe.config, and mirrors per-user registry settings for concurrent-user installs through an
 * XML snapshot. RunFSLCommand drives the startup path: it drops a stale partial CUI entry, loads
 * the menu if no entry is registered, then copies or restores the registry key. A second group
 * works on symbol blocks: SelectEntities exports selected block references to XML, GetNewSymbol
 * fetches a missing drawing file, ConvertSymbol inserts it with the old block's geometry, and
 * UpdateAttributes writes the attribute texts onto the newest object in the drawing. The layer
 * helpers unlock or thaw layers and record the names in a caller's list, so the matching Re* call
 * can put the state back.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections; // ArrayList etc.
using System.Diagnostics; // Process etc.
using System.Collections.Generic;
using System.Collections.Specialized; // StringCollection
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using acadApp = Autodesk.AutoCAD.ApplicationServices.Application; // (ObjectARX) ObjectDBX Managed wrapper
using Autodesk.AutoCAD.DatabaseServices;
using System.IO;
using Autodesk.AutoCAD.Customization;
using System.Xml;
using Microsoft.Win32;
using Autodesk.AutoCAD.Interop;
using ELRIBEX;

namespace WELRADEX
{
    /// <summary>
    /// Folders (CommonAppDataDir, UtilsDir, WorkingDir, DataDir), the user SID, the symbol mode and
    /// WriteTraceLog are inherited from Base. The class's own state is the registry names below and
    /// the last error text.
    /// </summary>
    class RALMEFENUtils : Base
    {
        // Native calls for Concurrent Users installations
        [System.Runtime.InteropServices.DllImport("acad.exe", EntryPoint = "acedGetEnv")]
        public static extern int acedGetEnv(string strEnvironmentName, System.Text.StringBuilder strReturnValue);
        /// <summary>
        /// Both entry points are bound by name in the host executable. When it does not export
        /// them, a call throws, and GetEnvironment and SetEnvironment turn that into a string
        /// starting with Error.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("acad.exe", EntryPoint = "acedSetEnv")]
        public static extern int acedSetEnv(string strEnvironmentName, string strNewValue);

        // Required Dot Net version checks
        private string m_Netfx10RegKeyName = @"Software\Microsoft\.NETFramework\Policy\v1.0";
        /// <summary>
        /// Used as a value name under the v1.0 policy key, not as a subkey. Any non-empty value
        /// there counts as version 1.0 being present.
        /// </summary>
        private string m_Netfx10RegKeyValue = "3705";
        private string m_Netfx11RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v1.1.4322";
        private string m_Netfx20RegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v2.0.50727";
        private string m_Netfx40ClientRegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v4";
        private string m_Netfx40FullRegKeyName = @"Software\Microsoft\NET Framework Setup\NDP\v4";
        private string m_Netfx11PlusRegValueName = "Install";
        /// <summary>
        /// Holds the message of the last caught menu-group lookup failure, from MenuIsLoaded or
        /// LoadToolBars. It is never cleared on success, so it can describe an earlier call.
        /// </summary>
        private string m_LastError = "";

        public string LastError
        {
            get { return m_LastError; }
        }

        public RALMEFENUtils()
        {
        }

        /// <summary>
        /// Order matters here. A stale entry removed first is then seen as not loaded, so LoadMenu
        /// reloads the partial CUI from disk. The registry copy runs last, after LoadMenu has
        /// written its UserUnloadedMenu flag.
        /// </summary>
        public void RunFSLCommand()
        {
            RemoveFSLPartialCUI();
            LoadMenu(IsFSLCUILoaded());
            CheckForConcurrentUserInstallation();
        }

        /// <summary>
        /// Removes our partial cui from the main cui when its file no longer exists
        /// </summary>
        public bool RemoveFSLPartialCUI()
        {
            // MENUNAME holds the main customization file path without its extension, so .cuix is
            // appended: a MENUNAME of C:\cfg\acad gives C:\cfg\acad.cuix.
            string mainCuiFile = (string)acadApp.GetSystemVariable("MENUNAME") + ".cuix";
            CustomizationSection cs = new CustomizationSection(mainCuiFile);
            // Only the first entry whose path contains the marker text decides the result. If its
            // file is gone, the entry is removed and the section saved; if the file exists, the
            // method stops with false. Entries without the marker are skipped.
            foreach (string cuiFile in cs.PartialCuiFiles)
            {
                if (!File.Exists(cuiFile) && cuiFile.ToLower().Contains("elribex"))
                {
                    cs.PartialCuiFiles.Remove(cuiFile);
                    cs.Save();
                    // Returning right after Remove keeps the foreach from moving on over the
                    // collection it has just changed.
                    return true;
                }
                if (File.Exists(cuiFile) && cuiFile.ToLower().Contains("elribex"))
                    return false;
            }
            return false;
        }

        public bool IsFSLCUILoaded()
        {
            // Reads the same main file as RemoveFSLPartialCUI. The match is a case-insensitive
            // substring test on the full path, so whether the file still exists is not checked.
            string mainCuiFile = (string)acadApp.GetSystemVariable("MENUNAME") + ".cuix";
            CustomizationSection cs = new CustomizationSection(mainCuiFile);
            foreach (string cuiFile in cs.PartialCuiFiles)
            {
                if (cuiFile.ToLower().Contains("elribex"))
                    return true;
            }
            return false;
        }

        public void LoadMenu(bool pPartialCUILoaded)
        {
            // The folder depends on the running release: version 18.1 resolves to a folder named
            // R18_1 under the common application data folder.
            string cuiPath = CommonAppDataDir + string.Format(@"\FenvalorFSL\Acad\R{0}_{1}\elribex.cuix", acadApp.Version.Major, acadApp.Version.Minor);
            // FILEDIA 0 makes _cuiload take the file name from the command line instead of opening
            // a file dialog. Afterwards it is set to 1, not to the value it had before.
            acadApp.SetSystemVariable("FILEDIA", 0);
            // Loads only when no marker entry is registered. The path is wrapped in quotes so a
            // folder containing spaces reaches the command as one argument.
            if (!pPartialCUILoaded)
                CaddZone.ApplicationServices.CommandLine.Command("_cuiload", "\"" + cuiPath + "\"");
            // Issued on every call, so the ribbon is shown even when the CUI was already loaded.
            CaddZone.ApplicationServices.CommandLine.Command("Ribbon");
            // Clears the flag that UnLoadMenu sets to True, recording that the menu is wanted
            // again.
            RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex", "UserUnloadedMenu", "False");
            // Reset the current workspace so the ribbon gets refreshed
            object wsCurrent = acadApp.GetSystemVariable("WSCURRENT");
            acadApp.SetSystemVariable("WSCURRENT", wsCurrent);
            acadApp.SetSystemVariable("FILEDIA", 1);
            // Activate our ribbon tab
            Autodesk.Windows.RibbonControl ribbon = Autodesk.Windows.ComponentManager.Ribbon;
            Autodesk.Windows.RibbonTabCollection tabs = ribbon.Tabs;
            // The title test is case-insensitive and does not stop at the first hit, so every tab
            // with that title is made active in turn.
            for (int i = 0; i < tabs.Count; i++)
            {
                Autodesk.Windows.RibbonTab tab = tabs[i];
                if (tab.Title.ToLower().Equals("fenvalor fsl"))
                    tab.IsActive = true;
            }
        }

        /// <summary>
        /// Counterpart of LoadMenu. It unloads the group by name and records UserUnloadedMenu as
        /// True; FILEDIA ends at 1 whatever it was before.
        /// </summary>
        public void UnLoadMenu()
        {
            acadApp.SetSystemVariable("FILEDIA", 0);
            CaddZone.ApplicationServices.CommandLine.Command("_cuiunload", "elribex");
            RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex", "UserUnloadedMenu", "True");
            acadApp.SetSystemVariable("FILEDIA", 1);
        }

        /// <summary>
        /// Asks the COM menu-group collection for the group. Item throws when the group is absent;
        /// that is turned into false, and the message is kept in LastError.
        /// </summary>
        private bool MenuIsLoaded()
        {
            string menuGroupName = "elribex";
            AcadApplication acApp = (AcadApplication)acadApp.AcadApplication;
            try
            {
                acApp.MenuGroups.Item(menuGroupName);
                return true;
            }
            catch (Exception ex)
            {
                m_LastError = ex.Message;
                return false;
            }
        }

        private void LoadMenuAndToolbar(string menuPath)
        {
            // WSCURRENT is read before loading and written back afterwards, resetting the
            // workspace to the same name, as LoadMenu does to refresh the interface.
            object wsCurrent = acadApp.GetSystemVariable("WSCURRENT");
            LoadCui(menuPath);
            LoadToolBars(menuPath);
            acadApp.SetSystemVariable("WSCURRENT", wsCurrent);
        }

        private void LoadToolBars(string aCuiFile)
        {
            AcadApplication acApp = (AcadApplication)acadApp.AcadApplication;
            AcadMenuGroup menuGroup;
            try
            {
                // The group name is the file name without folder or extension: C:\menus\tools.cuix
                // looks up the group tools.
                menuGroup = acApp.MenuGroups.Item(System.IO.Path.GetFileNameWithoutExtension(aCuiFile));
            }
            catch (Exception ex)
            {
                // Menu group is not loaded yet, load it now
                m_LastError = ex.Message;
                // If the group is still missing after Load, the second Item call throws and the
                // exception leaves this method.
                acApp.MenuGroups.Load(aCuiFile, System.Type.Missing);
                menuGroup = acApp.MenuGroups.Item(System.IO.Path.GetFileNameWithoutExtension(aCuiFile));
            }
            // Makes every toolbar in the group visible, including ones the user had hidden.
            for (int i = 0; i < menuGroup.Toolbars.Count; i++)
            {
                menuGroup.Toolbars.Item(i).Visible = true;
            }
        }

        private void LoadCui(string aCuiFile)
        {
            // Unlike LoadMenu, this helper and the three below save FILEDIA and restore its
            // earlier value after the command, so a user's dialog setting survives.
            int filediaSave = Convert.ToInt32(acadApp.GetSystemVariable("FILEDIA"));
            acadApp.SetSystemVariable("FILEDIA", 0);
            // The file name is passed without quotes, unlike the path in LoadMenu(bool).
            CaddZone.ApplicationServices.CommandLine.Command("_CUILOAD", aCuiFile);
            acadApp.SetSystemVariable("FILEDIA", filediaSave);
        }

        private void RemoveCui(string aCuiFile)
        {
            int filediaSave = Convert.ToInt32(acadApp.GetSystemVariable("FILEDIA"));
            acadApp.SetSystemVariable("FILEDIA", 0);
            CaddZone.ApplicationServices.CommandLine.Command("_CUIUNLOAD", aCuiFile);
            acadApp.SetSystemVariable("FILEDIA", filediaSave);
        }

        private void LoadMenu(string aMenuFile)
        {
            int filediaSave = Convert.ToInt32(acadApp.GetSystemVariable("FILEDIA"));
            acadApp.SetSystemVariable("FILEDIA", 0);
            CaddZone.ApplicationServices.CommandLine.Command("_MENULOAD", aMenuFile);
            acadApp.SetSystemVariable("FILEDIA", filediaSave);
        }

        private void RemoveMenu(string aMenuFile)
        {
            int filediaSave = Convert.ToInt32(acadApp.GetSystemVariable("FILEDIA"));
            acadApp.SetSystemVariable("FILEDIA", 0);
            CaddZone.ApplicationServices.CommandLine.Command("_MENUUNLOAD", aMenuFile);
            acadApp.SetSystemVariable("FILEDIA", filediaSave);
        }

        /// <summary>
        /// Checks that AutoCAD runs on the .NET framework version we were installed to
        /// </summary>
        private bool CheckFordotNETFramework()
        {
            bool netfx10Installed = IsNetfx10Installed();
            bool netfx11Installed = IsNetfx11Installed();
            bool netfx20Installed = IsNetfx20Installed();
            string installedVersion = "";
            // Only presence is tested, and the newest version found wins, so 2.0 beats 1.1 and 1.1
            // beats 1.0. installedVersion stays empty when none is found.
            if (netfx20Installed)
                installedVersion = "2.0.50727";
            else if (netfx11Installed)
                installedVersion = "1.1.4322";
            else if (netfx10Installed)
                installedVersion = "1.0.3705";

            // FrameWorkVersionAtInstall is compared as a plain string, either with the config's
            // runtime version or with installedVersion.
            string versionAtInstall = FrameWorkVersionAtInstall;
            string configFile = "";
            // Only releases 17.0 and 18.0 select a folder. Any other release, such as 18.1 giving
            // R18.1, leaves configFile as just \acad.exe.config.
            string acadRelease = "R" + acadApp.Version.Major.ToString() + "." + acadApp.Version.Minor.ToString();
            if (acadRelease.Equals("R17.0"))
                configFile = R17Path;
            else if (acadRelease.Equals("R18.0"))
                configFile = R18Path;
            configFile += @"\acad.exe.config";

            if (File.Exists(configFile))
            {
                XmlDocument configDoc = new XmlDocument();
                // A null resolver stops the loader from fetching external DTDs or entities that
                // the file refers to.
                configDoc.XmlResolver = null;
                configDoc.Load(configFile);
                // The XPath steps are relative, so only a root element named configuration with a
                // direct startup child is examined.
                XmlNode configNode = configDoc.SelectSingleNode("configuration");
                if (configNode != null)
                {
                    XmlNode startupNode = configNode.SelectSingleNode("startup");
                    if (startupNode != null)
                    {
                        // Only the first supportedRuntime element is checked. When startup exists
                        // but has no such element, or the element lacks a version attribute, the
                        // check passes.
                        XmlNode runtimeNode = startupNode.SelectSingleNode("supportedRuntime");
                        if (runtimeNode != null)
                        {
                            XmlAttribute versionAttr = runtimeNode.Attributes["version"];
                            if (versionAttr != null)
                            {
                                // Drops the first character of the attribute: v2.0.50727 becomes
                                // 2.0.50727, the same form as installedVersion.
                                string configVersion = versionAttr.Value.Substring(1);
                                if (!versionAtInstall.Equals(configVersion))
                                {
                                    acadApp.ShowAlertDialog("The Fenvalor FSL application was installed to a different version of the .NET framework than AutoCAD is currently configured to use.\n" +
                                        "You may need to modify the acad.exe.config file for the Fenvalor FSL application to work properly.\n" +
                                        "Please contact support@vendor.example for assistance");
                                    return false;
                                }
                            }
                        }
                    }
                    else if (!versionAtInstall.Equals(installedVersion))
                    {
                        acadApp.ShowAlertDialog("The Fenvalor FSL application was installed to a different version of the .NET framework than AutoCAD is currently configured to use.\n" +
                            "Unable to find supportedRuntime in acad.exe.config.\n" +
                            "Please contact support@vendor.example for assistance");
                        return false;
                    }
                }
            }
            else if (!versionAtInstall.Equals(installedVersion))
            {
                acadApp.ShowAlertDialog("The Fenvalor FSL application was installed to a different version of the .NET framework than AutoCAD is currently configured to use.\n" +
                    "Unable to find acad.exe.config.\n" +
                    "Please contact support@vendor.example for assistance");
                return false;
            }
            return true;
        }

        private bool IsNetfx10Installed()
        {
            // An empty result counts as not installed. The 1.0 probe reads a value named after the
            // build number, while the later versions read Install.
            return !RegUtils.GetLocalMachineValue(m_Netfx10RegKeyName, m_Netfx10RegKeyValue, "").Equals("");
        }

        private bool IsNetfx11Installed()
        {
            return !RegUtils.GetLocalMachineValue(m_Netfx11RegKeyName, m_Netfx11PlusRegValueName, "").Equals("");
        }

        private bool IsNetfx20Installed()
        {
            return !RegUtils.GetLocalMachineValue(m_Netfx20RegKeyName, m_Netfx11PlusRegValueName, "").Equals("");
        }

        /// <summary>
        /// The client and full probes use the same key and value name, so they always return the
        /// same answer.
        /// </summary>
        private bool IsNetfx40ClientInstalled()
        {
            return !RegUtils.GetLocalMachineValue(m_Netfx40ClientRegKeyName, m_Netfx11PlusRegValueName, "").Equals("");
        }

        private bool IsNetfx40FullInstalled()
        {
            return !RegUtils.GetLocalMachineValue(m_Netfx40FullRegKeyName, m_Netfx11PlusRegValueName, "").Equals("");
        }

        /// <summary>
        /// This method copies our hkcu\software\fenvalor\elribex key into @concurrent users             
        /// </summary>
        public void CheckForConcurrentUserInstallation()
        {
            // An empty SID means no concurrent-user profile is known, and nothing is copied or
            // restored.
            if (!UserSID.Equals(""))
            {
                RegistryKey cu_Key = null;
                RegistryKey ralmefen_Key = null;
                try
                {
                    // IMPORTANT: MSDN docs say that VA doesn't allow access to HKCU/Software.  THis is not the case on Concurrent User installations
                    cu_Key = Registry.Users.OpenSubKey(UserSID + @"\Software\Fenvalor\Elribex");
                    // The source under HKEY_USERS is opened read-only. The target parent under
                    // HKCU is created if absent, and CopyKey receives the last name of the source
                    // key for the copy.
                    ralmefen_Key = Registry.CurrentUser.CreateSubKey(@"Software\Fenvalor");
                    // A missing source key skips both the copy and the XML snapshot without error.
                    // Only an exception leads to the restore in the catch block.
                    if (cu_Key != null && ralmefen_Key != null)
                    {
                        RegUtils.CopyKey(cu_Key, ralmefen_Key, "Elribex");
                        StoreConcurrentUserData(cu_Key);
                    }
                }
                catch (Exception)
                {
                    // ralmefen_Key may still be null here if CreateSubKey itself threw;
                    // RetrieveConcurrentUserData logs and returns in that case.
                    RetrieveConcurrentUserData(ralmefen_Key);
                }
                finally
                {
                    // Both keys are closed whether the copy, the snapshot or the restore ran.
                    if (cu_Key != null)
                        cu_Key.Close();
                    if (ralmefen_Key != null)
                        ralmefen_Key.Close();
                }
            }

        }

        private void StoreConcurrentUserData(RegistryKey fromKey)
        {
            if (fromKey == null)
            {
                WriteTraceLog("StoreConcurrentUserData: fromKey is null");
                return;
            }
            try
            {
                // The snapshot is built in its own document, rooted at ConcurrentUserValues, and
                // only then merged into FSLUpdate.xml. If that file is absent, the snapshot is
                // built and then discarded.
                XmlDocument xmlKeyData = new XmlDocument();
                XmlNode newXmlParentNode = xmlKeyData.CreateElement("ConcurrentUserValues");
                xmlKeyData.AppendChild(newXmlParentNode);
                RecurseSaveKeyTofile(fromKey, ref xmlKeyData, ref newXmlParentNode);
                // Update the FSLUpdate.xml file
                if (System.IO.File.Exists(UtilsDir + @"\FSLUpdate.xml"))
                {

                    // Load our document
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(UtilsDir + @"\FSLUpdate.xml");
                    // If the file has no FSL_HKCU_SharedValues root, sharedValues is null and the
                    // next access throws; the catch below logs it and nothing is saved. Once a
                    // ConcurrentUserValues node exists, the first snapshot stays in place on every
                    // later run.
                    XmlNode sharedValues = xmlDoc.SelectSingleNode(@"FSL_HKCU_SharedValues");
                    // Lets see if ConcurrentUserValues is already there, if so
                    // we won't add it again
                    if (sharedValues.SelectSingleNode("ConcurrentUserValues") != null)
                    {
                        // Node is already there do nothing
                        return;
                    }
                    // Now, add to 'xmlDoc' the new node
                    System.Xml.XmlNode importNode = xmlDoc.ImportNode(xmlKeyData.SelectSingleNode(@"ConcurrentUserValues"), true);
                    // ImportNode with deep set to true copies the whole subtree into xmlDoc,
                    // because a node created in another document cannot be appended directly.
                    sharedValues.AppendChild(importNode);

                    // Now save the file
                    // For some reason on Windows 7, with absolute path Fenvalor folder ends up going under roaming instead of coming out in 4780 and under Fenvalor
                    string saveAs = UtilsDir + @"\FSLUpdate.xml";
                    // Collapses doubled separators when UtilsDir already ends with a backslash:
                    // ...\\FSLUpdate.xml becomes ...\FSLUpdate.xml.
                    xmlDoc.Save(saveAs.Replace(@"\\", @"\"));
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                // Both catch blocks only log, so a failed snapshot never stops the caller.
                WriteTraceLog(e.Message);
            }
            catch (Exception ex)
            {
                WriteTraceLog(ex.Message);
            }
        }

        private void RecurseSaveKeyTofile(RegistryKey sourceKey, ref XmlDocument xmlDoc, ref XmlNode parentNode)
        {
            try
            {
                // Each value becomes an element named after it. The type attribute holds the
                // RegistryValueKind name, such as DWord or String, and val holds its ToString
                // text; RetrieveConcurrentUserData reads these two attributes back.
                foreach (string value in sourceKey.GetValueNames())
                {
                    object val = sourceKey.GetValue(value);
                    RegistryValueKind kind = sourceKey.GetValueKind(value);
                    // CreateElement throws for names that are not valid XML names, such as the
                    // empty default value name or a name with a space. The catch then ends the
                    // walk of this key, while elements already added stay.
                    XmlNode tmp = xmlDoc.CreateElement(value);
                    XmlAttribute attr = xmlDoc.CreateAttribute("type");
                    attr.Value = kind.ToString();
                    tmp.Attributes.Append(attr);
                    attr = xmlDoc.CreateAttribute("val");
                    // A REG_DWORD is read as a signed int, so 0xFFFFFFFF is saved as -1 and parses
                    // back through Convert.ToInt32 on restore.
                    attr.Value = val.ToString();
                    tmp.Attributes.Append(attr);
                    parentNode.AppendChild(tmp);
                }
                foreach (string subKeyStr in sourceKey.GetSubKeyNames())
                {
                    // The child key is opened read-only and closed once its subtree has been
                    // written. The recursion follows the key tree to any depth.
                    RegistryKey sk = sourceKey.OpenSubKey(subKeyStr);
                    // Keeps only the last segment of the full key path, for example
                    // "...\Elribex\UserState" becomes "UserState".
                    XmlNode tmp = xmlDoc.CreateElement(sk.Name.Split(new char[] { '\\' })[sk.Name.Split(new char[] { '\\' }).GetLength(0) - 1]);
                    parentNode.AppendChild(tmp);
                    // Each level has its own catch, so a failing subkey stops only its own
                    // subtree, and the loop at the parent level goes on.
                    RecurseSaveKeyTofile(sk, ref xmlDoc, ref tmp);
                    sk.Close();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                WriteTraceLog(e.Message);
            }
            catch (Exception ex)
            {
                WriteTraceLog(ex.Message);
            }
        }

        /// <summary>
        /// Reverse of RecurseSaveKeyTofile, but only two levels deep: values directly under the
        /// root go to the Elribex key, and elements without attributes are treated as subkeys whose
        /// own values go one level down. Only DWord and String kinds are restored; other kinds are
        /// skipped.
        /// </summary>
        private void RetrieveConcurrentUserData(RegistryKey toKey)
        {
            if (toKey == null)
            {
                WriteTraceLog("RetrieveConcurrentUserData: toKey is null");
                return;
            }
            // Reads a separate restore file from UtilsDir, whose root element must be
            // ConcurrentUserValues.
            if (!System.IO.File.Exists(UtilsDir + @"\Elribex.xml"))
            {
                WriteTraceLog("RetrieveConcurrentUserData: Elribex.xml does not exist");
                return;
            }

            // Load our document
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(UtilsDir + @"\Elribex.xml");
            // A file with another root gives a null sharedValues and a NullReferenceException.
            // This method has no catch, so errors from loading or parsing reach its caller,
            // outside the catch that called it.
            XmlNode sharedValues = xmlDoc.SelectSingleNode(@"ConcurrentUserValues");
            foreach (XmlNode tmp in sharedValues.ChildNodes)
            {
                XmlAttributeCollection attrColl = tmp.Attributes;
                // Having any attribute marks the element as a value. An element with attributes
                // but no type attribute makes attrType null and throws.
                if (attrColl.Count > 0)
                {
                    // Links into <elribex>
                    XmlAttribute attrType = attrColl["type"];
                    XmlAttribute attrVal = attrColl["val"];
                    string sName = tmp.Name;
                    // The element name becomes the value name under HKCU: an element Count with
                    // type DWord and val 3 is written as the integer 3. Kinds other than DWord and
                    // String are skipped.
                    if (attrType.Value.Equals(@"DWord"))
                        RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex", sName, Convert.ToInt32(attrVal.Value));
                    else if (attrType.Value.Equals(@"String"))
                        RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex", sName, attrVal.Value);
                }
                else // This is the case with elribex\chat, userdefaults, userstate
                {
                    // Links into <elribex\subkey
                    string subKeyName = tmp.Name;
                    // subKeyName is appended to the root path, so an element UserState writes its
                    // children's values under ...\UserState.
                    foreach (XmlNode node in tmp.ChildNodes)
                    {
                        XmlAttributeCollection attribs = node.Attributes;
                        if (attribs.Count > 0)
                        {
                            XmlAttribute attrType = attribs["type"];
                            XmlAttribute attrVal = attribs["val"];
                            string sName = node.Name;
                            if (attrType.Value.Equals(@"DWord"))
                                RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex\" + subKeyName, sName, Convert.ToInt32(attrVal.Value));
                            else if (attrType.Value.Equals(@"String"))
                                RegUtils.SetCurrentUserValue(@"Software\Fenvalor\Elribex\" + subKeyName, sName, attrVal.Value);
                        }
                    }
                }
            }
        }

        public string SelectEntities(string prompt, string filename)
        {
            // isValid becomes true once at least one block qualifies. It decides between saving
            // the file and returning an empty string.
            bool isValid = false;
            // Get the current document and database, and start a transaction
            Document acDoc = acadApp.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            // Create our XML object associated to symbols
            XmlDocument xmlData = new XmlDocument();
            XmlNode xmlRoot;        // <FSLSymbols>
            xmlRoot = xmlData.CreateElement(@"FSLSymbols");
            xmlData.AppendChild(xmlRoot);
            // The transaction only reads and is never committed; disposing it at the end of the
            // using block ends it.
            using (DocumentLock acLckDoc = acDoc.LockDocument())
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                // Request for objects to be selected in the drawing area
                PromptSelectionOptions prompOpt = new PromptSelectionOptions();
                prompOpt.MessageForAdding = prompt;
                // With AllowDuplicates false, an object picked twice is listed only once.
                prompOpt.AllowDuplicates = false;
                PromptSelectionResult acSSPrompt = acDoc.Editor.GetSelection(prompOpt);
                if (acSSPrompt.Status == PromptStatus.OK)
                {
                    
                    SelectionSet acSSet = acSSPrompt.Value;
                    
                    // Step through the objects in the selection set
                    foreach (SelectedObject acSSObj in acSSet)
                    {
                        if (acSSObj != null)
                        {
                            // Open the selected object for read
                            BlockReference acBlkRef =
                            acTrans.GetObject(acSSObj.ObjectId, OpenMode.ForRead) as BlockReference;
                            // Entities in the selection that are not block references are skipped
                            // without notice.
                            if (acBlkRef == null)
                            {
                                continue;
                            }
                            // Before we query we need to see if the definition has
                            // _2d or _3d otherwise is not a valid 2d/3d symbol nor it has attributes
                            string symName = acBlkRef.Name;
                            // Names without any underscore are skipped. PUMP_2d gives the suffix
                            // _2d and passes directly. PUMP_3D(1) first gives _3D(1), is cut at
                            // the parenthesis to PUMP_3D, and its last three characters _3D then
                            // pass.
                            if (symName.LastIndexOf('_') != -1)
                            {
                                string symSuffix = symName.Substring(symName.LastIndexOf('_'));
                                if (!symSuffix.ToLower().Equals(@"_2d") && !symSuffix.ToLower().Equals(@"_3d"))
                                {
                                    // see if the symbol has a parenthesis, it might have a (1) or similar
                                    int openParenIdx = symName.LastIndexOf('(');
                                    // The test openParenIdx > 1 leaves a name untrimmed when its
                                    // parenthesis sits at index 0 or 1.
                                    if (openParenIdx > 1)
                                        symName = symName.Substring(0, openParenIdx);
                                    // A name cut to fewer than three characters, such as "A_"
                                    // from "A_(1)", is compared whole.
                                    symSuffix = symName.Length >= 3 ? symName.Substring(symName.Length - 3) : symName;
                                }
                                // The suffix test is case-insensitive. On a match, symName,
                                // possibly cut before its (n) tail, becomes the n attribute.
                                if (symSuffix.ToLower().Equals(@"_2d") || symSuffix.ToLower().Equals(@"_3d"))
                                {
                                    isValid = true;

                                    XmlNode tmpSym;    // <Symbol>
                                    // Every Symbol element gets the same eight attribute children
                                    // in this order. A child stays empty when the block has no
                                    // attribute with that tag.
                                    tmpSym = xmlData.CreateElement(@"Symbol");
                                    xmlRoot.AppendChild(tmpSym);
                                    // Let's create the sym attriubtes
                                    XmlAttribute attr;
                                    attr = xmlData.CreateAttribute(@"n");
                                    attr.Value = symName;
                                    tmpSym.Attributes.Append(attr);
                                    // All children
                                    XmlNode ID, REFTAG, STYLE, SQ, DESC1, DESC2, CATLG, TAG1, TAG2; // Sub Symbol
                                    ID = xmlData.CreateElement(@"ID");
                                    // The handle string identifies this block reference within the
                                    // current drawing.
                                    ID.InnerText = acBlkRef.Handle.ToString();
                                    tmpSym.AppendChild(ID);
                                    REFTAG = xmlData.CreateElement(@"REFTAG");
                                    tmpSym.AppendChild(REFTAG);
                                    STYLE = xmlData.CreateElement(@"STYLE");
                                    tmpSym.AppendChild(STYLE);
                                    SQ = xmlData.CreateElement(@"SQ");
                                    tmpSym.AppendChild(SQ);
                                    DESC1 = xmlData.CreateElement(@"DESC1");
                                    tmpSym.AppendChild(DESC1);
                                    DESC2 = xmlData.CreateElement(@"DESC2");
                                    tmpSym.AppendChild(DESC2);
                                    CATLG = xmlData.CreateElement(@"CATLG");
                                    tmpSym.AppendChild(CATLG);
                                    TAG1 = xmlData.CreateElement(@"TAG1");
                                    tmpSym.AppendChild(TAG1);
                                    TAG2 = xmlData.CreateElement(@"TAG2");
                                    tmpSym.AppendChild(TAG2);
                                    foreach (ObjectId objId in acBlkRef.AttributeCollection)
                                    {
                                        AttributeReference attRef = (AttributeReference)acTrans.GetObject(objId, OpenMode.ForRead);
                                        // The texts go into CDATA so markup characters in
                                        // attribute values need no escaping. Tags outside the
                                        // eight names are read but dropped, and a repeated tag
                                        // adds a second CDATA section to the same element.
                                        XmlCDataSection xmlCDATA = xmlData.CreateCDataSection(attRef.TextString);
                                        if (attRef.Tag.ToUpper().Equals(@"REFTAG"))
                                            REFTAG.AppendChild(xmlCDATA);
                                        else if (attRef.Tag.ToUpper().Equals(@"STYLE"))
                                            STYLE.AppendChild(xmlCDATA);
                                        else if (attRef.Tag.ToUpper().Equals(@"SQ"))
                                            SQ.AppendChild(xmlCDATA);
                                        else if (attRef.Tag.ToUpper().Equals(@"DESC1"))
                                            DESC1.AppendChild(xmlCDATA);
                                        else if (attRef.Tag.ToUpper().Equals(@"DESC2"))
                                            DESC2.AppendChild(xmlCDATA);
                                        else if (attRef.Tag.ToUpper().Equals(@"CATLG"))
                                            CATLG.AppendChild(xmlCDATA);
                                        else if (attRef.Tag.ToUpper().Equals(@"TAG1"))
                                            TAG1.AppendChild(xmlCDATA);
                                        else if (attRef.Tag.ToUpper().Equals(@"TAG2"))
                                            TAG2.AppendChild(xmlCDATA);
                                        attRef.Dispose();
                                    }  // end attribute collection loop
                                }
                            }
                        }
                    }  // end object collection loop
                }
            }
            // Graba el symbols.xml...
            if (isValid)
            {
                // The file name is joined to WorkingDir with a backslash and overwrites any
                // existing file; the same full path is returned.
                xmlData.Save(WorkingDir + @"\" + filename);
                return WorkingDir + @"\" + filename;
            }
            else
                return @"";
        }

        public Dictionary<string,string> GetAttributeData(BlockReference acBlockRef)
        {
            // Keys are the attribute tags in upper case plus seven geometry entries.
            // Dictionary.Add throws on a repeated key, for example two attributes tagged Desc1 and
            // DESC1, or an attribute tagged XPOSITION.
            Dictionary<string, string> dData = new Dictionary<string, string>();
            AttributeCollection attCol = acBlockRef.AttributeCollection;
            foreach (ObjectId idAttRef in attCol)
            {
                // ObjectId.GetObject uses the caller's top transaction. The last argument opens
                // the attribute even when it is on a locked layer.
                AttributeReference attRef = (AttributeReference)idAttRef.GetObject(OpenMode.ForWrite, false, true);
                // Pass in value
                dData.Add(attRef.Tag.ToUpper(), attRef.TextString);
            }
            // Get the Geometry
            // See http://docs.autodesk.com/ACD/acd-field-arx-2009/html/9f8f5ad5-8d98-8714-b055-58de0ba9358b.htm
            dData.Add(@"XPOSITION", acBlockRef.Position.X.ToString());
            dData.Add(@"YPOSITION", acBlockRef.Position.Y.ToString());
            dData.Add(@"ZPOSITION", acBlockRef.Position.Z.ToString());
            dData.Add(@"ROTATION", acBlockRef.Rotation.ToString());
            dData.Add(@"XSCALE", acBlockRef.ScaleFactors.X.ToString());
            dData.Add(@"YSCALE", acBlockRef.ScaleFactors.Y.ToString());
            dData.Add(@"ZSCALE", acBlockRef.ScaleFactors.Z.ToString());
            return dData;
        }

        public bool GetNewSymbol(ref string dimension, ref string workingDir, Dictionary<string,string> attrMap, string symbol, ELRIBEXConfig config)
        {
            // DataDir is joined without a separator, so it must already end with one for the
            // Symbols folder to resolve.
            string dataDir = base.DataDir + @"Symbols";
            string catlg = attrMap["CATLG"];
            string targetdir = WorkingDir;
            // The cached file name is upper-cased: symbol pump with dimension 2d looks for
            // PUMP_2D.dwg in WorkingDir. If that file already exists, the method returns true
            // without downloading anything.
            string targetfile = symbol.ToUpper() + "_" + dimension.ToUpper() + ".dwg";
            string target = targetdir + @"\" + targetfile;
            if (!File.Exists(target))
            {
                // There are two sources: a zip archive located through the database connection
                // string, or an on-demand download. Both write to the same target path.
                if (!SymbolOnDemand)
                {
                    // Need to query the remote database
                    ZipFileLocator zipFileLocator = new ZipFileLocator(symbol, dimension, config.ConnectStr, dataDir, ref config);
                    string zipFileName = zipFileLocator.ZipFile;
                    ELRIBEXZip symbolZip = new ELRIBEXZip(config);
                    // If GetSymbol returns false, it has shown its own error and no alert is shown
                    // here.
                    if (symbolZip.GetSymbol(zipFileName, symbol + ".dwg", targetdir, targetfile))
                    {
                        // A true result from GetSymbol is not enough on its own; the extracted
                        // file must also be present at target.
                        if (File.Exists(target))
                            return true;
                        else
                        {
                                acadApp.ShowAlertDialog(string.Format("Unable to extract {0} from zipfile\n" +
                                    "Contact support@vendor.example for an updated symbol file.",
                                    symbol));
                            return false;
                        }
                    }
                    return false;
                }
                else
                {
                    string symbolUrl = "";
                    mainForm frm = new mainForm(true,ref config);
                    try
                    {
                        // Any dimension other than 2D, compared case-insensitively, uses the 3d
                        // folder. A configured local folder wins over the URL and uses
                        // backslashes, while the URL form uses forward slashes; neither gets an
                        // added separator before the 2d or 3d part.
                        if (dimension.ToUpper().Equals("2D"))
                        {
                            if (!config.SODLocalFolder.Equals(""))
                                symbolUrl = string.Format("{0}2d\\{1}.dwg", config.SODLocalFolder, symbol);
                            else
                                symbolUrl = string.Format("{0}2d/{1}.dwg", config.CloudFrontSymbolsOnDemandUrl, symbol);
                        }
                        else
                        {
                            if (!config.SODLocalFolder.Equals(""))
                                symbolUrl = string.Format("{0}3d\\{1}.dwg", config.SODLocalFolder, symbol);
                            else
                                symbolUrl = string.Format("{0}3d/{1}.dwg", config.CloudFrontSymbolsOnDemandUrl, symbol);
                        }
                        // AutoCAD runtime exceptions are swallowed here, so only whether the file
                        // now exists decides the result.
                        frm.GetSymbolOnDemand(symbolUrl, target);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception)
                    {
                    }
                    if (File.Exists(target))
                        return true;
                    else
                    {
                        acadApp.ShowAlertDialog(string.Format("Unable to locate {0}.\nContact support@vendor.example for assistance.", symbolUrl));
                        return false;
                    }

                }
            }
            return true;
        }

        public bool ConvertSymbol(string symbol, Dictionary<string,string> attrMap)
        {
            // ACADVER begins with the release number, so its first four characters are compared
            // with 18.0 to skip 3DOSMODE, which that release lacks.
            string sVer = acadApp.GetSystemVariable("ACADVER").ToString();
            int attreqsave = Convert.ToInt32(acadApp.GetSystemVariable("ATTREQ"));
            int insunitssave = Convert.ToInt32(acadApp.GetSystemVariable("INSUNITS"));
            int insunitsdefsourcesave = Convert.ToInt32(acadApp.GetSystemVariable("INSUNITSDEFSOURCE"));
            int insunitsdeftargetsave = Convert.ToInt32(acadApp.GetSystemVariable("INSUNITSDEFTARGET"));
            int osmodesave = Convert.ToInt32(acadApp.GetSystemVariable("OSMODE"));
            double elevationsave = Convert.ToDouble(acadApp.GetSystemVariable("ELEVATION"));
            int osnapzsave = Convert.ToInt32(acadApp.GetSystemVariable("OSNAPZ"));
            // 18.0 does not have this property so give it a default value here
            int os3dmodesave = 0;
            if (sVer.Substring(0, 4).ToLower() != "18.0")
            {
                os3dmodesave = Convert.ToInt32(acadApp.GetSystemVariable("3DOSMODE"));
            }
            // ATTREQ 0 stops the insert from prompting for attribute values, which
            // UpdateAttributes fills in afterwards. The three INSUNITS variables at 0 turn off
            // unit scaling, and OSMODE 0 with ELEVATION 0 keeps the point from being snapped or
            // raised.
            acadApp.SetSystemVariable("ATTREQ", 0);
            acadApp.SetSystemVariable("INSUNITS", 0);
            acadApp.SetSystemVariable("INSUNITSDEFSOURCE", 0);
            acadApp.SetSystemVariable("INSUNITSDEFTARGET", 0);
            acadApp.SetSystemVariable("OSMODE", 0);
            acadApp.SetSystemVariable("ELEVATION", 0);
            // OSNAPZ and 3DOSMODE are set to 1 only for the insert. Every saved value is written
            // back right after the command.
            acadApp.SetSystemVariable("OSNAPZ", 1);
            // 18.0 does not have this property so give it a default value here
            if (sVer.Substring(0, 4).ToLower() != "18.0")
            {
                acadApp.SetSystemVariable("3DOSMODE", 1);
            }

            // The position is passed as an "x,y,z" string, so it is written with a decimal point
            // whatever the culture.
            string point = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}",
                Convert.ToDouble(attrMap["XPOSITION"]), Convert.ToDouble(attrMap["YPOSITION"]),
                Convert.ToDouble(attrMap["ZPOSITION"]));
            double dXScale = Convert.ToDouble(attrMap["XSCALE"]);
            double dYScale = Convert.ToDouble(attrMap["YSCALE"]);
            double dRotation = GetRotation(attrMap);

            // The insert takes the block name, the point string, the X and Y scales and the
            // rotation in degrees; no Z scale is passed.
            CaddZone.ApplicationServices.CommandLine.Command("_insert", symbol, point, dXScale, dYScale, dRotation);

            acadApp.SetSystemVariable("ATTREQ", attreqsave);
            acadApp.SetSystemVariable("INSUNITS", insunitssave);
            acadApp.SetSystemVariable("INSUNITSDEFSOURCE", insunitsdefsourcesave);
            acadApp.SetSystemVariable("INSUNITSDEFTARGET", insunitsdeftargetsave);
            acadApp.SetSystemVariable("OSMODE", osmodesave);
            acadApp.SetSystemVariable("ELEVATION", elevationsave);
            acadApp.SetSystemVariable("OSNAPZ", osnapzsave);
            // 18.0 does not have this property so give it a default value here
            if (sVer.Substring(0, 4).ToLower() != "18.0")
            {
                acadApp.SetSystemVariable("3DOSMODE", os3dmodesave);
            }

            // Returns true whatever the insert did.
            return true;
        }

        /// <summary>
        /// ROTATION holds radians, as written by GetAttributeData. Multiplying by 180/π gives
        /// degrees, so 1.5708 becomes about 90.
        /// </summary>
        private double GetRotation(Dictionary<string,string> attrMap)
        {
            string rotrad = attrMap["ROTATION"];
            return (Convert.ToDouble(rotrad)*57.29577951307855);
        }

        /// <summary>
        /// Applies the same radians-to-degrees factor to a value that has already been parsed.
        /// </summary>
        private double GetRotation(double radians)
        {
            return (radians * 57.29577951307855);
        }

        public void UpdateAttributes(Dictionary<string,string> attrMap)
        {
            // Get the current document and database, and start a transaction
            Document acDoc = acadApp.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;

            using (DocumentLock acLckDoc = acDoc.LockDocument())
            {
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                // SelectLast gives the last object added to the drawing, which after the insert is
                // the new block reference. An empty drawing gives nothing to update.
                PromptSelectionResult acSSPrompt = ed.SelectLast();
                // Returning inside the using blocks disposes the transaction without a commit and
                // releases the document lock.
                if (acSSPrompt.Status != PromptStatus.OK)
                    return;
                SelectionSet acSSet = acSSPrompt.Value;
                // Step through the objects in the selection set
                        foreach (SelectedObject acSSObj in acSSet)
                        {
                            if (acSSObj != null)
                            {
                                // The "as" cast gives null if the last object is not a block
                                // reference, which is then skipped.
                                BlockReference acBlkRef = acTrans.GetObject(acSSObj.ObjectId, OpenMode.ForWrite) as BlockReference;
                                if (acBlkRef == null)
                                    continue;
                                // Each recognized tag needs its key in attrMap, or the lookup
                                // throws KeyNotFoundException. Other tags keep their text and are
                                // only logged.
                                foreach (ObjectId objId in acBlkRef.AttributeCollection)
                                {
                                    AttributeReference attRef = (AttributeReference)acTrans.GetObject(objId, OpenMode.ForWrite);
                                    if (attRef.Tag.ToUpper().Equals("REFTAG"))
                                        attRef.TextString = attrMap["REFTAG"]; 
                                    else if (attRef.Tag.ToUpper().Equals("STYLE"))
                                        attRef.TextString = attrMap["STYLE"];
                                    else if (attRef.Tag.ToUpper().Equals("SQ"))
                                        attRef.TextString = attrMap["SQ"];
                                    else if (attRef.Tag.ToUpper().Equals("DESC1"))
                                        attRef.TextString = attrMap["DESC1"];
                                    else if (attRef.Tag.ToUpper().Equals("DESC2"))
                                        attRef.TextString = attrMap["DESC2"];
                                    else if (attRef.Tag.ToUpper().Equals("CATLG"))
                                        attRef.TextString = attrMap["CATLG"];
                                    else if (attRef.Tag.ToUpper().Equals("TAG1"))
                                        attRef.TextString = attrMap["TAG1"];
                                    else if (attRef.Tag.ToUpper().Equals("TAG2"))
                                        attRef.TextString = attrMap["TAG2"];
                                    WriteTraceLog(string.Format("Attribute: {0}:{1} ", attRef.Tag.ToUpper(), attRef.TextString));
                                    attRef.Dispose();
                                }
                            }
                        }
                    // A single commit writes all attribute changes; nothing is kept if an
                    // exception escapes before this point.
                    acTrans.Commit();
                }
            }
        }

        public void CheckForUpdates()
        {
            // A new interface object loads its data with LoadData(false) before each check, and
            // this class keeps no instance of it between calls.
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

        public void UnlockLockedLayers(ref List<string> lockedLayers)
        {
            // The caller's list is emptied first, so afterwards it holds exactly the names this
            // call unlocked; ReLockLayers uses it to undo the change.
            lockedLayers.Clear();
            Document acDoc = acadApp.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            // The document lock allows the layer table to be changed from outside a command.
            DocumentLock acLckDoc = acDoc.LockDocument();
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                // The table and each record are opened for write, with erased objects and records
                // on locked layers allowed.
                LayerTable acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForWrite, true, true) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {
                    LayerTableRecord acLyrTblRec = acTrans.GetObject(acObjId, OpenMode.ForWrite, true, true) as LayerTableRecord;
                    if (acLyrTblRec.IsLocked)
                    {
                        WriteTraceLog(string.Format("Unlocking {0}",acLyrTblRec.Name));
                        lockedLayers.Add(acLyrTblRec.Name);
                        acLyrTblRec.IsLocked = false;
                    }
                }

                acTrans.Commit();
            }
            acLckDoc.Dispose();
        }

        public void ReLockLayers(ref List<string> lockedLayers)
        {
            Document acDoc = acadApp.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            DocumentLock acLckDoc = acDoc.LockDocument();
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                LayerTable acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForWrite, true, true) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {
                    LayerTableRecord acLyrTblRec = acTrans.GetObject(acObjId, OpenMode.ForWrite, true, true) as LayerTableRecord;
                    // Matching is by exact, case-sensitive name. A layer renamed or deleted after
                    // unlocking is not locked again.
                    if (lockedLayers.Contains(acLyrTblRec.Name))
                    {
                        WriteTraceLog(string.Format("Locking {0}",acLyrTblRec.Name));
                        acLyrTblRec.IsLocked = true;
                    }
                }

                acTrans.Commit();
            }
            acLckDoc.Dispose();
        }

        public void UnFreezeFrozenLayers(ref List<string> frozenLayers)
        {
            // Follows the same pattern as the lock pair, but for frozen state: the list ends up
            // holding the names thawed here, for ReFreezeLayers.
            frozenLayers.Clear();
            Document acDoc = acadApp.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            DocumentLock acLckDoc = acDoc.LockDocument();
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                LayerTable acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForWrite, true, true) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {
                    LayerTableRecord acLyrTblRec = acTrans.GetObject(acObjId, OpenMode.ForWrite, true, true) as LayerTableRecord;
                    if (acLyrTblRec.IsFrozen)
                    {
                        WriteTraceLog(string.Format("Thawing {0}",acLyrTblRec.Name));
                        frozenLayers.Add(acLyrTblRec.Name);
                        acLyrTblRec.IsFrozen = false;
                    }
                }
                acTrans.Commit();
            }
            acLckDoc.Dispose();
        }

        public void ReFreezeLayers(ref List<string> frozenLayers)
        {
            Document acDoc = acadApp.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            DocumentLock acLckDoc = acDoc.LockDocument();
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                LayerTable acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForWrite, true, true) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {
                    LayerTableRecord acLyrTblRec = acTrans.GetObject(acObjId, OpenMode.ForWrite, true, true) as LayerTableRecord;
                    // Names in the list that no longer match a layer are ignored.
                    if (frozenLayers.Contains(acLyrTblRec.Name))
                    {
                        WriteTraceLog(string.Format("Freezing {0}",acLyrTblRec.Name));
                        acLyrTblRec.IsFrozen = true;
                    }
                }
                acTrans.Commit();
            }
            acLckDoc.Dispose();
        }

        /// <summary>
        /// Scans the block table for an exact, case-sensitive name match and returns the matching
        /// record in blockId. The table's enumeration leaves erased records out.
        /// </summary>
        public bool IsBlockAlreadyDefined(Database acCurDb, string symbolName, ref ObjectId blockId)
        {
            WriteTraceLog("Entered IsBlockAlreadyDefined");
            bool foundBlock = false;
            // Start a transaction
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable bt;
                bt = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead, true, true) as BlockTable;

                // Block|Layout table record, read object
                BlockTableRecord btr;
                // Check each block in the block table
                foreach (ObjectId btrId in bt)
                {
                    // There is no break, so every record is read even after a match. Block table
                    // names are unique, so at most one matches, and blockId is left as passed when
                    // none does.
                    btr = acTrans.GetObject(btrId, OpenMode.ForRead, true, true) as BlockTableRecord;
                    // Check whether the block's name is what we want
                    if (btr.Name.Equals(symbolName))
                    {
                        foundBlock = true;
                        blockId = btrId;
                    }
                }
                // Committing this read-only transaction simply ends it.
                acTrans.Commit();
            }

            // We return two possible values here:
            // true : Block is already defined
            // false: Block needs to be defined
            WriteTraceLog("Exiting IsBlockAlreadyDefined");
            return foundBlock;

        }

        public string GetEnvironment(string strEnvironmentName)
        {
            // The value is copied into this 1024-character buffer. The status from acedGetEnv is
            // not examined, so the result is an empty string when nothing was written.
            System.Text.StringBuilder returnvalue = new System.Text.StringBuilder(1024);
            try
            {
                acedGetEnv(strEnvironmentName, returnvalue);
                return returnvalue.ToString();
            }
            catch (System.Exception ex)
            {
                // Failures such as a missing export come back as a string starting with Error
                // instead of an exception.
                return "Error " + ex.Message;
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
            catch (System.Exception ex)
            {
                return "Error " + ex.Message;
            }

        }

        /// <summary>
        /// Renames every unlocked layer whose name starts with "A-" so that it starts with "I-".
        /// </summary>
        public void ConvertLayersForDOD()
        {
            Document acDoc = acadApp.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            using (DocumentLock acLckDoc = acDoc.LockDocument())
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                LayerTable acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForWrite, true, true) as LayerTable;

                foreach (ObjectId acObjId in acLyrTbl)
                {
                    LayerTableRecord acLyrTblRec = acTrans.GetObject(acObjId, OpenMode.ForWrite, true, true) as LayerTableRecord;
                    // Locked layers keep their name even when it starts with A-.
                    if (!acLyrTblRec.IsLocked)
                    {
                        // The length test guards Substring(0, 2). The prefix match is
                        // case-sensitive, so a name starting with a- is left alone.
                        if (acLyrTblRec.Name.Length > 1 && acLyrTblRec.Name.Substring(0, 2).Equals(@"A-"))
                        {
                            WriteTraceLog(string.Format("Renaming {0}",acLyrTblRec.Name));
                            // A-WALL becomes I-WALL: the first two characters are replaced and the
                            // rest is kept.
                            acLyrTblRec.Name = "I-" + acLyrTblRec.Name.Substring(2);
                        }
                    }
                }

                // One commit covers every rename made in the loop.
                acTrans.Commit();
            }
        }
    }
}
