/*
 * Bundles two AutoCAD points and a flag into one mutable holder; each value is set by the
 * constructor and can be read or replaced freely afterwards.
 */
using Autodesk.AutoCAD.Geometry;

namespace PELNEREN
{
    class AttInfo
    {
        private Point3d _pos;
        private Point3d _aln;
        private bool _aligned;

        /// <summary>
        /// Point3d is a struct, so each point is stored as a copy of the caller's value.
        /// </summary>
        public AttInfo(Point3d pos, Point3d aln, bool aligned)
        {
            _pos = pos;
            _aln = aln;
            _aligned = aligned;
        }

        public Point3d Position
        {
            get { return _pos; }
            set { _pos = value; }
        }

        public Point3d Alignment
        {
            get { return _aln; }
            set { _aln = value; }
        }

        public bool IsAligned
        {
            get { return _aligned; }
            set { _aligned = value; }
        }
    }
}
