/*
 * Exercises update checks, first runs, the catalog manager, symbols on demand and the preview
 * through Program.Run on a fresh sample install, with a Cdn object alive while the commands run.
 * The helpers select a style row in the insert form, tell when its style list has filled, read the
 * preview image, write the per-user FSLUpdate.xml, and remove or check the PCS catalog files under
 * data. Each test sets up state through the registry and files, queues answers on a Ui, runs
 * commands, and then checks files and the config read back through a new ELRIBEXInterface.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ELRIBEX;
using FslHost;
using Microsoft.Win32;
using Xunit;

namespace FslTests
{
    /// <summary>Data updates from the CDN stand-in, as FslHost runs them on the sample install.</summary>
    public class UpdateTests
    {
        /// <summary>
        /// Selects the row whose text is the style and whose third column is the SQ; First throws
        /// if no such row exists.
        /// </summary>
        static void Select(Form f, string style, string sq)
        {
            Ui.Find<ListView>(f, "stylesLv").Items.Cast<ListViewItem>().First(i => i.Text == style && i.SubItems[2].Text == sq).Selected = true;
        }

        /// <summary>
        /// Used as a Ready check, so the insert form is acted on only after its styles list has
        /// rows.
        /// </summary>
        static bool Filled(Form f)
        {
            return Ui.Find<ListView>(f, "stylesLv").Items.Count > 0;
        }

        static Image Preview(Form f)
        {
            return Ui.Find<PictureBox>(f, "previewPb").Image;
        }

        /// <summary>FSLUpdate.xml of an install whose first run is done, for a user who has run it (it is read only then).</summary>
        static void Shared(string data, string catalogs, string more = "")
        {
            // The key is created if it is missing and closed at once; only its existence matters
            // here.
            Registry.CurrentUser.CreateSubKey(@"Software\Fenvalor\ELRIBEX\Settings").Dispose();
            // lastUpdate is today's date in the current culture's short format, and more adds
            // further elements before the closing tag.
            File.WriteAllText(data + "Utils/FSLUpdate.xml", "<FSL_HKCU_SharedValues><FirstRun>0</FirstRun><InstalledCats>" + catalogs
                + "</InstalledCats><lastUpdate>" + DateTime.Today.ToShortDateString() + "</lastUpdate>" + more + "</FSL_HKCU_SharedValues>");
        }

        /// <summary>
        /// Removes the PCS hierarchy and both symbol zips, so a test can see which of them a later
        /// update brings back.
        /// </summary>
        static void RemovePcs(string data)
        {
            File.Delete(data + "Hierarchy/PCS.xml");
            File.Delete(data + "symbols/pcs2d.zip");
            File.Delete(data + "symbols/pcs3d.zip");
        }

        static bool HasPcs(string data)
        {
            // True only when the hierarchy matches the sample's copy and both zips exist.
            return File.ReadAllText(data + "Hierarchy/PCS.xml") == File.ReadAllText(Sample.Dir + "/data/Hierarchy/PCS.xml")
                && File.Exists(data + "symbols/pcs2d.zip") && File.Exists(data + "symbols/pcs3d.zip");
        }

        /// <summary>
        /// With a Cdn given 2.60, Update Now only announces the new version and fetches nothing.
        /// With the default Cdn it runs the update, which restores Symbols2.4.xml, fetches both
        /// zips and the PCS hierarchy, and shows today as the last update date. The catalog manager
        /// button is disabled on this install.
        /// </summary>
        [Fact]
        public void UpdateNowAnnouncesANewVersionOrFetchesTheData()
        {
            string data = Sample.Install() + "/data/";
            using (new Cdn("2.60"))
            using (Ui ui = new Ui())
            {
                ui.On<ELRIBEXOptions>(f => Ui.Click(f, "Update Now"))
                  .Message("New version available!")
                  .On<ELRIBEXOptions>(f => Ui.Click(f, "Cancel"));
                Program.Run(new ELRIBEXInterface(), "Options");
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
            }
            Assert.False(File.Exists(data + "Catalogs2.4.zip"));

            // A stub that the update must replace with the sample's Symbols2.4.xml.
            File.WriteAllText(data + "Symbols2.4.xml", "<Symbols />");
            RemovePcs(data);
            // All_3d set to 0 is the case in which the final checks expect only the 2D PCS zip.
            Registry.CurrentUser.CreateSubKey(@"Software\Fenvalor\ELRIBEX\ECATs").SetValue("All_3d", "0");
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            string shown = null;
            bool catalogManager = true;
            using (new Cdn())
            using (Ui ui = new Ui())
            {
                ui.On<ELRIBEXOptions>(f =>
                  {
                      catalogManager = Ui.Find<Button>(f, "btnCatalogManager").Enabled;
                      Ui.Click(f, "Update Now");
                  })
                  .Message("Update Process Completed.")
                  .On<ELRIBEXOptions>(f =>
                  {
                      shown = Ui.Find<Label>(f, "lblLastUpdated").Text;
                      Ui.Click(f, "Cancel");
                  });
                Program.Run(fsl, "Options");
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
            }
            Assert.False(catalogManager);
            Assert.Equal(DateTime.Today.ToShortDateString(), shown);
            Assert.Equal(DateTime.Today, new ELRIBEXInterface().GetConfig().LastUpdate.Date);
            // The same fsl instance must see seven symbol rows once the update has run.
            Assert.Equal(7, fsl.GetConfig().dtSymbols.Rows.Count);
            Assert.Equal(File.ReadAllText(Sample.Dir + "/data/Symbols2.4.xml"), File.ReadAllText(data + "Symbols2.4.xml"));
            Assert.True(File.Exists(data + "Catalogs2.4.zip") && File.Exists(data + "Symbols2.4.zip"));
            Assert.Equal(File.ReadAllText(Sample.Dir + "/data/Hierarchy/PCS.xml"), File.ReadAllText(data + "Hierarchy/PCS.xml"));
            // No 3D symbols on this CD install: only the 2D zip comes.
            Assert.True(File.Exists(data + "symbols/pcs2d.zip"));
            Assert.False(File.Exists(data + "symbols/pcs3d.zip"));
        }

        /// <summary>
        /// With checks on and a 7-day wait, a new version is announced once per session even when
        /// checked twice, and nothing is fetched. With the current version the first check updates;
        /// a second check right after it fetches nothing, because the next date is then 7 days
        /// away.
        /// </summary>
        [Fact]
        public void CheckForUpdatesUpdatesOnlyWhenDue()
        {
            string data = Sample.Install() + "/data/";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Fenvalor\ELRIBEX"))
            {
                key.SetValue("CheckForUpdates", 1);
                key.SetValue("UpdateDaysToWait", 7);
            }
            // A new version is announced once a session, and nothing is fetched.
            using (new Cdn("2.60"))
            using (Ui ui = new Ui())
            {
                ui.Message("New version available!");
                ELRIBEXInterface fsl = new ELRIBEXInterface();
                Program.Run(fsl, "CheckForUpdates");
                Program.Run(fsl, "CheckForUpdates");
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
                Assert.False(File.Exists(data + "Catalogs2.4.zip"));
            }
            using (new Cdn())
            using (Ui ui = new Ui())
            {
                ui.Message("Update Process Completed.");
                Program.Run(new ELRIBEXInterface(), "CheckForUpdates");
                Assert.True(File.Exists(data + "Catalogs2.4.zip"));

                // Deleting the zip shows whether the second check fetched again.
                File.Delete(data + "Catalogs2.4.zip");
                Program.Run(new ELRIBEXInterface(), "CheckForUpdates");
                Assert.False(File.Exists(data + "Catalogs2.4.zip"));
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
            }
            ELRIBEXConfig saved = new ELRIBEXInterface().GetConfig();
            Assert.Equal(DateTime.Today, saved.LastUpdate.Date);
            // NextUpdateDate is today plus UpdateDaysToWait.
            Assert.Equal(DateTime.Today.AddDays(7), saved.NextUpdateDate);
        }

        /// <summary>
        /// On first run, a Web network master offers to import the previous install (answered Yes).
        /// The import moves Hierarchy files, with subfolders, plus Output and User into data and
        /// leaves no folders under old. The run then updates and opens the catalog manager with
        /// nothing checked, and checking PCS installs and fetches it. Runs for a standalone install
        /// and a network client follow under the same Ui.
        /// </summary>
        [Fact]
        public void FirstRunOfAWebInstallUpdatesThenOpensTheCatalogManager()
        {
            string prefix = Sample.Install();
            string data = prefix + "/data/";
            Directory.CreateDirectory(prefix + "/old/Hierarchy/sub");
            File.WriteAllText(prefix + "/old/Hierarchy/OLD.xml", "<Catalog />");
            File.WriteAllText(prefix + "/old/Hierarchy/sub/SUB.xml", "<Catalog />");
            Directory.CreateDirectory(prefix + "/old/Output");
            File.WriteAllText(prefix + "/old/Output/report.html", "");
            Directory.CreateDirectory(prefix + "/old/User");
            File.WriteAllText(prefix + "/old/User/MINE.dwg", "");
            Sample.SetMachineValue("DataDirPreviousInstall", prefix + "/old/");
            Sample.SetMachineValue("InstallType", "Web");
            Sample.SetMachineValue("Network", "1");
            RemovePcs(data);
            string offered = null;
            using (new Cdn())
            using (Ui ui = new Ui())
            {
                ui.Message("previous installation", "Yes")
                  .Message("network master install")
                  .Message("Update Process Completed.")
                  .On<ELRIBEXCatalogManager>(f =>
                  {
                      CheckedListBox list = Ui.Find<CheckedListBox>(f, "lstCatalogs");
                      offered = string.Join("|", list.Items.Cast<string>()) + "|" + list.CheckedItems.Count;
                      list.SetItemChecked(list.Items.IndexOf("PCS - Panel and Case System"), true);
                      Ui.Click(f, "OK");
                  })
                  .Message("Update Process Completed.");
                Program.Run(new ELRIBEXInterface(), "CheckForFirstRun");
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
                Assert.Equal("TSA - Answer Furniture System|PCS - Panel and Case System|0", offered);
                Assert.True(File.Exists(data + "Catalogs2.4.zip") && HasPcs(data));
                Assert.True(File.Exists(data + "Hierarchy/OLD.xml") && File.Exists(data + "Hierarchy/sub/SUB.xml"));
                Assert.True(File.Exists(data + "Output/report.html") && File.Exists(data + "User/MINE.dwg"));
                // No subfolder is left under old, so the data was moved rather than copied.
                Assert.Empty(Directory.GetDirectories(prefix + "/old"));
                ELRIBEXConfig saved = new ELRIBEXInterface().GetConfig();
                Assert.False(saved.FirstRun);
                Assert.Equal("PCS", saved.InstalledCatalogs);

                // A standalone install: the same, here with the catalog manager cancelled.
                File.Delete(data + "Utils/FSLUpdate.xml");
                // An empty Network value leads to the first-time message in place of the network
                // one.
                Sample.SetMachineValue("Network", "");
                ui.Message("first time you are running")
                  .Message("Update Process Completed.")
                  .On<ELRIBEXCatalogManager>(f => Ui.Click(f, "Cancel"));
                Program.Run(new ELRIBEXInterface(), "CheckForFirstRun");
                saved = new ELRIBEXInterface().GetConfig();
                Assert.False(saved.FirstRun);
                // Cancelling the catalog manager leaves the installed list empty.
                Assert.Equal("", saved.InstalledCatalogs);
                // No catalog installed: the insert window lists nothing (the lists would fill in well under 2 s).
                DateTime opened = DateTime.MaxValue;
                // Stays at -1 if the second step never runs.
                int listed = -1;
                // Two steps for the same form: the first only records when it appeared, and the
                // second waits until more than 2 s have passed before counting catalogs, styles,
                // symbols and hierarchy nodes.
                ui.On<mainForm>(f => opened = DateTime.Now)
                  .On<mainForm>(f =>
                  {
                      listed = Ui.Find<ComboBox>(f, "catalogCb").Items.Count + Ui.Find<ListView>(f, "stylesLv").Items.Count
                          + Ui.Find<ListView>(f, "symbolsLv").Items.Count + Ui.Find<TreeView>(f, "hierarchyTv").Nodes.Count;
                      Ui.Click(f, "Cancel");
                  }, f => (DateTime.Now - opened).TotalSeconds > 2);
                Program.Run(new ELRIBEXInterface(), "Insert");
                Assert.Equal(0, listed);

                // A network client uses the master's data: every catalog, nothing fetched.
                File.Delete(data + "Utils/FSLUpdate.xml");
                File.Delete(data + "Catalogs2.4.zip");
                // Network "0" leads to the client message; the run fetches nothing and sets the
                // installed catalogs to "*".
                Sample.SetMachineValue("Network", "0");
                ui.Message("network client version");
                Program.Run(new ELRIBEXInterface(), "CheckForFirstRun");
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
            }
            Assert.Equal("*", new ELRIBEXInterface().GetConfig().InstalledCatalogs);
            Assert.False(File.Exists(data + "Catalogs2.4.zip"));
        }

        /// <summary>
        /// From the options form, the catalog manager opens with TSA checked, taken from
        /// FSLUpdate.xml. Checking PCS and pressing OK runs an update that adds PCS to the
        /// space-separated installed list and restores its files.
        /// </summary>
        [Fact]
        public void CatalogManagerInstallsAndFetchesTheCheckedCatalogs()
        {
            string data = Sample.Install() + "/data/";
            Sample.SetMachineValue("InstallType", "Web");
            Shared(data, "TSA");
            RemovePcs(data);
            string offered = null;
            using (new Cdn())
            using (Ui ui = new Ui())
            {
                ui.On<ELRIBEXOptions>(f => Ui.Click(f, "Launch Catalog Manager"))
                  .On<ELRIBEXCatalogManager>(f =>
                  {
                      CheckedListBox list = Ui.Find<CheckedListBox>(f, "lstCatalogs");
                      offered = string.Join("|", list.CheckedItems.Cast<string>());
                      list.SetItemChecked(list.Items.IndexOf("PCS - Panel and Case System"), true);
                      Ui.Click(f, "OK");
                  })
                  .Message("Update Process Completed.")
                  .On<ELRIBEXOptions>(f => Ui.Click(f, "Cancel"));
                Program.Run(new ELRIBEXInterface(), "Options");
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
            }
            Assert.Equal("TSA - Answer Furniture System", offered);
            Assert.Equal("TSA PCS", new ELRIBEXInterface().GetConfig().InstalledCatalogs);
            Assert.True(HasPcs(data));
        }

        /// <summary>
        /// With symbols on demand on and the data symbols folder deleted, inserting the 2D desk
        /// copies its drawing from the local folder into the working folder and returns the path of
        /// its .xml file. With an empty local folder, the 3D chair comes from the Cdn instead.
        /// GetSymbolOnDemand saves a known drawing to the given path and writes nothing for an
        /// unknown one.
        /// </summary>
        [Fact]
        public void SymbolsOnDemandComeFromTheLocalFolderOrTheCdn()
        {
            string prefix = Sample.Install();
            string data = prefix + "/data/";
            string working = prefix + "/public/FenvalorFSL/Working/";
            Directory.CreateDirectory(prefix + "/sod/2d");
            File.WriteAllText(prefix + "/sod/2d/DESK6030.dwg", "<drawing local=\"1\" />");
            // The local folder holds a marker drawing, so the final check can tell a local copy
            // from a fetched one.
            Shared(data, "*", "<SymbolOnDemand>true</SymbolOnDemand><SODLocalFolder>" + prefix + "/sod/</SODLocalFolder>");
            Directory.Delete(data + "symbols", true);
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            using (new Cdn())
            using (Ui ui = new Ui())
            {
                ui.On<mainForm>(f =>
                {
                    Select(f, "TSA-D6030", "");
                    Ui.Click(f, "Insert");
                }, Filled);
                // Backslashes in the returned path are turned into slashes before comparing.
                Assert.Equal(working + "DESK6030_2D.xml", Program.Run(fsl, "Insert").Replace('\\', '/'));

                Shared(data, "*", "<SymbolOnDemand>true</SymbolOnDemand><SODLocalFolder></SODLocalFolder>");
                // Run before the next insert, so the emptied local folder is the setting in use.
                Program.Run(fsl, "LoadData false");
                ui.On<mainForm>(f =>
                {
                    Select(f, "TSA-C100", "GY");
                    Ui.Find<RadioButton>(f, "rb3D").Checked = true;
                    Ui.Click(f, "Insert");
                }, Filled);
                Assert.Equal(working + "CHAIR100_3D.xml", Program.Run(fsl, "Insert").Replace('\\', '/'));

                Program.Run(fsl, "GetSymbolOnDemand http://fslcdn.fenvalor.example/updatesv2/symbolsondemand/2d/PANEL48.dwg " + prefix + "/P.dwg");
                Program.Run(fsl, "GetSymbolOnDemand http://fslcdn.fenvalor.example/updatesv2/symbolsondemand/2d/NOSUCH.dwg " + prefix + "/N.dwg");
                Assert.Empty(ui.Unexpected);
            }
            Assert.Equal("<drawing local=\"1\" />", File.ReadAllText(working + "DESK6030_2D.dwg"));
            Assert.Equal(File.ReadAllText(Sample.Dir + "/dwg/3d/CHAIR100.dwg"), File.ReadAllText(working + "CHAIR100_3D.dwg"));
            Assert.Equal(File.ReadAllText(Sample.Dir + "/dwg/2d/PANEL48.dwg"), File.ReadAllText(prefix + "/P.dwg"));
            // The unknown drawing leaves no file behind.
            Assert.False(File.Exists(prefix + "/N.dwg"));
        }

        /// <summary>
        /// Selecting TSA-T42 makes the insert form load a preview. The second step waits until the
        /// picture box holds an image, and that image must be 1 pixel wide.
        /// </summary>
        [Fact]
        public void PreviewShowsTheSymbolsLineArtFromTheCdn()
        {
            Sample.Install();
            Image shown = null;
            using (new Cdn())
            using (Ui ui = new Ui())
            {
                ui.On<mainForm>(f => Select(f, "TSA-T42", ""), Filled)
                  .On<mainForm>(f =>
                  {
                      shown = Preview(f);
                      Ui.Click(f, "Cancel");
                  }, f => Preview(f) != null);
                Program.Run(new ELRIBEXInterface(), "Insert");
                Assert.Empty(ui.Unexpected);
            }
            Assert.Equal(1, shown.Width);
        }

        /// <summary>
        /// With the Cdn not set as the default proxy, the updates group starts disabled.
        /// Double-clicking the internet label opens ProxyForm, and entering the Cdn's port there
        /// enables the group on the next options run, where Update Now fetches the catalogs.
        /// </summary>
        [Fact]
        public void ProxySetInProxyFormIsUsedByTheUpdate()
        {
            string data = Sample.Install() + "/data/";
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            bool before = true, after = false;
            using (Cdn cdn = new Cdn(asDefaultProxy: false))
            using (Ui ui = new Ui())
            {
                ui.On<ELRIBEXOptions>(f =>
                  {
                      before = Ui.Find<GroupBox>(f, "updatesGb").Enabled;
                      // OnDoubleClick is protected, so it is called by reflection to raise the
                      // label's DoubleClick event as a user's double-click would.
                      typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                          .Invoke(Ui.Find<Label>(f, "lblInternetAccessRequired"), new object[] { EventArgs.Empty });
                  })
                  .On<ProxyForm>(f =>
                  {
                      Ui.Find<TextBox>(f, "txtServer").Text = "127.0.0.1";
                      Ui.Find<TextBox>(f, "txtPort").Text = cdn.Port.ToString();
                      Ui.Click(f, "OK");
                  })
                  .On<ELRIBEXOptions>(f => Ui.Click(f, "OK"));
                Program.Run(fsl, "Options");
                ui.On<ELRIBEXOptions>(f =>
                  {
                      after = Ui.Find<GroupBox>(f, "updatesGb").Enabled;
                      Ui.Click(f, "Update Now");
                  })
                  .Message("Update Process Completed.")
                  .On<ELRIBEXOptions>(f => Ui.Click(f, "Cancel"));
                Program.Run(fsl, "Options");
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
            }
            Assert.False(before);
            Assert.True(after);
            Assert.True(File.Exists(data + "Catalogs2.4.zip"));
        }

        /// <summary>
        /// With no Cdn at all: the preview is still empty 3 s after the selection, the updates
        /// group is disabled and WebPresent is false. The first run of a Web install shows the
        /// no-internet message, keeps FirstRun set and fetches nothing.
        /// </summary>
        [Fact]
        public void WithoutTheCdnNothingHangsAndTheNoInternetBranchesRun()
        {
            string data = Sample.Install() + "/data/";
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            Image shown = null;
            bool updates = true;
            DateTime selected = DateTime.MaxValue;
            using (Ui ui = new Ui())
            {
                ui.On<mainForm>(f =>
                  {
                      Select(f, "TSA-T42", "");
                      // The selection time starts the 3 s wait of the next step.
                      selected = DateTime.Now;
                  }, Filled)
                  .On<mainForm>(f =>
                  {
                      shown = Preview(f);
                      Ui.Click(f, "Cancel");
                  }, f => (DateTime.Now - selected).TotalSeconds > 3);
                Program.Run(fsl, "Insert");
                ui.On<ELRIBEXOptions>(f =>
                  {
                      updates = Ui.Find<GroupBox>(f, "updatesGb").Enabled;
                      Ui.Click(f, "Cancel");
                  });
                Program.Run(fsl, "Options");

                // The first run of a Web install waits for the internet.
                Sample.SetMachineValue("InstallType", "Web");
                // Deleting the per-user settings file makes the next CheckForFirstRun a first run
                // again.
                File.Delete(data + "Utils/FSLUpdate.xml");
                ui.Message("Internet Connection Not Found!");
                Program.Run(new ELRIBEXInterface(), "CheckForFirstRun");
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
            }
            Assert.Null(shown);
            Assert.False(updates);
            Assert.False(fsl.GetConfig().WebPresent);
            Assert.True(new ELRIBEXInterface().GetConfig().FirstRun);
            Assert.False(File.Exists(data + "Catalogs2.4.zip"));
        }
    }
}
