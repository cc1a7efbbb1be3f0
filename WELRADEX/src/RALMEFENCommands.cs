using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
  using Autodesk.AutoCAD.Interop;
using MgdAcApplication = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;


using ELRIBEX;
using PELNEREN;
# if R17
	using acCui;
#endif
#if R18
	using AcCui;
#endif

namespace WELRADEX
{
	public class RALMEFENCommands
	{
		static ELRIBEXInterface m_Interface = new ELRIBEXInterface();
		static ELRIBEXConfig m_Config = m_Interface.GetConfig();
		static ELRIBEX.mainForm fslmain = null;
		static bool m_XMLLoaded = false;
		public RALMEFENCommands()
		{
		}

		[CommandMethod("RALMEFEN_FSLAPP")]
		public static void RALMEFEN_FSLAPP()
		{
			if (!m_XMLLoaded)
			{
				LoadXMLData();
				m_XMLLoaded = true;
			}
			string symbolPlaced = "";
			if (fslmain == null)
			{
				fslmain = new ELRIBEX.mainForm(true, ref m_Config);
			}
			if (fslmain.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				symbolPlaced = fslmain.m_symbolPlaced;
				if (File.Exists(symbolPlaced))
				{
					Insert insert = new Insert();
					insert.InsertNewSymbol(symbolPlaced, m_Config);
				}
				if (m_Config.AutoReload && !symbolPlaced.Equals(""))
				{
					CaddZone.ApplicationServices.CommandLine.Command("RALMEFEN_FSLAPP");
				}
			}
		}

		[CommandMethod("RALMEFEN_FSLEDIT")]
		public static void RALMEFEN_FSLEDIT()
		{
			if (!m_XMLLoaded)
			{
				LoadXMLData();
				m_XMLLoaded = true;
			}
			Edit edit = new Edit();
			edit.DoEdit(m_Config);
		}

		[CommandMethod("RALMEFEN_FSL2D3D")]
		public static void RALMEFEN_FSL2D3D()
		{
			if (!m_XMLLoaded)
			{
				LoadXMLData();
				m_XMLLoaded = true;
			}
			if (!m_Config.ThreeDSymbolsInstalled)
			{
				Document acDoc = MgdAcApplication.DocumentManager.MdiActiveDocument;
				acDoc.Editor.WriteMessage("\n3D FSL symbols have not been installed\n");
				return;
			}
			TwoDToThreeD twoDTo3D = new TwoDToThreeD();
			twoDTo3D.DoTwoDToThreeD(m_Config);
		}

		[CommandMethod("RALMEFEN_FSL3D2D")]
		public static void RALMEFEN_FSL3D2D()
		{
			if (!m_XMLLoaded)
			{
				LoadXMLData();
				m_XMLLoaded = true;
			}
			ThreeDToTwoD threeDTo2D = new ThreeDToTwoD();
			threeDTo2D.DoThreeDToTwoD(m_Config);
		}

		[CommandMethod("RALMEFEN_FSLSUMMARY", CommandFlags.UsePickSet)]
		public static void RALMEFEN_FSLSUMMARY()
		{
			if (!m_XMLLoaded)
			{
				LoadXMLData();
				m_XMLLoaded = true;
			}
			RALMEFENUtils utils = new RALMEFENUtils();
			string selPath = utils.SelectEntities("Select FSL symbols...", "elribexsummary.xml");

			if (!selPath.Equals(""))
			{
				VALDEVIOSummaryOut summary = new VALDEVIOSummaryOut(ref m_Config);
				summary.Report(selPath);
			}
			else
			{
				Document acDoc = MgdAcApplication.DocumentManager.MdiActiveDocument;
				acDoc.Editor.WriteMessage("\nNo valid FSL symbols selected.\n");
			}
		}

		[CommandMethod("RALMEFEN_FSLSIF", CommandFlags.UsePickSet)]
		public static void RALMEFEN_FSLSIF()
		{
			if (!m_XMLLoaded)
			{
				LoadXMLData();
				m_XMLLoaded = true;
			}
			RALMEFENUtils utils = new RALMEFENUtils();
			string selPath = utils.SelectEntities("Select FSL symbols...", "elribexsif.xml");

			if (!selPath.Equals(""))
			{
				STLCSIFOut sif = new STLCSIFOut(ref m_Config);
				sif.Report(selPath);
			}
			else
			{
				Document acDoc = MgdAcApplication.DocumentManager.MdiActiveDocument;
				acDoc.Editor.WriteMessage("\nNo valid FSL symbols selected.\n");
			}
		}
		[CommandMethod("RALMEFEN_CAPSIF", CommandFlags.UsePickSet)]
		public static void RALMEFEN_CAPSIF()
		{
			if (!m_XMLLoaded)
			{
				LoadXMLData();
				m_XMLLoaded = true;
			}
			RALMEFENUtils utils = new RALMEFENUtils();
			string selPath = utils.SelectEntities("Select FSL symbols...", "elribexcapsif.xml");

			if (!selPath.Equals(""))
			{
				STLCCAPSIFOut sif = new STLCCAPSIFOut(ref m_Config);
				sif.Report(selPath);
			}
			else
			{
				Document acDoc = MgdAcApplication.DocumentManager.MdiActiveDocument;
				acDoc.Editor.WriteMessage("\nNo valid FSL symbols selected.\n");
			}
		}

		[CommandMethod("RALMEFEN_FSLOPTIONS", CommandFlags.UsePickSet)]
		public static void RALMEFEN_FSLOPTIONS()
		{
			if (!m_XMLLoaded)
			{
				LoadXMLData();
				m_XMLLoaded = true;
			}
			ELRIBEXOptions options = new ELRIBEXOptions(ref m_Config);
			options.ShowDialog();
			options.Dispose();
			if (fslmain != null)
			{
				fslmain.saveSettings();
				fslmain.Dispose();
				fslmain = new ELRIBEX.mainForm(true, ref m_Config);
			}
		}

		[CommandMethod("RALMEFEN_FSLHELP", CommandFlags.Transparent | CommandFlags.UsePickSet)]
		public static void RALMEFEN_FSLHELP()
		{
			m_Interface.CheckForUpdates();
			m_Interface.CheckForFirstRun();
			try
			{
				Process.Start(m_Config.HelpLink);
			}
			catch (SecurityException)
			{
			}
		}

		[CommandMethod("RALMEFEN_FSLSUPPORT", CommandFlags.Transparent | CommandFlags.UsePickSet)]
		public static void RALMEFEN_FSLSUPPORT()
		{
			m_Interface.CheckForUpdates();
			m_Interface.CheckForFirstRun();
			VALDEVIOSupport support = new VALDEVIOSupport(ref m_Config);
			support.ShowDialog();
			support.Dispose();
		}

		[CommandMethod("RALMEFEN_FSLABOUT", CommandFlags.Transparent | CommandFlags.UsePickSet)]
		public static void RALMEFEN_FSLABOUT()
		{
			m_Interface.CheckForUpdates();
			m_Interface.CheckForFirstRun();
			AboutForm about = new AboutForm(ref m_Config);
			about.ShowDialog();
			about.Dispose();
		}

		[CommandMethod("FSL")]
		public static void FSL()
		{
			RALMEFENUtils utils = new RALMEFENUtils();
			utils.RunFSLCommand();
		}

		[CommandMethod("RALMEFEN_FSLMENULOAD")]
		public static void RALMEFEN_FSLMENULOAD()
		{
			RALMEFENUtils utils = new RALMEFENUtils();
			utils.RunFSLCommand();
		}

		[CommandMethod("RALMEFEN_FSLMENUUNLOAD")]
		public static void RALMEFEN_FSLMENUUNLOAD()
		{
			RALMEFENUtils utils = new RALMEFENUtils();
			utils.UnLoadMenu();
		}

		[CommandMethod("RALMEFEN_CONVERTLAYERSDOD")]
		public static void RALMEFEN_CONVERTLAYERSDOD()
		{
			RALMEFENUtils utils = new RALMEFENUtils();
			utils.ConvertLayersForDOD();
		}

		[CommandMethod("RALMEFEN_RCUI")]
		public void RemovePartialCUI()
		{
			RALMEFENUtils utils = new RALMEFENUtils();
			utils.RemoveFSLPartialCUI();
		}

		public static void LoadXMLData()
		{
			m_Interface.CheckForUpdates();
			m_Interface.CheckForFirstRun();
			
			Document acDoc = MgdAcApplication.DocumentManager.MdiActiveDocument;
			acDoc.Editor.WriteMessage("\nLoading FSL symbol database... Please wait... \n");

			if (!m_XMLLoaded)
			{
				m_Config.LoadXML();
				m_XMLLoaded = true;
			}
		}
	}
}
