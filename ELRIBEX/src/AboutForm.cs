/*
 * Shows a fixed About dialog whose version line and link text come from the configuration given to
 * the constructor; clicking the link opens that same configured address.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ELRIBEX
{
	/// <summary>
	/// The About box: product name, FSL version and a link to the Fenvalor site.
	/// </summary>
	public class AboutForm : System.Windows.Forms.Form
	{
		private ELRIBEXConfig m_config;
		private System.Windows.Forms.Label lblProduct;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.LinkLabel lnkFenvalor;
		private System.Windows.Forms.Button OKBtn;

		public AboutForm(ref ELRIBEXConfig config)
		{
			InitializeComponent();

			m_config = config;
			lblVersion.Text = "Version " + m_config.FSLVersion;
			lnkFenvalor.Text = m_config.FenvalorLink;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblProduct = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lnkFenvalor = new System.Windows.Forms.LinkLabel();
			this.OKBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// lblProduct
			//
			this.lblProduct.Location = new System.Drawing.Point(16, 16);
			this.lblProduct.Name = "lblProduct";
			this.lblProduct.Size = new System.Drawing.Size(320, 20);
			this.lblProduct.Text = "Fenvalor Furniture Symbol Library";
			//
			// lblVersion
			//
			this.lblVersion.Location = new System.Drawing.Point(16, 40);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(320, 20);
			//
			// lnkFenvalor
			//
			this.lnkFenvalor.Location = new System.Drawing.Point(16, 64);
			this.lnkFenvalor.Name = "lnkFenvalor";
			this.lnkFenvalor.Size = new System.Drawing.Size(320, 20);
			this.lnkFenvalor.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkFenvalor_LinkClicked);
			//
			// OKBtn
			//
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Location = new System.Drawing.Point(136, 96);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Text = "OK";
			//
			// AboutForm
			//
			this.AcceptButton = this.OKBtn;
			this.ClientSize = new System.Drawing.Size(352, 136);
			this.Controls.Add(this.lblProduct);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lnkFenvalor);
			this.Controls.Add(this.OKBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About Fenvalor Furniture Symbol Library";
			this.ResumeLayout(false);
		}
		#endregion

		private void lnkFenvalor_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Process.Start hands the configured link to the shell, which opens it with its
			// default handler, such as the browser for a web address.
			Process.Start(m_config.FenvalorLink);
		}
	}
}
