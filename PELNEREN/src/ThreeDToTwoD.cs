/*
 * Converts selected 3D FSL block references in the active drawing back to their 2D versions.
 * DoThreeDToTwoD has the user pick symbols, reads the returned XML file and passes each Symbol
 * node to ConvertSymbolsTo2D. That method finds the block by its hex handle and, for a name whose
 * part after the first underscore is 3D, asks RALMEFENUtils for the replacement drawing and
 * converts it through ConvertSymbol. It erases the original only when that succeeds, then rewrites
 * the attributes. Each symbol gets its own document lock and transaction.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using System.Xml;
using ELRIBEX;

namespace PELNEREN
{
    class ThreeDToTwoD : Base
    {
        /// <summary>
        /// One utilities instance serves the whole run, so selection, lookup, conversion and
        /// attribute updates all go through it.
        /// </summary>
        RALMEFENUtils m_Utils = new RALMEFENUtils();
        ELRIBEXConfig m_Config;

        public void DoThreeDToTwoD(ELRIBEXConfig config)
        {
            // Kept in a field because ConvertSymbolsTo2D passes it on to GetNewSymbol.
            m_Config = config;

            // Object snap is turned off while symbols are replaced, and the user's OSMODE value is
            // put back at the end, also when a conversion throws.
            int osm = Convert.ToInt32(Application.GetSystemVariable("OSMODE"));
            Application.SetSystemVariable("OSMODE", 0);

            try
            {
                string filePath = m_Utils.SelectEntities("Select FSL symbols to Convert...", "3d22d.xml");
                if (!filePath.Equals(""))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(filePath);
                    // The file must have a root FSLSymbols element; Symbol children are converted
                    // in document order, and an exception from any of them stops the rest while
                    // finally still restores OSMODE.
                    XmlNode nodeRoot = doc.SelectSingleNode("FSLSymbols");
                    XmlNodeList nodes = nodeRoot.SelectNodes("Symbol");
                    foreach (XmlNode node in nodes)
                    {
                        ConvertSymbolsTo2D(node);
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
                Application.SetSystemVariable("OSMODE", osm);
            }
        }

        private void ConvertSymbolsTo2D(XmlNode node)
        {
            string handle = "";
            string name;
            string refTag;
            string style;
            string sq;
            string desc1;
            string desc2;
            string catlg;
            string tag1;
            string tag2;

            // Each element read below must be present: a missing one leaves childNode null, and
            // the InnerText read throws before any lock or transaction is opened.
            XmlAttribute attr = node.Attributes["n"];
            name = attr.Value;

            XmlNode childNode = node.SelectSingleNode("ID");
            handle = childNode.InnerText;

            childNode = node.SelectSingleNode("REFTAG");
            refTag = childNode.InnerText;

            childNode = node.SelectSingleNode("STYLE");
            style = childNode.InnerText;

            childNode = node.SelectSingleNode("SQ");
            sq = childNode.InnerText;

            childNode = node.SelectSingleNode("DESC1");
            desc1 = childNode.InnerText;

            childNode = node.SelectSingleNode("DESC2");
            desc2 = childNode.InnerText;

            childNode = node.SelectSingleNode("CATLG");
            catlg = childNode.InnerText;

            childNode = node.SelectSingleNode("TAG1");
            tag1 = childNode.InnerText;

            childNode = node.SelectSingleNode("TAG2");
            tag2 = childNode.InnerText;

            Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock;

            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            Database db = doc.Database;

            using (docLock = doc.LockDocument())
            // Start a transaction
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                // ID holds the entity handle in hex, so "2F" parses to 47; createIfNotFound is
                // false, so only an object already in the database is looked up.
                ObjectId objId = db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0);
                // The as cast yields null when the handle belongs to something other than a block
                // reference.
                BlockReference bRef = tr.GetObject(objId, OpenMode.ForRead) as BlockReference;

                string blockName = bRef.Name;
                // For a block named "VALVE_3D", Split gives {"VALVE","3D"}, so blockSuffix is
                // "_3D" and symbolName below is "VALVE"; only the part after the first underscore
                // is compared, ignoring case.
                string blockSuffix = "_" + blockName.Split('_')[1];

                string dimension;
                string workingDir;

                if (blockSuffix.ToLower().Equals("_3d"))
                {
                    workingDir = "";
                    dimension = "2D";

                    string symbolName = blockName.Split('_')[0];

                    // get the associated FSL blocks attributes
                    Dictionary<string, string> attribs = m_Utils.GetAttributeData(bRef);

                    // Blocks without a REFTAG attribute are left untouched.
                    if (attribs.ContainsKey("REFTAG"))
                    {
                        // GetNewSymbol may change dimension and workingDir. With the "2D" default,
                        // the file loaded is WorkingDir\base_2D.dwg.
                        if (m_Utils.GetNewSymbol(ref dimension, ref workingDir, attribs, symbolName, m_Config))
                        {
                            bRef.DowngradeOpen();

                            // The old block is erased and its attributes carried over only when
                            // ConvertSymbol reports success; on failure the 3D reference stays as
                            // it was.
                            if (m_Utils.ConvertSymbol(WorkingDir + "\\" + symbolName + "_" + dimension + ".dwg", attribs))
                            {
                                // Erase needs write access, so the reference is reopened for write
                                // first.
                                bRef.UpgradeOpen();
                                bRef.Erase();

                                // set the new FSL block attributes
                                m_Utils.UpdateAttributes(attribs);
                            }
                        }
                    }
                }

                // Committed whether or not anything was converted; the erase only takes effect
                // once this commits.
                tr.Commit();
            }

        }

    }
}
