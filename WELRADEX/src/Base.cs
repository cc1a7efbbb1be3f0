/*
 * Reads install paths and user settings from the registry once, in the constructor, and exposes
 * them as read-only properties to derived command classes such as ThreeDToTwoD. Directory paths
 * are built by appending fixed subfolders to the DataDir and PublicDocuments registry values, and
 * each path getter collapses doubled backslashes. After the registry reads, SymbolOnDemand is
 * taken from FSLUpdate.xml in UtilsDir. WriteTraceLog appends to a log file under DataDir only
 * while tracing is on.
 */
using System;
using Microsoft.Win32;
using System.Xml;
using System.IO;
using System.Security.Permissions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using MgdAcApplication = Autodesk.AutoCAD.ApplicationServices.Application;


namespace WELRADEX
{
	class Base
	{
		string m_DataDir = "";
		string m_CommonAppDataDir = "";
		string m_SymbolDir = "";
		string m_UtilsDir = "";
		string m_WorkingDir = "";
		string m_IconDir = "";
		string m_UserSID = "";
		string m_Scale = "";
		string m_FrameWorkVersionAtInstall = "";
		string m_R17Path = "";
		string m_R18Path = "";
		bool   m_UserUnloadedMenu = false;
		bool m_SymbolOnDemand = false;
		bool m_TraceExecution = false;
		/// <summary>
		/// Starts with a backslash so it can be appended directly to DataDir in WriteTraceLog.
		/// </summary>
		string m_traceFile = "\\ELRIBEXTraceLog.txt";
		RegistryUtilities m_RegUtils = new RegistryUtilities();

		public string DataDir
		{
			get { return m_DataDir.Replace("\\\\", "\\"); }
		}

		public string CommonAppDataDir
		{
			get { return m_CommonAppDataDir.Replace("\\\\", "\\"); }
		}

		public string SymbolDir
		{
			// m_DataDir is not trimmed, so a registry value ending in a backslash, such as
			// C:\Data\, makes m_SymbolDir C:\Data\\Symbols, and this getter turns that back into
			// C:\Data\Symbols.
			get { return m_SymbolDir.Replace("\\\\", "\\"); }
		}

		public string UtilsDir
		{
			get { return m_UtilsDir.Replace("\\\\", "\\"); }
		}

		public string WorkingDir
		{
			get { return m_WorkingDir.Replace("\\\\", "\\"); }
		}

		public string IconDir
		{
			get { return m_IconDir.Replace("\\\\", "\\"); }
		}

		public string UserSID
		{
			get { return m_UserSID; }
		}

		public string Scale
		{
			get { return m_Scale; }
		}

		public string FrameWorkVersionAtInstall
		{
			get { return m_FrameWorkVersionAtInstall; }
		}

		public string R17Path
		{
			get { return m_R17Path.Replace("\\\\", "\\"); }
		}

		public string R18Path
		{
			get { return m_R18Path.Replace("\\\\", "\\"); }
		}

		public bool UserUnloadedMenu
		{
			get { return m_UserUnloadedMenu; }
		}
		
		public bool SymbolOnDemand
		{
			get { return m_SymbolOnDemand; }
		}

		public bool TraceExecution
		{
			get { return m_TraceExecution; }
		}

		public RegistryUtilities RegUtils
		{
			get { return m_RegUtils; }
		}


		public Base()
		{
			char[] charsToTrim = { '\\' };
			m_DataDir = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "DataDir", "");
			// Leading and trailing backslashes are trimmed so the "\FenvalorFSL" suffixes below
			// join with a single separator.
			m_CommonAppDataDir = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "PublicDocuments", "").Trim(charsToTrim);
			m_SymbolDir = m_DataDir + "\\Symbols";
			m_UtilsDir = m_DataDir + "\\Utils";
			m_WorkingDir = m_CommonAppDataDir + "\\FenvalorFSL\\Working";
			m_IconDir = m_CommonAppDataDir + "\\FenvalorFSL\\Acad\\Icons";
			m_UserSID = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "UserSIDAtInstall", "");
			m_Scale = RegUtils.GetCurrentUserValue("Software\\Fenvalor\\Elribex", "Scale", "1");
			// The four-space default keeps Substring(0, 3) in range when the value is absent,
			// giving three spaces.
			m_FrameWorkVersionAtInstall = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "FrameWorkVersionAtInstall", "    ").Trim(charsToTrim).Substring(0, 3);
			m_R17Path = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "ACAD17_0_PATH", "").Trim(charsToTrim);
			m_R18Path = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "ACAD18_0_PATH", "").Trim(charsToTrim);
			// The comparison ignores case, so True, TRUE and true all set the flag; any other
			// text, including an absent value, leaves it false.
			m_UserUnloadedMenu = RegUtils.GetCurrentUserValue("Software\\Fenvalor\\Elribex", "UserUnloadedMenu", "False").ToLower() == "true";
			// Only the exact text 1 turns tracing on; a DWORD 1 also qualifies because the
			// registry reader returns values through ToString.
			m_TraceExecution = RegUtils.GetLocalMachineValue("Software\\Fenvalor\\Elribex", "Trace", "0").Equals("1");

			// Runs last because it reads UtilsDir, which depends on m_DataDir set above.
			GetHKCUSharedValues();
		}

		private void GetHKCUSharedValues()
		{
			if (File.Exists(UtilsDir + "\\FSLUpdate.xml"))
			{
				XmlDocument fslUpdateDoc = new XmlDocument();
				fslUpdateDoc.Load(UtilsDir + "\\FSLUpdate.xml");

				XmlNodeList nl = fslUpdateDoc.GetElementsByTagName("FSL_HKCU_SharedValues");
				XmlNode mainNode = nl[0];
				XmlNodeList childNodes = mainNode.ChildNodes;
				foreach (XmlNode childNode in childNodes)
				{
					// Only the first FSL_HKCU_SharedValues element is read, and the child name
					// match ignores case; if SymbolOnDemand appears more than once, the last one
					// wins.
					if (String.Compare(childNode.Name, "SymbolOnDemand", true) == 0) m_SymbolOnDemand = childNode.InnerText.ToLower().Equals("true");
				}
			}
		}

		public void WriteTraceLog(string errMsg)
		{
			if (TraceExecution)
			{
				DateTime currentDateTime = DateTime.Now;
				// Each entry begins on a new line and carries the local time as formatted by
				// DateTime.ToString.
				File.AppendAllText(DataDir + m_traceFile, "\r\nSYTARO.dll: " + currentDateTime.ToString() + " - " + errMsg);
			}
		}
	}
}
