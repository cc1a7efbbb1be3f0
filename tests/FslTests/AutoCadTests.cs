/*
 * Drives each AutoCAD plug-in by feeding scripted command lines to Host.Run, then checks the
 * printed transcript, the drawing database, the registry and the files written under a fresh
 * install prefix. Start rebuilds everything a test depends on before hosting the plug-in on the
 * sample drawing: the install, the 3D-symbols flag, the main menu file and the plug-in's static
 * command state. Run fails the test on any "; error" in the transcript. Printed cuts the
 * transcript into per-command chunks, so LIST or LAYERS output can be compared before and after a
 * command. Dialogs a command raises are answered by handlers registered on a Ui, in the order they
 * are expected.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Win32;
using StandIn;
using Xunit;

namespace FslTests
{
    /// <summary>The AutoCAD plug-ins' jobs under the stand-in host, on the sample install and drawing.</summary>
    public class AutoCadTests
    {
        /// <summary>
        /// The trailing "/" lets plug-in DLL paths be built by plain concatenation, as in Bin +
        /// plugin + ".dll".
        /// </summary>
        static readonly string Bin = Path.GetDirectoryName(typeof(AutoCadTests).Assembly.Location) + "/";
        /// <summary>
        /// The menu file is named from the host's MENUNAME variable; the menu tests read its lines
        /// to see which partial menus are loaded.
        /// </summary>
        static readonly string MainCui = Acad.Variables["MENUNAME"] + ".cuix";

        /// <summary>A fresh install and the plug-in started as a new AutoCAD session starts it.</summary>
        static string Start(string plugin, bool threeD = true)
        {
            string prefix = Sample.Install();
            // All_3d decides whether 3D symbols count as installed; passing threeD false is how
            // the refusal test gets the "3D FSL symbols have not been installed" message.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Fenvalor\ELRIBEX\ECATs"))
                key.SetValue("All_3d", threeD ? "1" : "0");
            // Removing the main menu file means menu assertions start from no loaded menus rather
            // than from a previous test's state.
            File.Delete(MainCui);
            // Fresh static state; the replaced ELRIBEXInterface's finalizer would empty the working folder.
            Type commands = Assembly.LoadFrom(Bin + plugin + ".dll").GetType(plugin + ".RALMEFENCommands");
            // Running the static constructor first guarantees m_Interface exists before its
            // finalizer is suppressed; without it, GetValue could find the field still unset.
            RuntimeHelpers.RunClassConstructor(commands.TypeHandle);
            GC.SuppressFinalize(commands.GetField("m_Interface", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            // Invoking the type initializer again gives the command class fresh static state; this
            // comes after the suppression, so the replaced instance's finalizer never fires.
            commands.TypeInitializer.Invoke(null, null);
            Host.Start(Bin + plugin + ".dll", Path.Combine(Sample.Dir, "drawing.dwg"));
            return prefix;
        }

        static string Run(string commands)
        {
            StringWriter output = new StringWriter();
            Host.Run(new StringReader(commands), output);
            // The whole transcript is the failure message, so a failing command shows what was
            // printed around the error.
            Assert.False(output.ToString().Contains("; error"), output.ToString());
            return output.ToString();
        }

        /// <summary>What the n-th LIST or LAYERS command printed.</summary>
        static string Printed(string output, string command, int n)
        {
            // Each chunk after a "\nCommand: " separator begins with the command name, so only
            // chunks whose first line is exactly the command are kept; n is zero-based, so
            // Printed(output, "LIST", 1) is the second LIST, and ElementAt throws if there are
            // fewer.
            return output.Split(new[] { "\nCommand: " }, StringSplitOptions.None).Where(s => s.StartsWith(command + "\n")).ElementAt(n);
        }

        /// <summary>
        /// The attribute text exactly as LIST prints it; conversion, insertion and edit tests
        /// expect these values carried over unchanged.
        /// </summary>
        const string Desk = "REFTAG=DESK6030 STYLE=TSA-D6030 SQ= DESC1=Desk 60x30 DESC2=Rectangular desk 60 x 30 CATLG=TSA TAG1= TAG2=";
        const string Chair = "REFTAG=CHAIR100 STYLE=TSA-C100 SQ=BK DESC1=Task chair DESC2=Task chair CATLG=TSA TAG1= TAG2=";

        [Theory]
        [InlineData("PELNEREN")]
        [InlineData("WELRADEX")]
        public void ConvertSwapsSymbolsBetween2DAnd3DInPlace(string plugin)
        {
            string prefix = Start(plugin);
            // ELEVATION is set to a non-default value so the assertion after the run shows the
            // convert commands leave it as they found it.
            Acad.Variables["ELEVATION"] = 12.5;
            // Converts entities 2A, 2C and 2F to 3D, lists, converts everything back with ALL, and
            // lists again.
            string output = Run("RALMEFEN_FSL2D3D\n2A 2C 2F\nLIST\nRALMEFEN_FSL3D2D\nALL\nLIST\n");
            Assert.Equal(12.5, Convert.ToDouble(Acad.Variables["ELEVATION"]));

            string threeD = Printed(output, "LIST", 0);
            Assert.DoesNotContain("_2D layer=A-FURN at 10,20", threeD);
            // The replacement block keeps the original position, rotation and scale, but lands on
            // layer 0 and carries the same attributes.
            Assert.Contains("DESK6030_3D layer=0 at 10,20,0 rotation=90 scale=1 " + Desk, threeD);
            Assert.Contains("CHAIR100_3D layer=0 at 60,20,0 rotation=180 scale=2 " + Chair, threeD);
            // 2B was not selected, so it stays a 2D chair.
            Assert.Contains("2B CHAIR100_2D", threeD);

            // ALL leaves out the 3D desk on the frozen layer.
            string twoD = Printed(output, "LIST", 1);
            Assert.Contains("DESK6030_2D layer=0 at 10,20,0 rotation=90 scale=1 " + Desk, twoD);
            Assert.Contains("CHAIR100_2D layer=0 at 60,20,0 rotation=180 scale=2 " + Chair, twoD);
            Assert.Contains("2E DESK6030_3D layer=FURN-3D", twoD);
            // Exactly one _3D line remains after the 3D-to-2D pass: the desk 2E on the frozen
            // FURN-3D layer.
            Assert.Equal(1, twoD.Split('\n').Count(l => l.Contains("_3D ")));

            // Under a culture with a decimal comma a symbol off the whole units keeps its point.
            File.WriteAllText(prefix + "/frac.dwg", File.ReadAllText(Path.Combine(Sample.Dir, "drawing.dwg")).Replace("x=\"10\"", "x=\"10.5\""));
            Acad.Open(prefix + "/frac.dwg");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE formats decimals with a comma, so seeing "10.5" shows that coordinates are
            // written independently of the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Contains("DESK6030_3D layer=0 at 10.5,20,0 ", Run("RALMEFEN_FSL2D3D\n2A\nLIST\n"));
            }
            finally
            {
                // Restoring the culture in finally keeps the comma setting from leaking into later
                // tests even if the assertion fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("PELNEREN")]
        [InlineData("WELRADEX")]
        public void ConvertIsRefusedWithout3DSymbolsOrFslSymbols(string plugin)
        {
            Start(plugin, false);
            // The 2D-to-3D command gets no selection line because it is refused before prompting;
            // the 3D-to-2D command is given only 2F.
            string output = Run("LIST\nRALMEFEN_FSL2D3D\nRALMEFEN_FSL3D2D\n2F\nLIST\n");
            Assert.Contains("3D FSL symbols have not been installed", output);
            Assert.Contains("No valid FSL symbols selected.", output);
            // Identical LIST output before and after shows that neither refused command changed
            // the drawing.
            Assert.Equal(Printed(output, "LIST", 0), Printed(output, "LIST", 1));
        }

        /// <summary>Answers a save dialog with this file.</summary>
        static void SaveAs(Form f, string file)
        {
            // The file-name box is picked as the dialog's only DropDown-style combo box; its text
            // is set before Save is clicked.
            Ui.All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            Ui.Click(f, "Save");
        }

        [Theory]
        [InlineData("PELNEREN")]
        [InlineData("WELRADEX")]
        public void ReportsCoverTheSelectedSymbols(string plugin)
        {
            string prefix = Start(plugin);
            Environment.SetEnvironmentVariable("BROWSER", "true");
            using (Ui ui = new Ui())
            {
                // The two save dialogs are told apart only by their titles; each gets its own
                // target file under the prefix.
                ui.On<Form>(f => SaveAs(f, prefix + "/chairs.fsf"), f => f.Text == "Save FSL sif file as...")
                  .On<Form>(f => SaveAs(f, prefix + "/all.sif"), f => f.Text == "Save CAP sif file as...")
                  .On<ELRIBEX.VALDEVIOSummaryForm>(f => Ui.Click(f, "OK"));
                // The FSL report covers only the two chairs (2B 2C), the CAP report covers ALL,
                // and the summary covers 2A 2B 2C 2F.
                Run("RALMEFEN_FSLSIF\n2B 2C\nRALMEFEN_CAPSIF\nALL\nRALMEFEN_FSLSUMMARY\n2A 2B 2C 2F\n");
                // Unexpected lists the dialogs no handler matched; they are joined into the
                // message so a stray dialog is named in the failure.
                Assert.True(ui.Unexpected.Count == 0, string.Join("\n", ui.Unexpected));
            }
            string sif = File.ReadAllText(prefix + "/chairs.fsf");
            // Two chairs of the same style give QT=2, and the unselected desk style must not
            // appear.
            Assert.True(sif.Contains("PN=TSA-C100") && sif.Contains("QT=2") && !sif.Contains("TSA-D6030"));
            string cap = File.ReadAllText(prefix + "/all.sif");
            Assert.True(cap.Contains("PN=TSA-D6030") && cap.Contains("PN=PCS-P48") && cap.Contains("QT=2"));
            string summary = File.ReadAllText(prefix + "/data/Output/stlcfslsummary.html");
            // The summary file is read from the install's fixed output folder rather than from a
            // save dialog.
            Assert.True(summary.Contains("TSA-C100") && summary.Contains("TSA-D6030") && !summary.Contains("PCS-P48"));
        }

        [Theory]
        [InlineData("PELNEREN")]
        [InlineData("WELRADEX")]
        public void MenuLoadsOnceActivatesItsTabAndUnloads(string plugin)
        {
            string prefix = Start(plugin);
            // UserSIDAtInstall points at a user hive under HKEY_USERS; its Scale and Library
            // values are expected to reach the current user's key once the menu loads.
            Sample.SetMachineValue("UserSIDAtInstall", "S-1-5-21-42");
            using (RegistryKey key = Registry.Users.CreateSubKey(@"S-1-5-21-42\Software\Fenvalor\Elribex"))
            {
                key.SetValue("Scale", "2.5");
                // Library is stored as ExpandString; the read at 152 uses
                // DoNotExpandEnvironmentNames, so the copy must keep %HOME% unexpanded.
                key.SetValue("Library", @"%HOME%\fsl", RegistryValueKind.ExpandString);
            }
            string cuix = prefix + "/public/FenvalorFSL/Acad/R18_1/elribex.cuix";

            // FSL runs before the explicit load, so a single menu entry afterwards shows the menu
            // is not loaded twice.
            Run("FSL\nRALMEFEN_FSLMENULOAD\n");
            // Quotes, backslashes and doubled slashes are normalised so the stored path compares
            // equal to the forward-slash path built here.
            Assert.Equal(new[] { cuix }, File.ReadAllLines(MainCui).Select(l => l.Trim('"').Replace('\\', '/').Replace("//", "/")));
            Autodesk.Windows.RibbonTab tab = Autodesk.Windows.ComponentManager.Ribbon.Tabs.Single();
            Assert.True(tab.Title == "Fenvalor FSL" && tab.IsActive);
            // UserUnloadedMenu reads "False" after loading and "True" after unloading.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Fenvalor\Elribex"))
                Assert.Equal(new[] { "False", "2.5", @"%HOME%\fsl" }, new[] { key.GetValue("UserUnloadedMenu"), key.GetValue("Scale"),
                    key.GetValue("Library", null, RegistryValueOptions.DoNotExpandEnvironmentNames) });

            Run("RALMEFEN_FSLMENUUNLOAD\n");
            Assert.Empty(File.ReadAllLines(MainCui));
            Assert.Empty(Autodesk.Windows.ComponentManager.Ribbon.Tabs);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Fenvalor\Elribex"))
                Assert.Equal("True", key.GetValue("UserUnloadedMenu"));

            // A partial menu whose file is gone is dropped; one that exists stays.
            File.WriteAllLines(MainCui, new[] { prefix + "/gone/elribex.cuix", prefix + "/other.cuix" });
            Run("RALMEFEN_RCUI\n");
            Assert.Equal(new[] { prefix + "/other.cuix" }, File.ReadAllLines(MainCui));
        }

        [Theory]
        [InlineData("PELNEREN")]
        [InlineData("WELRADEX")]
        public void ConvertLayersForDodRenamesUnlockedALayers(string plugin)
        {
            string prefix = Start(plugin);
            // A-FURN becomes I-FURN; the locked A-PANL and the frozen FURN-3D keep their names.
            string layers = Printed(Run("RALMEFEN_CONVERTLAYERSDOD\nLAYERS\n"), "LAYERS", 0);
            Assert.Equal(new[] { "LAYERS", "0", "I-FURN", "A-PANL locked", "FURN-3D frozen" }, layers.Trim().Split('\n'));

            // Only the leading "A-" changes; a name that another layer has is refused.
            File.WriteAllText(prefix + "/layers.dwg", "<drawing><layer name='A-WALL-A-1'/><layer name='A-AREA-IDEN'/></drawing>");
            Acad.Open(prefix + "/layers.dwg");
            layers = Printed(Run("RALMEFEN_CONVERTLAYERSDOD\nLAYERS\n"), "LAYERS", 0);
            // A-WALL-A-1 becomes I-WALL-A-1: the later "-A-" is left alone.
            Assert.Equal(new[] { "LAYERS", "0", "I-WALL-A-1", "I-AREA-IDEN" }, layers.Trim().Split('\n'));
            File.WriteAllText(prefix + "/layers.dwg", "<drawing><layer name='A-CLASH'/><layer name='I-CLASH'/></drawing>");
            Acad.Open(prefix + "/layers.dwg");
            // A-CLASH would become the existing I-CLASH; the command is called directly because
            // its failure surfaces as a TargetInvocationException rather than as transcript text.
            Assert.Throws<TargetInvocationException>(() => Acad.Command("RALMEFEN_CONVERTLAYERSDOD"));
            layers = Printed(Run("LAYERS\n"), "LAYERS", 0);
            // The refused rename leaves both layers as they were.
            Assert.Equal(new[] { "LAYERS", "0", "A-CLASH", "I-CLASH" }, layers.Trim().Split('\n'));
        }

        [Fact]
        public void NativeCallsReachTheStandInsExports()
        {
            Start("PELNEREN");
            // The exact value returned by the host's acedMenuCmd export is asserted as it stands.
            Assert.Equal(5100, WELRADEX.MenuCommands.acedMenuCmd("P1=+"));
            // Each entry is an assembly-qualified type name; the throwOnError flag of Type.GetType
            // makes a missing type fail the test at once.
            foreach (string utils in new[] { "PELNEREN.RALMEFENUtils, PELNEREN", "PELNEREN.EnvVar, PELNEREN", "WELRADEX.RALMEFENUtils, WELRADEX" })
            {
                object target = Activator.CreateInstance(Type.GetType(utils, true));
                MethodInfo set = target.GetType().GetMethod("SetEnvironment"), get = target.GetType().GetMethod("GetEnvironment");
                // Each utility writes its own type name, so every pass overwrites FSLTEST with a
                // distinct value; the reads through both the process environment and
                // GetEnvironment show the write took effect.
                Assert.Equal("OK", set.Invoke(target, new object[] { "FSLTEST", utils }));
                Assert.Equal(utils, Environment.GetEnvironmentVariable("FSLTEST"));
                Assert.Equal(utils, get.Invoke(target, new object[] { "FSLTEST" }));
            }
        }

        static bool Filled(Form f)
        {
            // Used as a handler condition so the handler fires only once the styles list has rows,
            // not on an earlier empty showing of the form.
            return Ui.Find<ListView>(f, "stylesLv").Items.Count > 0;
        }

        static void Choose(ELRIBEX.mainForm f, string style, string sq)
        {
            // SubItems[2] is the SQ column, so a style with several finishes is picked by style
            // and SQ together.
            Ui.Find<ListView>(f, "stylesLv").Items.Cast<ListViewItem>().First(i => i.Text == style && i.SubItems[2].Text == sq).Selected = true;
            Ui.Click(f, "Insert");
        }

        [Theory]
        [InlineData("PELNEREN")]
        [InlineData("WELRADEX")]
        public void InsertPlacesTheChosenSymbolAndOptionsRebuildTheWindow(string plugin)
        {
            Start(plugin);
            string before, output;
            ELRIBEX.mainForm first = null, second = null;
            using (Ui ui = new Ui())
            {
                // Handlers in order: the first window is cancelled, the options turn on
                // auto-reload, the rebuilt window inserts the desk three times, and the last
                // reopening is cancelled.
                ui.On<ELRIBEX.mainForm>(f => { first = f; Ui.Click(f, "Cancel"); }, Filled)
                  .On<ELRIBEX.ELRIBEXOptions>(f =>
                  {
                      Ui.Find<CheckBox>(f, "autoReloadCk").Checked = true;
                      Ui.Click(f, "OK");
                  })
                  .On<ELRIBEX.mainForm>(f => { second = f; Choose(f, "TSA-D6030", "LR"); }, Filled)
                  .On<ELRIBEX.mainForm>(f => Choose(f, "TSA-D6030", "LR"), Filled)
                  .On<ELRIBEX.mainForm>(f => Choose(f, "TSA-D6030", "LR"), Filled)
                  .On<ELRIBEX.mainForm>(f => Ui.Click(f, "Cancel"), Filled);
                before = Run("LIST\nLAYERS\n");
                // The point and rotation answers (50,50,0 with 90, then 70,50 with 0) place two
                // desks; the trailing empty line and the final Cancel handler end the reopen loop.
                output = Run("RALMEFEN_FSLAPP\nLIST\nRALMEFEN_FSLOPTIONS\nRALMEFEN_FSLAPP\n50,50,0\n90\n70,50\n0\n\nLIST\nLAYERS\n");
                Assert.Empty(ui.Unexpected);
                // Pending 0 shows every registered handler was consumed, so the window did reopen
                // after each insertion.
                Assert.Equal(0, ui.Pending);
            }
            // Different form instances show the options rebuilt the window instead of reusing the
            // cancelled one.
            Assert.NotSame(first, second);
            // The cancelled first FSLAPP left the drawing's LIST output unchanged.
            Assert.Equal(Printed(before, "LIST", 0), Printed(output, "LIST", 0));
            string desk = " REFTAG=DESK6030L STYLE=TSA-D6030 SQ=LR DESC1=Desk 60x30 DESC2=Desk 60 x 30 with left return CATLG=TSA TAG1= TAG2=";
            Assert.Contains("DESK6030L_2D layer=0 at 50,50,0 rotation=90 scale=1" + desk, Printed(output, "LIST", 1));
            Assert.Contains("DESK6030L_2D layer=0 at 70,50,0 rotation=0 scale=1" + desk, Printed(output, "LIST", 1));
            Assert.Equal(Printed(before, "LAYERS", 0), Printed(output, "LAYERS", 0));
            // All four system variables read 1 after inserting.
            Assert.Equal(new object[] { 1, 1, 1, 1 }, new[] { "ATTREQ", "INSUNITS", "INSUNITSDEFSOURCE", "INSUNITSDEFTARGET" }.Select(v => Acad.Variables[v]));

            // The block was defined from the DWG once.
            Autodesk.AutoCAD.DatabaseServices.Database db = Acad.Document.Database;
            // Walking the block table shows DESK6030L_2D was defined once, even though two
            // references were inserted.
            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                var table = (Autodesk.AutoCAD.DatabaseServices.BlockTable)tr.GetObject(db.BlockTableId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
                Assert.Equal(1, table.Cast<Autodesk.AutoCAD.DatabaseServices.ObjectId>().Count(id =>
                    ((Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead)).Name == "DESK6030L_2D"));
            }
        }

        [Theory]
        [InlineData("PELNEREN")]
        [InlineData("WELRADEX")]
        public void EditWritesTheNewValuesIntoTheSelectedSymbols(string plugin)
        {
            Start(plugin);
            string output;
            using (Ui ui = new Ui())
            {
                // The handler selects the first selected symbol, chooses the possible-symbol row
                // with a GY finish, sets TAG1, then applies before OK so the edit is written.
                ui.On<ELRIBEX.ELRIBEXMultiEdit>(f =>
                {
                    Ui.Find<ListView>(f, "selectedSymbolsListView").Items[0].Selected = true;
                    Ui.Find<ListView>(f, "possibleSymbolsListView").Items.Cast<ListViewItem>().First(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(x => x.Text == "GY")).Selected = true;
                    Ui.Find<TextBox>(f, "tag1Edit").Text = "ROOM 12";
                    Ui.Click(f, "Apply");
                    Ui.Click(f, "OK");
                }, f => Ui.Find<ListView>(f, "selectedSymbolsListView").Items.Count > 0);
                // The second edit selects only 2F, which prints the refusal instead of opening the
                // dialog.
                output = Run("RALMEFEN_FSLEDIT\n2B 2C\nLIST\nRALMEFEN_FSLEDIT\n2F\n");
                Assert.Empty(ui.Unexpected);
            }
            string chair = " REFTAG=CHAIR100 STYLE=TSA-C100 SQ=GY DESC1=Task chair DESC2=Task chair CATLG=TSA TAG1=ROOM 12 TAG2=";
            Assert.Contains("2B CHAIR100_2D layer=A-FURN at 40,20,0 rotation=0 scale=1" + chair, output);
            Assert.Contains("2C CHAIR100_2D layer=A-PANL at 60,20,0 rotation=180 scale=2" + chair, output);
            // 2A was not selected, so the desk keeps its original attributes.
            Assert.Contains("2A DESK6030_2D layer=A-FURN at 10,20,0 rotation=90 scale=1 " + Desk, output);
            Assert.Contains("No valid FSL symbols selected.", output);
        }

        [Theory]
        [InlineData("PELNEREN")]
        [InlineData("WELRADEX")]
        public void HelpSupportAndAboutShowTheLinks(string plugin)
        {
            string prefix = Start(plugin);
            // The browser recorder is set up under the prefix; Sample.Opened later reports the
            // address the help command opened.
            string opened = Sample.Browser(prefix);
            string support = null, about = null;
            using (Ui ui = new Ui())
            {
                ui.On<ELRIBEX.VALDEVIOSupport>(f => { support = string.Join("|", Ui.All(f).Select(c => c.Text)); Ui.Click(f, "OK"); })
                  .On<ELRIBEX.AboutForm>(f => { about = string.Join("|", Ui.All(f).Select(c => c.Text)); Ui.Click(f, "OK"); });
                Run("RALMEFEN_FSLHELP\nRALMEFEN_FSLSUPPORT\nRALMEFEN_FSLABOUT\n");
                Assert.Empty(ui.Unexpected);
            }
            Assert.Equal("http://www.fenvalor.example/help/", Sample.Opened(opened));
            Assert.Contains("555-555-0100", support);
            Assert.Contains("Version 2.51", about);
        }
    }
}
