/*
 * Places one library symbol into the current space from its XML description and DWG file.
 * InsertNewSymbol saves six system variables and sets four of them so that insertion neither
 * prompts for attributes nor applies unit scaling. It also temporarily unlocks and thaws layers
 * through RALMEFENUtils. The block definition is copied from the DWG only when the drawing lacks
 * it. The method then builds a scaled reference with attribute references, lets the user drag it
 * into place with BlockInsertJig and commits it. After that it fills the attributes from the XML
 * values and offers a second drag to rotate the symbol. Two goto labels at the end restore the
 * layers and then the variables, and the single return is reached only through them.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using System.Xml;
using System.IO;
using ELRIBEX;


namespace PELNEREN
{
    internal class Insert : Base
    {
        private RALMEFENUtils m_Utils = new RALMEFENUtils();
        private ELRIBEXConfig m_Config;

        public Insert()
        {
        }

        /// <summary>
        /// Returns false if the DWG or block is missing or the user cancels the drag. Either way the
        /// layers and system variables are restored at the end.
        /// </summary>
        public bool InsertNewSymbol(string xmlFile, ELRIBEXConfig config)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            WriteTraceLog("Entered InsertNewSymbol");

            m_Config = config;
            
            string scaleText = this.Scale;
            double scale = 1.0;
            bool inserted = false;

            if (scaleText != "")
            {
                scale = Convert.ToDouble(scaleText);
            }

            // All six values are captured before any change, so the restoreVariables block can put
            // each one back whichever path reaches it.
            int attreqVariable = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("ATTREQ"));
            int insUnitsVariable = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("INSUNITS"));
            int insUnitsDefSource = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("INSUNITSDEFSOURCE"));
            int insUnitsDefTarget = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("INSUNITSDEFTARGET"));
            int dragp1 = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("dragp1"));
            int dragp2 = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("dragp2"));

            WriteTraceLog("SetSystemVariable ATTREQ = 0");
            // ATTREQ 0 turns off attribute value prompts. The three INSUNITS variables at 0 mean
            // unitless, so no unit conversion resizes the block and only the registry scale
            // applies.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("ATTREQ", 0);
            WriteTraceLog("SetSystemVariable INSUNITS = 0");
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("INSUNITS", 0);
            WriteTraceLog("SetSystemVariable INSUNITSDEFSOURCE = 0");
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("INSUNITSDEFSOURCE", 0);
            WriteTraceLog("SetSystemVariable INSUNITSDEFTARGET = 0");
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("INSUNITSDEFTARGET", 0);

            // The block name is the XML file's base name. The symbol DWG is assumed to sit beside
            // the XML with the same base name, unless a PATH element names it.
            string blockName = Path.GetFileNameWithoutExtension(xmlFile);
            // Example: xmlFile D:\Lib\Valve.xml gives blockName Valve and fileName
            // D:\Lib\Valve.dwg.
            string fileName = Path.GetDirectoryName(xmlFile) + "\\" + blockName + ".dwg";

			// These are the defaults used when an element is missing. zCoord is only written to
			// the trace log.
			string zCoord = "0.0";
			string refTag = "";
			string style = "";
			string sq = "";
			string desc1 = "";
			string desc2 = "";
			string catalog = "";
			string tag1 = "";
			string tag2 = "";

            WriteTraceLog(String.Format("Reading Symbol XML ({0})", xmlFile));
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(xmlFile);
            XmlNode FSLSymbols = xmlDoc.SelectSingleNode("FSLSymbols");
            // Only the first SYMBOL element is used, and both FSLSymbols and SYMBOL must exist.
            XmlNode symbol = FSLSymbols.SelectSingleNode("SYMBOL");
            XmlNode node = symbol.SelectSingleNode("PATH");
            if (node != null)
            {
                // PATH replaces the derived DWG path entirely and is used as written. The block
                // name still comes from the XML file name.
                fileName = node.InnerText;
            }

            if (!File.Exists(fileName))
            {
                WriteTraceLog(String.Format("File {0} does not exist", fileName));
                doc.Editor.WriteMessage(String.Format("\nFile {0} does not exist\n", fileName));
                // Skips the layer restore because no layer has been changed yet, so inserted is
                // still false when the method returns.
                goto restoreVariables;
            }

            // Each attribute value element is optional and keeps its empty default when absent.
            node = symbol.SelectSingleNode("REFTAG");
            if (node != null)
            {
                refTag = node.InnerText;
            }

            node = symbol.SelectSingleNode("STYLE");
            if (node != null)
            {
                style = node.InnerText;
            }

            node = symbol.SelectSingleNode("SQ");
            if (node != null)
            {
                sq = node.InnerText;
            }

            node = symbol.SelectSingleNode("DESC1");
            if (node != null)
            {
                desc1 = node.InnerText;
            }

            node = symbol.SelectSingleNode("DESC2");
            if (node != null)
            {
                desc2 = node.InnerText;
            }

            node = symbol.SelectSingleNode("CATLG");
            if (node != null)
            {
                catalog = node.InnerText;
            }

            node = symbol.SelectSingleNode("TAG1");
            if (node != null)
            {
                tag1 = node.InnerText;
            }

            node = symbol.SelectSingleNode("TAG2");
            if (node != null)
            {
                tag2 = node.InnerText;
            }

            node = symbol.SelectSingleNode("ZCOORD");
            if (node != null)
            {
                zCoord = node.InnerText;
            }

            WriteTraceLog(string.Format("REFTAG - {0}", refTag));
            WriteTraceLog(string.Format("STYLE - {0}", style));
            WriteTraceLog(string.Format("SQ - {0}", sq));
            WriteTraceLog(string.Format("DESC1 - {0}", desc1));
            WriteTraceLog(string.Format("DESC2 - {0}", desc2));
            WriteTraceLog(string.Format("CATLG - {0}", catalog));
            WriteTraceLog(string.Format("TAG1 - {0}", tag1));
            WriteTraceLog(string.Format("TAG2 - {0}", tag2));
            WriteTraceLog(string.Format("ZCOORD - {0}", zCoord));

            Database db = doc.Database;
            WriteTraceLog("Unlocking layers");
            List<string> unlockedlayers = new List<string>();
            // The lists record just the layers that were changed, so the restore steps at the end
            // touch only those.
            m_Utils.UnlockLockedLayers(ref unlockedlayers);

            WriteTraceLog("Thawing layers");
            List<string> thawedLayers = new List<string>();
            m_Utils.UnFreezeFrozenLayers(ref thawedLayers);

            ObjectId symbolTableRecId = new ObjectId();
            // If the block is already in the drawing, the next activity is insertion.  No need to import.
            bool symbolAlreadyInDB = false;

            // When the name already exists, that definition is reused as it stands, even if the
            // DWG on disk has changed since.
            if (!m_Utils.IsBlockAlreadyDefined(db, blockName, ref symbolTableRecId))
            {
                using (DocumentLock docLock = doc.LockDocument())
                {
                    WriteTraceLog("Start Transaction");
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // The arguments false, true mean no default drawing contents and no
                        // document. The side database therefore holds only what ReadDwgFile loads,
                        // and it is disposed when this block ends.
                        using (Database newBlock = new Database(false, true))
                        {
                            WriteTraceLog("Read Symbol File");
                            newBlock.ReadDwgFile(fileName, FileShare.Read, /*readonly*/true, "");

                            // Checks the symbol DWG itself for a block named like the file. Only
                            // when it has none is the whole drawing copied in as a new definition
                            // named blockName.
                            symbolAlreadyInDB = m_Utils.IsBlockAlreadyDefined(newBlock, blockName, ref symbolTableRecId);


                            if (!symbolAlreadyInDB)
                            {
                                WriteTraceLog("Insert Symbol");
                                // The true argument keeps the side database intact during the
                                // copy, and the returned id is the new definition in this drawing.
                                symbolTableRecId = db.Insert(blockName, newBlock, true);
                            }
                        }
                        WriteTraceLog("Commit Transaction");
                        tr.Commit();
                    }
                }
            }

            using (DocumentLock docLock = doc.LockDocument())
            {
                BlockInsertJig jig;
                BlockReference blk;

                WriteTraceLog("Start Transaction");
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    WriteTraceLog("Get Object");
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    // Reached when the definition is still absent, for example after the import
                    // above was skipped. The goto leaves this transaction uncommitted, so nothing
                    // is added.
                    if (!bt.Has(blockName))
                    {
                        doc.Editor.WriteMessage(String.Format("\nBlock {0} not found!", blockName));
                        goto restoreLayers;
                    }

                    WriteTraceLog("Get Work Space");
                    BlockTableRecord space = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    WriteTraceLog("Get Block Table record");
                    BlockTableRecord blockDef = tr.GetObject(bt[blockName], OpenMode.ForRead) as BlockTableRecord;

                    WriteTraceLog("New BlockReference");
                    // Created at the origin with one uniform scale factor; the jig then moves it
                    // to the user's point.
                    blk = new BlockReference(new Point3d(), blockDef.ObjectId);
                    blk.ScaleFactors = new Scale3d(scale);

                    WriteTraceLog("space.AppendEntity");
                    // The reference is appended and registered before its attributes, so it is
                    // database-resident when AppendAttribute is called on it.
                    space.AppendEntity(blk);
                    WriteTraceLog("Transaction.AddNewlyCreatedDBObject");
                    tr.AddNewlyCreatedDBObject(blk, true);

                    // For each attribute reference, the jig receives the reference's id, the
                    // definition's position and alignment point, and whether the alignment point
                    // applies.
                    Dictionary<ObjectId, AttInfo> attributes = new Dictionary<ObjectId, AttInfo>();

                    if (blockDef.HasAttributeDefinitions)
                    {
                        foreach (ObjectId id in blockDef)
                        {
                            DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                            AttributeDefinition ad = obj as AttributeDefinition;

                            // Constant attributes are skipped because their text lives in the
                            // definition. Every other attribute definition gets one reference.
                            if ((ad != null) && (!ad.Constant))
                            {
                                AttributeReference ar = new AttributeReference();
                                // Copy properties from ad to ar
                                ar.SetAttributeFromBlock(ad, blk.BlockTransform);

                                // Positions are carried from block space into the reference's
                                // scaled space. The alignment point is copied only for
                                // justifications other than BaseLeft, which are placed by it.
                                ar.Position = ad.Position.TransformBy(blk.BlockTransform);
                                if (ad.Justify != AttachmentPoint.BaseLeft)
                                {
                                    ar.AlignmentPoint = ad.AlignmentPoint.TransformBy(blk.BlockTransform);
                                }

                                // Check this is an mtext attribute
                                if (ar.IsMTextAttribute)
                                {
                                    ar.UpdateMTextAttribute();
                                }

                                // Starts with the definition's default text. The XML values
                                // replace it after the commit, through UpdateAttributes.
                                ar.TextString = ad.TextString;

                                // Add the attribute and tell transaction about it
                                ObjectId attId = blk.AttributeCollection.AppendAttribute(ar);
                                tr.AddNewlyCreatedDBObject(ar, true);
                                // Keep the definition's position and alignment for the jig
                                attributes.Add(attId, new AttInfo(ad.Position, ad.AlignmentPoint, ad.Justify != AttachmentPoint.BaseLeft));
                            }
                        }
                    }

                    // These are large drag thresholds for the jig's dragging. The previous values
                    // are restored with the other variables at the end.
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("dragp1", 2000);
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("dragp2", 2000);
                    WriteTraceLog("Jig Symbol");
                    jig = new BlockInsertJig(tr, blk, attributes);

                    // On cancel, the transaction is disposed without a commit, so the new
                    // reference is discarded.
                    if (jig.Run() != PromptStatus.OK)
                    {
                        goto restoreLayers;
                    }

                    WriteTraceLog("Commit Transaction");
                    // Committing here makes the placed reference permanent, so inserted is true
                    // even if the later rotation is cancelled.
                    tr.Commit();
                    inserted = true;

                    // Update attributes to proper values
                    WriteTraceLog("Update Attributes");
                    // The keys are attribute tags, and the values are the XML elements read
                    // earlier, empty where an element was missing.
                    Dictionary<string, string> attMap = new Dictionary<string, string>
                        {
                            { "REFTAG", refTag },
                            { "STYLE", style },
                            { "SQ", sq },
                            { "DESC1", desc1 },
                            { "DESC2", desc2 },
                            { "CATLG", catalog},
                            { "TAG1", tag1 },
                            { "TAG2", tag2 }
                        };

                    // Runs after the commit but still inside the using block of that transaction.
                    m_Utils.UpdateAttributes(attMap);
                    WriteTraceLog("Attributes Updated");
                }

                // Post Jig rotation
                WriteTraceLog("Start Transaction");
                // A new transaction reopens the reference by its id, since objects from the
                // committed transaction are closed.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        DBObject obj = tr.GetObject(blk.ObjectId, OpenMode.ForRead);
                        Autodesk.AutoCAD.DatabaseServices.Entity ent = obj as Autodesk.AutoCAD.DatabaseServices.Entity;

                        WriteTraceLog("InsertionPoint");
                        // The rotation pivots on the point the user chose in the first jig.
                        Point3d basePoint = jig.InsertionPoint;

                        WriteTraceLog("baseAngle = 0.0");
                        double baseAngle = 0.0;

                        if (ent != null)
                        {
                            Matrix3d ucs = doc.Editor.CurrentUserCoordinateSystem;
                            WriteTraceLog("Create BlockRotateJig");
                            BlockRotateJig rotJig = new BlockRotateJig(ent, basePoint, baseAngle, ucs);

                            PromptResult pr = doc.Editor.Drag(rotJig);
                            if (pr.Status == PromptStatus.OK)
                            {
                                double angle = rotJig.GetRotation();
                                rotJig.GetEntity().Dispose();

                                WriteTraceLog("Get Rotation");
                                // With baseAngle at 0, the matrix turns the entity by the jig
                                // angle itself about the UCS Z axis through the insertion point;
                                // an angle of π/2 gives a quarter turn.
                                Matrix3d mat = Matrix3d.Rotation(angle - baseAngle, ucs.CoordinateSystem3d.Zaxis, basePoint);
                                WriteTraceLog("ent.UpgradeOpen");
                                // The entity was opened for read, so it is upgraded before
                                // TransformBy changes it.
                                ent.UpgradeOpen();
                                WriteTraceLog("ent.TransformBy");
                                ent.TransformBy(mat);
                            }
                        }
                        WriteTraceLog("Commit Transaction");
                        // Committed even when the rotation drag is cancelled; the reference then
                        // keeps its placement without rotation.
                        tr.Commit();
                    }
                    finally
                    {
                        tr.Dispose();
                    }
                }
            }

        // Reached after the rotation step, after a cancelled placement, and when the block is
        // missing from the table.
        restoreLayers:
            // Reset the states of the locked and frozen layers
            WriteTraceLog("Locking layers");
            this.m_Utils.ReLockLayers(ref unlockedlayers);
            WriteTraceLog("Freezing layers");
            this.m_Utils.ReFreezeLayers(ref thawedLayers);

        // Reached on every path that gets to the return, including the early exit for a missing
        // DWG file.
        restoreVariables:
            // Restore AutoCAD variable settings

            WriteTraceLog(string.Format("SetSystemVariable ATTREQ = {0}", attreqVariable));
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("ATTREQ", attreqVariable);
            WriteTraceLog(string.Format("SetSystemVariable INSUNITS = {0}", insUnitsVariable));
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("INSUNITS", insUnitsVariable);
            WriteTraceLog(string.Format("SetSystemVariable INSUNITSDEFSOURCE = {0}", insUnitsDefSource));
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("INSUNITSDEFSOURCE", insUnitsDefSource);
            WriteTraceLog(string.Format("SetSystemVariable INSUNITSDEFTARGET = {0}", insUnitsDefTarget));
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("INSUNITSDEFTARGET", insUnitsDefTarget);
            // Restores the drag thresholds set before the jig. On paths that never reached the
            // jig, the variables simply get their own values back.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("dragp1", dragp1);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("dragp2", dragp2);
            WriteTraceLog("Exiting InsertNewSymbol");
            return inserted;
        }
    }
}
