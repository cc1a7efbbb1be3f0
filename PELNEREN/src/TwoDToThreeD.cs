using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using acadApp = Autodesk.AutoCAD.ApplicationServices.Application;

using ELRIBEX;

namespace PELNEREN
{
    /// <summary>
    /// This class converts 2D symbols to 3D symbols
    /// </summary>
    class TwoDToThreeD : Base
    {
        RALMEFENUtils m_Utils = new RALMEFENUtils();
        ELRIBEXConfig m_Config;

        /// <summary>
        /// Performs the 2D to 3D conversion.i.e. converts from 2d symbol to 3d symbol
        /// </summary>
        public void DoTwoDToThreeD(ELRIBEXConfig config)
        {
            m_Config = config;

            // Turn off OSMODE
            int iOldOsmode = Convert.ToInt32(acadApp.GetSystemVariable("OSMODE"));
            // Snapping is off while symbols are swapped; the old value is kept so it can be
            // restored at the end.
            acadApp.SetSystemVariable("OSMODE", 0);

            try
            {
                // Make the selection
                string strFile = m_Utils.SelectEntities("Select FSL symbols to Convert...", "2d23d.xml");

                // Only if a selection file was produced
                if (!strFile.Equals(""))
                {
                    XmlDocument xDoc = new XmlDocument();

                    // Load the xml document 
                    xDoc.Load(strFile);

                    // The selection file has a root FSLSymbols element, and each Symbol child is
                    // converted in its own transaction.
                    XmlNode tempNode = xDoc.SelectSingleNode("FSLSymbols");

                    // Work through each of the nodes
                    foreach (XmlNode nodeSymbol in tempNode.SelectNodes("Symbol"))
                    {
                        ConvertSymbolsTo3D(nodeSymbol);
                    }
                }
                else
                {
                    Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                    doc.Editor.WriteMessage("\nNo valid FSL symbols selected.\n");
                }
            }
            finally
            {
                // Reset OSMODE, also when a conversion throws
                acadApp.SetSystemVariable("OSMODE", iOldOsmode);
            }

        } // DoTwoDToThreeD()

        /// <summary>
        /// This function finds the 2d symbols, and converts them to their 3d symbols
        /// </summary>
        /// <param name="node"></param>
        private void ConvertSymbolsTo3D(XmlNode node)
        {
            // Get the 3d symbol for this node
            string strHandle = "";

            // Every Symbol node must carry an "n" attribute and the child elements read below, or
            // the lookup fails.
            XmlAttribute att = node.Attributes["n"];
            string strBlockName = att.Value;

            // The attributes
            XmlNode XMLTempNode = node.SelectSingleNode("ID");
            strHandle = XMLTempNode.InnerText;

            XMLTempNode = node.SelectSingleNode("REFTAG");
            string strRefTag = XMLTempNode.InnerText;

            XMLTempNode = node.SelectSingleNode("STYLE");
            string strStyle = XMLTempNode.InnerText;

            XMLTempNode = node.SelectSingleNode("SQ");
            string strSQ = XMLTempNode.InnerText;

            XMLTempNode = node.SelectSingleNode("DESC1");
            string strDesc1 = XMLTempNode.InnerText;

            XMLTempNode = node.SelectSingleNode("DESC2");
            string strDESC2 = XMLTempNode.InnerText;

            XMLTempNode = node.SelectSingleNode("CATLG");
            string strCATLG = XMLTempNode.InnerText;

            XMLTempNode = node.SelectSingleNode("TAG1");
            string strTAG1 = XMLTempNode.InnerText;

            XMLTempNode = node.SelectSingleNode("TAG2");
            string strTAG2 = XMLTempNode.InnerText;

            // Get the autocad document and database
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;

            using (Autodesk.AutoCAD.ApplicationServices.DocumentLock docCurrent = doc.LockDocument())
            // Create the transaction
            using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
            {
                // ID holds the reference's handle in hexadecimal, e.g. "2A3F" gives 10815, and it
                // must name a block reference in this drawing.
                Autodesk.AutoCAD.DatabaseServices.ObjectId objId = db.GetObjectId(false,
                    new Autodesk.AutoCAD.DatabaseServices.Handle(Convert.ToInt64(strHandle, 16)), 0);

                Autodesk.AutoCAD.DatabaseServices.BlockReference br = trans.GetObject(objId,
                    Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.BlockReference;

                string strCurrentName = br.Name;

                // Block names must contain an underscore; "VALVE_2D" gives "_2D", compared
                // case-insensitively, while a name without one throws.
                string strSuffix = "_" + strCurrentName.Split('_')[1];

                // Only if the block in question is a 2d symbol
                if (strSuffix.ToLower().Equals("_2d"))
                {
                    string strWorkingDir = "";
                    // Default suffix for the 3D drawing; GetNewSymbol may replace it.
                    string strDimension = "3D";

                    // The text before the first underscore becomes the base of the 3D file name,
                    // e.g. "VALVE".
                    string strSymbolName = strCurrentName.Split('_')[0];

                    // Set the attribute names
                    Dictionary<string, string> newAttributes = m_Utils.GetAttributeData(br);

                    // Does the REFTAG exist
                    if (newAttributes.ContainsKey("REFTAG") && m_Utils.GetNewSymbol(ref strDimension, ref strWorkingDir, newAttributes, strSymbolName, m_Config))
                    {
                        // Downgrade to be quicker.
                        br.DowngradeOpen();

                        // With the default suffix, "VALVE" loads WorkingDir\VALVE_3D.dwg. The 2D
                        // reference stays if conversion fails.
                        if (m_Utils.ConvertSymbol(WorkingDir + "\\" + strSymbolName + "_" + strDimension + ".dwg", newAttributes))
                        {
                            // Erasing needs write access, so the reference is reopened for write
                            // first.
                            br.UpgradeOpen();
                            br.Erase();

                            m_Utils.UpdateAttributes(newAttributes);
                        }
                    }
                }
                // The commit keeps the erase; if nothing changed it commits an untouched
                // transaction.
                trans.Commit();
            }
        }

    } // class TwoDToThreeD
}
