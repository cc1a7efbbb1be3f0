/*
 * Runs a blocking web update for a symbol catalog and shows its progress in a read-only status
 * dialog. The constructor shows the form, runs DoUpdates on the UI thread and closes the form when
 * it returns. DoUpdates downloads a fresh symbol database, works out which catalogs are installed,
 * and queues hierarchy XML files and any missing 2D/3D symbol zips on an ELRIBEXFileDownloader.
 * That downloader then runs as a modal dialog. The shared ELRIBEXConfig supplies all URLs and
 * directories and receives the LastUpdate time.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Data;

using BriteRex;

namespace ELRIBEX
{
	/// <summary>
	/// Summary description for VALDEVIOWebUpdateV2.
	/// </summary>
	public class VALDEVIOWebUpdateV2 : Form
	{
		private ELRIBEXConfig m_config;
		private System.Windows.Forms.TextBox txtStatus;

		private ELRIBEXFileDownloader m_fslDownloader;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Everything happens inside the constructor. Show comes first so the status box is visible
		/// while DoUpdates blocks the thread. The completion message box appears even when
		/// DoUpdates returned early or caught an exception.
		/// </summary>
		public VALDEVIOWebUpdateV2(ref ELRIBEXConfig cfg)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_config = cfg;
			this.Show();
			DoUpdates();
			MessageBox.Show("Update Process Completed.","Fenvalor Furniture Symbol Library",MessageBoxButtons.OK);
			this.Close();
		}

		/// <summary>
		/// Each message is prefixed with a line break, so the first line of the box stays empty.
		/// Refresh is needed because the UI thread is busy inside DoUpdates and would not otherwise
		/// repaint between steps.
		/// </summary>
		private void Msg(string msg)
		{
			txtStatus.AppendText("\r\n" + msg);
			txtStatus.ScrollToCaret();
			this.Refresh();
		}

		private void DoUpdates()
		{
			try
			{

                // Create a WebClient for downloading the catalog and symbol info
				WebClient webClient = VALDEVIOWebCheck.NewWebClient(m_config);

				//Make sure the mdb is copied and overwritten
				Msg("Connecting to Fenvalor Furniture Symbol Library download site");
				m_fslDownloader = new ELRIBEXFileDownloader(ref this.m_config);
				ArrayList zipFilesArrayList2d = new ArrayList();
				ArrayList zipFilesArrayList3d = new ArrayList();
				ArrayList xmlFilesArrayList = new ArrayList();

				bool allCatalogSymbols = false;

				Msg("-------------");
				Msg("Looking for updates...");

				// Get the update.txt file
				Msg(String.Format("Checking data version from {0}", m_config.CloudFrontSymbolsUrl));
				webClient.DownloadFile(String.Format("{1}{0}", "update.txt", m_config.CloudFrontSymbolsUrl), m_config.WorkingDirectory + "\\update.txt");

				Msg("");
				Msg("Getting latest symbol database...");

				// The old database, its lock file and both zips are deleted before downloading. If
				// the download then fails, those files are already gone, but the catch below only
				// reports the error and processing continues with LoadXML.
				if (File.Exists(m_config.DataDirectory + "\\elribex.ldb"))
				{
					File.Delete(m_config.DataDirectory + "\\elribex.ldb");
				}

				if (File.Exists(m_config.DataDirectory + "\\elribex.mdb"))
				{
					File.Delete(m_config.DataDirectory + "\\elribex.mdb");
				}

				if (File.Exists(m_config.DataDirectory + "\\Catalogs2.4.zip"))
				{
					File.Delete(m_config.DataDirectory + "\\Catalogs2.4.zip");
				}

				if (File.Exists(m_config.DataDirectory + "\\Symbols2.4.zip"))
				{
					File.Delete(m_config.DataDirectory + "\\Symbols2.4.zip");
				}

                // Download the 2 zip files
				try
				{
					webClient.DownloadFile(String.Format("{1}{0}", "Catalogs2.4.zip", m_config.CloudFrontSymbolsUrl), m_config.DataDirectory + "\\Catalogs2.4.zip");
					webClient.DownloadFile(String.Format("{1}{0}", "Symbols2.4.zip", m_config.CloudFrontSymbolsUrl), m_config.DataDirectory + "\\Symbols2.4.zip");
				}
				catch(Exception)
				{
					new RALMEFENErrorMessageBox(this,"Unable to download new symbol database. FSL app will use existing symbol database","Fenvalor Furniture Symbol Library");
				}
				m_config.LoadXML();

                // Parse out the installed catalogs
                string[] installedCatalogs;
                // A value of "*" means every catalog. Otherwise the setting is a space-separated
                // list of catalog codes, so "A B" gives two entries.
                if (m_config.InstalledCatalogs == "*")
                {
                    allCatalogSymbols = true;
                    installedCatalogs = new string[] { "*" };
                }
                else
                    installedCatalogs = m_config.InstalledCatalogs.Split(' ');

                // This reaches into the downloaded database and lists the catalog names.
				if(installedCatalogs[0] == "*")
				{
					//Get symbols and catalog info from database
					string workStr ="";

					string sql = "SELECT CatalogCode FROM Catalogs";
                    clsDataAccess dataSource = new clsDataAccess();
                    // Read after the fresh database download, so the catalog list reflects the new
                    // data rather than the old one.
                    DataTable dtCatalogOnly = dataSource.GetCatalogData(sql, "", "", m_config);
                    

					if(dtCatalogOnly == null)
					{
                        Msg("Error: GetCatalogData() returned NULL");
                        // Returning here skips queuing, the downloader and the LastUpdate stamp.
                        // The constructor still reports completion.
                        return;
					}
					else
					{
                        foreach (DataRow row in dtCatalogOnly.Rows)
                        {
                            string catalogCode = row["CatalogCode"].ToString();
                            if (workStr.Length > 0)
                            {
                                workStr += " ";
                            }

                            workStr += catalogCode;
                        }

						// With no rows, workStr stays empty and Split returns a single empty
						// entry, which the loop below skips.
						installedCatalogs = workStr.Split(' ');
					}

					

				}//end if(installedCatalogs[0] == "*") 

				for(int index=0;index<installedCatalogs.Length;index++)
				{
					// Blank entries come from doubled spaces in the setting or from an empty
					// catalog list, and they are ignored.
					if(!installedCatalogs[index].Trim().Equals(""))
					{
						Msg("Looking for " + installedCatalogs[index] + " changes...");

						if(!installedCatalogs[index].Trim().Equals(""))
						{
							xmlFilesArrayList.Add(installedCatalogs[index] + ".xml");
							Msg("Queing " + installedCatalogs[index] + ".xml file for download.");
						}

                        // Queue downloads of the symbols
                        if (!m_config.SymbolOnDemand)
						{
							string sql;
							string filter;
							// In "*" mode the query has no catalog filter, so every iteration
							// returns the whole SYMBOLS table. The Contains checks below keep each
							// zip from being queued more than once.
							if(allCatalogSymbols==false)
							{
								// Single quotes are doubled so that a code such as O'Neil stays a
								// valid SQL string literal (O''Neil).
								string catalogCode = installedCatalogs[index].Replace("'", "''");
								sql = String.Format("SELECT SYMBOLZIP2D, SYMBOLZIP3D FROM [SYMBOLS] WHERE [CATALOG] ='{0}'",catalogCode) ;
								filter = String.Format("CATALOG='{0}'",catalogCode);
							}
							else
							{
								sql = "SELECT SYMBOLZIP2D, SYMBOLZIP3D FROM [SYMBOLS]" ;
								filter = "";
							}
							
                            clsDataAccess dataSource = new clsDataAccess();
							DataTable dtSymbol = dataSource.GetSymbolData(sql, filter, "", m_config);
						

							if(dtSymbol == null)
							{
								new RALMEFENErrorMessageBox(this,"Unable to load symbol database","Fenvalor Furniture Symbol Library");
							}
							else
							{
								foreach(DataRow row in dtSymbol.Rows)
								{

									//this catches collisions where 2 different products may use same symbol
									if (!zipFilesArrayList2d.Contains(row["SYMBOLZIP2D"].ToString()) && 
										!File.Exists(m_config.SymbolDirectory + "\\" + row["SYMBOLZIP2D"].ToString()))
									{
										Msg("New symbol zip found : " + row["SYMBOLZIP2D"].ToString());
										zipFilesArrayList2d.Add(row["SYMBOLZIP2D"].ToString());
									}

									// 3D zips are considered only when 3D symbols are installed.
									if (m_config.ThreeDSymbolsInstalled && 
										!zipFilesArrayList3d.Contains(row["SYMBOLZIP3D"].ToString()) &&
										!File.Exists(m_config.SymbolDirectory + "\\" + row["SYMBOLZIP3D"].ToString()))
									{
										Msg("New symbol zip found : " + row["SYMBOLZIP3D"].ToString());
										zipFilesArrayList3d.Add(row["SYMBOLZIP3D"].ToString());
									}

								}

							}//else

						}//end if

					}//end if(!installedCatalogs[index].Trim().Equals(""))

				}//for(int index=0;index<installedCatalogs.Length;index++)

				foreach(string filename in xmlFilesArrayList)
				{
					// The name handed to the downloader is lower-cased, but the local path keeps
					// the catalog code's original case.
					m_fslDownloader.AddDownloadXMLFile(filename.ToLower(), m_config.HierarchyDirectory + "\\" + filename);
				}
				if(!m_config.SymbolOnDemand)
				{
					foreach(string filename in zipFilesArrayList2d)
					{
						if (!filename.Trim().Equals(""))
							m_fslDownloader.AddDownloadZIPFile(filename, m_config.SymbolDirectory + "\\" + filename);
					}
				
					if (m_config.ThreeDSymbolsInstalled)
					{
						foreach(string filename in zipFilesArrayList3d)
						{
							if (!filename.Trim().Equals(""))
								m_fslDownloader.AddDownloadZIPFile(filename, m_config.SymbolDirectory + "\\" + filename);
						}
					}
				}

				Msg("Starting FSL Downloader.");
				// ShowDialog blocks until the downloader window closes. LastUpdate is therefore
				// stamped only after every queued transfer has been handled, whatever the result.
				m_fslDownloader.ShowDialog();
				Msg("Update process completed!");
				m_config.LastUpdate = System.DateTime.Now;

				if(m_fslDownloader!=null)
				{
					m_fslDownloader.Close();
				}


			}
			catch(Exception ex)
			{
				// Any failure in the steps above is written to the error log with a DoUpdates
				// prefix and shown to the user. LastUpdate is then left unchanged.
				ELRIBEXErrorLog el = new ELRIBEXErrorLog(m_config);
				el.WriteErrorToLog("(DoUpdates) - " + ex.Message);
				new VALDEVIOExceptionMessage(ex.Message,"FSL Update Error");
			}
		}//end DoUpdates()

		/// <summary>
		/// Releases designer-created components when disposing, then lets the base Form release its
		/// own resources.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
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
		private void InitializeComponent()
		{
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtStatus
            // 
            this.txtStatus.Location = new System.Drawing.Point(16, 16);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtStatus.Size = new System.Drawing.Size(360, 336);
            this.txtStatus.TabIndex = 0;
            this.txtStatus.Text = "";
            // 
            // VALDEVIOWebUpdateV2
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(400, 398);
            this.ControlBox = false;
            this.Controls.Add(this.txtStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "VALDEVIOWebUpdateV2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fenvalor Furniture Symbol Library Web Update";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
