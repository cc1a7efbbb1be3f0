/*
 * Registers the AutoCAD commands of the FSL add-in and routes each one to a worker class. All
 * commands share one static ELRIBEXInterface, one ELRIBEXConfig and a flag recording whether the
 * symbol XML has been loaded. Eight commands call LoadXMLData once per session and then pass the
 * shared config to their worker, so settings changed in the options dialog reach every later
 * command. The insert dialog form is cached in a static field and rebuilt after the options
 * change. Help, support and about run only the update and first-run checks, and the menu, layer
 * and CUI commands go straight to RALMEFENUtils with neither.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Security;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using ELRIBEX;

namespace PELNEREN
{
    public class RALMEFENCommands
    {
        /// <summary>
        /// Static field initializers run in textual order, so m_Interface exists before m_Config is
        /// read from it; swapping these two fields would call GetConfig on null while the type
        /// initializes.
        /// </summary>
        private static ELRIBEXInterface m_Interface = new ELRIBEXInterface();
        private static ELRIBEXConfig m_Config = m_Interface.GetConfig();
        /// <summary>
        /// Set by the commands after LoadXMLData and also inside it; it is private and never reset,
        /// so the XML is loaded at most once for the life of the class's static state.
        /// </summary>
        private static bool m_XMLLoaded = false;
        /// <summary>
        /// The main form is kept between runs so its state persists. RALMEFEN_FSLOPTIONS rebuilds it
        /// after the options change.
        /// </summary>
        private static mainForm fslmain = null;

        #region class commands

        public RALMEFENCommands()
        {
            
        }

        #endregion


        #region Commands

        [CommandMethod("RALMEFEN_FSLAPP", CommandFlags.Modal)]
        public static void RALMEFEN_FSLAPP()
        {
            // Same once-only gate as the other commands: whichever of them runs first pays the
            // load cost and prints the wait message.
            if (!m_XMLLoaded)
            {
                LoadXMLData();
                m_XMLLoaded = true;
            }

            string FSLSymbol = "";

            // Created once and reused; a form shown with ShowDialog is hidden rather than disposed
            // when closed, so m_symbolPlaced stays readable and the form's state carries over to
            // the next run.
            if (fslmain == null)
            {
                fslmain = new mainForm(true, ref m_Config);
            }


            if (fslmain.ShowDialog() == DialogResult.OK)
            {
                FSLSymbol = fslmain.m_symbolPlaced;
                // m_symbolPlaced is treated as a file path; a missing file skips the insert but
                // not the reload check below.
                if (File.Exists(FSLSymbol))
                {
                    Insert ins = new Insert();
                    ins.InsertNewSymbol(FSLSymbol, m_Config);
                }
                // With AutoReload on and a non-empty symbol chosen, RALMEFEN_FSLAPP is issued
                // again through the command line so another symbol can be placed; choosing nothing
                // ends the loop.
                if (m_Config.AutoReload && !FSLSymbol.Equals(""))
                {
                    CaddZone.ApplicationServices.CommandLine.Command("RALMEFEN_FSLAPP");
                }

            }

        }

        [CommandMethod("RALMEFEN_FSLEDIT", CommandFlags.Modal)]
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


        [CommandMethod("RALMEFEN_FSL2D3D", CommandFlags.Modal)]
        public static void RALMEFEN_FSL2D3D()
        {
            if (!m_XMLLoaded)
            {
                LoadXMLData();
                m_XMLLoaded = true;
            }

            // Only this direction checks the install flag; RALMEFEN_FSL3D2D runs without it.
            if (m_Config.ThreeDSymbolsInstalled == false)
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage("\n3D FSL symbols have not been installed\n");
                return;
            }

            TwoDToThreeD twoDTo3D = new TwoDToThreeD();
            twoDTo3D.DoTwoDToThreeD(m_Config);
        }

        [CommandMethod("RALMEFEN_FSL3D2D", CommandFlags.Modal)]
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


        /// <summary>
        /// NoUndoMarker keeps this and the other report, options and info commands out of the
        /// drawing's undo history.
        /// </summary>
        [CommandMethod("RALMEFEN_FSLSUMMARY", CommandFlags.NoUndoMarker)]
        public static void RALMEFEN_FSLSUMMARY()
        {
            if (!m_XMLLoaded)
            {
                LoadXMLData();
                m_XMLLoaded = true;
            }
            RALMEFENUtils u = new RALMEFENUtils();
            // SelectEntities returns the path of an XML file describing the picked symbols, or an
            // empty string when none were valid; the three report commands differ only in the file
            // name passed and the writer class used.
            string filePath = u.SelectEntities("Select FSL symbols...", "elribexsummary.xml");
            if (!filePath.Equals(""))
            {
                VALDEVIOSummaryOut sum = new VALDEVIOSummaryOut(ref m_Config);
                sum.Report(filePath);
            }
            else
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage("\nNo valid FSL symbols selected.\n");
            }
        }

        [CommandMethod("RALMEFEN_FSLSIF", CommandFlags.NoUndoMarker)]
        public static void RALMEFEN_FSLSIF()
        {
            if (!m_XMLLoaded)
            {
                LoadXMLData();
                m_XMLLoaded = true;
            }
            RALMEFENUtils u = new RALMEFENUtils();
            string filePath = u.SelectEntities("Select FSL symbols...", "elribexsif.xml");
            if (!filePath.Equals(""))
            {
                STLCSIFOut sif = new STLCSIFOut(ref m_Config);

                sif.Report(filePath);
            }
            else
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage("\nNo valid FSL symbols selected.\n");
            }
        }

        [CommandMethod("RALMEFEN_CAPSIF", CommandFlags.NoUndoMarker)]
        public static void RALMEFEN_CAPSIF()
        {
            if (!m_XMLLoaded)
            {
                LoadXMLData();
                m_XMLLoaded = true;
            }

            RALMEFENUtils u = new RALMEFENUtils();
            string filePath = u.SelectEntities("Select FSL symbols...", "elribexcapsif.xml");
            if (!filePath.Equals(""))
            {
                STLCCAPSIFOut sif = new STLCCAPSIFOut(ref m_Config);

                sif.Report(filePath);
            }
            else
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage("\nNo valid FSL symbols selected.\n");
            }
        }

        [CommandMethod("RALMEFEN_FSLOPTIONS", CommandFlags.NoUndoMarker)]
        public static void RALMEFEN_FSLOPTIONS()
        {
            if (!m_XMLLoaded)
            {
                LoadXMLData();
                m_XMLLoaded = true;
            }
            ELRIBEXOptions opt = new ELRIBEXOptions(ref m_Config);

            // The dialog result is ignored, so even a cancelled dialog leads to the cached form
            // being rebuilt below.
            opt.ShowDialog();
            // Modal forms are not disposed when closed, so it is disposed here.
            opt.Dispose();

            // The cached form saves its settings and is replaced, so the next RALMEFEN_FSLAPP uses the
            // updated config.
            if (fslmain != null)
            {
                fslmain.saveSettings();
                fslmain.Dispose();
                fslmain = new mainForm(true, ref m_Config);
            }

        }

        /// <summary>
        /// Transparent lets help, support and about run inside another active command; they run the
        /// update and first-run checks but never load the XML.
        /// </summary>
        [CommandMethod("RALMEFEN_FSLHELP", CommandFlags.NoUndoMarker | CommandFlags.Transparent)]
        public static void RALMEFEN_FSLHELP()
        {
            m_Interface.CheckForUpdates();
            m_Interface.CheckForFirstRun();
            try
            {
                // Only SecurityException is swallowed; any other failure to open the help link
                // propagates to AutoCAD.
                Process.Start(m_Config.HelpLink);
            }
            catch (SecurityException)
            {
            }
        }

        [CommandMethod("RALMEFEN_FSLSUPPORT", CommandFlags.NoUndoMarker | CommandFlags.Transparent)]
        public static void RALMEFEN_FSLSUPPORT()
        {
            m_Interface.CheckForUpdates();
            m_Interface.CheckForFirstRun();
            VALDEVIOSupport sup = new VALDEVIOSupport(ref m_Config);

            sup.ShowDialog();
            sup.Dispose();
        }

        [CommandMethod("RALMEFEN_FSLABOUT", CommandFlags.NoUndoMarker | CommandFlags.Transparent)]
        public static void RALMEFEN_FSLABOUT()
        {
            m_Interface.CheckForUpdates();
            m_Interface.CheckForFirstRun();
            AboutForm about = new AboutForm(ref m_Config);

            about.ShowDialog();
            about.Dispose();
        }

        /// <summary>
        /// FSL and RALMEFEN_FSLMENULOAD run the same call.
        /// </summary>
        [CommandMethod("FSL", CommandFlags.Modal)]
        public static void FSL()
        {
            RALMEFENUtils u = new RALMEFENUtils();

            u.RunFSLCommand();
        }

        [CommandMethod("RALMEFEN_FSLMENULOAD", CommandFlags.Modal)]
        public static void RALMEFEN_FSLMENULOAD()
        {
            RALMEFENUtils u = new RALMEFENUtils();

            u.RunFSLCommand();
        }

        [CommandMethod("RALMEFEN_FSLMENUUNLOAD", CommandFlags.Modal)]
        public static void RALMEFEN_FSLMENUUNLOAD()
        {
            RALMEFENUtils u = new RALMEFENUtils();

            u.UnLoadMenu();
        }

        [CommandMethod("RALMEFEN_CONVERTLAYERSDOD", CommandFlags.Modal)]
        public static void RALMEFEN_CONVERTLAYERSDOD()
        {
            RALMEFENUtils u = new RALMEFENUtils();
            u.ConvertLayersForDOD();
        }

        /// <summary>
        /// Unlike the other commands this is an instance method, so AutoCAD creates a RALMEFENCommands
        /// instance per document to run it.
        /// </summary>
        [CommandMethod("RALMEFEN_RCUI")]
        public void RemovePartialCUI()
        {
            RALMEFENUtils u = new RALMEFENUtils();
            u.RemoveFSLPartialCUI();
        }

        #endregion

        /// <summary>
        /// Runs the update and first-run checks and prints the wait message on every call, but
        /// loads the XML only while the flag is false, so a call after loading just repeats the
        /// checks and the message.
        /// </summary>
        public static void LoadXMLData()
        {
            m_Interface.CheckForUpdates();
            m_Interface.CheckForFirstRun();

            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            doc.Editor.WriteMessage("\nLoading FSL symbol database... Please wait... \n");

            if (!m_XMLLoaded)
            {
                m_Config.LoadXML();
                m_XMLLoaded = true;
            }
        }

    }
}
