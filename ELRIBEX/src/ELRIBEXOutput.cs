/*
 * Groups the state used when writing report output: a symbol hashtable, an XML document, a
 * save-file dialog, the configuration, output file and directory names, and the caption for
 * exception messages.
 */
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;
using BriteRex;

using CarlosAg.ExcelXmlWriter;


namespace ELRIBEX {
	/// <summary>
	/// Holds the state used when writing report output.
	/// </summary>
	public class ELRIBEXOutput {

		// ---------
		// variables
		// ---------

		public Hashtable		m_symbolTable;
		public XmlDocument		m_doc;
		public SaveFileDialog	m_saveFileDialog;
		public ELRIBEXConfig	m_config;
		public string			m_exceptionCaption = "Fenvalor Furniture Symbol Library";
		public string 			m_fileName = "";
		public string 			m_fileNameShort = "";
		private string 			m_dataDir = "";
		public string 			m_outputDir = "";

		/// <summary>
		/// The constructor sets nothing, so m_symbolTable, m_doc, m_saveFileDialog and m_config
		/// stay null until a caller assigns them; only the string fields start with values.
		/// </summary>
		public ELRIBEXOutput() {
		}

        
    }
}
