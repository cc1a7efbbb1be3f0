/*
 * Shows the support number and two links taken from the configuration. Both links share one click
 * handler, which opens whichever link was clicked.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ELRIBEX
{
	/// <summary>
	/// The Technical Support box: the support number, and the support and help pages as links.
	/// </summary>
	public class VALDEVIOSupport : System.Windows.Forms.Form
	{
		private ELRIBEXConfig m_config;
		private System.Windows.Forms.Label lblNumber;
		private System.Windows.Forms.LinkLabel lnkSupport;
		private System.Windows.Forms.LinkLabel lnkHelp;
		private System.Windows.Forms.Button OKBtn;

		public VALDEVIOSupport(ref ELRIBEXConfig config)
		{
			InitializeComponent();

			m_config = config;
			lblNumber.Text = "Technical support: " + m_config.SupportNumber;
			lnkSupport.Text = m_config.SupportLink;
			lnkHelp.Text = m_config.HelpLink;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblNumber = new System.Windows.Forms.Label();
			this.lnkSupport = new System.Windows.Forms.LinkLabel();
			this.lnkHelp = new System.Windows.Forms.LinkLabel();
			this.OKBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// lblNumber
			//
			this.lblNumber.Location = new System.Drawing.Point(16, 16);
			this.lblNumber.Name = "lblNumber";
			this.lblNumber.Size = new System.Drawing.Size(320, 20);
			//
			// lnkSupport
			//
			this.lnkSupport.Location = new System.Drawing.Point(16, 40);
			this.lnkSupport.Name = "lnkSupport";
			this.lnkSupport.Size = new System.Drawing.Size(320, 20);
			this.lnkSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_LinkClicked);
			//
			// lnkHelp
			//
			this.lnkHelp.Location = new System.Drawing.Point(16, 64);
			this.lnkHelp.Name = "lnkHelp";
			this.lnkHelp.Size = new System.Drawing.Size(320, 20);
			this.lnkHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.link_LinkClicked);
			//
			// OKBtn
			//
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Location = new System.Drawing.Point(136, 96);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Text = "OK";
			//
			// VALDEVIOSupport
			//
			this.AcceptButton = this.OKBtn;
			this.ClientSize = new System.Drawing.Size(352, 136);
			this.Controls.Add(this.lblNumber);
			this.Controls.Add(this.lnkSupport);
			this.Controls.Add(this.lnkHelp);
			this.Controls.Add(this.OKBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VALDEVIOSupport";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Fenvalor Furniture Symbol Library Technical Support";
			this.ResumeLayout(false);
		}
		#endregion

		private void link_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The sender is the clicked LinkLabel, and its text is the configured address, so one
			// handler serves both links.
			Process.Start(((LinkLabel)sender).Text);
		}
	}
}
