/*
 * Runs the report and multi-edit commands of ELRIBEXInterface end to end on a generated symbols
 * file. Each test makes a sample install, writes symbols.xml from the Placed table, queues answers
 * on a Ui for the windows the command will open, runs the command through Program.Run and then
 * checks the files it wrote. Fields fixes the order of the child elements that Symbols writes.
 * Items and Sorted turn Placed into the expected output lines, sorted ordinally so the checks do
 * not depend on the order in which groups are emitted. Recorder redirects the desktop's file
 * openers so that opening a report leaves a line that can be checked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ELRIBEX;
using FslHost;
using Xunit;

namespace FslTests
{
    /// <summary>ELRIBEX's reports and multi-edit on a symbols file like the CAD plug-ins write.</summary>
    public class ReportTests
    {
        /// <summary>
        /// Child element names in the order Symbols writes them. Position 0 takes one ID from
        /// column 1 of a Placed row, and positions 1 to 8 take columns 2 to 9, so every row must
        /// carry exactly nine values after n.
        /// </summary>
        static readonly string[] Fields = { "ID", "REFTAG", "STYLE", "SQ", "DESC1", "DESC2", "CATLG", "TAG1", "TAG2" };

        // n, the IDs of the identical symbols, then REFTAG to TAG2. "@T42" is an old FSL number,
        // a symbol not cross-referenced to a style.
        static readonly string[][] Placed =
        {
            new[] { "CHAIR100_2D", "1A 1B 1C", "CHAIR100", "TSA-C100", "BK", "Task chair", "Task chair", "TSA", "", "" },
            new[] { "CHAIR100_2D", "1D", "CHAIR100", "TSA-C100", "GY", "Task chair", "Task chair", "TSA", "", "" },
            new[] { "DESK6030_2D", "2A 2B", "DESK6030", "TSA-D6030", "", "Desk 60x30", "Rectangular desk 60 x 30", "TSA", "", "" },
            new[] { "DESK6030L_2D", "3A", "DESK6030L", "TSA-D6030", "LR", "Desk 60x30", "Desk 60 x 30 with left return", "TSA", "", "" },
            new[] { "TABLE42_2D", "4A 4B", "TABLE42", "@T42", "", "Round table", "", "", "", "" },
            new[] { "PANEL48_2D", "5A", "PANEL48", "PCS-P48", "", "Panel 48 wide", "Acoustic panel 48 x 65", "PCS", "", "" },
            new[] { "STOR36_3D", "6A", "STOR36", "PCS-S36", "", "Storage 36", "Storage cabinet 36 wide", "PCS", "", "" },
        };

        /// <summary>
        /// Writes folder/symbols.xml with one Symbol element per ID, so a row listing "1A 1B 1C"
        /// yields three symbols that differ only in ID. Rows given in more come after Placed, and
        /// the returned path goes on the command line.
        /// </summary>
        static string Symbols(string folder, params string[][] more)
        {
            // The folder may not exist yet, as with prefix + "/again" in the edit test, and Save
            // needs it to exist.
            Directory.CreateDirectory(folder);
            XmlDocument doc = new XmlDocument();
            XmlNode root = doc.AppendChild(doc.CreateElement("FSLSymbols"));
            foreach (string[] s in Placed.Concat(more))
                foreach (string id in s[1].Split(' '))
                {
                    // Each Symbol carries the row's n as an attribute and the nine field values as
                    // child elements.
                    XmlElement symbol = (XmlElement)root.AppendChild(doc.CreateElement("Symbol"));
                    symbol.SetAttribute("n", s[0]);
                    // For the first chair row and ID 1B this gives 1B, CHAIR100, TSA-C100, BK,
                    // Task chair, Task chair, TSA, "", "": nine values, one for each entry in
                    // Fields.
                    string[] values = new[] { id }.Concat(s.Skip(2)).ToArray();
                    // Each value is written as a CDATA section inside the element named by the
                    // matching entry in Fields.
                    for (int i = 0; i < Fields.Length; i++)
                        symbol.AppendChild(doc.CreateElement(Fields[i])).AppendChild(doc.CreateCDataSection(values[i]));
                }
            doc.Save(folder + "/symbols.xml");
            return folder + "/symbols.xml";
        }

        /// <summary>Each group's SIF item: PN, the catalog under the given code, PQ, PD, QT, TG.</summary>
        static string[] Items(string catalogCode)
        {
            // Builds one line per Placed row, not one per ID. QT counts the IDs, so the first
            // chair row gives QT=3, and the catalog (column 7) goes under the given code, which is
            // CT for SifOut and MC for CapSifOut.
            return Sorted(Placed.Select(s => "PN=" + s[3] + "|" + catalogCode + "=" + s[7] + "|PQ=" + s[4] + "|PD=" + s[5]
                + "|QT=" + s[1].Split(' ').Length + "|TG=" + s[2]));
        }

        static string[] Sorted(IEnumerable<string> rows)
        {
            // Ordinal comparison keeps the order independent of the current culture, so expected
            // and actual arrays sort the same way.
            return rows.OrderBy(r => r, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// A program that appends what it is started on to the returned file, made the desktop's
        /// choice for HTML pages and Excel workbooks.
        /// </summary>
        static string Recorder(string prefix)
        {
            Directory.CreateDirectory(prefix + "/bin");
            Directory.CreateDirectory(prefix + "/xdg/applications");
            // The script appends each argument on its own line, so two opened files give two lines
            // in opened.txt.
            File.WriteAllText(prefix + "/bin/fslrecord", "#!/bin/sh\nprintf '%s\\n' \"$@\" >> " + prefix + "/opened.txt\n");
            // Without the execute bit the launcher could not start the script.
            Process.Start("chmod", "+x " + prefix + "/bin/fslrecord").WaitForExit();
            File.WriteAllText(prefix + "/xdg/applications/fslrecord.desktop", "[Desktop Entry]\nType=Application\nName=Recorder\nExec=fslrecord %f\n");
            // mimeapps.list makes the recorder the default handler for HTML and for the
            // spreadsheet MIME type; the .desktop entry runs it with the file as %f.
            File.WriteAllText(prefix + "/xdg/mimeapps.list",
                "[Default Applications]\ntext/html=fslrecord.desktop\napplication/vnd.ms-excel=fslrecord.desktop\n");
            // These variables change the whole test process's environment, so every later child
            // started by this process sees the recorder and finds fslrecord on PATH.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", prefix + "/xdg");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", prefix + "/xdg");
            Environment.SetEnvironmentVariable("PATH", prefix + "/bin:" + Environment.GetEnvironmentVariable("PATH"));
            return prefix + "/opened.txt";
        }

        /// <summary>
        /// Polls every 100 ms, for about 10 s at most, until the file holds at least count lines,
        /// because the openers run on their own. It then returns whatever is there: a file that
        /// never appeared makes ReadAllLines throw, and fewer lines make the caller's assertion
        /// fail.
        /// </summary>
        static string[] Opened(string recorded, int count)
        {
            for (int i = 0; i < 100 && (!File.Exists(recorded) || File.ReadAllLines(recorded).Length < count); i++)
                Thread.Sleep(100);
            return File.ReadAllLines(recorded);
        }

        static string Cells(XmlNode row, string path, XmlNamespaceManager ns)
        {
            return string.Join("|", row.SelectNodes(path, ns).Cast<XmlNode>().Select(c => c.InnerText));
        }

        /// <summary>
        /// Runs SummaryOut three times under one Ui. The first run clears every column, answers the
        /// warning with No and then cancels, and must leave Output empty. The second run reports
        /// four columns as HTML. The third run only switches to the spreadsheet button, yet the
        /// checks expect the same four columns, so the column choice carries over from the second
        /// run.
        /// </summary>
        [Fact]
        public void SummaryOutReportsTheChosenColumnsAsHtmlOrExcel()
        {
            string prefix = Sample.Install();
            string xml = Symbols(prefix);
            string recorded = Recorder(prefix);
            string output = prefix + "/data/Output/";
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            // Names of all nine column check boxes on the summary form, which the first step
            // clears.
            string[] names = { "quantityCk", "styleCk", "descriptionCk", "symbolCk", "sqCk", "sqDescCk", "catalogCodeCk", "tag1Ck", "tag2Ck" };
            using (Ui ui = new Ui())
            {
                // No column chosen asks first; No keeps the dialog, Cancel then writes nothing.
                ui.On<VALDEVIOSummaryForm>(f =>
                  {
                      foreach (string name in names)
                          Ui.Find<CheckBox>(f, name).Checked = false;
                      Ui.Click(f, "OK");
                  })
                  .Message("No attributes selected to report on", "No")
                  .On<VALDEVIOSummaryForm>(f => Ui.Click(f, "Cancel"));
                Program.Run(fsl, "SummaryOut " + xml);
                // A cancelled summary must leave no report file in data/Output.
                Assert.Empty(Directory.GetFiles(output));

                ui.On<VALDEVIOSummaryForm>(f =>
                {
                    // SQ Description without Style Number: each row's description still follows its style.
                    foreach (string name in new[] { "quantityCk", "symbolCk", "sqCk", "sqDescCk" })
                        Ui.Find<CheckBox>(f, name).Checked = true;
                    Ui.Click(f, "OK");
                });
                Program.Run(fsl, "SummaryOut " + xml);
                ui.On<VALDEVIOSummaryForm>(f =>
                {
                    Ui.Find<RadioButton>(f, "excelBtn").Checked = true;
                    Ui.Click(f, "OK");
                });
                Program.Run(fsl, "SummaryOut " + xml);
                // Unexpected holds message boxes that no step matched, and Pending counts steps
                // never reached, so together they show the windows appeared exactly as queued.
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
            }

            // Groups follow the four chosen columns. The chairs 1A to 1C form the row
            // "3|CHAIR100|BK", while DESK6030 and DESK6030L stay apart because their symbol names
            // differ, although both carry TSA-D6030.
            string[] expected =
            {
                "1|CHAIR100|GY|Gray fabric", "1|DESK6030L|LR|Left return", "1|PANEL48||", "1|STOR36||",
                "2|DESK6030||", "2|TABLE42||", "3|CHAIR100|BK|Black fabric"
            };
            string html = output + "stlcfslsummary.html";
            // Each <TR> becomes one "|"-joined row. The cell pattern takes a TH or TD's text after
            // an optional <B>, up to &nbsp; or </B>, with whitespace trimmed, so an empty cell
            // gives an empty field, as in "1|PANEL48||".
            string[] rows = Regex.Matches(File.ReadAllText(html), "<TR>(.*?)</TR>", RegexOptions.Singleline).Cast<Match>()
                .Select(r => string.Join("|", Regex.Matches(r.Groups[1].Value, "<T[HD][^>]*>\\s*(?:<B>)?\\s*(.*?)\\s*(?:&nbsp;|</B>)", RegexOptions.Singleline)
                    .Cast<Match>().Select(c => c.Groups[1].Value))).ToArray();
            // Row 0 is the header; the data rows are compared only after sorting.
            Assert.Equal("Quantity|Symbol Name|SQ|SQ Description", rows[0]);
            Assert.Equal(expected, Sorted(rows.Skip(1)));

            // The workbook name is matched with a wildcard, and Single demands exactly one match.
            string book = Directory.GetFiles(output, "stlcfslsummary*.xml").Single();
            XmlDocument doc = new XmlDocument();
            doc.Load(book);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            // Workbook, Row, Cell and Data live in this spreadsheet namespace, so the XPath needs
            // the ss prefix.
            ns.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
            XmlNode[] sheetRows = doc.SelectNodes("/ss:Workbook/ss:Worksheet/ss:Table/ss:Row", ns).Cast<XmlNode>().ToArray();
            Assert.Equal("Quantity|Symbol Name|SQ|SQ Description", Cells(sheetRows[0], "ss:Cell/ss:Data", ns));
            Assert.Equal(expected, Sorted(sheetRows.Skip(1).Select(r => Cells(r, "ss:Cell/ss:Data", ns))));
            // The Quantity cell of each of the seven data rows must be typed Number.
            Assert.Equal(Enumerable.Repeat("Number", 7), sheetRows.Skip(1).Select(r => Cells(r, "ss:Cell[1]/ss:Data/@ss:Type", ns)));

            // The output folder is joined as "data/" + "\\Output", which the shell passes on as "data//Output".
            Assert.Equal(new[] { html, book }, Opened(recorded, 2).Select(p => p.Replace("//", "/")));
        }

        /// <summary>
        /// With the save dialog cancelled, SifOut must write no .fsf anywhere under the install.
        /// Given the name job, it writes job.fsf. That file holds a fixed header, seven ISN blocks
        /// numbered 1 to 7, and one item per Placed row, because identical symbols are merged and
        /// counted in QT.
        /// </summary>
        [Fact]
        public void SifOutWritesOneItemPerDistinctSymbolAndNothingWhenCancelled()
        {
            string prefix = Sample.Install();
            string xml = Symbols(prefix);
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            using (Ui ui = new Ui())
            {
                // SaveAs(null) presses Cancel in the save dialog.
                ui.SaveAs(null);
                Program.Run(fsl, "SifOut " + xml);
                Assert.Empty(Directory.GetFiles(prefix, "*.fsf", SearchOption.AllDirectories));
                ui.SaveAs(prefix + "/job");
                Program.Run(fsl, "SifOut " + xml);
                Assert.Empty(ui.Unexpected);
            }

            string[] sif = File.ReadAllLines(prefix + "/job.fsf");
            // The first six header lines; DTG is the local date as yyMMdd.
            Assert.Equal(new[] { "SIF=FSLSIF", "SFR=2.0", "RCV=", "SND=STCFSL", "DTM=CR", "DTG=" + DateTime.Now.ToString("yyMMdd") }, sif.Take(6));
            // TMM is checked only as four digits, since it holds the time of writing.
            Assert.Matches("^TMM=\\d{4}$", sif[6]);
            Assert.Equal(new[] { "END=DTM", "OS=INFSL", "OSR=XT1B", "CU=USD", "LA=EN", "UM=IN", "UW=LB", "UV=CI", "UA=SI" }, sif.Skip(7).Take(9));
            Assert.Equal("END=SIF", sif.Last());
            // Skipping the 16 header lines and the final END=SIF, the lines are joined with "|"
            // and split on END=ISN, so each block reads "ISN=n|PN=...|TG=...". The second
            // separator lets the last block's trailing END=ISN leave no empty piece.
            string[] blocks = string.Join("|", sif.Skip(16).Take(sif.Length - 17)).Split(new[] { "|END=ISN|", "|END=ISN" }, StringSplitOptions.RemoveEmptyEntries);
            // ISN numbers must run 1 to 7 in file order, while the item bodies are compared only
            // after sorting.
            Assert.Equal(Enumerable.Range(1, 7).Select(n => "ISN=" + n), blocks.Select(b => b.Substring(0, b.IndexOf('|'))));
            Assert.Equal(Items("CT"), Sorted(blocks.Select(b => b.Substring(b.IndexOf('|') + 1))));
        }

        /// <summary>
        /// CapSifOut writes job.sif: SF names the file, ST is empty, and the same seven items
        /// follow under catalog code MC, with no block markers between them.
        /// </summary>
        [Fact]
        public void CapSifOutWritesTheFileNameThenOneItemPerDistinctSymbol()
        {
            string prefix = Sample.Install();
            string xml = Symbols(prefix);
            using (Ui ui = new Ui())
            {
                ui.SaveAs(prefix + "/job");
                Program.Run(new ELRIBEXInterface(), "CapSifOut " + xml);
                Assert.Empty(ui.Unexpected);
            }

            string[] sif = File.ReadAllLines(prefix + "/job.sif");
            Assert.Equal(new[] { "SF=job.sif", "ST=" }, sif.Take(2));
            // Items are cut at each "|PN=", and the prefix is restored on every piece but the
            // first, which already starts with PN=.
            Assert.Equal(Items("MC"), Sorted(string.Join("|", sif.Skip(2)).Split(new[] { "|PN=" }, StringSplitOptions.None)
                .Select((item, i) => i == 0 ? item : "PN=" + item)));
        }

        [Fact]
        public void EditGroupsSymbolsAndWritesBackOnlyTheAppliedGroups()
        {
            string prefix = Sample.Install();
            // Two chairs that differ only in which tag holds "12" stay two rows, as does a chair of another name.
            string xml = Symbols(prefix, new[] { "CHAIR100_2D", "7A", "CHAIR100", "TSA-C100", "BK", "Task chair", "Task chair", "TSA", "12", "" },
                new[] { "CHAIR100_2D", "7B", "CHAIR100", "TSA-C100", "BK", "Task chair", "Task chair", "TSA", "", "12" },
                new[] { "CHAIR100_3D", "7C", "CHAIR100", "TSA-C100", "BK", "Task chair", "Task chair", "TSA", "", "" });
            ELRIBEXInterface fsl = new ELRIBEXInterface();
            // Filled inside the form step, which runs on the UI thread, and checked after the
            // command returns.
            string[] groups = null, flagged = null, chairStyles = null, applied = null;
            string result;
            using (Ui ui = new Ui())
            {
                // The warning step is queued first because the message appears before the form.
                ui.Message("non-cross referenced")
                  .On<ELRIBEXMultiEdit>(f =>
                  {
                      ListView list = Ui.Find<ListView>(f, "selectedSymbolsListView");
                      ListView styles = Ui.Find<ListView>(f, "possibleSymbolsListView");
                      ListViewItem[] items = list.Items.Cast<ListViewItem>().ToArray();
                      // Joins a row's subitems with "|". In the groups list these are quantity,
                      // CATLG, REFTAG, DESC1 and STYLE, so SubItems[2] is the REFTAG and
                      // SubItems[4] the style.
                      Func<ListViewItem, string> text = i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                      groups = Sorted(items.Select(text));
                      flagged = items.Where(i => i.ForeColor == Color.Red).Select(text).ToArray();
                      // Selecting the gray chair fills the styles list that is read on the next
                      // line.
                      items.First(i => i.SubItems[4].Text == "GY").Selected = true;
                      chairStyles = Sorted(styles.Items.Cast<ListViewItem>().Select(text));

                      // Selecting the table takes the place of the chair selection, and the first
                      // style offered then supplies the new REFTAG, descriptions and catalog.
                      ListViewItem table = items.First(i => i.SubItems[2].Text == "@T42");
                      table.Selected = true;
                      styles.Items[0].Selected = true;
                      Ui.Find<TextBox>(f, "tag1Edit").Text = "Lobby";
                      Ui.Click(f, "Apply");
                      // Read after Apply: the row shows the applied style, and its color has
                      // turned from red to black.
                      applied = new[] { text(table), table.ForeColor.Name };
                      Ui.Click(f, "OK");
                  }, f => Ui.Find<ListView>(f, "selectedSymbolsListView").Items.Count == 10);
                result = Program.Run(fsl, "Edit " + xml);

                ui.Message("non-cross referenced")
                  .On<ELRIBEXMultiEdit>(f => Ui.Click(f, "Cancel"));
                // Uses a fresh file in another folder, so the file from the first run stays as
                // that run left it.
                Assert.Equal("", Program.Run(fsl, "Edit " + Symbols(prefix + "/again")));
                Assert.Empty(ui.Unexpected);
                Assert.Equal(0, ui.Pending);
            }

            // Ten groups in all: 7A, 7B and 7C each give a separate BK chair row of 1, while 1A to
            // 1C remain the row of 3.
            Assert.Equal(new[]
            {
                "1|PCS|PCS-P48|Panel 48 wide|", "1|PCS|PCS-S36|Storage 36|", "1|TSA|TSA-C100|Task chair|BK", "1|TSA|TSA-C100|Task chair|BK",
                "1|TSA|TSA-C100|Task chair|BK", "1|TSA|TSA-C100|Task chair|GY", "1|TSA|TSA-D6030|Desk 60x30|LR",
                "2|TSA|TSA-D6030|Desk 60x30|", "2||@T42|Round table|", "3|TSA|TSA-C100|Task chair|BK"
            }, groups);
            Assert.Equal(new[] { "2||@T42|Round table|" }, flagged);
            Assert.Equal(new[] { "TSA|TSA-C100|Task chair|BK", "TSA|TSA-C100|Task chair|GY" }, chairStyles);
            // Quantity stays 2 because 4A and 4B form a single group.
            Assert.Equal(new[] { "2|TSA|TSA-T42|Round table 42|", "Black" }, applied);

            // Edit returns the path of the file it rewrote.
            Assert.Equal(xml, result);
            XmlDocument doc = new XmlDocument();
            doc.Load(xml);
            Assert.Equal(new[]
            {
                "TABLE42_2D|4A|TABLE42|TSA-T42||Round table 42|Round table 42 diameter|TSA|Lobby||",
                "TABLE42_2D|4B|TABLE42|TSA-T42||Round table 42|Round table 42 diameter|TSA|Lobby||"
            }, doc.SelectNodes("FSLSymbols/SYMBOL").Cast<XmlElement>()
                .Select(s => s.GetAttribute("n") + "|" + string.Join("|", s.ChildNodes.Cast<XmlNode>().Select(c => c.InnerText))));
        }
    }
}
