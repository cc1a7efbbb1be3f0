/*
 * Lets the user pick symbols in the drawing, edit their values in a dialog, and write the edited
 * values back into the attributes of the matching block references. DoEdit gets a file path from
 * the selection step and passes it to the ELRIBEXMultiEdit dialog. On OK it takes the XML file
 * that the dialog names. UpdateEditedSymbols then walks every SYMBOL element of that file and
 * hands each one to UpdateEntity. UpdateEntity finds the block reference by its hexadecimal handle
 * and sets eight tagged attributes in its own transaction.
 */
using System;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;
using System.Xml;
using ELRIBEX;

namespace PELNEREN
{
    internal class Edit : Base
    {
        private string m_XmlFileName = "";
        private RALMEFENUtils m_Utils = new RALMEFENUtils();

        public Edit()
        {
           
        }

        public void DoEdit(ELRIBEXConfig config)
        {
            Document doc;
            RALMEFENUtils utils = new RALMEFENUtils();
            // An empty string means nothing usable was selected, and in that case the method only
            // prints a message.
            string filePath = utils.SelectEntities("Select FSL symbols to Edit...", "elribexedit.xml");

            if (!(filePath.Equals("")))
            {
                ELRIBEXMultiEdit chooseEdit = new ELRIBEXMultiEdit(filePath, ref config);
                if (chooseEdit.ShowDialog() == DialogResult.OK)
                {
                    m_XmlFileName = chooseEdit.m_xmlFile;      
                }
                if (!m_XmlFileName.Equals(""))
                {
                    UpdateEditedSymbols();
                }
            }
            else
            {
                doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage("\nNo valid FSL symbols selected.\n");
                return;
            }
        }

        private void UpdateEditedSymbols()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(m_XmlFileName);
            // Expects a root element FSLSymbols with SYMBOL children. Each symbol is committed
            // separately, so symbols handled before a failing one stay updated.
            XmlNode FSLSymbols = doc.SelectSingleNode("FSLSymbols");

            XmlNodeList Nodes = FSLSymbols.SelectNodes("SYMBOL");
            foreach (XmlNode ThisNode in Nodes)
            {
                UpdateEntity(ThisNode);
            }
        }

        public void UpdateEntity(XmlNode node)
        {
            // Each of the nine child elements is read without a presence check, so every SYMBOL
            // element is expected to contain all of them.
            string id = "", refTag = "", style = "", sq = "", desc1 = "", desc2 = "", catalog = "",tag1 = "", tag2 = "";

            XmlAttribute name;
            XmlNode ChildNode;

            name = node.Attributes["n"]; 
            ChildNode = node.SelectSingleNode("ID");
            id = ChildNode.InnerText;
            ChildNode = node.SelectSingleNode("REFTAG");
            refTag = ChildNode.InnerText;
            ChildNode = node.SelectSingleNode("STYLE");
            style = ChildNode.InnerText;
            ChildNode = node.SelectSingleNode("SQ");
            sq = ChildNode.InnerText;
            ChildNode = node.SelectSingleNode("DESC1");
            desc1 = ChildNode.InnerText;
            ChildNode = node.SelectSingleNode("DESC2");
            desc2 = ChildNode.InnerText;
            ChildNode = node.SelectSingleNode("CATLG");
            catalog = ChildNode.InnerText;
            ChildNode = node.SelectSingleNode("TAG1");
            tag1 = ChildNode.InnerText;
            ChildNode = node.SelectSingleNode("TAG2");
            tag2 = ChildNode.InnerText;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (DocumentLock docLock = doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // ID holds the entity handle in hexadecimal; for example, "2A3" becomes 675. The
                // false argument asks GetObjectId not to create an id for an unknown handle.
                ObjectId objId = db.GetObjectId(false, new Handle(Convert.ToInt64(id, 16)), 0);

                // The handle is expected to refer to a block reference, and the reference is
                // opened for write so its attributes can change.
                BlockReference br = tr.GetObject(objId, OpenMode.ForWrite) as BlockReference;
                AttributeCollection attCol = br.AttributeCollection;

                foreach (ObjectId attId in attCol)
                {
                    // The last argument forces the open on a locked layer, so attributes there are
                    // written too; erased attributes are not opened.
                    AttributeReference attRef = (AttributeReference)attId.GetObject(OpenMode.ForWrite, false, true);
                    // Tags are matched case-sensitively, and attributes with any other tag keep
                    // their current text.
                    if (attRef.Tag.Equals("REFTAG"))
                    {
                        attRef.TextString = refTag;
                    }
                    else if (attRef.Tag.Equals("STYLE"))
                    {
                        attRef.TextString = style;
                    }
                    else if (attRef.Tag.Equals("SQ"))
                    {
                        attRef.TextString = sq;
                    }
                    else if (attRef.Tag.Equals("DESC1"))
                    {
                        attRef.TextString = desc1;
                    }
                    else if (attRef.Tag.Equals("DESC2"))
                    {
                        attRef.TextString = desc2;
                    }
                    else if (attRef.Tag.Equals("CATLG"))
                    {
                        attRef.TextString = catalog;
                    }
                    else if (attRef.Tag.Equals("TAG1"))
                    {
                        attRef.TextString = tag1;
                    }
                    else if (attRef.Tag.Equals("TAG2"))
                    {
                        attRef.TextString = tag2;
                    }
                }

                // Without this commit, disposing the transaction would discard every attribute
                // change made above.
                tr.Commit();
            }
        }
    }
}
