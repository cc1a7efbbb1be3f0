/*
 * Reads the add-in's installation settings once, when an instance is built. Directories, the
 * symbol scale, three AutoCAD path values (R17Path, R18Path, R19Path) and several flags come from
 * registry values under one product key. The SymbolOnDemand flag comes from an XML file in the
 * Utils directory instead. Edit and Insert derive from this class, so each of their instances
 * reads its own copy of these settings. The directory getters collapse doubled backslashes,
 * because the derived paths join a registry value to a suffix that starts with a backslash.
 * WriteTraceLog appends to a log in the data directory only when the machine-wide trace value is
 * set.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using System.Xml;
using System.IO;
using ELRIBEX;

namespace PELNEREN
{
    internal class Base
    {
        // Installation directories from registry
        private string m_DataDir = "";
        public string DataDir
        {
            get
            {
                return ((m_DataDir.Replace("\\\\", "\\")));
            }
        }
        private string m_CommonAppDataDir = "";
        public string CommonAppDataDir
        {
            get
            {
                return ((m_CommonAppDataDir.Replace("\\\\", "\\")));
            }
        }
        private string m_SymbolDir = "";
        /// <summary>
        /// Example: a DataDir registry value ending in a backslash, such as D:\Data\, makes
        /// m_SymbolDir D:\Data\\Symbols, and this getter returns D:\Data\Symbols.
        /// </summary>
        public string SymbolDir
        {
            get
            {
                return ((m_SymbolDir.Replace("\\\\", "\\")));
            }
        }
        private string m_UtilsDir = "";
        public string UtilsDir
        {
            get
            {
                return ((m_UtilsDir.Replace("\\\\", "\\")));
            }
        }
        private string m_WorkingDir = "";
        public string WorkingDir
        {
            get
            {
                return ((m_WorkingDir.Replace("\\\\", "\\")));
            }
        }
        private string m_IconDir = "";
        public string IconDir
        {
            get
            {
                return ((m_IconDir.Replace("\\\\", "\\")));
            }
        }

        /// <summary>
        /// Starts with a backslash because WriteTraceLog appends it directly to DataDir.
        /// </summary>
        private string m_traceFile = "\\ELRIBEXTraceLog.txt";

        private string m_UserSID = "";
        public string UserSID
        {
            get
            {
                return (m_UserSID);
            }
        }
        /// <summary>
        /// Kept as text. Insert converts it to a double and treats an empty value as 1.0. Unlike
        /// most values here it is read from the current-user hive.
        /// </summary>
        private string m_Scale = "";
        public string Scale
        {
            get
            {
                return (m_Scale);
            }
        }

        private string m_FrameWorkVersionAtInstall = "";
        public string FrameWorkVersionAtInstall
        {
            get
            {
                return (m_FrameWorkVersionAtInstall);
            }
        }

        private string m_R17Path = "";
        public string R17Path
        {
            get
            {
                return ((m_R17Path.Replace("\\\\", "\\")));
            }
        }

        private string m_R18Path = "";
        public string R18Path
        {
            get
            {
                return ((m_R18Path.Replace("\\\\", "\\")));
            }
        }

        private string m_R19Path = "";
        public string R19Path
        {
            get
            {
                return ((m_R19Path.Replace("\\\\", "\\")));
            }
        }
        /// <summary>
        /// Read from the current-user hive. Any casing of "true" sets it; any other value,
        /// including the default, leaves it false.
        /// </summary>
        private bool m_UserUnloadedMenu = false;
        public bool UserUnloadedMenu
        {
            get
            {
                return (m_UserUnloadedMenu);
            }
        }

        /// <summary>
        /// Filled only by GetHKCUSharedValues, not from the registry. It stays false when the XML
        /// file or its SymbolOnDemand element is absent.
        /// </summary>
        private bool m_SymbolOnDemand = false;
        public bool SymbolOnDemand
        {
            get
            {
                return (m_SymbolOnDemand);
            }
        }
        // OK for now.  Core tracing is currently only set from the Registry during the initial load.
        private bool m_TraceExecution = false;
        /// <summary>
        /// True only when the machine-wide Trace value is exactly "1"; "true" or "2" leave tracing
        /// off.
        /// </summary>
        public bool TraceExecution { get { return(m_TraceExecution); } }

        private RegistryUtilities m_RegUtils = new RegistryUtilities();
        public RegistryUtilities RegUtils
        {
            get
            {
                return m_RegUtils;
            }
        }

        public Base()
        {
            // Only backslashes are trimmed, from both ends; spaces are kept.
            char[] charsToTrim = { '\\' };

            // Get installation directories from registry
            m_DataDir = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "DataDir", "");
            // PublicDocuments is trimmed of backslashes so the suffixes below, which begin with
            // one, do not double it. DataDir is stored untrimmed and relies on the getters
            // instead.
            m_CommonAppDataDir = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "PublicDocuments", "").Trim(charsToTrim);
            m_SymbolDir = m_DataDir + "\\Symbols";
            m_UtilsDir = m_DataDir + "\\Utils";
            m_WorkingDir = m_CommonAppDataDir + "\\FenvalorFSL\\Working";
            m_IconDir = m_CommonAppDataDir + "\\FenvalorFSL\\Acad\\Icons";
            m_UserSID = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "UserSIDAtInstall", "");
            m_Scale = RegUtils.GetCurrentUserValue("Software\\Fenvalor\\Elribex", "Scale", "1");
            // Keeps the first three characters after trimming. For example, 4.0.30319 becomes 4.0,
            // and the four-space default becomes three spaces.
            m_FrameWorkVersionAtInstall = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "FrameWorkVersionAtInstall", "    ").Trim(charsToTrim).Substring(0, 3);

            m_R17Path = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "ACAD17_0_PATH", "").Trim(charsToTrim);
            m_R18Path = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "ACAD18_0_PATH", "").Trim(charsToTrim);
            m_R19Path = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "ACAD19_0_PATH", "").Trim(charsToTrim);

            m_UserUnloadedMenu=RegUtils.GetCurrentUserValue("Software\\Fenvalor\\Elribex","UserUnloadedMenu","False").ToLower() == "true";

            m_TraceExecution = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "Trace", "0").Equals("1");
            // Must run after m_UtilsDir is set, since it locates the XML file through UtilsDir.
            GetHKCUSharedValues();
        }

        private void GetHKCUSharedValues()
        {
            // HKCU values aren't really registry hive, but stored in the FSLUpdate.xml file.

            if (File.Exists(UtilsDir + "\\FSLUpdate.xml"))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external resources such as DTDs are not fetched during Load.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(UtilsDir + "\\" + "FSLUpdate.xml");
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("FSL_HKCU_SharedValues");
                // Only the first FSL_HKCU_SharedValues element is read, and the file is expected
                // to contain one.
                XmlNode keyNode = nodeList[0];
                XmlNodeList childNodes = keyNode.ChildNodes;

                foreach (XmlNode eachNode in childNodes)
                {
                    // The name comparison ignores case. If the element appears more than once, the
                    // last one decides the flag.
                    if (String.Compare(eachNode.Name, "SymbolOnDemand", true) == 0)
                    {
                        m_SymbolOnDemand = eachNode.InnerText.ToLower().Equals("true");
                    }
                }

            }
        }
        public void WriteTraceLog(string errMsg)
        {
            if (TraceExecution)
            {
                DateTime currentTime = System.DateTime.Now;
                // Each entry starts on a new line with the local time, and AppendAllText creates
                // the log file if it is absent.
                File.AppendAllText(DataDir + m_traceFile, "\r\nQUASAVAN.dll: " + currentTime.ToString() + " - " + errMsg);
            }
        }

    }
}
