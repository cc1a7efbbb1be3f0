/*
 * Lets the user drag a block reference to an insertion point. AutoCAD's drag loop calls Sampler
 * for each cursor position and Update to redraw, and Run starts the loop and returns how it ended.
 * Update repositions every attribute reference from its stored definition point. The caller must
 * therefore supply an AttInfo for each attribute id and keep the transaction open while the jig
 * runs.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace PELNEREN
{
    /// <summary>
    /// Drags a new block reference to a picked point, moving its attributes with it from their
    /// definitions' positions.
    /// </summary>
    class BlockInsertJig : EntityJig
    {
        private Transaction m_Tr;
        /// <summary>
        /// Keyed by attribute reference id; Update looks up every attribute, so a missing id throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<ObjectId, AttInfo> m_AttInfo;
        private Point3d m_Pos;

        public BlockInsertJig(Transaction tr, BlockReference br, Dictionary<ObjectId, AttInfo> attInfo) : base(br)
        {
            m_Tr = tr;
            m_AttInfo = attInfo;
            m_Pos = br.Position;
        }

        public Point3d InsertionPoint
        {
            get { return m_Pos; }
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            PromptPointResult res = prompts.AcquirePoint(new JigPromptPointOptions("\nSpecify insertion point: "));
            if (res.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }
            m_Pos = res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            BlockReference br = (BlockReference)Entity;
            br.Position = m_Pos;
            foreach (ObjectId id in br.AttributeCollection)
            {
                AttributeReference ar = (AttributeReference)m_Tr.GetObject(id, OpenMode.ForWrite);
                AttInfo ai = m_AttInfo[id];
                // The stored point is in block coordinates, and the block transform maps it to the
                // reference's current place. For example, a point at (1,0), with the block
                // unrotated, unscaled and at (10,5), lands at (11,5).
                ar.Position = ai.Position.TransformBy(br.BlockTransform);
                if (ai.IsAligned)
                {
                    ar.AlignmentPoint = ai.Alignment.TransformBy(br.BlockTransform);
                }
            }
            return true;
        }

        public PromptStatus Run()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            return doc.Editor.Drag(this).Status;
        }
    }
}
