/*
 * Runs ELRIBEX jobs through FslHost's Program.Run on a fresh sample install. Dialogs are answered
 * by Ui handlers registered in the order they should appear, each optionally waiting for a
 * condition such as Filled before it fires. Results are checked in the returned strings, the
 * symbol XML and DWG files written to the working folder, the config read back through a new
 * ELRIBEXInterface, the registry, and the folder contents. Registry and install state written by
 * one Run is what the next Run in the same test reads, so the order of runs matters.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ELRIBEX;
using FslHost;
using Microsoft.Win32;
using Xunit;

namespace FslTests
{
    /// <summary>ELRIBEX's jobs as FslHost runs them on the sample install.</summary>
    public class ElribexTests
    {
        static ListViewItem Row(Form f, string list, string text, string sq)
        {
            // SubItems[2] is the SQ column; First throws when no row matches, failing the test
            // inside the handler.
            return Ui.Find<ListView>(f, list).Items.Cast<ListViewItem>().First(i => i.Text == text && i.SubItems[2].Text == sq);
        }

        static bool Filled(Form f)
        {
            // The main window fills its three lists in stages, so handlers wait until all three
            // have content.
            return Ui.Find<ListView>(f, "stylesLv").Items.Count > 0 && Ui.Find<ListView>(f, "symbolsLv").Items.Count > 0
                && Ui.Find<TreeView>(f, "hierarchyTv").Nodes.Count > 0;
        }

        static string Symbol(string xmlFile, string element)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlFile);
            // Reads one element of the first SYMBOL in the written file; a missing element fails
            // on InnerText.
            return doc.SelectSingleNode("FSLSymbols/SYMBOL/" + element).InnerText;
        }

        [Fact]
        public void InsertGivesTheChosenSymbolFromEachTabAndRemembersIt()
        {
            string prefix = Sample.Install();
            string working = prefix + "/public/FenvalorFSL/Working/";
            // A second gray chair row, the default one: each list shows the gray chair once, from this row.
            File.WriteAllText(prefix + "/data/Symbols2.4.xml", File.ReadAllText(prefix + "/data/Symbols2.4.xml").Replace("</Symbols>",
                "<Symbol vc=\"TSA\" sn=\"TSA-C100\" sd=\"Task chair\" sq=\"GY\" ca=\"TSA\" syn=\"CHAIR100\" syd=\"Task chair\" qd=\"Gray mesh\" d=\"2\" Zip2d=\"tsa2d.zip\" Zip3d=\"tsa3d.zip\" /></Symbols>"));
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            string styleXml, symbolXml, productXml, shownFirst = null;
            using (Ui ui = new Ui())
            {
                ui.On<mainForm>(f =>
                {
                    // With no last selection each list starts on its first row.
                    shownFirst = string.Join("|", new[] { "stylesLv", "symbolsLv" }.SelectMany(l => Ui.Find<ListView>(f, l).Items.Cast<ListViewItem>())
                        .Where(i => i.Selected || i.SubItems[2].Text == "GY").Select(i => i.Text + ":" + i.SubItems[2].Text + ":" + i.SubItems[3].Text));
                    Row(f, "stylesLv", "TSA-C100", "GY").Selected = true;
                    Ui.Find<RadioButton>(f, "rb3D").Checked = true;
                    Ui.Click(f, "Insert");
                }, f => Filled(f) && new[] { "stylesLv", "symbolsLv" }.All(l => Ui.Find<ListView>(f, l).Items.Cast<ListViewItem>().Any(i => i.Selected)));
                // Insert returns the path of the symbol XML it wrote to the working folder.
                styleXml = Program.Run(fsl, "Insert");

                ui.On<mainForm>(f =>
                {
                    // Tab 1 inserts from the symbols list and tab 2 from the product tree, whose
                    // third level is taken here.
                    Ui.Find<TabControl>(f, "tabControl1").SelectedIndex = 1;
                    Row(f, "symbolsLv", "DESK6030L", "LR").Selected = true;
                    Ui.Find<RadioButton>(f, "rb2D").Checked = true;
                    Ui.Click(f, "Insert");
                }, Filled);
                symbolXml = Program.Run(fsl, "Insert");

                ui.On<mainForm>(f =>
                {
                    TreeView tree = Ui.Find<TreeView>(f, "hierarchyTv");
                    Ui.Find<TabControl>(f, "tabControl1").SelectedIndex = 2;
                    tree.SelectedNode = tree.Nodes[0].Nodes[0].Nodes[0];
                    Ui.Click(f, "Insert");
                }, Filled);
                productXml = Program.Run(fsl, "Insert");
                Assert.Empty(ui.Unexpected);
            }

            Assert.Equal("TSA-C100:BK:Black fabric|TSA-C100:GY:Gray mesh|CHAIR100:BK:Black fabric|CHAIR100:GY:Gray mesh", shownFirst);
            // The 3D radio choice gives a _3D file name; the DWG is written beside the XML.
            Assert.Equal(working + "CHAIR100_3D.xml", styleXml.Replace('\\', '/'));
            Assert.True(File.Exists(working + "CHAIR100_3D.dwg"));
            Assert.Equal(new[] { "CHAIR100", "TSA-C100", "GY", "Task chair", "Task chair", "TSA" },
                new[] { "REFTAG", "STYLE", "SQ", "DESC1", "DESC2", "CATLG" }.Select(e => Symbol(styleXml, e)));
            Assert.Equal("DESK6030L", Symbol(symbolXml, "REFTAG"));
            Assert.True(File.Exists(working + "DESK6030L_2D.dwg"));
            Assert.Equal("TSA-D6030", Symbol(productXml, "STYLE"));
            Assert.True(File.Exists(working + "DESK6030_2D.dwg"));

            // A new session opens on the same catalog, tab and product.
            string shown = null;
            using (Ui ui = new Ui())
            {
                ui.On<mainForm>(f =>
                {
                    TreeView tree = Ui.Find<TreeView>(f, "hierarchyTv");
                    shown = Ui.Find<ComboBox>(f, "catalogCb").Text + "|" + Ui.Find<TabControl>(f, "tabControl1").SelectedIndex + "|" + tree.SelectedNode.Text;
                    Ui.Click(f, "Cancel");
                }, f => Filled(f) && Ui.Find<TreeView>(f, "hierarchyTv").SelectedNode != null);
                // A cancelled Insert returns an empty string.
                Assert.Equal("", Program.Run(new ELRIBEXInterface(), "Insert"));
            }
            // The next session reopens on the catalog, the tab index (2) and the tree node used
            // last.
            Assert.Equal("Answer Furniture System|2|Desk 60x30", shown);
        }

        [Fact]
        public void InsertWithoutAChoiceOrWithoutItsZipShowsAnErrorAndStays()
        {
            string prefix = Sample.Install();
            // Removing the panel catalog's 2D zip makes the later PCS-P48 insert fail.
            File.Delete(prefix + "/data/symbols/pcs2d.zip");
            string result;
            using (Ui ui = new Ui())
            {
                // The list starts on its first row: that choice is undone first.
                ui.On<mainForm>(f =>
                  {
                      // Clearing the default selection makes the first Insert have no choice,
                      // which raises the first message box.
                      Ui.Find<ListView>(f, "stylesLv").SelectedItems.Clear();
                      Ui.Click(f, "Insert");
                  }, f => Filled(f) && Ui.Find<ListView>(f, "stylesLv").SelectedItems.Count > 0)
                  .Message("Fenvalor")
                  .On<mainForm>(f => Ui.Find<ComboBox>(f, "catalogCb").SelectedItem = "Panel and Case System")
                  .On<mainForm>(f =>
                  {
                      Row(f, "stylesLv", "PCS-P48", "").Selected = true;
                      Ui.Click(f, "Insert");
                  }, f => Filled(f) && Ui.Find<ListView>(f, "stylesLv").Items[0].Text.StartsWith("PCS"))
                  .Message("Fenvalor")
                  .On<mainForm>(f => Ui.Click(f, "Cancel"));
                result = Program.Run(new ELRIBEXInterface(), "Insert");
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
            }
            Assert.Equal("", result);
            // The failed insert writes no DWG to the working folder.
            Assert.False(File.Exists(prefix + "/public/FenvalorFSL/Working/PANEL48_2D.dwg"));
        }

        [Fact]
        public void OptionsAreSavedAndReadBackOnlyWithExistingFoldersAndAValidScale()
        {
            string prefix = Sample.Install();
            string output = prefix + "/reports";
            Directory.CreateDirectory(output);
            using (Ui ui = new Ui())
            {
                ui.On<ELRIBEXOptions>(f =>
                  {
                      Ui.Find<TextBox>(f, "outputEd").Text = prefix + "/missing";
                      Ui.Click(f, "OK");
                  })
                  .Message("User output directory does not exist");
                Program.Run(new ELRIBEXInterface(), "Options");
                // A new interface reads the stored config, so this shows the refused folder was
                // not saved.
                Assert.NotEqual(prefix + "/missing", new ELRIBEXInterface().GetConfig().OutputDirectory);
                // Mono closes a dialog as soon as its DialogResult button is pressed, so the
                // refused dialog is opened again.
                ui.On<ELRIBEXOptions>(f =>
                  {
                      Ui.Find<TextBox>(f, "outputEd").Text = output;
                      Ui.Find<TextBox>(f, "txtScale").Text = "0.0125";
                      Ui.Find<CheckBox>(f, "enablePreviewCk").Checked = false;
                      Ui.Find<CheckBox>(f, "autoReloadCk").Checked = true;
                      Ui.Find<CheckBox>(f, "autoUpdateCk").Checked = true;
                      // Index 1 of the frequency list is stored as 7 days, as asserted at 514.
                      Ui.Find<ComboBox>(f, "frequencyCb").SelectedIndex = 1;
                      Ui.Click(f, "OK");
                  });
                Program.Run(new ELRIBEXInterface(), "Options");
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
            }
            ELRIBEXConfig config = new ELRIBEXInterface().GetConfig();
            Assert.Equal(output, config.OutputDirectory);
            Assert.Equal(0.0125, config.Scale);
            Assert.False(config.ShowPreview);
            Assert.True(config.AutoReload);
            Assert.True(config.CheckForUpdates);
            Assert.Equal(7, config.UpdateDaysToWait);

            // A yearly check, stored by hand, is shown and kept.
            Registry.CurrentUser.CreateSubKey(@"Software\Fenvalor\ELRIBEX").SetValue("UpdateDaysToWait", 365);
            string frequency = null;
            using (Ui ui = new Ui())
            {
                ui.On<ELRIBEXOptions>(f =>
                  {
                      frequency = Ui.Find<ComboBox>(f, "frequencyCb").Text;
                      // A non-numeric scale raises the invalid-scale message; afterwards Scale
                      // reads 1.0 rather than the 0.0125 saved before.
                      Ui.Find<TextBox>(f, "txtScale").Text = "one";
                      Ui.Click(f, "OK");
                  })
                  .Message("Entered scale is invalid");
                Program.Run(new ELRIBEXInterface(), "Options");
                Assert.Empty(ui.Unexpected);
            }
            Assert.Equal(1.0, new ELRIBEXInterface().GetConfig().Scale);
            Assert.Equal("Yearly", frequency);
            Assert.Equal(365, new ELRIBEXInterface().GetConfig().UpdateDaysToWait);
        }

        [Fact]
        public void AboutSupportHelpAndClearWorkingDir()
        {
            string prefix = Sample.Install();
            string working = prefix + "/public/FenvalorFSL/Working/";
            string opened = Sample.Browser(prefix);
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            string about = null, support = null;
            using (Ui ui = new Ui())
            {
                ui.On<AboutForm>(f =>
                  {
                      about = string.Join("|", Ui.All(f).Select(c => c.Text));
                      Ui.Click(f, "OK");
                  })
                  .On<VALDEVIOSupport>(f =>
                  {
                      support = string.Join("|", Ui.All(f).Select(c => c.Text));
                      Ui.Click(f, "OK");
                  });
                Program.Run(fsl, "About");
                Program.Run(fsl, "TechSupport");
                // A stray file is put in the working folder so ClearWorkingDir has something to
                // remove.
                File.WriteAllText(working + "old.dwg", "x");
                Program.Run(fsl, "Help");
                Program.Run(fsl, "ClearWorkingDir");
                Assert.Empty(ui.Unexpected);
            }
            Assert.Contains("Version 2.51", about);
            Assert.Contains("http://www.fenvalor.example/", about);
            Assert.Contains("555-555-0100", support);
            Assert.Contains("http://www.fenvalor.example/help/", support);
            Assert.Equal("http://www.fenvalor.example/help/", Sample.Opened(opened));
            Assert.Empty(Directory.GetFiles(working));
        }

        [Fact]
        public void SymbolZipsAreFoundAndExtractedAlsoFromTheCache()
        {
            string prefix = Sample.Install();
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            // A symbol name and dimension map to the catalog zip holding it; an unknown symbol
            // gives an empty string.
            Assert.Equal(prefix + "/data/symbols/tsa2d.zip", Program.Run(fsl, "GetSymbolZipLocation TABLE42 2D").Replace('\\', '/'));
            Assert.Equal(prefix + "/data/symbols/pcs3d.zip", Program.Run(fsl, "GetSymbolZipLocation STOR36 3D").Replace('\\', '/'));
            Assert.Equal("", Program.Run(fsl, "GetSymbolZipLocation NOSUCH 2D"));

            string outDir = prefix + "/out";
            Directory.CreateDirectory(outDir);
            // "1" means the entry was extracted under the new name; z="30" marks the file as 3D
            // content.
            Assert.Equal("1", Program.Run(fsl, "ExtractSymbolFromZipfile " + prefix + "/data/symbols/tsa3d.zip TABLE42.dwg " + outDir + " T3.dwg"));
            Assert.Contains("z=\"30\"", File.ReadAllText(outDir + "/T3.dwg"));
            // A zip that is gone: the cache names the catalog's 2D zip, turned into its 3D one.
            Assert.Equal("1", Program.Run(fsl, "ExtractSymbolFromZipfile " + prefix + "/data/symbols\\old3d.zip TABLE42.dwg " + outDir + " T3C.dwg"));
            Assert.Equal(File.ReadAllText(outDir + "/T3.dwg"), File.ReadAllText(outDir + "/T3C.dwg"));
            // In neither the zip nor the cache: nothing written.
            Assert.Equal("-1", Program.Run(fsl, "ExtractSymbolFromZipfile " + prefix + "/data/symbols\\tsa3d.zip NOSUCH.dwg " + outDir + " N.dwg"));
            Assert.False(File.Exists(outDir + "/N.dwg"));
        }

        [Fact]
        public void SettingsFollowTheStoreAndACdFirstRunInstallsEverything()
        {
            string prefix = Sample.Install();
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            // No symbols are loaded until a CAD platform is set; SetCADPlatform with true loads
            // seven rows.
            Assert.Equal("0", fsl.GetConfig().dtSymbols.Rows.Count.ToString());
            Program.Run(fsl, "SetCADPlatform AutoCAD true");
            Assert.Equal("AutoCAD", fsl.GetConfig().CADPlatform);
            Assert.Equal(7, fsl.GetConfig().dtSymbols.Rows.Count);

            Registry.CurrentUser.CreateSubKey(@"Software\Fenvalor\ELRIBEX\ECATs").SetValue("All_3d", "0");
            Registry.CurrentUser.CreateSubKey(@"Software\Fenvalor\ELRIBEX").SetValue("AutoReload", 1);
            Program.Run(fsl, "LoadData false");
            // With All_3d "0", 3D symbols read as not installed on the default install type.
            Assert.Equal("False", Program.Run(fsl, "ThreeDSymbolsInstalled"));
            Assert.Equal("True", Program.Run(fsl, "AutoReload"));
            Sample.SetMachineValue("InstallType", "Web");
            Program.Run(fsl, "LoadData false");
            // Switching the install type to Web makes 3D symbols read as installed, even though
            // All_3d is still "0".
            Assert.Equal("True", Program.Run(fsl, "ThreeDSymbolsInstalled"));

            Sample.SetMachineValue("InstallType", "CD");
            Program.Run(fsl, "LoadData false");
            // A CD install starts as a first run; CheckForFirstRun saves FirstRun false and
            // InstalledCatalogs "*", which a new interface reads back.
            Assert.True(fsl.GetConfig().FirstRun);
            Program.Run(fsl, "CheckForFirstRun");
            ELRIBEXConfig saved = new ELRIBEXInterface().GetConfig();
            Assert.False(saved.FirstRun);
            Assert.Equal("*", saved.InstalledCatalogs);
        }
    }
}
