/*
 * Shows a save dialog as soon as it is constructed. When Report is called with a chosen file, it
 * loads the symbol XML, counts identical symbols with ELRIBEXCombineSymbols, and writes them as a
 * sif text file. The file name picked in the constructor gates everything: cancelling leaves it
 * empty, and Report then writes nothing. WriteFile reads the counts that Report stored in
 * m_symbolTable, so it has to run after a successful combine.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using CarlosAg.ExcelXmlWriter;

namespace ELRIBEX
{
	/// <summary>
    /// Writes the combined symbols to a CAP sif file.
	/// </summary>
	public class STLCCAPSIFOut : ELRIBEXOutput
	{
		public STLCCAPSIFOut(ref ELRIBEXConfig config)
		{
            m_config = config;           
            m_outputDir = m_config.OutputDirectory;
            m_saveFileDialog = new SaveFileDialog();
            m_saveFileDialog.InitialDirectory = m_outputDir;
            m_saveFileDialog.RestoreDirectory = true;
            m_saveFileDialog.Title = "Save CAP sif file as...";
            m_saveFileDialog.Filter = "CAP sif files (*.sif)|*.sif";

            // The dialog is modal, so construction waits until the user saves or cancels. Only the
            // resulting FileName is checked, not the dialog's return value.
            m_saveFileDialog.ShowDialog();

            m_fileName = m_saveFileDialog.FileName;
            if (!m_fileName.Equals(""))
            {
                // The text after the last separator (the dialog gives '/' paths under Mono).
                m_fileNameShort = Path.GetFileName(m_fileName);
            }
		}
		
		public void Report(string xmlFile)
		{
			// An empty name means the dialog was cancelled, and no file is created.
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
                // A load or combine failure is logged with the method name, shown to the user, and
                // ends the report before any file is created.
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
		    StreamWriter sw = null;

			try
			{
				sw = File.CreateText(m_fileName);
                // The header line SF carries the file name without its directory, and the ST line
                // is left empty.
                sw.WriteLine("SF=" + m_fileNameShort);
                sw.WriteLine("ST=");
				sw.Flush();

				// One block is written per distinct symbol key. Hashtable order is not defined, so
				// blocks need not follow the order of the XML.
				foreach (string record in m_symbolTable.Keys)
				{
					int qtyCount = (int)m_symbolTable[record];
					
					string strData;				
					char[] splitter = {'~'};
					string[] fieldAry = record.Split(splitter);				

					for (int i = 0; i < fieldAry.Length; i++)
					{
						// Each line takes the value after the first ':' of the first part whose
						// name starts with the given text, so STYLE:A1 gives PN=A1. When no part
						// matches, that line is left out.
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
							sw.WriteLine("MC=" + fieldAry[i].Substring(fieldAry[i].IndexOf(":") + 1));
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
					// Unlike the other lines, the PD line is written even when no DESC1 part
					// exists, as a blank line.
					sw.WriteLine(strData);

					// The count from the combiner: how many Symbol elements shared this exact key.
					sw.WriteLine("QT=" + qtyCount.ToString());

					for (int i = 0; i < fieldAry.Length; i++)
					{
						if (fieldAry[i].IndexOf("REFTAG") == 0)
						{
							sw.WriteLine("TG=" + fieldAry[i].Substring(fieldAry[i].IndexOf(":") + 1));
							break;
						}
					}

					sw.Flush();
				}
			}
			catch (Exception ex)
			{
                // An error here leaves a partly written file; the finally block still closes it.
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
