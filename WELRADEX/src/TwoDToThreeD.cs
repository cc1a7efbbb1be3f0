/*
 * Converts 2D symbol block references in the active drawing into their 3D versions, driven by an
 * XML list of symbols that the user picks. DoTwoDToThreeD stores the configuration in m_Config,
 * loads the XML and passes each Symbol element to ConvertSymbolsTo3D. That method finds the block
 * reference from the element's hexadecimal handle and converts it only when its name ends in "_2d"
 * in any case, it has a REFTAG attribute and GetNewSymbol succeeds. Each symbol gets its own lock
 * and transaction, so symbols already handled stay committed if a later one throws.
 */
using System;
using System.Collections.Generic;


using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Xml;
using System.ComponentModel;

namespace WELRADEX
{
    class TwoDToThreeD : Base
    {
        RALMEFENUtils m_Utils = new RALMEFENUtils();
        private ELRIBEX.ELRIBEXConfig m_Config;

        public void DoTwoDToThreeD(ELRIBEX.ELRIBEXConfig config)
        {
            // This must be set before the loop, because GetNewSymbol receives m_Config for every
            // symbol.
            m_Config = config;
            string selFile = m_Utils.SelectEntities("Select FSL symbols to Convert...", "2d23d.xml");
            // An empty path means nothing was selected, and then only a message is written.
            if (!selFile.Equals(""))
            {
                Document acDoc = Application.DocumentManager.MdiActiveDocument;

                XmlDocument xDoc = new XmlDocument();

                xDoc.Load(selFile);

                XmlNode root = xDoc.SelectSingleNode("FSLSymbols");

                // Symbols are converted one at a time, in document order, from the direct Symbol
                // children of the FSLSymbols root.
                foreach (XmlNode node in root.SelectNodes("Symbol"))
                {
                    ConvertSymbolsTo3D(node);
                }
            }
            else
            {
                Document acDoc = Application.DocumentManager.MdiActiveDocument;
                acDoc.Editor.WriteMessage("\nNo valid FSL symbols selected.\n");
            }
        }

        #region Convert Symbols

        /// <summary>
        /// Every child element read below must exist, because InnerText is read without a null
        /// check.
        /// </summary>
        private void ConvertSymbolsTo3D(XmlNode node)
        {
            string strHandle = "";

            XmlAttribute xaName = node.Attributes["n"];
            string name = xaName.Value;
            XmlNode xNode = node.SelectSingleNode("ID");
            strHandle = xNode.InnerText;
            xNode = node.SelectSingleNode("REFTAG");
            string refTag = xNode.InnerText;
            xNode = node.SelectSingleNode("STYLE");
            string style = xNode.InnerText;
            xNode = node.SelectSingleNode("SQ");
            string sq = xNode.InnerText;
            xNode = node.SelectSingleNode("DESC1");
            string d1 = xNode.InnerText;
            xNode = node.SelectSingleNode("DESC2");
            string d2 = xNode.InnerText;
            xNode = node.SelectSingleNode("CATLG");
            string catlg = xNode.InnerText;
            xNode = node.SelectSingleNode("TAG1");
            string tag1 = xNode.InnerText;
            xNode = node.SelectSingleNode("TAG2");
            string tag2 = xNode.InnerText;

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            // The document is locked for the whole conversion of this symbol and released after
            // the transaction ends, also when the conversion throws.
            using (DocumentLock docLock = acDoc.LockDocument())
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                // The ID text is parsed as hexadecimal, so "1A3" gives handle 419. Passing false
                // means the id is looked up, not created.
                ObjectId acObjId = acCurDb.GetObjectId(false, new Handle(Convert.ToInt64(strHandle, 16)), 0);
                // The "as" cast gives null for any object that is not a block reference, and
                // reading Name on the next line then throws.
                BlockReference acBlkRef = acTrans.GetObject(acObjId, OpenMode.ForWrite) as BlockReference;

                string blkName = acBlkRef.Name;

                // A name like "ABC_2D" yields "_2D"; a name with no underscore throws
                // IndexOutOfRangeException here.
                string blockSuffix = "_" + blkName.Split('_')[1];

                if (blockSuffix.ToLower().Equals("_2d"))
                { //convert to 3D symbol recycling any attribute values...

                    string workingDir = "";
                    string dimension = "3D";
                    // "ABC_2D" yields "ABC", the base name used to find the replacement symbol
                    // file.
                    string symbolName = blkName.Split('_')[0];
                    //get attribute name/value pairs...

                    Dictionary<string, string> attDict = m_Utils.GetAttributeData(acBlkRef);
                    if (attDict.ContainsKey("REFTAG"))
                    { // don't do anything unless reftag present
                        // GetNewSymbol may change dimension (which starts as "3D") and workingDir
                        // through ref. The file path below uses the changed dimension but the
                        // inherited WorkingDir.
                        if (m_Utils.GetNewSymbol(ref dimension, ref workingDir, attDict, symbolName,m_Config))  // only convert if the 3D symbol file is at hand
                        { // need to find symbol in 3D ?tools?

                            // The reference stays read-only while ConvertSymbol runs, and it is
                            // reopened for write only to erase it after a successful conversion.
                            acBlkRef.DowngradeOpen();

                            if (m_Utils.ConvertSymbol(this.WorkingDir + "\\" + symbolName + "_" + dimension + ".dwg", attDict))
                            { // no errors!

                                acBlkRef.UpgradeOpen();
                                acBlkRef.Erase();
                                m_Utils.UpdateAttributes(attDict);
                            }
                        }
                    }

                }//end of there is something to convert
                // The transaction commits even when no conversion took place.
                acTrans.Commit();

            }
        }
        #endregion
    }
}
