/*
 * Converts selected 3D symbol block references in the active drawing to their 2D counterparts.
 * DoThreeDToTwoD has RALMEFENUtils write the selection to an XML file and then handles each Symbol
 * element in turn. For each one, ConvertSymbolsTo2D finds the block by its hex handle. If the
 * block name's second part is 3D, it asks RALMEFENUtils for the replacement, converts from a
 * drawing under the inherited WorkingDir, erases the original and calls UpdateAttributes.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System.Xml;
using System.Collections.Generic;
using MgdAcApplication = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Geometry;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Interop;

using ELRIBEX;

namespace WELRADEX
{
	class ThreeDToTwoD : Base
	{
		ELRIBEXConfig m_Config;
		RALMEFENUtils m_Utils = new RALMEFENUtils();

		public ThreeDToTwoD()
		{
		}

		public void DoThreeDToTwoD(ELRIBEXConfig config)
		{
			m_Config = config;
			string selPath = m_Utils.SelectEntities("Select FSL symbols to Convert...", "3d22d.xml");

			// An empty path means the selection produced no usable symbols.
			if (!selPath.Equals(""))
			{
				Document acDoc = MgdAcApplication.DocumentManager.MdiActiveDocument;
				XmlDocument doc = new XmlDocument();
				doc.Load(selPath);
				XmlNode root = doc.SelectSingleNode("FSLSymbols");
				foreach (XmlNode node in root.SelectNodes("Symbol"))
				{
					ConvertSymbolsTo2D(node);
				}
			}
			else
			{
				Document acDoc = MgdAcApplication.DocumentManager.MdiActiveDocument;
				acDoc.Editor.WriteMessage("\nNo valid FSL symbols selected.\n");
			}
		}

		private void ConvertSymbolsTo2D(XmlNode node)
		{
			string handle = "";

			XmlAttribute attrib = node.Attributes["n"];
			string name = attrib.Value;
			XmlNode curNode = node.SelectSingleNode("ID");
			handle = curNode.InnerText;
			curNode = node.SelectSingleNode("REFTAG");
			string refTag = curNode.InnerText;
			curNode = node.SelectSingleNode("STYLE");
			string style = curNode.InnerText;
			curNode = node.SelectSingleNode("SQ");
			string sq = curNode.InnerText;
			curNode = node.SelectSingleNode("DESC1");
			string desc1 = curNode.InnerText;
			curNode = node.SelectSingleNode("DESC2");
			string desc2 = curNode.InnerText;
			curNode = node.SelectSingleNode("CATLG");
			string catlg = curNode.InnerText;
			curNode = node.SelectSingleNode("TAG1");
			string tag1 = curNode.InnerText;
			curNode = node.SelectSingleNode("TAG2");
			string tag2 = curNode.InnerText;

			Document acDoc = MgdAcApplication.DocumentManager.MdiActiveDocument;
			Database acCurDb = acDoc.Database;

			using (DocumentLock docLock = acDoc.LockDocument())
			using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
			{
				// ID holds the entity handle in hexadecimal; for example, 2A3 becomes handle 675.
				ObjectId objectId = acCurDb.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0);
				BlockReference acCurEntity = acTrans.GetObject(objectId, OpenMode.ForWrite) as BlockReference;
				string blkName = acCurEntity.Name;
				// The name is split on underscores: VALVE_3D gives the suffix _3D and the symbol
				// name VALVE, and a name with more parts, such as A_3D_X, still matches on its
				// second part alone.
				string blockSuffix = "_" + blkName.Split('_')[1];
				if (blockSuffix.ToLower().Equals("_3d"))
				{
					string workingDir = "";
					string dimension = "2D";
					string symbolName = blkName.Split('_')[0];

					Dictionary<string, string> attribData = m_Utils.GetAttributeData(acCurEntity);

					if (attribData.ContainsKey("REFTAG"))
					{
						// GetNewSymbol may rewrite dimension and workingDir through ref, and the file
						// name below uses the updated dimension.
						if (m_Utils.GetNewSymbol(ref dimension, ref workingDir, attribData,
																	symbolName, m_Config))
						{
							// The reference is held read-only while ConvertSymbol runs and is
							// reopened for write only after a successful conversion, when it is
							// erased.
							acCurEntity.DowngradeOpen();

							// The path uses the inherited WorkingDir and the dimension returned by
							// GetNewSymbol, for example WorkingDir\VALVE_2D.dwg.
							if (m_Utils.ConvertSymbol(WorkingDir + "\\" + symbolName + "_" + dimension + ".dwg", attribData))
							{
								acCurEntity.UpgradeOpen();
								acCurEntity.Erase();
								m_Utils.UpdateAttributes(attribData);
							}
						}
					}
				}
				// Each symbol gets its own document lock and transaction, committed even when the
				// block was not a 3D symbol.
				acTrans.Commit();
			}
		}
	}
}
