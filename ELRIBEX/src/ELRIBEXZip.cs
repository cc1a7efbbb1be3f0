using System;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using BriteRex;

namespace ELRIBEX
{

	/// <summary>
	/// Zip file handling
	/// </summary>
	public class ELRIBEXZip
	{
		private ELRIBEXConfig m_config;

		private string m_cacheFile			= @"\symbolcache.xml";

		private string m_messageCaption		= "Fenvalor Furniture Symbol Library library";

		/// <summary>
		/// Constructor of the ELRIBEXZip class
		/// </summary>
		/// <param name="config">config file object</param>
		public ELRIBEXZip(ELRIBEXConfig config)
		{
			m_config = config;
		}


		/// <summary>
		/// Extracts all files from a ZIP file.
		/// </summary>
		/// <param name="zipfile">Zip file path</param>
		/// <param name="outputDirectory">Output directory path</param>
		/// <returns>returns "true" if successful</returns>
		public bool ExtractAllFiles(string zipfile, string outputDirectory)
		{
			try
			{
				using (ZipInputStream s = new  ZipInputStream(File.OpenRead(zipfile)))
				{
					ZipEntry theEntry;

					while ((theEntry = s.GetNextEntry()) != null)
					{
						string fileName = Path.GetFileName(theEntry.Name);

						// Directory entries have an empty file name and are skipped, as are
						// entries that could escape the output directory.
						if (fileName != "" && IsRelativeEntryName(theEntry.Name))
						{
							// outputDirectory is joined without a separator, so it must end with
							// one; subfolders named in the entry are created first.
							Directory.CreateDirectory(Path.GetDirectoryName(outputDirectory + theEntry.Name));
							using (FileStream streamWriter = File.Create(outputDirectory + theEntry.Name))
							{
								int size = 2048;
								byte[] data = new byte[2048];
								while (true) 
								{
									size = s.Read(data, 0, data.Length);
									if (size > 0) 
									{
										streamWriter.Write(data, 0, size);
									} 
									else 
									{
										break;
									}
								}
							}
						}
					}

				}
			}
			catch ( Exception e )
			{
				ELRIBEXErrorLog el = new ELRIBEXErrorLog(m_config);
				el.WriteErrorToLog("(ExtractAllFiles) - " + e.Message);
				new VALDEVIOExceptionMessage(e, m_messageCaption);
				// Failures are logged and shown, and reported as false.
				return false;
			}
			return true;
		}


		/// <summary>
		/// Determines whether a zip entry name stays below the output directory
		/// </summary>
		/// <param name="entryName">Zip entry name</param>
		/// <returns>true if the name is relative and has no parent references</returns>
		private static bool IsRelativeEntryName(string entryName)
		{
			// A colon is refused as well, covering drive-relative names that IsPathRooted does not
			// catch.
			if (string.IsNullOrEmpty(entryName) || Path.IsPathRooted(entryName) || entryName.IndexOf(':') >= 0)
				return false;

			foreach (string part in entryName.Split('/', '\\'))
			{
				if (part == "..")
					return false;
			}
			return true;
		}
	

		/// <summary>
		/// Extracts a symbol zip and returns the file path for it.
		/// </summary>
		/// <param name="zipFile"></param>
		/// <param name="symbol"></param>
		/// <param name="pathOut"></param>
		/// <returns></returns>
		public bool GetSymbol( string zipFile, string symbol, string pathOut, string symbolOut )
		{
			bool bReturn = false;
			try
			{
				// Lower-casing is what lets SymbolCached find "2d" and "3d" in the path.
				zipFile = zipFile.ToLower();
				if ( File.Exists(zipFile))
				{
					ExtractSymbolFromZipFile(zipFile, symbol, pathOut, symbolOut);						
				}

				// Falls back to the cached archive only when the first attempt produced no output
				// file; an empty zipFile path skips the cache.
				if (!File.Exists(pathOut + "\\" + symbolOut) 
					&& SymbolCached(symbol, ref zipFile))
				{
					ExtractSymbolFromZipFile(zipFile, symbol, pathOut, symbolOut);						
				}

				// True means no exception occurred, not that the symbol file was written.
				bReturn = true;
			}
			catch ( Exception e )
			{
                new VALDEVIOExceptionMessage(e, m_messageCaption);
			}

			return bReturn;
		}


		/// <summary>
		/// Adds an element to the symbol cache file
		/// </summary>
		/// <param name="symbol"></param>
		/// <param name="fileName"></param>
		private void UpdateCache(string symbol, string fileName)
		{
			string fileNameOnly	=  fileName.Substring(fileName.LastIndexOf("\\") + 1); 

			XmlDocument doc = new XmlDocument();
			if (File.Exists(m_config.DataDirectory + m_cacheFile))
			{
				doc.Load(m_config.DataDirectory + m_cacheFile);
				//Look for Element
				XmlNodeList nodeList = doc.GetElementsByTagName(symbol);
				if (nodeList.Count == 0)
				{
					XmlElement newElem		= doc.CreateElement(symbol);
					XmlAttribute fileAttr	= doc.CreateAttribute("f");
					fileAttr.Value			= fileNameOnly;
					newElem.Attributes.Append(fileAttr);
					// New entries go under the first child, which must be the SymbolCache root
					// with no XML declaration ahead of it.
					doc.FirstChild.AppendChild(newElem);
				}
				else
				{
					//Replace Information
					foreach ( XmlNode node in nodeList)
					{
						XmlNode fileAttr	= node.Attributes.GetNamedItem("f");
						fileAttr.Value		= fileNameOnly;
					}
				}
			}
			else
			{
				//Create new File
				XmlElement newCache		= doc.CreateElement("SymbolCache");
				doc.AppendChild(newCache);
				XmlElement newElem		= doc.CreateElement(symbol);
				XmlAttribute fileAttr	= doc.CreateAttribute("f");
				fileAttr.Value			= fileNameOnly;
				newElem.Attributes.Append(fileAttr);
				newCache.AppendChild(newElem);
			}
			string fName = m_config.DataDirectory + m_cacheFile;
			doc.Save(fName.Replace(@"\\","\\"));
		}


		/// <summary>
		/// Determines if an Symbol is Cached in the data directory
		/// </summary>
		/// <param name="symbol"></param>
		/// <param name="zipFile"></param>
		/// <returns></returns>
		private bool SymbolCached(string symbol, ref string zipFile)
		{
			bool bRtn	= false;
			if (zipFile.Length <= 0)
				return bRtn;

			string zFile	= zipFile;
			// Only the file name after the last backslash is looked at; the path must contain a
			// backslash or Substring throws.
			bool bIs2D		= zFile.Substring(zFile.LastIndexOf(@"\")).IndexOf("2d") > 0;

			string path		= zFile.Substring(0, zFile.LastIndexOf(@"\"));
			zFile			= path + @"\";
 
 
			try
			{
				if (File.Exists(m_config.DataDirectory + m_cacheFile))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(m_config.DataDirectory + m_cacheFile);
					
					XmlNodeList nodeList = doc.GetElementsByTagName(symbol);
					// Zero or duplicate entries for the symbol both count as not cached.
					if (nodeList.Count == 1)
					{
						XmlNode fileName	= nodeList[0].Attributes.GetNamedItem("f");	
						zFile		+= fileName.InnerText.ToLower();

						if (bIs2D)
						{
							if (zFile.IndexOf("3d") > 0)
							{
								// Example: cached "x3d.zip" requested as 2D becomes "x2d.zip";
								// every "3d" in the file name, not in the folders, is replaced.
								zipFile = path + @"\" + fileName.InnerText.ToLower().Replace("3d","2d");
							}
							else
							{
								zipFile = zFile;
							}
						}
						else
						{
							if (zFile.IndexOf("2d") > 0)
							{
								zipFile = path + @"\" + fileName.InnerText.ToLower().Replace("2d","3d");
							}
							else
							{
								zipFile = zFile;
							}
						}
						bRtn = true;									
					}
				}
			}
			catch( Exception e)
			{
                new VALDEVIOExceptionMessage(e, m_messageCaption);
			}

			return bRtn;
		}



		/// <summary>
		/// Extracts a file from a zip file.
		/// </summary>
		/// <param name="zipFile">Zip file path</param>
		/// <param name="symbol">Symbol Name</param>
		/// <param name="pathOut">Path to save the file to</param>
		private bool ExtractSymbolFromZipFile( string zipFile, string symbol, string pathOut, string symbolOut )
		{
			bool rtn = false;

			try
			{
				using (ZipInputStream s = new  ZipInputStream(File.OpenRead(zipFile)))
				{
					ZipEntry theEntry;
					// Every matching entry is written to the same output file, so the last match
					// wins.
					while ((theEntry = s.GetNextEntry()) != null)
					{
						string fileName	= Path.GetFileName(theEntry.Name);

                        //if we found the symbol
						if (fileName != ""
							&& string.Compare(symbol, fileName, true) == 0)
						{
							rtn = true;
                            //write it out to the folder
							using (FileStream fs = File.Create(pathOut + "\\" + symbolOut))
							{
								int size = 2048;
								byte[] data = new byte[2048];
								while (true) 
								{
									size = s.Read(data, 0, data.Length);
									if (size > 0) 
									{
										fs.Write(data, 0, size);
									} 
									else 
									{
										break;
									}
								}
							}
						}
					}
				}
			}
			catch ( Exception e )
			{
				ELRIBEXErrorLog el = new ELRIBEXErrorLog(m_config);
				el.WriteErrorToLog("(ExtractSymbolFromZipFile) - " + e.Message);
				rtn = false;
			}
			return rtn;
		}
	}
}
