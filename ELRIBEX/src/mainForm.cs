using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Data;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using BriteRex;

namespace ELRIBEX
{
	/// <summary>
	/// The insert window: pick a catalog, then a style, symbol or hierarchy product, choose 2D or
	/// 3D and press Insert. The symbol's DWG and an XML describing it are left in the working
	/// directory, and m_symbolPlaced names the XML.
	/// </summary>
	public class mainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private ELRIBEXConfig				m_config;
		private bool						m_initialized		= false;
		private bool						m_fillingCatalogs	= false;
		private ArrayList					m_catalogCodes		= new ArrayList();
		private WebClient					m_previewClient		= null;
		private string						m_messageCaption	= "Fenvalor Furniture Symbol Library";

		/// <summary>
		/// Path of the XML written by the last Insert; empty until a symbol is inserted.
		/// </summary>
		public string						m_symbolPlaced		= "";

		private System.Windows.Forms.Label catalogLbl;
		private System.Windows.Forms.ComboBox catalogCb;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage stylesTab;
		private System.Windows.Forms.TabPage symbolsTab;
		private System.Windows.Forms.TabPage hierarchyTab;
		private VALDEVIOListView stylesLv;
		private System.Windows.Forms.ColumnHeader styleHeader;
		private System.Windows.Forms.ColumnHeader descriptionHeader;
		private System.Windows.Forms.ColumnHeader sqHeader;
		private System.Windows.Forms.ColumnHeader sqDescriptionHeader;
		private VALDEVIOListView symbolsLv;
		private System.Windows.Forms.ColumnHeader symbolHeader;
		private System.Windows.Forms.ColumnHeader symbolDescriptionHeader;
		private System.Windows.Forms.ColumnHeader symbolSqHeader;
		private System.Windows.Forms.ColumnHeader symbolSqDescriptionHeader;
		private VALDEVIOTreeView hierarchyTv;
		private System.Windows.Forms.PictureBox previewPb;
		private System.Windows.Forms.GroupBox viewGb;
		private System.Windows.Forms.RadioButton rb2D;
		private System.Windows.Forms.RadioButton rb3D;
		private System.Windows.Forms.Button insertBtn;
		private System.Windows.Forms.Button cancelBtn;

		/// <summary>
		/// Constructor. Loads the catalog and symbol tables when asked and none are loaded yet,
		/// fills the catalog combo and restores the last tab (the window's place and size are
		/// restored on Load).
		/// </summary>
		public mainForm(bool loadData, ref ELRIBEXConfig config)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_config = config;

			try
			{
				if (loadData && m_config.dtCatalogs.Rows.Count == 0)
				{
					m_config.LoadXML();
				}
			}
			catch (Exception e)
			{
				ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
				eLog.WriteErrorToLog("(mainForm) - " + e.Message);
			}

			m_initialized = m_config.dtCatalogs.Rows.Count > 0;
			if (!m_initialized)
			{
				new VALDEVIOErrorMessageBox(null, "Unable to load the catalogs from " + m_config.DataDirectory + "\nContact Fenvalor Inc. for updated data files.", m_messageCaption);
			}

			loadCatalogs();

			// 3D symbols can only be chosen when they are installed.
			rb3D.Enabled = m_config.ThreeDSymbolsInstalled;

			if (m_config.LastTab >= 0 && m_config.LastTab < tabControl1.TabCount)
			{
				tabControl1.SelectedIndex = m_config.LastTab;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.catalogLbl = new System.Windows.Forms.Label();
			this.catalogCb = new System.Windows.Forms.ComboBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.stylesTab = new System.Windows.Forms.TabPage();
			this.stylesLv = new ELRIBEX.VALDEVIOListView();
			this.styleHeader = new System.Windows.Forms.ColumnHeader();
			this.descriptionHeader = new System.Windows.Forms.ColumnHeader();
			this.sqHeader = new System.Windows.Forms.ColumnHeader();
			this.sqDescriptionHeader = new System.Windows.Forms.ColumnHeader();
			this.symbolsTab = new System.Windows.Forms.TabPage();
			this.symbolsLv = new ELRIBEX.VALDEVIOListView();
			this.symbolHeader = new System.Windows.Forms.ColumnHeader();
			this.symbolDescriptionHeader = new System.Windows.Forms.ColumnHeader();
			this.symbolSqHeader = new System.Windows.Forms.ColumnHeader();
			this.symbolSqDescriptionHeader = new System.Windows.Forms.ColumnHeader();
			this.hierarchyTab = new System.Windows.Forms.TabPage();
			this.hierarchyTv = new ELRIBEX.VALDEVIOTreeView();
			this.previewPb = new System.Windows.Forms.PictureBox();
			this.viewGb = new System.Windows.Forms.GroupBox();
			this.rb2D = new System.Windows.Forms.RadioButton();
			this.rb3D = new System.Windows.Forms.RadioButton();
			this.insertBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.stylesTab.SuspendLayout();
			this.symbolsTab.SuspendLayout();
			this.hierarchyTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.previewPb)).BeginInit();
			this.viewGb.SuspendLayout();
			this.SuspendLayout();
			//
			// catalogLbl
			//
			this.catalogLbl.Location = new System.Drawing.Point(8, 11);
			this.catalogLbl.Name = "catalogLbl";
			this.catalogLbl.Size = new System.Drawing.Size(56, 23);
			this.catalogLbl.TabIndex = 0;
			this.catalogLbl.Text = "Catalog:";
			//
			// catalogCb
			//
			this.catalogCb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.catalogCb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.catalogCb.Location = new System.Drawing.Point(64, 8);
			this.catalogCb.MaxDropDownItems = 20;
			this.catalogCb.Name = "catalogCb";
			this.catalogCb.Size = new System.Drawing.Size(384, 21);
			this.catalogCb.TabIndex = 1;
			this.catalogCb.SelectedIndexChanged += new System.EventHandler(this.catalogCb_SelectedIndexChanged);
			//
			// tabControl1
			//
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.stylesTab);
			this.tabControl1.Controls.Add(this.symbolsTab);
			this.tabControl1.Controls.Add(this.hierarchyTab);
			this.tabControl1.Location = new System.Drawing.Point(8, 40);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(440, 368);
			this.tabControl1.TabIndex = 2;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.selection_Changed);
			//
			// stylesTab
			//
			this.stylesTab.Controls.Add(this.stylesLv);
			this.stylesTab.Location = new System.Drawing.Point(4, 22);
			this.stylesTab.Name = "stylesTab";
			this.stylesTab.Size = new System.Drawing.Size(432, 342);
			this.stylesTab.TabIndex = 0;
			this.stylesTab.Text = "Styles";
			//
			// stylesLv
			//
			this.stylesLv.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.styleHeader,
				this.descriptionHeader,
				this.sqHeader,
				this.sqDescriptionHeader});
			this.stylesLv.Dock = System.Windows.Forms.DockStyle.Fill;
			this.stylesLv.FullRowSelect = true;
			this.stylesLv.HideSelection = false;
			this.stylesLv.MultiSelect = false;
			this.stylesLv.Name = "stylesLv";
			this.stylesLv.TabIndex = 0;
			this.stylesLv.View = System.Windows.Forms.View.Details;
			this.stylesLv.SelectedIndexChanged += new System.EventHandler(this.selection_Changed);
			//
			// styleHeader
			//
			this.styleHeader.Text = "Style";
			this.styleHeader.Width = 100;
			//
			// descriptionHeader
			//
			this.descriptionHeader.Text = "Description";
			this.descriptionHeader.Width = 100;
			//
			// sqHeader
			//
			this.sqHeader.Text = "SQ";
			this.sqHeader.Width = 100;
			//
			// sqDescriptionHeader
			//
			this.sqDescriptionHeader.Text = "SQ Description";
			this.sqDescriptionHeader.Width = 100;
			//
			// symbolsTab
			//
			this.symbolsTab.Controls.Add(this.symbolsLv);
			this.symbolsTab.Location = new System.Drawing.Point(4, 22);
			this.symbolsTab.Name = "symbolsTab";
			this.symbolsTab.Size = new System.Drawing.Size(432, 342);
			this.symbolsTab.TabIndex = 1;
			this.symbolsTab.Text = "Symbols";
			//
			// symbolsLv
			//
			this.symbolsLv.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.symbolHeader,
				this.symbolDescriptionHeader,
				this.symbolSqHeader,
				this.symbolSqDescriptionHeader});
			this.symbolsLv.Dock = System.Windows.Forms.DockStyle.Fill;
			this.symbolsLv.FullRowSelect = true;
			this.symbolsLv.HideSelection = false;
			this.symbolsLv.MultiSelect = false;
			this.symbolsLv.Name = "symbolsLv";
			this.symbolsLv.TabIndex = 0;
			this.symbolsLv.View = System.Windows.Forms.View.Details;
			this.symbolsLv.SelectedIndexChanged += new System.EventHandler(this.selection_Changed);
			//
			// symbolHeader
			//
			this.symbolHeader.Text = "Symbol";
			this.symbolHeader.Width = 100;
			//
			// symbolDescriptionHeader
			//
			this.symbolDescriptionHeader.Text = "Description";
			this.symbolDescriptionHeader.Width = 100;
			//
			// symbolSqHeader
			//
			this.symbolSqHeader.Text = "SQ";
			this.symbolSqHeader.Width = 100;
			//
			// symbolSqDescriptionHeader
			//
			this.symbolSqDescriptionHeader.Text = "SQ Description";
			this.symbolSqDescriptionHeader.Width = 100;
			//
			// hierarchyTab
			//
			this.hierarchyTab.Controls.Add(this.hierarchyTv);
			this.hierarchyTab.Location = new System.Drawing.Point(4, 22);
			this.hierarchyTab.Name = "hierarchyTab";
			this.hierarchyTab.Size = new System.Drawing.Size(432, 342);
			this.hierarchyTab.TabIndex = 2;
			this.hierarchyTab.Text = "Hierarchy";
			//
			// hierarchyTv
			//
			this.hierarchyTv.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hierarchyTv.HideSelection = false;
			this.hierarchyTv.Name = "hierarchyTv";
			this.hierarchyTv.TabIndex = 0;
			this.hierarchyTv.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.hierarchyTv_AfterSelect);
			//
			// previewPb
			//
			this.previewPb.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.previewPb.BackColor = System.Drawing.Color.White;
			this.previewPb.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.previewPb.Location = new System.Drawing.Point(456, 40);
			this.previewPb.Name = "previewPb";
			this.previewPb.Size = new System.Drawing.Size(136, 136);
			this.previewPb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.previewPb.TabIndex = 3;
			this.previewPb.TabStop = false;
			//
			// viewGb
			//
			this.viewGb.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.viewGb.Controls.Add(this.rb2D);
			this.viewGb.Controls.Add(this.rb3D);
			this.viewGb.Location = new System.Drawing.Point(456, 184);
			this.viewGb.Name = "viewGb";
			this.viewGb.Size = new System.Drawing.Size(136, 72);
			this.viewGb.TabIndex = 4;
			this.viewGb.TabStop = false;
			this.viewGb.Text = "View";
			//
			// rb2D
			//
			this.rb2D.Checked = true;
			this.rb2D.Location = new System.Drawing.Point(16, 20);
			this.rb2D.Name = "rb2D";
			this.rb2D.Size = new System.Drawing.Size(104, 20);
			this.rb2D.TabIndex = 0;
			this.rb2D.TabStop = true;
			this.rb2D.Text = "2D";
			//
			// rb3D
			//
			this.rb3D.Location = new System.Drawing.Point(16, 44);
			this.rb3D.Name = "rb3D";
			this.rb3D.Size = new System.Drawing.Size(104, 20);
			this.rb3D.TabIndex = 1;
			this.rb3D.Text = "3D";
			//
			// insertBtn
			//
			this.insertBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.insertBtn.Location = new System.Drawing.Point(436, 416);
			this.insertBtn.Name = "insertBtn";
			this.insertBtn.Size = new System.Drawing.Size(75, 23);
			this.insertBtn.TabIndex = 5;
			this.insertBtn.Text = "Insert";
			this.insertBtn.Click += new System.EventHandler(this.insertBtn_Click);
			//
			// cancelBtn
			//
			this.cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(517, 416);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(75, 23);
			this.cancelBtn.TabIndex = 6;
			this.cancelBtn.Text = "Cancel";
			//
			// mainForm
			//
			this.AcceptButton = this.insertBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(600, 448);
			this.Controls.Add(this.catalogLbl);
			this.Controls.Add(this.catalogCb);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.previewPb);
			this.Controls.Add(this.viewGb);
			this.Controls.Add(this.insertBtn);
			this.Controls.Add(this.cancelBtn);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "mainForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Fenvalor Furniture Symbol Library";
			this.Load += new System.EventHandler(this.mainForm_Load);
			this.tabControl1.ResumeLayout(false);
			this.stylesTab.ResumeLayout(false);
			this.symbolsTab.ResumeLayout(false);
			this.hierarchyTab.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.previewPb)).EndInit();
			this.viewGb.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Public Methods

		public bool Initialized
		{
			get { return m_initialized; }
		}

		/// <summary>
		/// Refills the catalog combo with the installed catalogs ("*" = all) and reselects
		/// LastCatalogCode, or the first catalog when that one is not installed.
		/// </summary>
		public void loadCatalogs()
		{
			m_fillingCatalogs = true;
			catalogCb.Items.Clear();
			m_catalogCodes.Clear();

			foreach (DataRow row in m_config.dtCatalogs.Select("", "CatalogName"))
			{
				string code = row["CatalogCode"].ToString().Trim();
				if (m_config.IsCatalogInstalled(code))
				{
					m_catalogCodes.Add(code);
					catalogCb.Items.Add(row["CatalogName"].ToString().Trim());
				}
			}

			int index = m_catalogCodes.IndexOf(m_config.LastCatalogCode);
			if (index < 0 && catalogCb.Items.Count > 0)
			{
				index = 0;
			}
			catalogCb.SelectedIndex = index;
			if (index >= 0)
			{
				m_config.LastCatalog = catalogCb.Text;
				m_config.LastCatalogCode = (string)m_catalogCodes[index];
			}
			m_fillingCatalogs = false;

			// Once the window exists its lists follow the (possibly new) catalog.
			if (IsHandleCreated)
			{
				loadLists(false);
			}
		}

		/// <summary>
		/// Stores the window's place and size, tab, catalog, selection and style column widths in
		/// the config and saves the settings.
		/// </summary>
		public void saveSettings()
		{
			m_config.MainFrameTop = this.Top;
			m_config.MainFrameLeft = this.Left;
			m_config.MainFrameHeight = this.Height;
			m_config.MainFrameWidth = this.Width;
			m_config.LastTab = tabControl1.SelectedIndex;

			if (catalogCb.SelectedIndex >= 0)
			{
				m_config.LastCatalog = catalogCb.Text;
				m_config.LastCatalogCode = (string)m_catalogCodes[catalogCb.SelectedIndex];
			}

			SymbolDataStruct sds = new SymbolDataStruct();
			string selection = "";
			if (getSelection(ref sds, ref selection))
			{
				m_config.LastSelection = selection;
			}

			m_config.StyleCol1Width = styleHeader.Width;
			m_config.StyleCol2Width = descriptionHeader.Width;
			m_config.StyleCol3Width = sqHeader.Width;
			m_config.StyleCol4Width = sqDescriptionHeader.Width;

			m_config.SaveSettings();
		}

		/// <summary>
		/// Opens the help pages in the browser.
		/// </summary>
		public void Help()
		{
			try
			{
				System.Diagnostics.Process.Start(m_config.HelpLink);
			}
			catch (Exception e)
			{
				ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
				eLog.WriteErrorToLog("(Help) - " + e.Message);
				new VALDEVIOExceptionMessage(e, m_messageCaption);
			}
		}

		/// <summary>
		/// Deletes the files in the working directory; files in use are left.
		/// </summary>
		public void emptyWorkingDirectory()
		{
			if (Directory.Exists(m_config.WorkingDirectory))
			{
				String[] filelist = Directory.GetFiles(m_config.WorkingDirectory);
				foreach (String filename in filelist)
				{
					try
					{
						File.Delete(filename);
					}
					catch (Exception)
					{ }
				}
			}
		}

		/// <summary>
		/// Fetches a symbol on demand: a URL is downloaded (through the proxy when one is set), a
		/// path is copied. A failure is only logged; the destination then does not exist.
		/// </summary>
		public void GetSymbolOnDemand(string source, string destination)
		{
			try
			{
				if (source.IndexOf("://") > 0)
				{
					VALDEVIOWebCheck.NewWebClient(m_config).DownloadFile(source, destination);
				}
				else
				{
					File.Copy(source, destination, true);
				}
			}
			catch (Exception e)
			{
				ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
				eLog.WriteErrorToLog("(GetSymbolOnDemand) - " + source + " - " + e.Message);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Clears and refills the three lists for LastCatalogCode; with no installed catalog in the
		/// combo they stay empty. The lists fill on their own threads through Invoke, so the
		/// window handle must exist.
		/// </summary>
		private void loadLists(bool firstTime)
		{
			stylesLv.Items.Clear();
			symbolsLv.Items.Clear();
			hierarchyTv.Nodes.Clear();
			previewPb.Image = null;
			if (catalogCb.SelectedIndex < 0)
				return;

			stylesLv.loadList(ref m_config, firstTime);
			symbolsLv.loadSymbolList(ref m_config, firstTime);
			hierarchyTv.loadTree(ref m_config, firstTime);
		}

		/// <summary>
		/// The chosen row of the current tab, and the LastSelection key that tab's list compares:
		/// style + qualifier, symbol + qualifier, or the product node's text. A hierarchy product
		/// gives the dtSymbols row of this catalog whose STYLENO is the node's Tag (the default
		/// row first). False when nothing usable is selected.
		/// </summary>
		private bool getSelection(ref SymbolDataStruct sds, ref string selection)
		{
			if (tabControl1.SelectedTab == stylesTab || tabControl1.SelectedTab == symbolsTab)
			{
				ListView lv = (tabControl1.SelectedTab == stylesTab) ? (ListView)stylesLv : (ListView)symbolsLv;
				if (lv.SelectedItems.Count == 0 || !(lv.SelectedItems[0].Tag is SymbolDataStruct))
					return false;

				sds = (SymbolDataStruct)lv.SelectedItems[0].Tag;
				if (lv == stylesLv)
					selection = sds.StyleNumber + sds.StyleQualifier;
				else
					selection = sds.SymbolName + sds.StyleQualifier;
				return true;
			}

			TreeNode node = hierarchyTv.SelectedNode;
			if (node == null || node.Tag == null)
				return false;

			DataRow found = null;
			foreach (DataRow row in m_config.dtSymbols.Rows)
			{
				if (row["STYLENO"].ToString().Trim().Equals(node.Tag.ToString())
					&& row["CATALOG"].ToString().Trim().Equals(m_config.LastCatalogCode)
					&& (found == null || String.Compare(row["DEFAULT"].ToString(), found["DEFAULT"].ToString()) > 0))
				{
					found = row;
				}
			}
			if (found == null)
				return false;

			sds.VirtualCatalog		= found["VIRTUALCATALOG"].ToString().Trim();
			sds.StyleNumber			= found["STYLENO"].ToString().Trim();
			sds.StyleQualifier		= found["STYLEQUAL"].ToString().Trim();
			sds.StyleDescription	= found["STYLEDESCR"].ToString().Trim();
			sds.Catalog				= found["CATALOG"].ToString().Trim();
			sds.SymbolName			= found["SYMBOLNAME"].ToString().Trim();
			sds.SymbolDescription	= found["SYMBOLDESCR"].ToString().Trim();
			sds.CatalogGroup		= found["CATALOGGROUP"].ToString().Trim();
			sds.QualifierDescription= found["QUALIFIERDESC"].ToString().Trim();
			sds.CullNote			= found["CULLNOTE"].ToString().Trim();
			selection = node.Text;
			return true;
		}

		/// <summary>
		/// Shows the line art of the selected symbol when previewing is on. The picture is fetched
		/// in the background; on any failure the box simply stays empty.
		/// </summary>
		private void showPreview()
		{
			previewPb.Image = null;
			if (m_previewClient != null)
			{
				m_previewClient.CancelAsync();
				m_previewClient = null;
			}

			SymbolDataStruct sds = new SymbolDataStruct();
			string selection = "";
			if (!m_config.ShowPreview || !getSelection(ref sds, ref selection))
				return;

			try
			{
				m_previewClient = VALDEVIOWebCheck.NewWebClient(m_config);
				m_previewClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(previewClient_DownloadDataCompleted);
				m_previewClient.DownloadDataAsync(new Uri(m_config.CloudFrontLineArtUrl + "/" + sds.SymbolName + ".gif"));
			}
			catch (Exception)
			{
				m_previewClient = null;
			}
		}

		private void previewClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			// A reply for an earlier selection is dropped.
			if (sender != m_previewClient || e.Cancelled || e.Error != null)
				return;

			try
			{
				previewPb.Image = Image.FromStream(new MemoryStream(e.Result));
			}
			catch (Exception)
			{
				previewPb.Image = null;
			}
		}

		#endregion

		#region Event Handlers

		private void mainForm_Load(object sender, System.EventArgs e)
		{
			ToolTip tip = new ToolTip();
			//set up the delays for the ToolTip
			tip.AutoPopDelay = 5000;
			tip.InitialDelay = 1000;
			tip.ReshowDelay = 500;
			//force the ToolTip text to be displayed whether or not the form is active
			tip.ShowAlways = true;

			//set up the ToolTip text for the controls
			tip.SetToolTip(this.catalogCb,		"Select the catalog to browse");
			tip.SetToolTip(this.previewPb,		"Preview of the selected symbol");
			tip.SetToolTip(this.rb2D,			"Insert the 2D symbol");
			tip.SetToolTip(this.rb3D,			"Insert the 3D symbol");
			tip.SetToolTip(this.insertBtn,		"Press to insert the selected symbol");
			tip.SetToolTip(this.cancelBtn,		"Press to close window without inserting");

			// Restored here, once the form is scaled to its font. The stored size is kept unless
			// it is smaller than the window's own layout (the defaults, 400 x 200, are).
			this.Location = new Point(m_config.MainFrameLeft, m_config.MainFrameTop);
			this.Size = new Size(Math.Max(m_config.MainFrameWidth, this.Width), Math.Max(m_config.MainFrameHeight, this.Height));

			styleHeader.Width			= m_config.StyleCol1Width;
			descriptionHeader.Width		= m_config.StyleCol2Width;
			sqHeader.Width				= m_config.StyleCol3Width;
			sqDescriptionHeader.Width	= m_config.StyleCol4Width;

			loadLists(true);
		}

		/// <summary>
		/// LastCatalog and LastCatalogCode follow the combo, and the lists reload for the new
		/// catalog once the window exists.
		/// </summary>
		private void catalogCb_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_fillingCatalogs || catalogCb.SelectedIndex < 0)
				return;

			m_config.LastCatalog = catalogCb.Text;
			m_config.LastCatalogCode = (string)m_catalogCodes[catalogCb.SelectedIndex];

			if (IsHandleCreated)
			{
				loadLists(false);
			}
		}

		private void selection_Changed(object sender, System.EventArgs e)
		{
			showPreview();
		}

		private void hierarchyTv_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			showPreview();
		}

		/// <summary>
		/// Puts WorkingDirectory\SYMBOLNAME_2D.dwg (or _3D) in place, from the symbol zips or on
		/// demand, writes the XML beside it and closes with OK. Without a selection or a DWG an
		/// error box is shown and the window stays open.
		/// </summary>
		private void insertBtn_Click(object sender, System.EventArgs e)
		{
			m_symbolPlaced = "";
			this.DialogResult = DialogResult.None;

			SymbolDataStruct sds = new SymbolDataStruct();
			string selection = "";
			if (!getSelection(ref sds, ref selection))
			{
				new VALDEVIOErrorMessageBox(this, "Please select a style or symbol to insert.", m_messageCaption);
				return;
			}

			try
			{
				Cursor.Current = Cursors.WaitCursor;

				string view = rb3D.Checked ? "3D" : "2D";
				string symbolOut = sds.SymbolName + "_" + view + ".dwg";
				string dwgFile = m_config.WorkingDirectory + "\\" + symbolOut;
				string xmlFile = m_config.WorkingDirectory + "\\" + sds.SymbolName + "_" + view + ".xml";

				// An existing DWG is reused as is, as RALMEFENUtils.GetNewSymbol does.
				if (!File.Exists(dwgFile))
				{
					if (!m_config.SymbolOnDemand)
					{
						ZipFileLocator zipLoc = new ZipFileLocator(sds.SymbolName, view, m_config.ConnectStr, m_config.SymbolDirectory, ref m_config);
						ELRIBEXZip zip = new ELRIBEXZip(m_config);
						zip.GetSymbol(zipLoc.ZipFile, sds.SymbolName + ".dwg", m_config.WorkingDirectory, symbolOut);
					}
					else
					{
						// A local folder takes priority over the download URL; local paths use
						// backslashes, URLs forward slashes.
						string source;
						if (!m_config.SODLocalFolder.Equals(""))
							source = string.Format("{0}{1}\\{2}.dwg", m_config.SODLocalFolder, view.ToLower(), sds.SymbolName);
						else
							source = string.Format("{0}{1}/{2}.dwg", m_config.CloudFrontSymbolsOnDemandUrl, view.ToLower(), sds.SymbolName);
						GetSymbolOnDemand(source, dwgFile);
					}
				}

				Cursor.Current = Cursors.Default;
				if (!File.Exists(dwgFile))
				{
					new VALDEVIOErrorMessageBox(this, "Unable to locate " + dwgFile + "\nContact Fenvalor Inc. for an updated symbol file.", m_messageCaption);
					return;
				}

				using (XmlTextWriter writer = new XmlTextWriter(xmlFile, System.Text.Encoding.UTF8))
				{
					writer.Formatting = Formatting.Indented;
					writer.WriteStartDocument();
					writer.WriteStartElement("FSLSymbols");
					writer.WriteStartElement("SYMBOL");
					writer.WriteElementString("PATH", dwgFile);
					writer.WriteElementString("REFTAG", sds.SymbolName);
					writer.WriteElementString("STYLE", sds.StyleNumber);
					writer.WriteElementString("SQ", sds.StyleQualifier);
					writer.WriteElementString("DESC1", sds.StyleDescription);
					writer.WriteElementString("DESC2", sds.SymbolDescription);
					writer.WriteElementString("CATLG", sds.Catalog);
					writer.WriteElementString("TAG1", "");
					writer.WriteElementString("TAG2", "");
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndDocument();
				}

				m_symbolPlaced = xmlFile;
				m_config.LastSelection = selection;
				this.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				ELRIBEXErrorLog eLog = new ELRIBEXErrorLog(m_config);
				eLog.WriteErrorToLog("(insertBtn_Click) - " + ex.Message);
				new VALDEVIOExceptionMessage(ex, m_messageCaption);
			}
		}

		#endregion
	}
}
