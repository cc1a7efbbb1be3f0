using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace PELNEREN
{
    /// <summary>
    /// Turns a copy of an entity about the UCS Z axis through the base point to the angle given;
    /// the caller applies the angle to the entity itself.
    /// </summary>
    class BlockRotateJig : EntityJig
    {
        private Point3d m_BasePoint;
        private Matrix3d m_Ucs;
        private double m_Angle;
        private double m_Shown;

        public BlockRotateJig(Entity ent, Point3d basePoint, double baseAngle, Matrix3d ucs) : base((Entity)ent.Clone())
        {
            m_BasePoint = basePoint;
            m_Ucs = ucs;
            m_Angle = baseAngle;
            m_Shown = baseAngle;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            PromptDoubleResult res = prompts.AcquireAngle(new JigPromptAngleOptions("\nSpecify rotation angle: "));
            if (res.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }
            m_Angle = res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            Entity.TransformBy(Matrix3d.Rotation(m_Angle - m_Shown, m_Ucs.CoordinateSystem3d.Zaxis, m_BasePoint));
            m_Shown = m_Angle;
            return true;
        }

        /// <summary>The angle given, in radians.</summary>
        public double GetRotation()
        {
            return m_Angle;
        }

        public Entity GetEntity()
        {
            return Entity;
        }
    }
}
