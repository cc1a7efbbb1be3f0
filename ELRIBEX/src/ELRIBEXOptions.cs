/*
 * Options dialog that copies settings from the shared ELRIBEXConfig into its controls and writes
 * them back when OK is pressed. The constructor fills the controls and enables the update and
 * catalog controls from a one-time web check; the Load handler adds tooltips and can then disable
 * the catalog manager. OK validates both folders before touching the config, then copies every
 * field and calls SaveSettings. Update Now, the catalog manager and the proxy form receive
 * m_config by reference and can change it while the dialog is open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ELRIBEX
{
    /// <summary>
    /// Summary description for ELRIBEXOptions.
    /// </summary>
    public class ELRIBEXOptions : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Shared settings object; every helper built here gets this field by ref, so all of them
		/// work on the same value.
		/// </summary>
		private ELRIBEXConfig				m_config;
		/// <summary>
		/// CheckForUpdates as it stood when the dialog opened.
		/// </summary>
		private bool						m_updateWasChecked;
		/// <summary>
		/// Starts as the web check result and is forced to false for client installs; it decides
		/// whether the update group and catalog manager are enabled.
		/// </summary>
		private bool						m_internetAccessPresent;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button cancelBtn;
		private System.Windows.Forms.GroupBox updatesGb;
		private System.Windows.Forms.CheckBox autoUpdateCk;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox frequencyCb;
		private System.Windows.Forms.Button updateNowBtn;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox outputEd;
		private System.Windows.Forms.Button outputBtn;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox userSymbolEd;
		private System.Windows.Forms.Button userSymbolBtn;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox autoReloadCk;
		private System.Windows.Forms.GroupBox catalogManagerGb;
		private System.Windows.Forms.Button btnCatalogManager;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.TextBox txtScale;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label lblInternetAccessRequired;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.Button btnProxy;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.Button btnLocalSource;
		private System.Windows.Forms.TextBox txtLocalSource;
		private System.Windows.Forms.RadioButton rbLocalSource;
		private System.Windows.Forms.RadioButton rbFenvalor;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox enablePreviewCk;
		private System.Windows.Forms.Label lblSymbolOnDemand;
		private System.Windows.Forms.Label lblLastUpdated;
		private System.Windows.Forms.Label label7;

		/// <summary>
		/// Constructor
		/// </summary>
		public ELRIBEXOptions(ref ELRIBEXConfig config)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//set the local config definition
			m_config = config;
			// Replaces the designer placeholder date with the stored LastUpdate, in the current
			// culture's short date format.
			lblLastUpdated.Text = m_config.LastUpdate.ToShortDateString();
			// The red "Symbol on Demand Active" label is shown only while SymbolOnDemand is set.
			lblSymbolOnDemand.Visible = m_config.SymbolOnDemand;

			//see if web update was checked
			m_updateWasChecked = m_config.CheckForUpdates;

			//check for internet access in case user needs to be notified
			VALDEVIOWebCheck check = new VALDEVIOWebCheck(ref m_config);
			// Connectivity is tested once, when the dialog opens, and is not checked again while
			// it stays open.
			m_internetAccessPresent = check.WebPresent;

			//client does not have an internet connection
			if( ( m_config.IsClient ) && ( m_internetAccessPresent ) )
			{
				// Client installs count as having no internet access, even when the web check
				// succeeds.
				m_internetAccessPresent = false;
				btnCatalogManager.Enabled = false;
			}

			// Without internet access, the catalog manager and the whole Data Updates group stay
			// disabled.
			btnCatalogManager.Enabled = m_internetAccessPresent;
			// Disabling the group box also disables every control inside it, including Update Now.
			updatesGb.Enabled = m_internetAccessPresent;

			// Setting Checked raises autoUpdateCk_CheckedChanged only when the value changes, so
			// the handler is run once more to put the frequency controls in step when it stays
			// false.
			if( m_config.CheckForUpdates )
			{
				autoUpdateCk.Checked = true;
			}
			else
			{
				autoUpdateCk.Checked = false;
			}
			autoUpdateCk_CheckedChanged( autoUpdateCk, EventArgs.Empty );

			if( m_config.ShowPreview )
			{
				enablePreviewCk.Checked = true;
			}
			else
			{
				enablePreviewCk.Checked = false;
			}

			// Setup the frequency
			if( autoUpdateCk.Checked == true )
			{
				// Only 1, 7, 30 and 365 map to an entry. For example, a stored value of 14 leaves
				// the combo empty, and OK then keeps 14 because the empty text matches no
				// frequency.
				switch( m_config.UpdateDaysToWait )
				{
					case 1:  frequencyCb.SelectedIndex = 0; break;
					case 7:  frequencyCb.SelectedIndex = 1; break;
					case 30: frequencyCb.SelectedIndex = 2; break;
					case 365: frequencyCb.SelectedIndex = 3; break;
				}
			}

			// Setup the IO sections
			outputEd.Text		= m_config.OutputDirectory;
			userSymbolEd.Text	= m_config.UserSymbolDirectory;
			txtScale.Text		= m_config.Scale.ToString();
			autoReloadCk.Checked	= m_config.AutoReload;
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
		/// <summary>
		/// groupBox7, its radio buttons, label6 and btnProxy start hidden and disabled here. OKBtn
		/// and cancelBtn carry DialogResult values, so the modal dialog closes on its own when
		/// either is clicked.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ELRIBEXOptions));
			this.OKBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.updatesGb = new System.Windows.Forms.GroupBox();
			this.lblLastUpdated = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.btnLocalSource = new System.Windows.Forms.Button();
			this.txtLocalSource = new System.Windows.Forms.TextBox();
			this.rbLocalSource = new System.Windows.Forms.RadioButton();
			this.rbFenvalor = new System.Windows.Forms.RadioButton();
			this.updateNowBtn = new System.Windows.Forms.Button();
			this.frequencyCb = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.autoUpdateCk = new System.Windows.Forms.CheckBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.outputBtn = new System.Windows.Forms.Button();
			this.outputEd = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.userSymbolBtn = new System.Windows.Forms.Button();
			this.userSymbolEd = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.lblInternetAccessRequired = new System.Windows.Forms.Label();
			this.enablePreviewCk = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.autoReloadCk = new System.Windows.Forms.CheckBox();
			this.catalogManagerGb = new System.Windows.Forms.GroupBox();
			this.lblSymbolOnDemand = new System.Windows.Forms.Label();
			this.btnCatalogManager = new System.Windows.Forms.Button();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.txtScale = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.btnProxy = new System.Windows.Forms.Button();
			this.updatesGb.SuspendLayout();
			this.groupBox7.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.catalogManagerGb.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.SuspendLayout();
			//
			// OKBtn
			//
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Location = new System.Drawing.Point(352, 16);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Size = new System.Drawing.Size(75, 23);
			this.OKBtn.TabIndex = 5;
			this.OKBtn.Text = "OK";
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			//
			// cancelBtn
			//
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(352, 48);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(75, 23);
			this.cancelBtn.TabIndex = 6;
			this.cancelBtn.Text = "Cancel";
			//
			// updatesGb
			//
			this.updatesGb.Controls.Add(this.lblLastUpdated);
			this.updatesGb.Controls.Add(this.label7);
			this.updatesGb.Controls.Add(this.groupBox7);
			this.updatesGb.Controls.Add(this.updateNowBtn);
			this.updatesGb.Controls.Add(this.frequencyCb);
			this.updatesGb.Controls.Add(this.label1);
			this.updatesGb.Controls.Add(this.autoUpdateCk);
			this.updatesGb.Location = new System.Drawing.Point(8, 384);
			this.updatesGb.Name = "updatesGb";
			this.updatesGb.Size = new System.Drawing.Size(328, 118);
			this.updatesGb.TabIndex = 4;
			this.updatesGb.TabStop = false;
			this.updatesGb.Text = "Data Updates";
			//
			// lblLastUpdated
			//
			this.lblLastUpdated.AutoSize = true;
			this.lblLastUpdated.ForeColor = System.Drawing.Color.Red;
			this.lblLastUpdated.Location = new System.Drawing.Point(80, 19);
			this.lblLastUpdated.Name = "lblLastUpdated";
			this.lblLastUpdated.Size = new System.Drawing.Size(65, 13);
			this.lblLastUpdated.TabIndex = 6;
			this.lblLastUpdated.Text = "01/01/2000";
			//
			// label7
			//
			this.label7.AutoSize = true;
			this.label7.ForeColor = System.Drawing.Color.Red;
			this.label7.Location = new System.Drawing.Point(11, 19);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(75, 13);
			this.label7.TabIndex = 5;
			this.label7.Text = "Last updated: ";
			//
			// groupBox7
			//
			this.groupBox7.Controls.Add(this.label6);
			this.groupBox7.Controls.Add(this.btnLocalSource);
			this.groupBox7.Controls.Add(this.txtLocalSource);
			this.groupBox7.Controls.Add(this.rbLocalSource);
			this.groupBox7.Controls.Add(this.rbFenvalor);
			this.groupBox7.Enabled = false;
			this.groupBox7.Location = new System.Drawing.Point(8, 124);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(312, 56);
			this.groupBox7.TabIndex = 4;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "Data Update Location";
			this.groupBox7.Visible = false;
			//
			// label6
			//
			this.label6.AutoSize = true;
			this.label6.Enabled = false;
			this.label6.ForeColor = System.Drawing.Color.Red;
			this.label6.Location = new System.Drawing.Point(81, 22);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(127, 13);
			this.label6.TabIndex = 4;
			this.label6.Text = "(Internet access required)";
			this.label6.Visible = false;
			//
			// btnLocalSource
			//
			this.btnLocalSource.Enabled = false;
			this.btnLocalSource.Location = new System.Drawing.Point(278, 63);
			this.btnLocalSource.Name = "btnLocalSource";
			this.btnLocalSource.Size = new System.Drawing.Size(28, 23);
			this.btnLocalSource.TabIndex = 3;
			this.btnLocalSource.Text = "...";
			this.btnLocalSource.UseVisualStyleBackColor = true;
			this.btnLocalSource.Visible = false;
			this.btnLocalSource.Click += new System.EventHandler(this.btnLocalSource_Click);
			//
			// txtLocalSource
			//
			this.txtLocalSource.Enabled = false;
			this.txtLocalSource.Location = new System.Drawing.Point(11, 66);
			this.txtLocalSource.Name = "txtLocalSource";
			this.txtLocalSource.Size = new System.Drawing.Size(267, 20);
			this.txtLocalSource.TabIndex = 2;
			this.txtLocalSource.Visible = false;
			//
			// rbLocalSource
			//
			this.rbLocalSource.AutoSize = true;
			this.rbLocalSource.Checked = true;
			this.rbLocalSource.Enabled = false;
			this.rbLocalSource.Location = new System.Drawing.Point(12, 43);
			this.rbLocalSource.Name = "rbLocalSource";
			this.rbLocalSource.Size = new System.Drawing.Size(48, 17);
			this.rbLocalSource.TabIndex = 1;
			this.rbLocalSource.TabStop = true;
			this.rbLocalSource.Text = "DVD";
			this.rbLocalSource.UseVisualStyleBackColor = true;
			this.rbLocalSource.Visible = false;
			this.rbLocalSource.Click += new System.EventHandler(this.rbLocalSource_Click);
			//
			// rbFenvalor
			//
			this.rbFenvalor.AutoSize = true;
			this.rbFenvalor.Enabled = false;
			this.rbFenvalor.Location = new System.Drawing.Point(11, 20);
			this.rbFenvalor.Name = "rbFenvalor";
			this.rbFenvalor.Size = new System.Drawing.Size(61, 17);
			this.rbFenvalor.TabIndex = 0;
			this.rbFenvalor.Text = "Internet";
			this.rbFenvalor.UseVisualStyleBackColor = true;
			this.rbFenvalor.Visible = false;
			this.rbFenvalor.Click += new System.EventHandler(this.rbFenvalor_Click);
			//
			// updateNowBtn
			//
			this.updateNowBtn.Location = new System.Drawing.Point(232, 79);
			this.updateNowBtn.Name = "updateNowBtn";
			this.updateNowBtn.Size = new System.Drawing.Size(75, 23);
			this.updateNowBtn.TabIndex = 3;
			this.updateNowBtn.Text = "Update Now";
			this.updateNowBtn.Click += new System.EventHandler(this.updateNowBtn_Click);
			//
			// frequencyCb
			//
			this.frequencyCb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.frequencyCb.Items.AddRange(new object[] {
				"Daily",
				"Weekly",
				"Monthly",
				"Yearly"});
			this.frequencyCb.Location = new System.Drawing.Point(112, 79);
			this.frequencyCb.MaxDropDownItems = 4;
			this.frequencyCb.Name = "frequencyCb";
			this.frequencyCb.Size = new System.Drawing.Size(104, 21);
			this.frequencyCb.TabIndex = 2;
			//
			// label1
			//
			this.label1.Location = new System.Drawing.Point(48, 79);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "Frequency:";
			//
			// autoUpdateCk
			//
			this.autoUpdateCk.Location = new System.Drawing.Point(16, 43);
			this.autoUpdateCk.Name = "autoUpdateCk";
			this.autoUpdateCk.Size = new System.Drawing.Size(280, 24);
			this.autoUpdateCk.TabIndex = 0;
			this.autoUpdateCk.Text = "Automatically check for data updates";
			this.autoUpdateCk.CheckedChanged += new System.EventHandler(this.autoUpdateCk_CheckedChanged);
			//
			// groupBox2
			//
			this.groupBox2.Controls.Add(this.outputBtn);
			this.groupBox2.Controls.Add(this.outputEd);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Location = new System.Drawing.Point(8, 96);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(328, 80);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Output";
			//
			// outputBtn
			//
			this.outputBtn.Location = new System.Drawing.Point(272, 40);
			this.outputBtn.Name = "outputBtn";
			this.outputBtn.Size = new System.Drawing.Size(40, 23);
			this.outputBtn.TabIndex = 2;
			this.outputBtn.Text = "...";
			this.outputBtn.Click += new System.EventHandler(this.outputBtn_Click);
			//
			// outputEd
			//
			this.outputEd.Location = new System.Drawing.Point(16, 40);
			this.outputEd.Name = "outputEd";
			this.outputEd.Size = new System.Drawing.Size(256, 20);
			this.outputEd.TabIndex = 1;
			//
			// label2
			//
			this.label2.Location = new System.Drawing.Point(16, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(168, 23);
			this.label2.TabIndex = 0;
			this.label2.Text = "Output directory:";
			//
			// groupBox3
			//
			this.groupBox3.Controls.Add(this.userSymbolBtn);
			this.groupBox3.Controls.Add(this.userSymbolEd);
			this.groupBox3.Controls.Add(this.label3);
			this.groupBox3.Location = new System.Drawing.Point(8, 8);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(328, 80);
			this.groupBox3.TabIndex = 0;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Inputs";
			//
			// userSymbolBtn
			//
			this.userSymbolBtn.Location = new System.Drawing.Point(272, 40);
			this.userSymbolBtn.Name = "userSymbolBtn";
			this.userSymbolBtn.Size = new System.Drawing.Size(40, 23);
			this.userSymbolBtn.TabIndex = 2;
			this.userSymbolBtn.Text = "...";
			this.userSymbolBtn.Click += new System.EventHandler(this.userSymbolBtn_Click);
			//
			// userSymbolEd
			//
			this.userSymbolEd.Location = new System.Drawing.Point(16, 40);
			this.userSymbolEd.Name = "userSymbolEd";
			this.userSymbolEd.Size = new System.Drawing.Size(256, 20);
			this.userSymbolEd.TabIndex = 1;
			//
			// label3
			//
			this.label3.Location = new System.Drawing.Point(16, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(120, 23);
			this.label3.TabIndex = 0;
			this.label3.Text = "User symbol directory:";
			//
			// groupBox4
			//
			this.groupBox4.Controls.Add(this.lblInternetAccessRequired);
			this.groupBox4.Controls.Add(this.enablePreviewCk);
			this.groupBox4.Location = new System.Drawing.Point(8, 248);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(328, 56);
			this.groupBox4.TabIndex = 2;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Symbol Preview";
			//
			// lblInternetAccessRequired
			//
			this.lblInternetAccessRequired.AutoSize = true;
			this.lblInternetAccessRequired.ForeColor = System.Drawing.Color.Red;
			this.lblInternetAccessRequired.Location = new System.Drawing.Point(187, 24);
			this.lblInternetAccessRequired.Name = "lblInternetAccessRequired";
			this.lblInternetAccessRequired.Size = new System.Drawing.Size(127, 13);
			this.lblInternetAccessRequired.TabIndex = 1;
			this.lblInternetAccessRequired.Text = "(Internet access required)";
			this.lblInternetAccessRequired.DoubleClick += new System.EventHandler(this.btnProxy_Click);
			//
			// enablePreviewCk
			//
			this.enablePreviewCk.AutoSize = true;
			this.enablePreviewCk.Checked = true;
			this.enablePreviewCk.CheckState = System.Windows.Forms.CheckState.Checked;
			this.enablePreviewCk.Location = new System.Drawing.Point(16, 20);
			this.enablePreviewCk.Name = "enablePreviewCk";
			this.enablePreviewCk.Size = new System.Drawing.Size(148, 17);
			this.enablePreviewCk.TabIndex = 0;
			this.enablePreviewCk.Text = "Enable symbol previewing";
			//
			// groupBox1
			//
			this.groupBox1.Controls.Add(this.autoReloadCk);
			this.groupBox1.Location = new System.Drawing.Point(8, 312);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(328, 66);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Auto reload";
			//
			// autoReloadCk
			//
			this.autoReloadCk.Location = new System.Drawing.Point(16, 24);
			this.autoReloadCk.Name = "autoReloadCk";
			this.autoReloadCk.Size = new System.Drawing.Size(304, 17);
			this.autoReloadCk.TabIndex = 0;
			this.autoReloadCk.Text = "Redisplay the insert window after inserting each symbol";
			//
			// catalogManagerGb
			//
			this.catalogManagerGb.Controls.Add(this.lblSymbolOnDemand);
			this.catalogManagerGb.Controls.Add(this.btnCatalogManager);
			this.catalogManagerGb.Location = new System.Drawing.Point(8, 512);
			this.catalogManagerGb.Name = "catalogManagerGb";
			this.catalogManagerGb.Size = new System.Drawing.Size(328, 56);
			this.catalogManagerGb.TabIndex = 7;
			this.catalogManagerGb.TabStop = false;
			this.catalogManagerGb.Text = "Manage Installed Catalogs";
			//
			// lblSymbolOnDemand
			//
			this.lblSymbolOnDemand.AutoSize = true;
			this.lblSymbolOnDemand.ForeColor = System.Drawing.Color.Red;
			this.lblSymbolOnDemand.Location = new System.Drawing.Point(187, 35);
			this.lblSymbolOnDemand.Name = "lblSymbolOnDemand";
			this.lblSymbolOnDemand.Size = new System.Drawing.Size(132, 13);
			this.lblSymbolOnDemand.TabIndex = 9;
			this.lblSymbolOnDemand.Text = "Symbol on Demand Active";
			//
			// btnCatalogManager
			//
			this.btnCatalogManager.Location = new System.Drawing.Point(8, 24);
			this.btnCatalogManager.Name = "btnCatalogManager";
			this.btnCatalogManager.Size = new System.Drawing.Size(176, 24);
			this.btnCatalogManager.TabIndex = 8;
			this.btnCatalogManager.Text = "Launch Catalog Manager";
			this.btnCatalogManager.Click += new System.EventHandler(this.btnCatalogManager_Click);
			//
			// groupBox6
			//
			this.groupBox6.Controls.Add(this.txtScale);
			this.groupBox6.Location = new System.Drawing.Point(8, 184);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(72, 56);
			this.groupBox6.TabIndex = 8;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Scale";
			//
			// txtScale
			//
			this.txtScale.Location = new System.Drawing.Point(8, 24);
			this.txtScale.Name = "txtScale";
			this.txtScale.Size = new System.Drawing.Size(56, 20);
			this.txtScale.TabIndex = 10;
			this.txtScale.Text = "1.0";
			this.txtScale.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtScale.WordWrap = false;
			//
			// label4
			//
			this.label4.Location = new System.Drawing.Point(88, 192);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(248, 56);
			this.label4.TabIndex = 9;
			this.label4.Text = "Since CAD systems each handle units differently, you may be required to adjust the scale based on your drawing settings. Only newly placed symbols are scaled. (ex: 0.0125)";
			//
			// btnProxy
			//
			this.btnProxy.Enabled = false;
			this.btnProxy.Location = new System.Drawing.Point(352, 79);
			this.btnProxy.Name = "btnProxy";
			this.btnProxy.Size = new System.Drawing.Size(75, 23);
			this.btnProxy.TabIndex = 10;
			this.btnProxy.Text = "Proxy";
			this.btnProxy.UseVisualStyleBackColor = true;
			this.btnProxy.Visible = false;
			this.btnProxy.Click += new System.EventHandler(this.btnProxy_Click);
			//
			// ELRIBEXOptions
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(442, 581);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.groupBox6);
			this.Controls.Add(this.catalogManagerGb);
			this.Controls.Add(this.updatesGb);
			this.Controls.Add(this.btnProxy);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.OKBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ELRIBEXOptions";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Fenvalor Furniture Symbol Library";
			this.Load += new System.EventHandler(this.ELRIBEXOptions_Load);
			this.updatesGb.ResumeLayout(false);
			this.updatesGb.PerformLayout();
			this.groupBox7.ResumeLayout(false);
			this.groupBox7.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.catalogManagerGb.ResumeLayout(false);
			this.catalogManagerGb.PerformLayout();
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The frequency label and combo are enabled only while automatic updates are checked.
		/// </summary>
		private void autoUpdateCk_CheckedChanged(object sender, System.EventArgs e)
		{
			label1.Enabled			= autoUpdateCk.Checked;
			frequencyCb.Enabled		= autoUpdateCk.Checked;
		}

		/// <summary>
		/// The folder check runs before any assignment, so a failed check leaves m_config exactly
		/// as it was.
		/// </summary>
		private void OKBtn_Click(object sender, System.EventArgs e)
		{
			// OKBtn carries DialogResult OK, so the form would close once this handler returns.
			// Setting DialogResult back to None keeps the dialog open until both folders exist,
			// and nothing is saved in that case.
			if( !CheckUserDefinedFoldersExist() )
			{
				// Folder does not exist
				this.DialogResult = DialogResult.None;
				return;
			}

			// Handle the frequency
			if( autoUpdateCk.Checked == true )
			{
				m_config.CheckForUpdates = true;

				// The match ignores case. If nothing is selected, Text is empty and
				// UpdateDaysToWait keeps its stored value, which the next-date calculation then
				// uses.
				string freq = frequencyCb.Text;

				// The third argument true makes the comparison ignore case, so "Weekly" in the
				// combo matches "weekly".
				if( string.Compare( freq, "daily", true ) == 0 )
				{
					m_config.UpdateDaysToWait = 1;
				}
				else if( string.Compare( freq, "weekly", true) == 0 )
				{
					m_config.UpdateDaysToWait = 7;
				}
				else if( string.Compare( freq, "monthly", true ) == 0 )
				{
					// Monthly and Yearly are fixed day counts: 30 and 365, whatever the month's
					// length or the year.
					m_config.UpdateDaysToWait = 30;
				}
				else if( string.Compare( freq, "yearly", true ) == 0 )
				{
					m_config.UpdateDaysToWait = 365;
				}

				// For example, choosing Weekly on the 3rd of a month sets the next update to the
				// 10th.
				m_config.NextUpdateDate = DateTime.Today.AddDays( m_config.UpdateDaysToWait );
			}
			else
			{
				// Turning updates off resets the wait to 1 day and makes today the next update
				// date.
				m_config.CheckForUpdates = false;
				m_config.UpdateDaysToWait = 1;
				m_config.NextUpdateDate = DateTime.Today;
			}

			// Handle the auto reload settings
			m_config.AutoReload	= autoReloadCk.Checked;

			// Handle the I/O
			m_config.OutputDirectory	= outputEd.Text;
			m_config.UserSymbolDirectory= userSymbolEd.Text;
			try
			{
				m_config.Scale			= Convert.ToDouble(txtScale.Text);
			}
			catch
			{
				// Only the config is reset to 1.0; txtScale keeps the bad text. The dialog still
				// closes with OK because DialogResult is left unchanged.
				MessageBox.Show("Entered scale is invalid! Resetting to 1.0","Scale",MessageBoxButtons.OK);
				m_config.Scale			= 1.0;
			}
			// Nothing reaches storage until SaveSettings runs, after every field has been copied.
			m_config.ShowPreview	= enablePreviewCk.Checked;

			// Save the settings
			m_config.SaveSettings();
		}

		#region Methods

		/// <summary>
		/// The user symbol folder is checked first. Only the first missing folder is reported and
		/// focused. An empty path never counts as existing.
		/// </summary>
		private bool CheckUserDefinedFoldersExist()
		{
			// The initial false is always overwritten by the first Directory.Exists call.
			bool folder_exists = false;

			// User Module folder name
			folder_exists = System.IO.Directory.Exists(userSymbolEd.Text);

			if( !folder_exists )
			{
				// Directory.Exists also returns false for an empty, malformed or inaccessible
				// path, so each of these gives this message.
				MessageBox.Show( "User symbol directory does not exist", "Fenvalor Furniture Symbol Library Options", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error );
				userSymbolEd.Focus();
				return false;
			}

			// Output folder name
			folder_exists = System.IO.Directory.Exists( outputEd.Text );

			if( !folder_exists )
			{
				MessageBox.Show( "User output directory does not exist", "Fenvalor Furniture Symbol Library Options", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error );
				outputEd.Focus();
				return false;
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Asks for a version check first. Only if that does not return 1 does it download, move
		/// the next update date and save at once.
		/// </summary>
		private void updateNowBtn_Click(object sender, System.EventArgs e)
		{
			//Read the Application Version Web Page
			VALDEVIOWebCheck check = new VALDEVIOWebCheck(ref m_config);
			// Only a return of 1 stops the update. Any other value goes on to the download.
			if( check.CheckForNewVersion() == 1)
			{
				string msg  = "A new version of the FSL Application is available on the Fenvalor web site. To get the new version un-install the FSL application then download and install the new version.";
						msg += System.Environment.NewLine + System.Environment.NewLine;
						msg += "You must install the new version of the FSL application to get the latest updates.";
				MessageBox.Show(msg,"New version available!",MessageBoxButtons.OK);
			}
			else
			{
				// The options form is hidden while the update object is constructed and shown
				// again afterwards.
				this.Hide();

				//download the catalog
				new VALDEVIOWebUpdateV2( ref  m_config );

				// This uses the stored UpdateDaysToWait, not the frequency currently selected in
				// the combo.
				m_config.NextUpdateDate = DateTime.Today.AddDays( m_config.UpdateDaysToWait );

				// The form is shown again after the update object has been constructed, before the
				// settings are saved.
				this.Show();
				// The settings are saved here at once, so pressing Cancel afterwards does not undo
				// this update.
				m_config.SaveSettings();
				// LastUpdate is read again after the update, so any new date the update set in the
				// shared config appears in the label.
				this.lblLastUpdated.Text = m_config.LastUpdate.ToShortDateString();
			}
		}

		/// <summary>
		/// folderBrowserDialog1 is shared by all three browse buttons. Only Description is reset
		/// here, so SelectedPath starts at the folder chosen by the previous browse.
		/// </summary>
		private void outputBtn_Click(object sender, System.EventArgs e)
		{
			// folder browser dialog box
			folderBrowserDialog1.Description = "Select a folder for FSL App outputs";

			// Show dialog
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				// Save the directory path if the user clicked OK
				outputEd.Text = folderBrowserDialog1.SelectedPath;
			}
		}

		private void ELRIBEXOptions_Load(object sender, System.EventArgs e)
		{
			// The delays are in milliseconds: a tip appears after 1 s, stays for 5 s, and
			// switching between controls reshows after 0.5 s.
			ToolTip tip = new ToolTip();
			//set up the delays for the ToolTip
			tip.AutoPopDelay = 5000;
			tip.InitialDelay = 1000;
			tip.ReshowDelay = 500;
			//force the ToolTip text to be displayed whether or not the form is active
			tip.ShowAlways = true;

			//set up the ToolTip text for the controls
			tip.SetToolTip(this.OKBtn,					"Press to close window and save changes");
			tip.SetToolTip(this.cancelBtn,				"Press to close window and discard changes");
			tip.SetToolTip(this.autoUpdateCk,			"Check to enable automatic data updates via the Internet");
			tip.SetToolTip(this.frequencyCb,			"Select frequency of automatic data update");
			tip.SetToolTip(this.updateNowBtn,			"Press to update data via the Internet");
			tip.SetToolTip(this.outputEd,				"Directory where output files will be placed");
			tip.SetToolTip(this.outputBtn,				"Press to browse for output directory");
			tip.SetToolTip(this.enablePreviewCk,		"Check to enable symbol previewing. Uncheck to improve performance");
			tip.SetToolTip(this.autoReloadCk,			"Check to open the symbol window again after a symbol is placed");
			// btnProxy is hidden and disabled in the designer, so this tooltip is not seen unless
			// that changes.
			tip.SetToolTip(this.btnProxy,				"Check to set proxy server settings");

			// Load runs after the constructor, so a "CD" install turns the catalog manager off
			// even when internet access enabled it. The comparison is exact and case-sensitive.
			if( m_config.InstallType == "CD" )
			{
				// This runs after the constructor enabled the button, so for a "CD" install this
				// setting is the one that stays.
				this.btnCatalogManager.Enabled = false;
			}
		}

		private void userSymbolBtn_Click(object sender, System.EventArgs e)
		{
			// folder browser dialog box
			folderBrowserDialog1.Description = "Select a folder for user symbols";

			// Show dialog
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				// Save the directory path if the user clicked OK
				userSymbolEd.Text = folderBrowserDialog1.SelectedPath;
			}
		}

		/// <summary>
		/// The catalog manager gets the shared config by ref. The new instance is not kept, and
		/// nothing here reads a result from it.
		/// </summary>
		private void btnCatalogManager_Click(object sender, System.EventArgs e)
		{
			new ELRIBEXCatalogManager(ref m_config, false, "");
		}

		private void btnProxy_Click(object sender, System.EventArgs e)
		{
			// This also runs from a double-click on lblInternetAccessRequired, although btnProxy
			// itself is hidden and disabled.
			ProxyForm form = new ProxyForm(ref m_config);
			// ShowDialog blocks until the proxy form closes. That form receives m_config by ref
			// and can change the shared config.
			form.ShowDialog();
		}

		/// <summary>
		/// groupBox7 and its radio buttons are hidden and disabled in the designer, so these
		/// handlers only run if that is changed.
		/// </summary>
		private void rbLocalSource_Click(object sender, System.EventArgs e)
		{
			// Click fires after the radio button's Checked value has changed, so this test sees
			// the new state.
			if( rbLocalSource.Checked )
			{
				rbFenvalor.Checked				= false;
				txtLocalSource.Enabled			= true;
				btnLocalSource.Enabled			= true;
				autoUpdateCk.Enabled			= false;
				label1.Enabled					= false;
				frequencyCb.Enabled				= false;
			}
		}

		private void rbFenvalor_Click(object sender, System.EventArgs e)
		{
			// Answering No returns the controls to the DVD state, the same state
			// rbLocalSource_Click sets.
			if( rbFenvalor.Checked )
			{
				// Yes switches the controls to internet updates and enables the frequency controls
				// again.
				DialogResult dr = MessageBox.Show("You will not be able to go back to DVD updates once you select internet updates.  Are you sure you want to select internet updates?",
						"Fenvalor Furniture Symbol Library Options",MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

				if (dr == DialogResult.Yes)
				{
					rbLocalSource.Checked			= false;
					txtLocalSource.Enabled			= false;
					btnLocalSource.Enabled			= false;
					autoUpdateCk.Enabled			= true;
					label1.Enabled					= true;
					frequencyCb.Enabled				= true;
				}
				else
				{
					rbFenvalor.Checked				= false;
					rbLocalSource.Checked			= true;
					txtLocalSource.Enabled			= true;
					btnLocalSource.Enabled			= true;
					autoUpdateCk.Enabled			= false;
					label1.Enabled					= false;
					frequencyCb.Enabled				= false;
				}
			}
		}

		/// <summary>
		/// Only fills txtLocalSource. Nothing in this file reads that text back or saves it.
		/// </summary>
		private void btnLocalSource_Click(object sender, System.EventArgs e)
		{
			// folder browser dialog box
			folderBrowserDialog1.Description		= "Select source location for data updates";

			// Show dialog
			if (folderBrowserDialog1.ShowDialog()	== DialogResult.OK)
			{
				// Save the directory path if the user clicked OK
				txtLocalSource.Text					= folderBrowserDialog1.SelectedPath;
			}
		}
	}
}
