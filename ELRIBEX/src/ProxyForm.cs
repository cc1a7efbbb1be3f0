/*
 * Edits the proxy server and port held in the configuration. The constructor fills the boxes from
 * it, and the OK click writes the values back; Cancel closes without writing.
 */
using System;
using System.Windows.Forms;

namespace ELRIBEX
{
	/// <summary>
	/// Proxy server and port for the web downloads. OK stores them in the config; Cancel leaves it.
	/// </summary>
	public class ProxyForm : System.Windows.Forms.Form
	{
		private ELRIBEXConfig m_config;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtServer;
		private System.Windows.Forms.TextBox txtPort;
		private System.Windows.Forms.Button OKBtn;
		private System.Windows.Forms.Button cancelBtn;

		public ProxyForm(ref ELRIBEXConfig config)
		{
			InitializeComponent();

			m_config = config;
			txtServer.Text = m_config.ProxyServer;
			txtPort.Text = m_config.ProxyPort;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtServer = new System.Windows.Forms.TextBox();
			this.txtPort = new System.Windows.Forms.TextBox();
			this.OKBtn = new System.Windows.Forms.Button();
			this.cancelBtn = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// label1
			//
			this.label1.Location = new System.Drawing.Point(16, 19);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 20);
			this.label1.Text = "Proxy server:";
			//
			// txtServer
			//
			this.txtServer.Location = new System.Drawing.Point(104, 16);
			this.txtServer.Name = "txtServer";
			this.txtServer.Size = new System.Drawing.Size(200, 20);
			//
			// label2
			//
			this.label2.Location = new System.Drawing.Point(16, 51);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 20);
			this.label2.Text = "Port:";
			//
			// txtPort
			//
			this.txtPort.Location = new System.Drawing.Point(104, 48);
			this.txtPort.Name = "txtPort";
			this.txtPort.Size = new System.Drawing.Size(64, 20);
			//
			// OKBtn
			//
			this.OKBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OKBtn.Location = new System.Drawing.Point(144, 88);
			this.OKBtn.Name = "OKBtn";
			this.OKBtn.Text = "OK";
			this.OKBtn.Click += new System.EventHandler(this.OKBtn_Click);
			//
			// cancelBtn
			//
			this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelBtn.Location = new System.Drawing.Point(229, 88);
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Text = "Cancel";
			//
			// ProxyForm
			//
			this.AcceptButton = this.OKBtn;
			this.CancelButton = this.cancelBtn;
			this.ClientSize = new System.Drawing.Size(320, 128);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtServer);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtPort);
			this.Controls.Add(this.OKBtn);
			this.Controls.Add(this.cancelBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProxyForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Proxy Settings";
			this.ResumeLayout(false);
		}
		#endregion

		private void OKBtn_Click(object sender, System.EventArgs e)
		{
			// The values are stored as trimmed text, so the port is not parsed as a number. Only
			// the config object changes here; nothing is saved to disk.
			m_config.ProxyServer = txtServer.Text.Trim();
			m_config.ProxyPort = txtPort.Text.Trim();
		}
	}
}
