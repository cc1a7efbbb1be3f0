/*
 * Lists every catalog in the configuration as a checkable item and runs the dialog from the
 * constructor. On OK it stores the checked codes as a space-separated list, saves the settings and
 * starts a web update with the same configuration. Creating the object is the whole interaction.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace ELRIBEX
{
	/// <summary>
	/// Shows the catalogs with check boxes, checked when installed. OK makes the checked codes the
	/// installed catalogs, saves the settings and downloads them; Cancel changes nothing. The dialog
	/// runs inside the constructor.
	/// </summary>
	public class ELRIBEXCatalogManager : System.Windows.Forms.Form
	{
		private ELRIBEXConfig m_config;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckedListBox lstCatalogs;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button cancelBtn;

		public ELRIBEXCatalogManager(ref ELRIBEXConfig config, bool firstRun, string catalogCode)
		{
			InitializeComponent();

			m_config = config;
			if (firstRun)
			{
				label1.Text = "Select the catalogs to download to complete the setup:";
			}

			foreach (DataRow row in m_config.dtCatalogs.Rows)
			{
				string code = row["CatalogCode"].ToString();
				// An item starts checked when it is already installed or matches the code passed
				// in; an empty catalogCode never matches, so it checks nothing extra.
				bool check = m_config.IsCatalogInstalled(code) || (!catalogCode.Equals("") && catalogCode.Equals(code));
				lstCatalogs.Items.Add(code + " - " + row["CatalogName"].ToString(), check);
			}

			if (this.ShowDialog() == DialogResult.OK)
			{
				string codes = "";
				foreach (string item in lstCatalogs.CheckedItems)
				{
					// Items read "CODE - Name", so the code is the text before the first " - ";
					// checking "A12 - Desks" and "B3 - Chairs" stores "A12 B3".
					codes += (codes.Length > 0 ? " " : "") + item.Substring(0, item.IndexOf(" - "));
				}
				m_config.InstalledCatalogs = codes;
				m_config.SaveSettings();
				new VALDEVIOWebUpdateV2(ref m_config);
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.lstCatalogs = new System.Windows.Forms.CheckedListBox();
			this.OKBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// label1
			//
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(360, 20);
			this.label1.Text = "Installed catalogs:";
			//
			// lstCatalogs
			//
			this.lstCatalogs.CheckOnClick = true;
			this.lstCatalogs.Location = new System.Drawing.Point(16, 40);
			this.lstCatalogs.Name = "lstCatalogs";
			this.lstCatalogs.Size = new System.Drawing.Size(360, 244);
			//
			// OKBtn
			//
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Location = new System.Drawing.Point(216, 296);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Text = "OK";
			//
			// cancelBtn
			//
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(301, 296);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Text = "Cancel";
			//
			// ELRIBEXCatalogManager
			//
			this.AcceptButton = this.OKBtn;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(392, 336);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lstCatalogs);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.cancelBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ELRIBEXCatalogManager";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Fenvalor Furniture Symbol Library Catalog Manager";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
