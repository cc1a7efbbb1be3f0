/*
 * Shows a dialog for editing symbols read from an XML file, grouping identical symbols into one
 * row. buildList reads the file on a background thread and merges Symbol elements whose name and
 * fields all match into one MEDataStruct, keyed in m_symbolTable. It hands each row to the UI
 * thread through Invoke. Selecting a row fills the tag boxes and queries the possible styles for
 * that symbol name. Apply copies the edits, and any chosen style, into the row and enables OK. OK
 * rewrites m_xmlFile with one SYMBOL element per ID of every changed row.
 */
using BriteRex;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace ELRIBEX
{
  /// <summary>
  /// The form keeps one MEDataStruct per list row in ListViewItem.Tag, and okBtn_Click reads the
  /// rows back from there.
  /// </summary>
  public class ELRIBEXMultiEdit : Form
  {
    /// <summary>
    /// Path that buildList reads and okBtn_Click overwrites, so saving replaces the loaded file.
    /// </summary>
    public string m_xmlFile = "";
    private string m_exceptionCaption = "Fenvalor Furniture Symbol Library";
    /// <summary>
    /// Set to true by AddEditItem and read by SelectEditItem after loading; nothing in this form
    /// sets it back to false.
    /// </summary>
    private bool m_hasOldSymbols;
    private ELRIBEXConfig m_config;
    /// <summary>
    /// Maps each grouping key built in buildList to its MEDataStruct, and is filled on the loader
    /// thread.
    /// </summary>
    public Hashtable m_symbolTable;
    private Button CancelBtn;
    private ListView selectedSymbolsListView;
    private ListView possibleSymbolsListView;
    private Label label1;
    private Label label2;
    private ColumnHeader styleHeader;
    private ColumnHeader styleQualifierHeader;
    private ColumnHeader desc1Header;
    private ColumnHeader catalogHeader;
    private TextBox tag1Edit;
    private TextBox tag2Edit;
    private Label label3;
    private TextBox reftagEdit;
    private ColumnHeader quantityHeader;
    private Button okBtn;
    private Button applyBtn;
    private ColumnHeader styleHeader1;
    private ColumnHeader descHeader1;
    private ColumnHeader catalogHeader1;
    private ColumnHeader sqHeader1;
    private Label label4;
    private Label label5;
    private PrintDocument printDocument1;
    private Container components;

    public ELRIBEXMultiEdit(string xmlFile, ref ELRIBEXConfig config)
    {
      this.InitializeComponent();
      // The C# literal "\\\\" is two backslashes, so each doubled backslash in the path collapses
      // to one.
      this.m_xmlFile = xmlFile.Replace("\\\\", "\\");
      this.m_config = config;
      this.m_symbolTable = new Hashtable();
      // These run after InitializeComponent, so the saved widths replace the designer widths set
      // there.
      this.quantityHeader.Width = this.m_config.EditColA1Width;
      this.catalogHeader.Width = this.m_config.EditColA3Width;
      this.styleHeader.Width = this.m_config.EditColA4Width;
      this.desc1Header.Width = this.m_config.EditColA6Width;
      this.styleQualifierHeader.Width = this.m_config.EditColA5Width;
      this.styleHeader1.Width = this.m_config.EditColB1Width;
      this.descHeader1.Width = this.m_config.EditColB2Width;
      this.catalogHeader1.Width = this.m_config.EditColB3Width;
      this.sqHeader1.Width = this.m_config.EditColB4Width;
    }

    /// <summary>
    /// Mirrors the constructor's nine width assignments and persists them, so a new column needs an
    /// entry in both places.
    /// </summary>
    private void ELRIBEXMultiEdit_Closing(object sender, CancelEventArgs e)
    {
      this.m_config.EditColA1Width = this.quantityHeader.Width;
      this.m_config.EditColA3Width = this.catalogHeader.Width;
      this.m_config.EditColA4Width = this.styleHeader.Width;
      this.m_config.EditColA6Width = this.desc1Header.Width;
      this.m_config.EditColA5Width = this.styleQualifierHeader.Width;
      this.m_config.EditColB1Width = this.styleHeader1.Width;
      this.m_config.EditColB2Width = this.descHeader1.Width;
      this.m_config.EditColB3Width = this.catalogHeader1.Width;
      this.m_config.EditColB4Width = this.sqHeader1.Width;
      this.m_config.SaveEditFormSettings();
    }

    /// <summary>
    /// Runs on the UI thread through Invoke once every row has been added, and always selects index
    /// 0.
    /// </summary>
    private void SelectEditItem(int index)
    {
      // Guards an empty file, where the list has no rows and indexing would throw.
      if (this.selectedSymbolsListView.Items.Count > index)
        this.selectedSymbolsListView.Items[index].Selected = true;
      if (!this.m_hasOldSymbols)
        return;
      // Warns once per load when any row was flagged by AddEditItem.
      new VALDEVIOWarningMessageBox(null, "There are non-cross referenced FSL symbols in your selected symbols. \nPlease assign a style number to them.", this.m_exceptionCaption);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Runs on the UI thread through Invoke and adds one grouped row.
    /// </summary>
    private void AddEditItem(ListViewItem lvItem)
    {
      // The key joins the n attribute and all fields, so an '@' in any of them flags the row. Such
      // rows are drawn in red on bisque until Apply gives them a style.
      if (((MEDataStruct) lvItem.Tag).Key.LastIndexOf('@') > -1)
      {
        this.m_hasOldSymbols = true;
        lvItem.BackColor = Color.Bisque;
        lvItem.ForeColor = Color.Red;
      }
      this.selectedSymbolsListView.Items.Add(lvItem);
    }

    private void LoadXML()
    {
      // Loading runs off the UI thread so the dialog can appear while the file is read. A
      // background thread does not keep the process alive once the form exits.
      Thread thread = new Thread(new ThreadStart(this.buildList));
      thread.IsBackground = true;
      thread.Start();
    }

    /// <summary>
    /// Runs on the loader thread, so every list change here goes through Invoke.
    /// </summary>
    private void buildList()
    {
      try
      {
        XmlDocument xmlDocument = new XmlDocument();
        // With no resolver, no external resources such as DTDs are fetched while the file loads.
        xmlDocument.XmlResolver = null;
        xmlDocument.Load(this.m_xmlFile);
        // GetElementsByTagName matches the name exactly, so only "Symbol" elements are read. Their
        // child names are compared case-insensitively.
        foreach (XmlNode symbolNode in xmlDocument.GetElementsByTagName("Symbol"))
        {
          string id = "";
          string refTag = "";
          string style = "";
          string sq = "";
          string desc1 = "";
          string desc2 = "";
          string tag1 = "";
          string tag2 = "";
          string special = "";
          string catlg = "";
          string name = "";
          // The n attribute gives the symbol name, which LoadPossibleStyleView later cuts at '_'
          // for its query.
          if (symbolNode.Attributes != null && symbolNode.Attributes.Count > 0)
          {
            XmlNode namedItem = symbolNode.Attributes.GetNamedItem("n");
            name = namedItem.InnerText;
          }
          // Unknown child elements are ignored, and a repeated child keeps its last value.
          foreach (XmlNode childNode in symbolNode.ChildNodes)
          {
            if (string.Compare(childNode.Name, "id", true) == 0)
              id = childNode.InnerText;
            else if (string.Compare(childNode.Name, "reftag", true) == 0)
              refTag = childNode.InnerText;
            else if (string.Compare(childNode.Name, "style", true) == 0)
              style = childNode.InnerText;
            else if (string.Compare(childNode.Name, "sq", true) == 0)
              sq = childNode.InnerText;
            else if (string.Compare(childNode.Name, "desc1", true) == 0)
              desc1 = childNode.InnerText;
            else if (string.Compare(childNode.Name, "desc2", true) == 0)
              desc2 = childNode.InnerText;
            else if (string.Compare(childNode.Name, "tag1", true) == 0)
              tag1 = childNode.InnerText;
            else if (string.Compare(childNode.Name, "tag2", true) == 0)
              tag2 = childNode.InnerText;
            else if (string.Compare(childNode.Name, "special", true) == 0)
              special = childNode.InnerText;
            else if (string.Compare(childNode.Name, "catlg", true) == 0)
              catlg = childNode.InnerText;
          }
          // Symbols whose n attribute and fields are all equal share one key, so they become one
          // row and their IDs are collected in it. The key is n and the fields joined with '\0',
          // which no XML text holds, so only equal values give equal keys. The id is not part of
          // the key.
          string key = string.Join("\0", new string[] { name, refTag, style, sq, desc1, desc2, tag1, tag2, special, catlg });
          // A matching key only adds this id to the existing row. For example, three equal symbols
          // with ids 7, 8 and 9 give one row holding three IDs.
          if (this.m_symbolTable.ContainsKey(key))
          {
            ((MEDataStruct) this.m_symbolTable[key]).IDs.Add(id);
          }
          else
          {
            MEDataStruct meDataStruct = new MEDataStruct();
            meDataStruct.Changed = false;
            meDataStruct.IDs = new StringCollection();
            meDataStruct.IDs.Add(id);
            meDataStruct.Key = key;
            meDataStruct.Symbol = name;
            meDataStruct.RefTag = refTag;
            meDataStruct.Style = style;
            meDataStruct.SQ = sq;
            meDataStruct.Desc1 = desc1;
            meDataStruct.Desc2 = desc2;
            meDataStruct.Catlg = catlg;
            meDataStruct.Tag1 = tag1;
            meDataStruct.Tag2 = tag2;
            meDataStruct.Special = special;
            this.m_symbolTable.Add(key, meDataStruct);
          }
        }
        // Rows are built only after grouping ends, so every quantity is final.
        int index = 0;
        IDictionaryEnumerator enumerator = this.m_symbolTable.GetEnumerator();
        while (enumerator.MoveNext())
        {
          MEDataStruct meDataStruct = (MEDataStruct) enumerator.Value;
          // The first column shows IDs.Count as text, so the three-id example reads "3". The list
          // sorts ascending on this text, so "10" comes before "2".
          ListViewItem lvItem = new ListViewItem(meDataStruct.IDs.Count.ToString(), index);
          lvItem.SubItems.Add(meDataStruct.Catlg);
          lvItem.SubItems.Add(meDataStruct.Style);
          lvItem.SubItems.Add(meDataStruct.Desc1);
          lvItem.SubItems.Add(meDataStruct.SQ);
          lvItem.Tag = meDataStruct;
          try
          {
            // If one row fails to marshal, it is logged and the loop goes on with the next.
            this.Invoke(new AddEditItemDelegate(this.AddEditItem), new object[1]
            {
              lvItem
            });
          }
          catch (Exception ex)
          {
            new ELRIBEXErrorLog(this.m_config).WriteErrorToLog("(buildList) - " + ex.Message);
          }
          ++index;
        }
        try
        {
          // Selecting after all rows are added makes index 0 the first row in sorted order.
          this.Invoke(new SelectEditItemDelegate(this.SelectEditItem), new object[1] { 0 });
        }
        catch (Exception ex)
        {
          new ELRIBEXErrorLog(this.m_config).WriteErrorToLog("(buildList 2) - " + ex.Message);
        }
      }
      catch (Exception ex)
      {
        // Any failure to load or parse the file ends the load and is shown in a message.
        new VALDEVIOExceptionMessage(ex, this.m_exceptionCaption);
      }
    }

    private void InitializeComponent()
    {
      ResourceManager resources = new ResourceManager(typeof (ELRIBEXMultiEdit));
      this.CancelBtn = new Button();
      this.selectedSymbolsListView = new ListView();
      this.quantityHeader =new ColumnHeader();
            this.catalogHeader =new ColumnHeader();
            this.styleHeader =new ColumnHeader();
            this.desc1Header =new ColumnHeader();
            this.styleQualifierHeader =new ColumnHeader();
      this.possibleSymbolsListView = new ListView();
            this.styleHeader1 =new ColumnHeader();
       this.descHeader1 =new ColumnHeader();
            this.catalogHeader1 =new ColumnHeader();
            this.sqHeader1 =new ColumnHeader();
      this.okBtn = new Button();
      this.label1 = new Label();
      this.label2 = new Label();
      this.tag1Edit = new TextBox();
      this.tag2Edit = new TextBox();
      this.label3 = new Label();
      this.reftagEdit = new TextBox();
      this.applyBtn = new Button();
      this.label4 = new Label();
      this.label5 = new Label();
      this.printDocument1 = new PrintDocument();
      this.SuspendLayout();
      this.CancelBtn.DialogResult = DialogResult.Cancel;
      this.CancelBtn.Location = new Point(560, 392);
      this.CancelBtn.Name = "CancelBtn";
      this.CancelBtn.TabIndex = 10;
      this.CancelBtn.Text = "Cancel";
      this.selectedSymbolsListView.Columns.AddRange(new ColumnHeader[5]{ this.quantityHeader, this.catalogHeader, this.styleHeader, this.desc1Header, this.styleQualifierHeader });
      this.selectedSymbolsListView.Dock = DockStyle.Top;
      this.selectedSymbolsListView.FullRowSelect = true;
      this.selectedSymbolsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
      this.selectedSymbolsListView.HideSelection = false;
      this.selectedSymbolsListView.Location = new Point(0, 16);
      this.selectedSymbolsListView.MultiSelect = false;
      this.selectedSymbolsListView.Name = "selectedSymbolsListView";
      this.selectedSymbolsListView.Size = new Size(648, 192);
      this.selectedSymbolsListView.Sorting = SortOrder.Ascending;
      this.selectedSymbolsListView.TabIndex = 0;
      this.selectedSymbolsListView.View = View.Details;
      this.selectedSymbolsListView.SelectedIndexChanged += new EventHandler(this.selectedSymbolsListView_SelectedIndexChanged);
      this.quantityHeader.Text = "Quantity";
      this.catalogHeader.Text = "Catalog";
      this.styleHeader.Text = "Style";
      this.styleHeader.Width = 100;
      this.desc1Header.Text = "Description";
      this.desc1Header.Width = 275;
      this.styleQualifierHeader.Text = "SQ";
      this.styleQualifierHeader.Width = 40;
      this.possibleSymbolsListView.Columns.AddRange(new ColumnHeader[4]{this.catalogHeader1,this.styleHeader1,this.descHeader1,this.sqHeader1});
      this.possibleSymbolsListView.Dock = DockStyle.Top;
      this.possibleSymbolsListView.FullRowSelect = true;
      this.possibleSymbolsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
      this.possibleSymbolsListView.HideSelection = false;
      this.possibleSymbolsListView.Location = new Point(0, 224);
      this.possibleSymbolsListView.MultiSelect = false;
      this.possibleSymbolsListView.Name = "possibleSymbolsListView";
      this.possibleSymbolsListView.Size = new Size(648, 80);
      this.possibleSymbolsListView.Sorting = SortOrder.Ascending;
      this.possibleSymbolsListView.TabIndex = 1;
      this.possibleSymbolsListView.View = View.Details;
      this.styleHeader1.Text = "Style";
      this.styleHeader1.Width = 100;
      this.descHeader1.Text = "Description";
      this.descHeader1.Width = 300;
      this.catalogHeader1.Text = "Catalog";
      this.sqHeader1.Text = "SQ";
      this.okBtn.DialogResult = DialogResult.OK;
      this.okBtn.Enabled = false;
      this.okBtn.Location = new Point(560, 360);
      this.okBtn.Name = "okBtn";
      this.okBtn.TabIndex = 9;
      this.okBtn.Text = "OK";
      this.okBtn.Click += new EventHandler(this.okBtn_Click);
      this.label1.Location = new Point(8, 356);
      this.label1.Name = "label1";
      this.label1.Size = new Size(64, 23);
      this.label1.TabIndex = 4;
      this.label1.Text = "User Tag &1:";
      this.label2.Location = new Point(8, 392);
      this.label2.Name = "label2";
      this.label2.Size = new Size(64, 23);
      this.label2.TabIndex = 6;
      this.label2.Text = "User Tag &2:";
      this.tag1Edit.Location = new Point(96, 356);
      this.tag1Edit.Name = "tag1Edit";
      this.tag1Edit.Size = new Size(152, 20);
      this.tag1Edit.TabIndex = 5;
      this.tag1Edit.Text = "";
      this.tag2Edit.Location = new Point(96, 392);
      this.tag2Edit.Name = "tag2Edit";
      this.tag2Edit.Size = new Size(152, 20);
      this.tag2Edit.TabIndex = 7;
      this.tag2Edit.Text = "";
      this.label3.Location = new Point(8, 320);
      this.label3.Name = "label3";
      this.label3.Size = new Size(88, 23);
      this.label3.TabIndex = 2;
      this.label3.Text = "&Reference Tag:";
      this.reftagEdit.Location = new Point(96, 320);
      this.reftagEdit.Name = "reftagEdit";
      this.reftagEdit.ReadOnly = true;
      this.reftagEdit.Size = new Size(152, 20);
      this.reftagEdit.TabIndex = 3;
      this.reftagEdit.Text = "";
      this.applyBtn.Location = new Point(264, 392);
      this.applyBtn.Name = "applyBtn";
      this.applyBtn.TabIndex = 8;
      this.applyBtn.Text = "Apply";
      this.applyBtn.Click += new EventHandler(this.applyBtn_Click);
      this.label4.BorderStyle = BorderStyle.Fixed3D;
      this.label4.Dock = DockStyle.Top;
      this.label4.Name = "label4";
      this.label4.Size = new Size(648, 16);
      this.label4.TabIndex = 11;
      this.label4.Text = "  Selected symbols:";
      this.label5.BorderStyle = BorderStyle.Fixed3D;
      this.label5.Dock = DockStyle.Top;
      this.label5.Location = new Point(0, 208);
      this.label5.Name = "label5";
      this.label5.Size = new Size(648, 16);
      this.label5.TabIndex = 12;
      this.label5.Text = "  Possible values for highlighted symbol above:";
      this.AutoScaleBaseSize = new Size(5, 13);
      this.CancelButton = this.CancelBtn;
      this.ClientSize = new Size(648, 424);
      this.Controls.AddRange(new Control[13]{this.applyBtn,this.reftagEdit,this.label3,this.tag2Edit,this.tag1Edit,this.label2,this.label1,this.okBtn,this.possibleSymbolsListView,this.label5,this.selectedSymbolsListView,this.label4,this.CancelBtn});
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.Icon = (Icon) resources.GetObject("$this.Icon");
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ELRIBEXMultiEdit";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Fenvalor Furniture Symbol Library";
      this.Closing += new CancelEventHandler(this.ELRIBEXMultiEdit_Closing);
      this.Load += new EventHandler(this.ELRIBEXMultiEdit_Load);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Because okBtn has DialogResult OK, the form closes after this handler, and Closing then
    /// saves the column widths.
    /// </summary>
    private void okBtn_Click(object sender, EventArgs e)
    {
      XmlDocument xmlDocument = new XmlDocument();
      // A new document is built from scratch, so nothing from the loaded file survives unless it
      // is written here.
      XmlNode symbolsNode = xmlDocument.CreateNode(XmlNodeType.Element, "FSLSymbols", "");
      xmlDocument.AppendChild(symbolsNode);
      for (int index = 0; index < this.selectedSymbolsListView.Items.Count; ++index)
      {
        MEDataStruct tag = (MEDataStruct) this.selectedSymbolsListView.Items[index].Tag;
        // Rows never applied are left out, so the saved file holds only the changed groups.
        if (tag.Changed)
        {
          // Each grouped row is expanded back into one SYMBOL element per collected id, all
          // sharing the row's field values.
          for (int i = 0; i < tag.IDs.Count; ++i)
          {
            XmlNode symbolNode = xmlDocument.CreateNode(XmlNodeType.Element, "SYMBOL", "");
            symbolsNode.AppendChild(symbolNode);
            XmlAttribute nameAttribute = xmlDocument.CreateAttribute("n");
            nameAttribute.Value = tag.Symbol;
            symbolNode.Attributes.Append(nameAttribute);
            XmlNode idNode = xmlDocument.CreateNode(XmlNodeType.Element, "ID", "");
            idNode.InnerText = tag.IDs[i];
            symbolNode.AppendChild(idNode);
            XmlNode refTagNode = xmlDocument.CreateNode(XmlNodeType.Element, "REFTAG", "");
            refTagNode.InnerText = tag.RefTag;
            symbolNode.AppendChild(refTagNode);
            XmlNode styleNode = xmlDocument.CreateNode(XmlNodeType.Element, "STYLE", "");
            styleNode.InnerText = tag.Style;
            symbolNode.AppendChild(styleNode);
            XmlNode sqNode = xmlDocument.CreateNode(XmlNodeType.Element, "SQ", "");
            sqNode.InnerText = tag.SQ;
            symbolNode.AppendChild(sqNode);
            XmlNode desc1Node = xmlDocument.CreateNode(XmlNodeType.Element, "DESC1", "");
            // Every '&' in a description becomes "AND" before it is written, and the change is
            // also stored in the row.
            tag.Desc1 = tag.Desc1.Replace("&", "AND");
            desc1Node.InnerText = tag.Desc1;
            symbolNode.AppendChild(desc1Node);
            XmlNode desc2Node = xmlDocument.CreateNode(XmlNodeType.Element, "DESC2", "");
            tag.Desc2 = tag.Desc2.Replace("&", "AND");
            desc2Node.InnerText = tag.Desc2;
            symbolNode.AppendChild(desc2Node);
            XmlNode catlgNode = xmlDocument.CreateNode(XmlNodeType.Element, "CATLG", "");
            catlgNode.InnerText = tag.Catlg;
            symbolNode.AppendChild(catlgNode);
            XmlNode tag1Node = xmlDocument.CreateNode(XmlNodeType.Element, "TAG1", "");
            tag1Node.InnerText = tag.Tag1;
            symbolNode.AppendChild(tag1Node);
            XmlNode tag2Node = xmlDocument.CreateNode(XmlNodeType.Element, "TAG2", "");
            tag2Node.InnerText = tag.Tag2;
            symbolNode.AppendChild(tag2Node);
            XmlNode specialNode = xmlDocument.CreateNode(XmlNodeType.Element, "SPECIAL", "");
            specialNode.InnerText = tag.Special;
            symbolNode.AppendChild(specialNode);
          }
        }
      }
      // Overwrites the file the dialog loaded from.
      xmlDocument.Save(this.m_xmlFile);
    }

    /// <summary>
    /// The form's handle exists by the time Load fires, which the Invoke calls in buildList
    /// require, so loading starts here.
    /// </summary>
    private void ELRIBEXMultiEdit_Load(object sender, EventArgs e)
    {
      ToolTip toolTip = new ToolTip();
      toolTip.AutoPopDelay = 5000;
      toolTip.InitialDelay = 1000;
      toolTip.ReshowDelay = 500;
      toolTip.ShowAlways = true;
      string str = "attribute";
      toolTip.SetToolTip(this.tag1Edit, "Enter new value for Tag1 " + str);
      toolTip.SetToolTip(this.tag2Edit, "Enter new value for Tag2 " + str);
      toolTip.SetToolTip(this.okBtn, "Close window and save all changes.");
      toolTip.SetToolTip(this.CancelBtn, "Close window and discard all changes");
      toolTip.SetToolTip(this.applyBtn, "Apply changes to selected symbol");
      this.LoadXML();
    }

    /// <summary>
    /// Fills the edit boxes from the row and reloads the list of possible styles for it.
    /// </summary>
    private void selectedSymbolsListView_SelectedIndexChanged(object sender, EventArgs e)
    {
      // SelectedIndexChanged also fires when a selection is cleared, and then there is nothing to
      // load.
      if (this.selectedSymbolsListView.SelectedItems.Count <= 0)
        return;
      MEDataStruct tag = (MEDataStruct) this.selectedSymbolsListView.SelectedItems[0].Tag;
      this.reftagEdit.Text = tag.RefTag;
      this.tag1Edit.Text = tag.Tag1;
      this.tag2Edit.Text = tag.Tag2;
      this.LoadPossibleStyleView(tag);
    }

    /// <summary>
    /// Fills the lower list with the database rows whose SYMBOLNAME equals the part of the selected
    /// row's symbol name before its first '_'.
    /// </summary>
    private void LoadPossibleStyleView(MEDataStruct lvItemtag)
    {
      try
      {
        this.possibleSymbolsListView.Items.Clear();
        // For "DESK_01" the name used is "DESK", with single quotes doubled for the SQL literal. A
        // name without '_' makes IndexOf return -1, so Substring throws, and the catch reports it.
        string SQL = string.Format("SELECT * FROM Symbols WHERE SYMBOLNAME = '{0}' ORDER BY STYLENO", lvItemtag.Symbol.Substring(0, lvItemtag.Symbol.IndexOf('_')).Replace("'", "''"));
        clsDataAccess dataAccess = new clsDataAccess();
        // The running index is passed as each item's image index.
        int index = 0;
        foreach (DataRow row in dataAccess.GetSymbolData(SQL, string.Format("SYMBOLNAME = '{0}'", lvItemtag.Symbol.Substring(0, lvItemtag.Symbol.IndexOf('_')).Replace("'", "''")), "STYLENO ASC", this.m_config).Rows)
        {
          SymbolDataStruct symbolDataStruct = new SymbolDataStruct();
          // Values are trimmed because Apply copies them into the symbol fields that okBtn_Click
          // writes.
          symbolDataStruct.VirtualCatalog = row["VIRTUALCATALOG"].ToString().Trim();
          symbolDataStruct.StyleNumber = row["STYLENO"].ToString().Trim();
          symbolDataStruct.StyleQualifier = row["STYLEQUAL"].ToString().Trim();
          symbolDataStruct.StyleDescription = row["STYLEDESCR"].ToString().Trim();
          symbolDataStruct.Catalog = row["CATALOG"].ToString().Trim();
          symbolDataStruct.SymbolName = row["SYMBOLNAME"].ToString().Trim();
          symbolDataStruct.SymbolDescription = row["SYMBOLDESCR"].ToString().Trim();
          symbolDataStruct.CatalogGroup = row["CATALOGGROUP"].ToString().Trim();
          symbolDataStruct.QualifierDescription = row["QUALIFIERDESC"].ToString().Trim();
          ListViewItem listViewItem = new ListViewItem(symbolDataStruct.Catalog, index);
          listViewItem.Tag = symbolDataStruct;
          listViewItem.SubItems.Add(symbolDataStruct.StyleNumber);
          listViewItem.SubItems.Add(symbolDataStruct.StyleDescription);
          listViewItem.SubItems.Add(symbolDataStruct.StyleQualifier);
          this.possibleSymbolsListView.Items.Add(listViewItem);
          ++index;
        }
      }
      catch (Exception ex)
      {
        new VALDEVIOExceptionMessage(ex, this.m_exceptionCaption);
      }
    }

    /// <summary>
    /// Stores the edits in the selected row's MEDataStruct; nothing reaches the file until OK.
    /// </summary>
    private void applyBtn_Click(object sender, EventArgs e)
    {
      try
      {
        if (this.selectedSymbolsListView.SelectedItems.Count <= 0)
          return;
        MEDataStruct tag = (MEDataStruct) this.selectedSymbolsListView.SelectedItems[0].Tag;
        // The row counts as changed even when no possible style is selected, so tag edits alone
        // get saved.
        tag.Changed = true;
        // reftagEdit is read-only, so this writes back the value loaded by the selection handler.
        tag.RefTag = this.reftagEdit.Text;
        tag.Tag1 = this.tag1Edit.Text;
        tag.Tag2 = this.tag2Edit.Text;
        this.selectedSymbolsListView.SelectedItems[0].Tag = tag;
        // A selected possible style replaces the catalog, description, qualifier and style fields
        // and updates the visible columns.
        if (this.possibleSymbolsListView.SelectedItems.Count > 0)
        {
          SymbolDataStruct symbolDataStruct = (SymbolDataStruct) this.possibleSymbolsListView.SelectedItems[0].Tag;
          tag.Catlg = symbolDataStruct.Catalog;
          tag.Desc1 = symbolDataStruct.StyleDescription;
          tag.Desc2 = symbolDataStruct.SymbolDescription;
          tag.SQ = symbolDataStruct.StyleQualifier;
          tag.Style = symbolDataStruct.StyleNumber;
          this.selectedSymbolsListView.SelectedItems[0].Tag = tag;
          this.selectedSymbolsListView.SelectedItems[0].SubItems[1].Text = tag.Catlg;
          this.selectedSymbolsListView.SelectedItems[0].SubItems[2].Text = tag.Style;
          this.selectedSymbolsListView.SelectedItems[0].SubItems[3].Text = tag.Desc1;
          this.selectedSymbolsListView.SelectedItems[0].SubItems[4].Text = tag.SQ;
          // Resets the red-on-bisque flag color, since the row now has a style.
          this.selectedSymbolsListView.SelectedItems[0].BackColor = Color.White;
          this.selectedSymbolsListView.SelectedItems[0].ForeColor = Color.Black;
        }
        // OK stays disabled until at least one Apply, so saving without changes is not possible.
        this.okBtn.Enabled = true;
      }
      catch (Exception ex)
      {
        // Failures are logged and shown, and the row may keep any fields already assigned before
        // the error.
        new ELRIBEXErrorLog(this.m_config).WriteErrorToLog("(applyBtn_Click) - " + ex.Message);
        new VALDEVIOExceptionMessage(ex, this.m_exceptionCaption);
      }
    }
  }
}
