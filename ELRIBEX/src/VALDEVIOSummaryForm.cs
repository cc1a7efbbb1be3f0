/*
 * Dialog that loads nine report-attribute flags and the output format from the configuration, lets
 * the user change them, and writes them back on OK. The constructor copies the config flags into
 * the check boxes after InitializeComponent, so the designer's all-checked defaults are always
 * replaced. okBtn_Click stores the choices in m_config before checking whether any attribute was
 * chosen. The caller tells OK from Cancel by the DialogResult the form closes with.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using BriteRex;


namespace ELRIBEX {
	/// <summary>
	/// Dialog for choosing the attributes and output format of the summary report.
	/// </summary>
	public class VALDEVIOSummaryForm : System.Windows.Forms.Form {
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox quantityCk;
		private System.Windows.Forms.CheckBox styleCk;
		private System.Windows.Forms.CheckBox sqCk;
		private System.Windows.Forms.CheckBox symbolCk;
		private System.Windows.Forms.CheckBox descriptionCk;
		private System.Windows.Forms.CheckBox catalogCodeCk;
		private System.Windows.Forms.CheckBox tag1Ck;
		private System.Windows.Forms.CheckBox tag2Ck;
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Button cancelBtn;
		private ELRIBEXConfig m_config;
		private System.Windows.Forms.CheckBox sqDescCk;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.RadioButton excelBtn;
		private System.Windows.Forms.RadioButton htmlBtn;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public VALDEVIOSummaryForm(ref ELRIBEXConfig config) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// Kept so okBtn_Click can write the user's choices back into the same config.
			m_config = config;

			// One ToolTip serves every control; the delays are in milliseconds: shown after 1 s,
			// kept 5 s, 0.5 s between controls.
			ToolTip toolTip1 = new ToolTip();
			// Set up the delays for the ToolTip.
			toolTip1.AutoPopDelay = 5000;
			toolTip1.InitialDelay = 1000;
			toolTip1.ReshowDelay = 500;
			// Force the ToolTip text to be displayed whether or not the form is active.
			toolTip1.ShowAlways = true;

			// Set up the ToolTip text for the object.
			toolTip1.SetToolTip(this.quantityCk, "Check to include in report");
			toolTip1.SetToolTip(this.styleCk, "Check to include in report");
			toolTip1.SetToolTip(this.sqCk, "Check to include in report");
			toolTip1.SetToolTip(this.symbolCk, "Check to include in report");
			toolTip1.SetToolTip(this.descriptionCk, "Check to include in report");
			toolTip1.SetToolTip(this.catalogCodeCk, "Check to include in report");
			toolTip1.SetToolTip(this.tag1Ck, "Check to include in report");
			toolTip1.SetToolTip(this.tag2Ck, "Check to include in report");
			toolTip1.SetToolTip(this.sqDescCk, "Check to include in report");
			toolTip1.SetToolTip(this.okBtn, "Press to run summary report");
			toolTip1.SetToolTip(this.cancelBtn, "Press to cancel summary report");

			// set check boxes
			this.quantityCk.Checked = m_config.ReportQuantity;
			this.styleCk.Checked = m_config.ReportStyle;
			this.sqCk.Checked = m_config.ReportStyleQualifier;
			this.symbolCk.Checked = m_config.ReportSymbolName;
			this.descriptionCk.Checked = m_config.ReportDescription;
			this.catalogCodeCk.Checked = m_config.ReportCatalog;
			this.tag1Ck.Checked = m_config.ReportTag1;
			this.tag2Ck.Checked = m_config.ReportTag2;
			this.sqDescCk.Checked = m_config.ReportStyleQualifierDescription;

			// When Excel is unavailable the Excel option is disabled; HTML is checked by default
			// in the designer, so a format is still preselected.
			this.excelBtn.Enabled = m_config.ExcelAvailable;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Disposes the designer's component container only on an explicit Dispose, not from
			// the finalizer.
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.sqDescCk = new System.Windows.Forms.CheckBox();
			this.tag2Ck = new System.Windows.Forms.CheckBox();
			this.tag1Ck = new System.Windows.Forms.CheckBox();
			this.catalogCodeCk = new System.Windows.Forms.CheckBox();
			this.descriptionCk = new System.Windows.Forms.CheckBox();
			this.symbolCk = new System.Windows.Forms.CheckBox();
			this.sqCk = new System.Windows.Forms.CheckBox();
			this.styleCk = new System.Windows.Forms.CheckBox();
			this.quantityCk = new System.Windows.Forms.CheckBox();
			this.okBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.htmlBtn = new System.Windows.Forms.RadioButton();
			this.excelBtn = new System.Windows.Forms.RadioButton();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.sqDescCk);
			this.groupBox1.Controls.Add(this.tag2Ck);
			this.groupBox1.Controls.Add(this.tag1Ck);
			this.groupBox1.Controls.Add(this.catalogCodeCk);
			this.groupBox1.Controls.Add(this.descriptionCk);
			this.groupBox1.Controls.Add(this.symbolCk);
			this.groupBox1.Controls.Add(this.sqCk);
			this.groupBox1.Controls.Add(this.styleCk);
			this.groupBox1.Controls.Add(this.quantityCk);
			this.groupBox1.Location = new System.Drawing.Point(10, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(256, 173);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Attributes to Report";
			// 
			// sqDescCk
			// 
			this.sqDescCk.Checked = true;
			this.sqDescCk.CheckState = System.Windows.Forms.CheckState.Checked;
			this.sqDescCk.Location = new System.Drawing.Point(136, 52);
			this.sqDescCk.Name = "sqDescCk";
			this.sqDescCk.Size = new System.Drawing.Size(114, 35);
			this.sqDescCk.TabIndex = 5;
			this.sqDescCk.Text = "Style Qualifier Description";
			this.sqDescCk.UseVisualStyleBackColor = true;
			// 
			// tag2Ck
			// 
			this.tag2Ck.Checked = true;
			this.tag2Ck.CheckState = System.Windows.Forms.CheckState.Checked;
			this.tag2Ck.Location = new System.Drawing.Point(193, 131);
			this.tag2Ck.Name = "tag2Ck";
			this.tag2Ck.Size = new System.Drawing.Size(57, 24);
			this.tag2Ck.TabIndex = 8;
			this.tag2Ck.Text = "Tag 2";
			// 
			// tag1Ck
			// 
			this.tag1Ck.Checked = true;
			this.tag1Ck.CheckState = System.Windows.Forms.CheckState.Checked;
			this.tag1Ck.Location = new System.Drawing.Point(136, 131);
			this.tag1Ck.Name = "tag1Ck";
			this.tag1Ck.Size = new System.Drawing.Size(57, 24);
			this.tag1Ck.TabIndex = 7;
			this.tag1Ck.Text = "Tag 1";
			// 
			// catalogCodeCk
			// 
			this.catalogCodeCk.Checked = true;
			this.catalogCodeCk.CheckState = System.Windows.Forms.CheckState.Checked;
			this.catalogCodeCk.Location = new System.Drawing.Point(136, 95);
			this.catalogCodeCk.Name = "catalogCodeCk";
			this.catalogCodeCk.Size = new System.Drawing.Size(104, 24);
			this.catalogCodeCk.TabIndex = 6;
			this.catalogCodeCk.Text = "Catalog Code";
			// 
			// descriptionCk
			// 
			this.descriptionCk.Checked = true;
			this.descriptionCk.CheckState = System.Windows.Forms.CheckState.Checked;
			this.descriptionCk.Location = new System.Drawing.Point(16, 90);
			this.descriptionCk.Name = "descriptionCk";
			this.descriptionCk.Size = new System.Drawing.Size(114, 35);
			this.descriptionCk.TabIndex = 2;
			this.descriptionCk.Text = "Style Description";
			// 
			// symbolCk
			// 
			this.symbolCk.Checked = true;
			this.symbolCk.CheckState = System.Windows.Forms.CheckState.Checked;
			this.symbolCk.Location = new System.Drawing.Point(16, 131);
			this.symbolCk.Name = "symbolCk";
			this.symbolCk.Size = new System.Drawing.Size(104, 24);
			this.symbolCk.TabIndex = 3;
			this.symbolCk.Text = "Symbol Name";
			// 
			// sqCk
			// 
			this.sqCk.Checked = true;
			this.sqCk.CheckState = System.Windows.Forms.CheckState.Checked;
			this.sqCk.Location = new System.Drawing.Point(136, 24);
			this.sqCk.Name = "sqCk";
			this.sqCk.Size = new System.Drawing.Size(104, 24);
			this.sqCk.TabIndex = 4;
			this.sqCk.Text = "Style Qualifier";
			// 
			// styleCk
			// 
			this.styleCk.Checked = true;
			this.styleCk.CheckState = System.Windows.Forms.CheckState.Checked;
			this.styleCk.Location = new System.Drawing.Point(16, 57);
			this.styleCk.Name = "styleCk";
			this.styleCk.Size = new System.Drawing.Size(104, 24);
			this.styleCk.TabIndex = 1;
			this.styleCk.Text = "Style Number";
			// 
			// quantityCk
			// 
			this.quantityCk.Checked = true;
			this.quantityCk.CheckState = System.Windows.Forms.CheckState.Checked;
			this.quantityCk.Location = new System.Drawing.Point(16, 24);
			this.quantityCk.Name = "quantityCk";
			this.quantityCk.Size = new System.Drawing.Size(104, 24);
			this.quantityCk.TabIndex = 0;
			this.quantityCk.Text = "Quantity";
			// 
			// okBtn
			// 
			this.okBtn.Location = new System.Drawing.Point(272, 16);
			this.okBtn.Name = "okBtn";
			this.okBtn.Size = new System.Drawing.Size(75, 23);
			this.okBtn.TabIndex = 2;
			this.okBtn.Text = "OK";
			this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
			// 
			// cancelBtn
			// 
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(272, 48);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Size = new System.Drawing.Size(75, 23);
			this.cancelBtn.TabIndex = 3;
			this.cancelBtn.Text = "Cancel";
			this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new System.Drawing.Point(10, 210);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(256, 49);
			this.groupBox2.TabIndex = 6;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Output format";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.htmlBtn);
			this.groupBox3.Controls.Add(this.excelBtn);
			this.groupBox3.Location = new System.Drawing.Point(10, 195);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(256, 55);
			this.groupBox3.TabIndex = 1;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Output Format";
			// 
			// htmlBtn
			// 
			this.htmlBtn.AutoSize = true;
			this.htmlBtn.Checked = true;
			this.htmlBtn.Location = new System.Drawing.Point(16, 19);
			this.htmlBtn.Name = "htmlBtn";
			this.htmlBtn.Size = new System.Drawing.Size(55, 17);
			this.htmlBtn.TabIndex = 0;
			this.htmlBtn.TabStop = true;
			this.htmlBtn.Text = "HTML";
			this.htmlBtn.UseVisualStyleBackColor = true;
			// 
			// excelBtn
			// 
			this.excelBtn.AutoSize = true;
			this.excelBtn.Location = new System.Drawing.Point(136, 19);
			this.excelBtn.Name = "excelBtn";
			this.excelBtn.Size = new System.Drawing.Size(51, 17);
			this.excelBtn.TabIndex = 1;
			this.excelBtn.Text = "Excel";
			this.excelBtn.UseVisualStyleBackColor = true;
			// 
			// VALDEVIOSummaryForm
			// 
			this.AcceptButton = this.okBtn;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(361, 264);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.cancelBtn);
			this.Controls.Add(this.okBtn);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VALDEVIOSummaryForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Fenvalor Furniture Symbol Library - Summary Report";
			this.groupBox1.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Validates the format, saves all flags to m_config, then closes with DialogResult.OK,
		/// asking first if no attribute is selected.
		/// </summary>
		private void okBtn_Click(object sender, System.EventArgs e) {
			bool found = false;

			// Covers the case where neither format radio button is checked; the dialog stays open
			// with focus on HTML.
			if ((!this.excelBtn.Checked && !this.htmlBtn.Checked)) {
				new VALDEVIOErrorMessageBox(this, "Please select report format", "Fenvalor Furniture Symbol Library");
				this.htmlBtn.Focus();
				return;
			}

			// save configuration into data object
			m_config.ReportQuantity = quantityCk.Checked;
			m_config.ReportStyle = styleCk.Checked;
			m_config.ReportStyleQualifier = sqCk.Checked;
			m_config.ReportSymbolName = symbolCk.Checked;
			m_config.ReportDescription = descriptionCk.Checked;
			m_config.ReportCatalog = catalogCodeCk.Checked;
			m_config.ReportTag1 = tag1Ck.Checked;
			m_config.ReportTag2 = tag2Ck.Checked;
			m_config.ReportStyleQualifierDescription = sqDescCk.Checked;
			// Convert.ToInt16 maps the Excel button's state to a number: checked gives 1,
			// otherwise 0 (HTML).
			m_config.ReportFormat = Convert.ToInt16(this.excelBtn.Checked);
			
			// check for no attributes selected
			if (m_config.ReportQuantity) found = true;
			else if (m_config.ReportStyle) found = true;
			else if (m_config.ReportStyleQualifier) found = true;
			else if (m_config.ReportSymbolName) found = true;
			else if (m_config.ReportDescription) found = true;
			else if (m_config.ReportCatalog) found = true;
			else if (m_config.ReportTag1) found = true;
			else if (m_config.ReportTag2) found = true;
			else if (m_config.ReportStyleQualifierDescription) found = true;
			
			// The else-if chain stops at the first set flag, so found is true when any of the nine
			// flags is set.
			if (!found) {
				// show message 
				VALDEVIOYesNoMessageBox dlg = new VALDEVIOYesNoMessageBox(this,
						"No attributes selected to report on.\n" +
						"Your report will be empty.\n" +
						"Continue?",
						"Fenvalor Furniture Symbol Library");
				// Answering No keeps the dialog open so the user can tick an attribute; Yes
				// accepts an empty report.
				if (dlg.Result == DialogResult.No) {
					quantityCk.Focus();
					return;
				}
				else {
					// Setting DialogResult on a modal form already ends ShowDialog with OK; Close
					// does the same for a modeless display.
					DialogResult = DialogResult.OK;
					Close();
				}
			}
			else {
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// Leaves m_config unchanged; the button's DialogResult.Cancel and its role as CancelButton
		/// make Escape close the form the same way.
		/// </summary>
		private void cancelBtn_Click(object sender, System.EventArgs e) {
			Close();
		}
	}
}
