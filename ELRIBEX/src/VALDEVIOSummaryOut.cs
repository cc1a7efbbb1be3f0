/*
 * Asks the user for report options, reads a symbol XML file, and counts identical symbols through
 * ELRIBEXCombineSymbols. It then writes the counts either as an HTML table or as an Excel XML
 * workbook and opens the result. Report drives the whole path: the options form works on the
 * shared config, the combined table goes into m_symbolTable, and m_fileName is set before
 * WriteHTMLFile or WriteExcelFile reads both. Each writer builds one row per distinct symbol,
 * pulling column values out of the '~'-separated key by field-name prefix. Each returns false
 * after logging and showing any exception, and the SQ description column needs one database lookup
 * per row through GetQualifierDescription.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.Data;
using CarlosAg.ExcelXmlWriter;
using BriteRex;

namespace ELRIBEX
{
	/// <summary>
    /// Writes the combined symbols to an HTML or Excel summary report.
	/// </summary>
    public class VALDEVIOSummaryOut : ELRIBEXOutput
    {
        /// <summary>
        /// A new options form is created on every Report call and is given the config by reference.
        /// </summary>
        private VALDEVIOSummaryForm m_summaryForm; 
        
        /// <summary>
        /// Caption for message boxes
        /// </summary>
        private string m_messageCaption = "Fenvalor Furniture Symbol Library";

        /// <summary>
        /// Sets up a save dialog on the configured output directory without showing it here.
        /// </summary>
        public VALDEVIOSummaryOut(ref ELRIBEXConfig config)
        {
            m_config = config;           
            m_outputDir = m_config.OutputDirectory;
            m_saveFileDialog = new SaveFileDialog();
            m_saveFileDialog.InitialDirectory = m_outputDir;
            m_saveFileDialog.RestoreDirectory = true;
            // A default HTML path; Report replaces m_fileName with the .html or time-stamped .xml
            // name before either writer runs.
            m_fileName = m_outputDir + "\\stlcfslsummary.htm";
        }

        public void Report(string xmlFile)
        {
            // The form receives the same config object that the writers later read for
            // ReportFormat and the Report* column flags.
            m_summaryForm = new VALDEVIOSummaryForm(ref m_config);
            if (m_summaryForm.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            // Settings are saved only after a non-Cancel close, so a cancelled dialog neither
            // saves the settings nor produces a report.
            m_config.SaveSettings();

            try
            {
                m_doc = new XmlDocument();
                m_doc.Load(xmlFile);
                // A fresh combiner is used on each call, so counts start from zero for every
                // report and earlier runs do not add to them.
                ELRIBEXCombineSymbols combiner = new ELRIBEXCombineSymbols();
                m_symbolTable = combiner.CombineSymbols(m_doc.OuterXml);
            }
            catch (Exception ex)
            {
                // Load or combine errors are logged and shown, and the report stops before any
                // file name is chosen or written.
                ELRIBEXErrorLog log = new ELRIBEXErrorLog(m_config);
                log.WriteErrorToLog("(Report) - " + ex.Message);
                new VALDEVIOExceptionMessage(ex, m_exceptionCaption);
                return;
            }

            // A ReportFormat of 1 selects the Excel workbook; any other value produces HTML.
            if (m_config.ReportFormat == 1)
            {
                // The time of day is appended so repeated runs do not overwrite a workbook still
                // open in Excel. For example 2:05:09 PM becomes "20509PM", giving
                // stlcfslsummary20509PM.xml; runs at the same time on different days still share
                // a name.
                m_fileName = m_outputDir + string.Format("\\stlcfslsummary{0}.xml",
                                                         DateTime.Now.ToLongTimeString().Replace(":",
                                                                                                 "").Replace(" ", ""));
                // The workbook is launched only when an Excel path is configured; an empty path
                // leaves the saved file unopened. The program is given the full path, so the
                // joined backslashes become this system's separators (Mono maps them only for its
                // own file access, not in a program's arguments).
                if (WriteExcelFile())
                    if (!m_config.ExcelPath.Equals(""))
                        Process.Start(m_config.ExcelPath, "\"" + Path.GetFullPath(m_fileName) + "\"");
            }
            else
            {
                // The HTML name is fixed, so each HTML run overwrites the previous report.
                m_fileName = m_outputDir + "\\stlcfslsummary.html";
                // Process.Start is reached only when WriteHTMLFile returns true, so a failed write
                // opens nothing.
                if (WriteHTMLFile())
                    Process.Start(m_fileName);
            }
        }

        /// <summary>
        /// Writes the parsed records to an HTML file.
        /// </summary>
        public bool WriteHTMLFile()
        {
            // Stays false unless every line through the closing tags was written; Report checks
            // this before opening the file.
            bool success = false;
            StreamWriter sw = null;
            try
            {
                DateTime now = DateTime.Now;
                string strData;

                // File.CreateText replaces an existing report of this name.
                sw = File.CreateText(m_fileName);
                
                // Header cells are emitted in this order (quantity, style, description, symbol
                // name, SQ, SQ description, catalog, tag 1, tag 2, special). The data cells below
                // must follow the same order, or values land under the wrong headers. Values are
                // HTML-encoded, so markup characters in them show as text.
                sw.WriteLine("<HTML>\r\n<HEADER><style type=\"text/css\">body { font-family: arial, Helvetica, sans-serif; }</style></HEADER><BODY BGCOLOR=FFFFFF>");
                sw.WriteLine("<STYLE> TR { page-break-before: auto }</STYLE>\r\n");
                sw.WriteLine("<FONT size=6><B>Fenvalor Furniture Symbol Library Summary Report</B></FONT><BR>");
                // DateTime.ToString() with no format uses the current culture, so the date's
                // layout follows the machine's settings.
                sw.WriteLine("<FONT size=3>" + now.ToString() + "</FONT><BR><BR><BR>");
                sw.WriteLine("<TABLE WIDTH=95% border=\"0\" cellspacing=\"0\" cellpadding=\"1\">");
                sw.WriteLine("<TR>");
                // Each header appears only when its config flag is set. The same flags gate the
                // data cells below, which keeps headers and cells lined up even when columns are
                // switched off.
                if (m_config.ReportQuantity)
                {
                    sw.WriteLine("<TH align=center valign=top style=\"border:1px solid gray\"><B> Quantity </B></TH>");
                }
                if (m_config.ReportStyle)
                {
                    sw.WriteLine("<TH align=center valign=top style=\"border:1px solid gray\"><B> Style Number </B></TH>");
                }
                if (m_config.ReportDescription)
                {
                    sw.WriteLine("<TH align=center valign=top style=\"border:1px solid gray\"><B> Style Description </B></TH>");
                }
                if (m_config.ReportSymbolName)
                {
                    sw.WriteLine("<TH align=center valign=top style=\"border:1px solid gray\"><B> Symbol Name </B></TH>");
                }
                if (m_config.ReportStyleQualifier)
                {
                    sw.WriteLine("<TH align=center valign=top style=\"border:1px solid gray\"><B> SQ </B></TH>");
                }
                if (m_config.ReportStyleQualifierDescription)
                {
                    sw.WriteLine("<TH align=center valign=top style=\"border:1px solid gray\"><B> SQ Description </B></TH>");
                }
                if (m_config.ReportCatalog)
                {
                    sw.WriteLine("<TH align=center valign=top style=\"border:1px solid gray\"><B> Catalog </B></TH>");
                }
                if (m_config.ReportTag1)
                {
                    sw.WriteLine("<TH align=center valign=top style=\"border:1px solid gray\"><B> Tag 1 </B></TH>");
                }
                if (m_config.ReportTag2)
                {
                    sw.WriteLine("<TH align=center valign=top style=\"border:1px solid gray\"><B> Tag 2 </B></TH>");
                }
                if (m_config.ReportSpecial)
                {
                    sw.WriteLine("<TH align=center valign=top style=\"border:1px solid gray\"><B> Special </B></TH>");
                }

                sw.WriteLine("</TR>");

                // Declared outside the loop but reassigned for every record before any column
                // reads it.
                string styleNumber = "";
                int totalFields;
                int fieldIndex;

                // One table row per distinct key. Hashtable enumeration order is not defined, so
                // rows need not follow the order of symbols in the XML.
                foreach (string record in m_symbolTable.Keys)
                {
                    totalFields = 0;
                    fieldIndex = 0;
                    sw.WriteLine("<TR>");
                    // How many Symbol elements produced this exact key.
                    int qtyCount = (int)m_symbolTable[record];
                    if (m_config.ReportQuantity)
                    {
                        sw.WriteLine("<TD ALIGN=center style=\"border:1px solid gray\">");
                        // The trailing &nbsp; keeps an empty cell drawn with its border.
                        sw.WriteLine(qtyCount.ToString() + "&nbsp;");
                        sw.WriteLine("</TD>");
                    }
                    char[] splitter = {'~'};
                    string[] fieldAry = null;
                    // Splitting on '~' recovers the "Name:Value" parts built by the combiner. For
                    // example "STYLE:A1~SQ:B2" gives two parts, and the lookups below take "A1"
                    // for STYLE and "B2" for SQ.
                    fieldAry = record.Split(splitter);
                    totalFields = fieldAry.Length;
                    // This record's own style number, for the Style column and for its SQ description
                    // lookup further down. Matched by prefix only, so a field whose name merely starts
                    // with STYLE would also match. The first match wins. Everything after the first ':'
                    // is the value, so a value that itself contains ':' stays whole.
                    string styleField = Array.Find(fieldAry, f => f.IndexOf("STYLE") == 0);
                    styleNumber = (styleField == null) ? "" : styleField.Substring(styleField.IndexOf(":") + 1);
                    if (m_config.ReportStyle)
                    {
                        sw.WriteLine("<TD ALIGN=left style=\"border:1px solid gray\">");
                        sw.WriteLine(WebUtility.HtmlEncode(styleNumber) + "&nbsp;");
                        sw.WriteLine("</TD>");
                    }
                    if (m_config.ReportDescription)
                    {
                        // The description comes from the first part whose name starts with DESC1.
                        // With none, the cell holds only the &nbsp; placeholder.
                        strData = "";
                        sw.WriteLine("<TD ALIGN=left style=\"border:1px solid gray\">");
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("DESC1") == 0)
                            {
                                strData += fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        sw.WriteLine(WebUtility.HtmlEncode(strData) + "&nbsp;");
                        sw.WriteLine("</TD>");
                    }
                    // The Symbol Name column shows the REFTAG value.
                    if (m_config.ReportSymbolName)
                    {
                        strData = "";
                        sw.WriteLine("<TD ALIGN=left style=\"border:1px solid gray\">");
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("REFTAG") == 0)
                            {
                                strData = fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        sw.WriteLine(WebUtility.HtmlEncode(strData) + "&nbsp;");
                        sw.WriteLine("</TD>");
                    }
                    // The first part starting with "SQ" wins, so the field order inside the key
                    // decides which one is used when several match.
                    if (m_config.ReportStyleQualifier)
                    {
                        strData = "";
                        sw.WriteLine("<TD ALIGN=left style=\"border:1px solid gray\">");
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("SQ") == 0)
                            {
                                strData = fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        sw.WriteLine(WebUtility.HtmlEncode(strData) + "&nbsp;");
                        sw.WriteLine("</TD>");
                    }
                    if (m_config.ReportStyleQualifierDescription)
                    {
                        strData = "";
                        sw.WriteLine("<TD ALIGN=left style=\"border:1px solid gray\">");
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            // Looks up the description in the database for every record, using the
                            // record's own style number.
                            if (fieldAry[fieldIndex].IndexOf("SQ") == 0)
                            {
                                // The SQ value and this record's style number form the lookup
                                // pair; a record with no STYLE part passes an empty style number.
                                strData = GetQualifierDescription(fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1), styleNumber);
                                break;
                            }
                        }
                        sw.WriteLine(WebUtility.HtmlEncode(strData) + "&nbsp;");
                        sw.WriteLine("</TD>");
                    }
                    // Catalog is the first part whose name starts with CATLG.
                    if (m_config.ReportCatalog)
                    {
                        strData = "";
                        sw.WriteLine("<TD ALIGN=left style=\"border:1px solid gray\">");
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("CATLG") == 0)
                            {
                                strData = fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        sw.WriteLine(WebUtility.HtmlEncode(strData) + "&nbsp;");
                        sw.WriteLine("</TD>");
                    }
                    // Tag 1 and Tag 2 are matched the same way, by the TAG1 and TAG2 prefixes,
                    // each taking the first matching part.
                    if (m_config.ReportTag1)
                    {
                        strData = "";
                        sw.WriteLine("<TD ALIGN=left style=\"border:1px solid gray\">");
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("TAG1") == 0)
                            {
                                strData = fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        sw.WriteLine(WebUtility.HtmlEncode(strData) + "&nbsp;");
                        sw.WriteLine("</TD>");
                    }
                    if (m_config.ReportTag2)
                    {
                        strData = "";
                        sw.WriteLine("<TD ALIGN=left style=\"border:1px solid gray\">");
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("TAG2") == 0)
                            {
                                strData = fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        sw.WriteLine(WebUtility.HtmlEncode(strData) + "&nbsp;");
                        sw.WriteLine("</TD>");
                    }

                    // The Special column exists only in the HTML report; WriteExcelFile has no
                    // Special column.
                    if (m_config.ReportSpecial)
                    {
                        strData = "";
                        sw.WriteLine("<TD ALIGN=left style=\"border:1px solid gray\">");
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("SPECIAL") == 0)
                            {
                                strData = fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        sw.WriteLine(WebUtility.HtmlEncode(strData) + "&nbsp;");
                        sw.WriteLine("</TD>");
                    }

                    sw.WriteLine("</TR>");
                    // Flushing after each row writes finished rows out before the next record is
                    // processed.
                    sw.Flush();
                }

                sw.WriteLine("</TABLE><BR><BR>");
                sw.WriteLine("<FONT size=3>Copyright &copy; " + now.Year.ToString() + " Fenvalor, Inc., All rights reserved.</FONT><BR><BR>");
                sw.WriteLine("</BODY>");
                sw.WriteLine("</HTML>");

                // Reached only after the closing tags, so any exception above leaves success
                // false.
                success = true;

            }
            catch (Exception ex)
            {
                // Errors are logged under the method name and shown to the user; the partly
                // written file stays on disk and false is returned.
                ELRIBEXErrorLog log = new ELRIBEXErrorLog(m_config);
                log.WriteErrorToLog("(WriteHTMLFile) - " + ex.Message);
                new VALDEVIOExceptionMessage(ex, m_exceptionCaption);
            }
            finally
            {
                // Closing in finally releases the file handle on both the success and the error
                // path.
                if (sw != null)
                {
                    sw.Close();
                }
            }

            return success;
        }

        /// <summary>
        /// Writes the parsed records to an Excel file.
        /// </summary>
        public bool WriteExcelFile()
        {
            // Stays false unless the workbook was saved; Report launches Excel only when this is
            // true.
            bool success = false;

            try
            {
                WorksheetRow row = null;
                // The workbook is built fully in memory and written once by Save, so an exception
                // before Save leaves no new file.
                Workbook workbook = new Workbook();
                workbook.Properties.Author = "Fenvalor Furniture Symbol Library Application";
                workbook.Properties.Title = "Summary Report";
                workbook.Properties.Created = System.DateTime.Now;
                // "Header" is the bold style for the title row. "Default" is used only on quantity
                // cells; other data cells are added without a style name.
                WorksheetStyle style = workbook.Styles.Add("Header");
                style.Font.FontName = "Tacoma";
                style.Font.Size = 10;
                style.Font.Bold = true;
                style = workbook.Styles.Add("Default");
                style.Font.FontName = "Tacoma";
                style.Font.Size = 10;             
                Worksheet sheet = workbook.Worksheets.Add("FSL Summary Report");

                // Make sure Excel selects this worksheet by default
                sheet.Options.Selected = true;

                // Freeze header row
                sheet.Options.FreezePanes = true;
                // The split sits below the first row, so the header row stays visible while the
                // data scrolls.
                sheet.Options.SplitHorizontal = 1;
                sheet.Options.TopRowBottomPane = 1;
                sheet.Options.ActivePane = 2;
                sheet.Options.ProtectObjects = false;
                sheet.Options.ProtectScenarios = false;

                // keep count of how many columns the report is using
                int columnCount = 0;
                // Nine flags are counted here, and ReportSpecial is not among them, to match the
                // workbook having no Special column. Only the total matters, so the order of these
                // checks is free.
                if (m_config.ReportQuantity)
                {
                    columnCount++;
                }
                if (m_config.ReportStyle)
                {
                    columnCount++;
                }
                if (m_config.ReportStyleQualifier)
                {
                    columnCount++;
                }
                if (m_config.ReportStyleQualifierDescription)
                {
                    columnCount++;
                }
                if (m_config.ReportSymbolName)
                {
                    columnCount++;
                }
                if (m_config.ReportDescription)
                {
                    columnCount++;
                }
                if (m_config.ReportCatalog)
                {
                    columnCount++;
                }
                if (m_config.ReportTag1)
                {
                    columnCount++;
                }
                if (m_config.ReportTag2)
                {
                    columnCount++;
                }
                // Every used column gets the same width of 55. With no flags set, no columns are
                // added, but the header row below is still created, empty.
                for (int c = 0; c < columnCount; c++)
                {
                    sheet.Table.Columns.Add(new WorksheetColumn(55));
                }

                // Header order is quantity, style, description, symbol name, SQ, SQ description,
                // catalog, tag 1, tag 2. The data cells in the loop below follow the same order,
                // or values would sit under the wrong headers.
                row = sheet.Table.Rows.Add();
                if (m_config.ReportQuantity)
                {
                    row.Cells.Add(new WorksheetCell("Quantity", DataType.String, "Header"));
                }
                if (m_config.ReportStyle)
                {
                    row.Cells.Add(new WorksheetCell("Style Number", DataType.String, "Header"));
                }
                if (m_config.ReportDescription)
                {
                    row.Cells.Add(new WorksheetCell("Style Description", DataType.String, "Header"));
                }
                if (m_config.ReportSymbolName)
                {
                    row.Cells.Add(new WorksheetCell("Symbol Name", DataType.String, "Header"));
                }
                if (m_config.ReportStyleQualifier)
                {
                    row.Cells.Add(new WorksheetCell("SQ", DataType.String, "Header"));
                }
                if (m_config.ReportStyleQualifierDescription)
                {
                    row.Cells.Add(new WorksheetCell("SQ Description", DataType.String, "Header"));
                }               
                if (m_config.ReportCatalog)
                {
                    row.Cells.Add(new WorksheetCell("Catalog", DataType.String, "Header"));
                }
                if (m_config.ReportTag1)
                {
                    row.Cells.Add(new WorksheetCell("Tag 1", DataType.String, "Header"));
                }
                if (m_config.ReportTag2)
                {
                    row.Cells.Add(new WorksheetCell("Tag 2", DataType.String, "Header"));
                }
                
                string styleNumber = "";
                string fieldValue = "";
                int totalFields;
                int fieldIndex;

                // One worksheet row per distinct key, in Hashtable order.
                foreach (string record in m_symbolTable.Keys)
                {
                    row = sheet.Table.Rows.Add();
                    fieldValue = "";
                    if (m_config.ReportQuantity)
                    {
                        // The quantity is the only cell typed as Number; all other values are
                        // written as strings.
                        int qtyCount = (int)m_symbolTable[record];
                        row.Cells.Add(new WorksheetCell(qtyCount.ToString(), DataType.Number, "Default"));
                    }
                    char[] splitter = { '~' };
                    string[] fieldAry = record.Split(splitter);
                    totalFields = fieldAry.Length;
                    // This record's own style number, for the Style column and for its SQ description
                    // lookup further down.
                    string styleField = Array.Find(fieldAry, f => f.IndexOf("STYLE") == 0);
                    styleNumber = (styleField == null) ? "" : styleField.Substring(styleField.IndexOf(":") + 1);
                    if (m_config.ReportStyle)
                    {
                        // Each enabled column always adds a cell, empty when the record lacks that
                        // field, so later cells do not shift left.
                        row.Cells.Add(new WorksheetCell(styleNumber, DataType.String));
                    }
                    if (m_config.ReportDescription)
                    {
                        fieldValue = "";
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("DESC1") == 0)
                            {
                                fieldValue += fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        // The description is the value of the first part starting with DESC1, or
                        // empty when there is none.
                        row.Cells.Add(new WorksheetCell(fieldValue, DataType.String));
                    }
                    if (m_config.ReportSymbolName)
                    {
                        fieldValue = "";
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("REFTAG") == 0)
                            {
                                fieldValue = fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        // As in the HTML report, Symbol Name is taken from REFTAG.
                        row.Cells.Add(new WorksheetCell(fieldValue, DataType.String));
                    }
                    if (m_config.ReportStyleQualifier)
                    {
                        fieldValue = "";
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("SQ") == 0)
                            {
                                fieldValue = fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        row.Cells.Add(new WorksheetCell(fieldValue, DataType.String));
                    }
                    if (m_config.ReportStyleQualifierDescription)
                    {
                        fieldValue = "";
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("SQ") == 0)
                            {
                                // This calls the database once per record that has an SQ part,
                                // using the record's own style number.
                                fieldValue = GetQualifierDescription(fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1), styleNumber);
                                break;
                            }
                        }
                        row.Cells.Add(new WorksheetCell(fieldValue, DataType.String));
                    }
                    if (m_config.ReportCatalog)
                    {
                        fieldValue = "";
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            // Catalog, Tag 1 and Tag 2 are matched by their CATLG, TAG1 and TAG2
                            // prefixes, with the first matching part winning.
                            if (fieldAry[fieldIndex].IndexOf("CATLG") == 0)
                            {
                                fieldValue = fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        row.Cells.Add(new WorksheetCell(fieldValue, DataType.String));
                    }
                    if (m_config.ReportTag1)
                    {
                        fieldValue = "";
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("TAG1") == 0)
                            {
                                fieldValue = fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        row.Cells.Add(new WorksheetCell(fieldValue, DataType.String));
                    }
                    if (m_config.ReportTag2)
                    {
                        fieldValue = "";
                        for (fieldIndex = 0; fieldIndex < totalFields; fieldIndex++)
                        {
                            if (fieldAry[fieldIndex].IndexOf("TAG2") == 0)
                            {
                                fieldValue = fieldAry[fieldIndex].Substring(fieldAry[fieldIndex].IndexOf(":") + 1);
                                break;
                            }
                        }
                        row.Cells.Add(new WorksheetCell(fieldValue, DataType.String));
                    }
                }
                // Doubled backslashes collapse to one, so an output directory ending in "\" joined
                // with "\stlcfslsummary…" becomes "Reports\stlcfslsummary…" instead of
                // "Reports\\stlcfslsummary…".
                workbook.Save(m_fileName.Replace("\\\\", "\\"));
                workbook = null;
                // Set only after Save returns without throwing.
                success = true;
            }
            catch (Exception ex)
            {
                // Any failure while building or saving is logged and shown, and false is returned,
                // so Report does not try to open a file.
                ELRIBEXErrorLog log = new ELRIBEXErrorLog(m_config);
                log.WriteErrorToLog("(WriteExcelFile) - " + ex.Message);
                new VALDEVIOExceptionMessage(ex, m_exceptionCaption);
            }

            return success;
        }

        /// <summary>
        /// Retrieves the qualifier description from the QualifierDesc table in order to output it to the summary
        /// report.
        /// </summary>
        /// <param name="styleQualifier">Style qualifier to retrieve the description for</param>
        /// <param name="styleNumber">The style number to retrieve the description of</param>
        /// <returns>string representing the description</returns>
        private string GetQualifierDescription(string styleQualifier, string styleNumber)
        {
            string query;
            string filter;
            clsDataAccess dataAccess;
            DataTable dt;

            try
            {
                // Both values are placed inside quoted literals, with EscapeQuotes doubling each
                // single quote so a quote inside a value does not end the literal. For example,
                // style 12'6 is written as '12''6'.
                query = String.Format("SELECT QualifierDesc FROM Symbols WHERE styleNo = '{0}' and StyleQual = '{1}'",
                    EscapeQuotes(styleNumber), EscapeQuotes(styleQualifier));
                // The filter repeats the WHERE condition as a bare expression and is passed
                // alongside the query and the sort text "QualifierDesc Asc".
                filter = String.Format("styleNo = '{0}' and StyleQual = '{1}'", EscapeQuotes(styleNumber), EscapeQuotes(styleQualifier));
                dataAccess = new clsDataAccess();
                dt = dataAccess.GetSymbolData(query, filter, "QualifierDesc Asc", m_config);

                // Only the first returned row is used; with no rows the description is an empty
                // string.
                if (dt.Rows.Count > 0)
                {
                    // A DBNull value fails this cast to string, which lands in the catch below and
                    // yields an empty string.
                    return (string)dt.Rows[0]["QualifierDesc"];
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                ELRIBEXErrorLog log = new ELRIBEXErrorLog(m_config);
                log.WriteErrorToLog("(GetQualifierDescription) - " + ex.Message);
                // Uses this class's own caption rather than m_exceptionCaption. Because this runs
                // once per row, a failure that repeats shows one message for every row that needs
                // the lookup.
                new VALDEVIOExceptionMessage(ex, m_messageCaption);
                return "";
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed inside a quoted literal.
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns>The escaped value</returns>
        private static string EscapeQuotes(string value)
        {
            // A null value becomes empty, and 12'6 becomes 12''6.
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
