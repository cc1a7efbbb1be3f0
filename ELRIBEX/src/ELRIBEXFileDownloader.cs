/*
 * Queues pairs of source address and destination path, then downloads them in order when the form
 * is first shown. Each outcome goes to the list and the progress bar, and the form closes itself
 * at the end. Every file must be queued with the Add methods before the form is shown, because the
 * loop runs only once, from the Shown event.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace ELRIBEX
{
	/// <summary>
	/// Downloads the queued hierarchy and symbol files one by one, with a progress bar and a line per
	/// file, and closes when done. Failures are logged and the file is left out.
	/// </summary>
	public class ELRIBEXFileDownloader : System.Windows.Forms.Form
	{
		private ELRIBEXConfig m_config;
		/// <summary>
		/// Parallel lists: entry i of each describes the same download, so both are always appended
		/// together.
		/// </summary>
		private ArrayList m_urls = new ArrayList();
		private ArrayList m_destinations = new ArrayList();
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.ListBox lstFiles;

		public ELRIBEXFileDownloader(ref ELRIBEXConfig config)
		{
			InitializeComponent();
			m_config = config;
		}

		public void AddDownloadXMLFile(string name, string destination)
		{
			m_urls.Add(m_config.CloudFrontSymbolsUrl + "hierarchy/" + name);
			m_destinations.Add(destination);
		}

		public void AddDownloadZIPFile(string name, string destination)
		{
			m_urls.Add(m_config.CloudFrontSymbolsUrl + "symbols/" + name);
			m_destinations.Add(destination);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.lstFiles = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			//
			// progressBar
			//
			this.progressBar.Location = new System.Drawing.Point(16, 16);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(360, 20);
			//
			// lstFiles
			//
			this.lstFiles.Location = new System.Drawing.Point(16, 48);
			this.lstFiles.Name = "lstFiles";
			this.lstFiles.Size = new System.Drawing.Size(360, 200);
			//
			// ELRIBEXFileDownloader
			//
			this.ClientSize = new System.Drawing.Size(392, 264);
			this.ControlBox = false;
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.lstFiles);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ELRIBEXFileDownloader";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Fenvalor Furniture Symbol Library Downloader";
			this.Shown += new System.EventHandler(this.ELRIBEXFileDownloader_Shown);
			this.ResumeLayout(false);
		}
		#endregion

		private void ELRIBEXFileDownloader_Shown(object sender, System.EventArgs e)
		{
			WebClient webClient = VALDEVIOWebCheck.NewWebClient(m_config);

			// Maximum is the file count, so with three files the bar reads 1, 2, 3 and is full
			// when the loop ends.
			progressBar.Maximum = m_urls.Count;
			for (int index = 0; index < m_urls.Count; index++)
			{
				string destination = (string)m_destinations[index];
				try
				{
					webClient.DownloadFile((string)m_urls[index], destination);
					lstFiles.Items.Add("Downloaded " + Path.GetFileName(destination));
				}
				catch (Exception ex)
				{
					ELRIBEXErrorLog el = new ELRIBEXErrorLog(m_config);
					el.WriteErrorToLog("(ELRIBEXFileDownloader) - " + m_urls[index] + " - " + ex.Message);
					lstFiles.Items.Add("Failed " + Path.GetFileName(destination));
				}
				progressBar.Value = index + 1;
				// Downloads block the UI thread, so DoEvents lets the new list line and the bar
				// repaint between files.
				Application.DoEvents();
			}
			this.Close();
		}
	}
}
