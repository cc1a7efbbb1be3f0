/*
 * Shows a save dialog when constructed. Report then loads the chosen symbol XML, counts identical
 * symbols with ELRIBEXCombineSymbols, and writes an FSL sif text file. The file has a fixed header
 * stamped with the run date and time, then one ISN block per distinct symbol, and closes with
 * END=SIF. An empty file name from a cancelled dialog makes Report return without writing.
 * WriteFile depends on m_symbolTable having been filled by Report first.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CarlosAg.ExcelXmlWriter;

namespace ELRIBEX
{
	/// <summary>
	/// Writes the combined symbols to an FSL sif file.
	/// </summary>
	public class STLCSIFOut : ELRIBEXOutput
	{
		public STLCSIFOut(ref ELRIBEXConfig config)
		{
            m_config = config;           
            m_outputDir = m_config.OutputDirectory;
            m_saveFileDialog = new SaveFileDialog();
            m_saveFileDialog.InitialDirectory = m_outputDir;
            m_saveFileDialog.RestoreDirectory = true;
            m_saveFileDialog.Title = "Save FSL sif file as...";
            m_saveFileDialog.Filter = "FSL sif files (*.fsf)|*.fsf";
            
            // The dialog is modal; only the FileName it leaves behind decides whether Report
            // writes anything.
            m_saveFileDialog.ShowDialog();

            m_fileName = m_saveFileDialog.FileName;
		}
		
		public void Report(string xmlFile)
		{
			// Cancelling the dialog leaves the name empty, so nothing is loaded or written.
			if (m_fileName.Equals(""))
			{
				return;
			}

			try
			{
				m_doc = new XmlDocument();
				m_doc.Load(xmlFile);
				ELRIBEXCombineSymbols combiner = new ELRIBEXCombineSymbols();
				m_symbolTable = combiner.CombineSymbols(m_doc.OuterXml);
			}
			catch (Exception ex)
			{
                // A failure to load or combine the XML is logged and shown, and no file is
                // created.
                ELRIBEXErrorLog log = new ELRIBEXErrorLog(m_config);
                log.WriteErrorToLog("(Report) - " + ex.Message); 
                new BriteRex.VALDEVIOExceptionMessage(ex, m_exceptionCaption);
				return;
			}
			
			WriteFile(m_doc.OuterXml);
		}
		
		/// <summary>
		/// Writes the parsed records to a sif file.
		/// </summary>
		/// <param name="data">Symbol XML the records were parsed from.</param>
		public void WriteFile(string data)
		{
			// The time is read once, so the DTG date and TMM time come from the same moment.
			DateTime now = DateTime.Now;
		    StreamWriter sw = null;
			
			try
			{
				int hour;
                string stHour;
                int min;
                string stMin;

				// File.CreateText replaces any file already at this path.
				sw = File.CreateText(m_fileName);
	                    	
				sw.WriteLine("SIF=FSLSIF");
				sw.WriteLine("SFR=2.0");
				sw.WriteLine("RCV=");
				sw.WriteLine("SND=STCFSL");
				sw.WriteLine("DTM=CR");
				// The date is written as two-digit year, month and day; for example 7 March of a
				// year ending in 24 gives DTG=240307.
				sw.WriteLine("DTG=" + now.Date.ToString("yyMMdd"));

				// Hour is on the 24-hour clock (0 to 23) and is padded to two digits, as is the
				// minute below. For example 9:05 gives TMM=0905 and 14:37 gives TMM=1437.
				hour = now.Hour;
                stHour = "";
                if (hour < 10)
                {
                    stHour = "0" + hour.ToString();
                }
                else
                {
                    stHour = hour.ToString();
                }

                min = now.Minute;
                stMin = "";
                if (min < 10)
                {
                    stMin = "0" + min.ToString();
                }
                else
                {
                    stMin = min.ToString();
                }

				sw.WriteLine("TMM=" + stHour + stMin);
				sw.WriteLine("END=DTM");
				sw.WriteLine("OS=INFSL");
				sw.WriteLine("OSR=XT1B");
				sw.WriteLine("CU=USD");
				sw.WriteLine("LA=EN");
				sw.WriteLine("UM=IN");
				sw.WriteLine("UW=LB");
				sw.WriteLine("UV=CI");
				sw.WriteLine("UA=SI");
				sw.Flush();

				// Item sequence numbers start at 1 and go up by one per written block, so they
				// follow Hashtable enumeration order rather than XML order.
				int isn = 1;

				foreach (string record in m_symbolTable.Keys)
				{
					sw.WriteLine("ISN=" + isn.ToString());
					int qtyCount = (int)m_symbolTable[record];
					
					string strData;

					char[] splitter = {'~'};
					string[] fieldAry = record.Split(splitter);				

					// Each field is taken from the first part whose name starts with the given
					// text, with the value after the first ':'. A missing field leaves its line
					// out.
					for (int i = 0; i < fieldAry.Length; i++)
					{
						if (fieldAry[i].IndexOf("STYLE") == 0)
						{
							sw.WriteLine("PN=" + fieldAry[i].Substring(fieldAry[i].IndexOf(":") + 1));
							break;
						}
					}
			
					for (int i = 0; i < fieldAry.Length; i++)
					{
						if (fieldAry[i].IndexOf("CATLG") == 0)
						{
							// The catalog goes on a CT line here, while the CAP writer uses MC for
							// the same field.
							sw.WriteLine("CT=" + fieldAry[i].Substring(fieldAry[i].IndexOf(":") + 1));
							break;
						}
					}

					for (int i = 0; i < fieldAry.Length; i++)
					{
						if (fieldAry[i].IndexOf("SQ") == 0)
						{
							sw.WriteLine("PQ=" + fieldAry[i].Substring(fieldAry[i].IndexOf(":") + 1));
							break;
						}
					}

					strData = "";
					for (int i = 0; i < fieldAry.Length; i++)
					{
						if (fieldAry[i].IndexOf("DESC1") == 0)
						{
							strData += "PD=" + fieldAry[i].Substring(fieldAry[i].IndexOf(":") + 1);
							break;
						}
					}
					// The PD line is always written, blank when the record has no DESC1 part.
					sw.WriteLine(strData);

					sw.WriteLine("QT=" + qtyCount.ToString());

					for (int i = 0; i < fieldAry.Length; i++)
					{
						if (fieldAry[i].IndexOf("REFTAG") == 0)
						{
							sw.WriteLine("TG=" + fieldAry[i].Substring(fieldAry[i].IndexOf(":") + 1));
							break;
						}
					}

					isn++;

					// END=ISN closes each item block; the counter above has already moved on to
					// the next number.
					sw.WriteLine("END=ISN");
					sw.Flush();
				}

				// Written only after every block succeeds; an exception skips it and leaves a file
				// with no closing line.
				sw.WriteLine("END=SIF");
			}
			catch (Exception ex)
			{
                // The error is logged and shown; the finally block closes whatever was written.
                ELRIBEXErrorLog log = new ELRIBEXErrorLog(m_config);
                log.WriteErrorToLog("(WriteFile) - " + ex.Message); 
                new BriteRex.VALDEVIOExceptionMessage(ex, m_exceptionCaption);
			}
			finally
			{
				if (sw != null)
				{
					sw.Close();
				}
			}
		}


	}
}
