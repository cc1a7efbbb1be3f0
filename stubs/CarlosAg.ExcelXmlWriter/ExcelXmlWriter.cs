// Stand-in for the CarlosAg Excel XML writer (CarlosAg.ExcelXmlWriter): the members ELRIBEX's
// summary report calls, saving a SpreadsheetML 2003 workbook (Excel XML) that spreadsheet
// programs open.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace CarlosAg.ExcelXmlWriter
{
    /// <summary>
    /// Only String and Number exist here; the library's DataType also has DateTime, Boolean and
    /// Error.
    /// </summary>
    public enum DataType { String, Number }

    public class Workbook
    {
        const string Ss = "urn:schemas-microsoft-com:office:spreadsheet";
        const string O = "urn:schemas-microsoft-com:office:office";
        const string X = "urn:schemas-microsoft-com:office:excel";

        public DocumentProperties Properties { get; } = new DocumentProperties();
        public WorksheetStyleCollection Styles { get; } = new WorksheetStyleCollection();
        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();

        public void Save(string filename)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter w = XmlWriter.Create(filename, settings))
            {
                w.WriteStartDocument();
                w.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                w.WriteStartElement("", "Workbook", Ss);
                w.WriteAttributeString("xmlns", "o", null, O);
                w.WriteAttributeString("xmlns", "x", null, X);
                w.WriteAttributeString("xmlns", "ss", null, Ss);

                w.WriteStartElement("", "DocumentProperties", O);
                if (Properties.Title != null) w.WriteElementString("", "Title", O, Properties.Title);
                if (Properties.Author != null) w.WriteElementString("", "Author", O, Properties.Author);
                if (Properties.Created != DateTime.MinValue)
                    w.WriteElementString("", "Created", O, Properties.Created.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
                w.WriteEndElement();

                w.WriteStartElement("", "Styles", Ss);
                foreach (WorksheetStyle style in Styles)
                {
                    w.WriteStartElement("", "Style", Ss);
                    w.WriteAttributeString("ss", "ID", Ss, style.ID);
                    // Only a style's font is written here; the library's styles also carry
                    // alignment, borders, interior and number format.
                    w.WriteStartElement("", "Font", Ss);
                    if (style.Font.FontName != null) w.WriteAttributeString("ss", "FontName", Ss, style.Font.FontName);
                    if (style.Font.Size != 0) w.WriteAttributeString("ss", "Size", Ss, style.Font.Size.ToString(CultureInfo.InvariantCulture));
                    if (style.Font.Bold) w.WriteAttributeString("ss", "Bold", Ss, "1");
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteEndElement();

                foreach (Worksheet sheet in Worksheets)
                {
                    w.WriteStartElement("", "Worksheet", Ss);
                    w.WriteAttributeString("ss", "Name", Ss, sheet.Name);
                    w.WriteStartElement("", "Table", Ss);
                    foreach (WorksheetColumn column in sheet.Table.Columns)
                    {
                        w.WriteStartElement("", "Column", Ss);
                        w.WriteAttributeString("ss", "Width", Ss, column.Width.ToString(CultureInfo.InvariantCulture));
                        w.WriteEndElement();
                    }
                    foreach (WorksheetRow row in sheet.Table.Rows)
                    {
                        w.WriteStartElement("", "Row", Ss);
                        foreach (WorksheetCell cell in row.Cells)
                        {
                            w.WriteStartElement("", "Cell", Ss);
                            if (!string.IsNullOrEmpty(cell.StyleID)) w.WriteAttributeString("ss", "StyleID", Ss, cell.StyleID);
                            w.WriteStartElement("", "Data", Ss);
                            w.WriteAttributeString("ss", "Type", Ss, cell.Type.ToString());
                            w.WriteString(cell.Text ?? "");
                            w.WriteEndElement();
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();

                    WorksheetOptions opt = sheet.Options;
                    w.WriteStartElement("", "WorksheetOptions", X);
                    if (opt.Selected) w.WriteElementString("", "Selected", X, "");
                    if (opt.FreezePanes) { w.WriteElementString("", "FreezePanes", X, ""); w.WriteElementString("", "FrozenNoSplit", X, ""); }
                    if (opt.SplitHorizontal != 0) w.WriteElementString("", "SplitHorizontal", X, opt.SplitHorizontal.ToString(CultureInfo.InvariantCulture));
                    if (opt.TopRowBottomPane != 0) w.WriteElementString("", "TopRowBottomPane", X, opt.TopRowBottomPane.ToString(CultureInfo.InvariantCulture));
                    if (opt.ActivePane != 0) w.WriteElementString("", "ActivePane", X, opt.ActivePane.ToString(CultureInfo.InvariantCulture));
                    w.WriteElementString("", "ProtectObjects", X, opt.ProtectObjects ? "True" : "False");
                    w.WriteElementString("", "ProtectScenarios", X, opt.ProtectScenarios ? "True" : "False");
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }
    }

    public class DocumentProperties
    {
        public string Author { get; set; }
        public string Title { get; set; }
        public DateTime Created { get; set; }
    }

    public class WorksheetFont
    {
        public string FontName { get; set; }
        public int Size { get; set; }
        public bool Bold { get; set; }
    }

    public class WorksheetStyle
    {
        public WorksheetStyle(string id) { ID = id; }
        public string ID { get; }
        public WorksheetFont Font { get; } = new WorksheetFont();
    }

    public class WorksheetStyleCollection : List<WorksheetStyle>
    {
        public WorksheetStyle Add(string id)
        {
            WorksheetStyle style = new WorksheetStyle(id);
            Add(style);
            return style;
        }
    }

    public class WorksheetOptions
    {
        public bool Selected { get; set; }
        public bool FreezePanes { get; set; }
        public int SplitHorizontal { get; set; }
        public int TopRowBottomPane { get; set; }
        public int ActivePane { get; set; }
        public bool ProtectObjects { get; set; }
        public bool ProtectScenarios { get; set; }
    }

    public class Worksheet
    {
        public Worksheet(string name) { Name = name; }
        public string Name { get; }
        public WorksheetOptions Options { get; } = new WorksheetOptions();
        public WorksheetTable Table { get; } = new WorksheetTable();
    }

    public class WorksheetCollection : List<Worksheet>
    {
        public Worksheet Add(string name)
        {
            Worksheet sheet = new Worksheet(name);
            Add(sheet);
            return sheet;
        }
    }

    public class WorksheetTable
    {
        public List<WorksheetColumn> Columns { get; } = new List<WorksheetColumn>();
        public WorksheetRowCollection Rows { get; } = new WorksheetRowCollection();
    }

    public class WorksheetColumn
    {
        public WorksheetColumn(int width) { Width = width; }
        public int Width { get; }
    }

    public class WorksheetRow
    {
        public List<WorksheetCell> Cells { get; } = new List<WorksheetCell>();
    }

    public class WorksheetRowCollection : List<WorksheetRow>
    {
        public WorksheetRow Add()
        {
            WorksheetRow row = new WorksheetRow();
            Add(row);
            return row;
        }
    }

    public class WorksheetCell
    {
        public WorksheetCell(string text, DataType type) : this(text, type, null) { }
        public WorksheetCell(string text, DataType type, string styleID)
        {
            Text = text;
            Type = type;
            StyleID = styleID;
        }
        public string Text { get; }
        public DataType Type { get; }
        public string StyleID { get; }
    }
}
