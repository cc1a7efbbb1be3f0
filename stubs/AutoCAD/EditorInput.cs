// Stand-in for AutoCAD's Autodesk.AutoCAD.EditorInput: the command line's prompts, answered from
// the host's input (StandIn.Acad.Ask): a selection is handles (hex, separated by spaces or commas)
// or ALL (every block reference not on a frozen layer); a jig takes a point "x,y,z" or an angle in
// degrees; an empty answer cancels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using StandIn;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK = 5100, Cancel = -5002, Error = -5001 }

    public enum SamplerStatus { OK, NoChange, Cancel }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status)
        {
            Status = status;
        }

        public PromptStatus Status { get; private set; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status)
        {
            Value = value;
        }

        public Point3d Value { get; private set; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value) : base(status)
        {
            Value = value;
        }

        public double Value { get; private set; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id)
        {
            ObjectId = id;
        }

        public ObjectId ObjectId { get; private set; }
    }

    public class SelectionSet : IEnumerable
    {
        internal readonly List<SelectedObject> items = new List<SelectedObject>();

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status)
        {
            Value = value;
        }

        public SelectionSet Value { get; private set; }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public bool AllowDuplicates { get; set; }
    }

    public class JigPromptPointOptions
    {
        public JigPromptPointOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    public class JigPromptAngleOptions
    {
        public JigPromptAngleOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    public class JigPrompts
    {
        internal PromptStatus status = PromptStatus.Cancel;

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            double[] xyz = Acad.Numbers(Acad.Ask(options.Message));
            status = xyz == null ? PromptStatus.Cancel : PromptStatus.OK;
            return xyz == null ? new PromptPointResult(status, new Point3d()) : new PromptPointResult(status, new Point3d(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0));
        }

        /// <summary>The angle is typed in degrees and comes back in radians.</summary>
        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options)
        {
            double[] a = Acad.Numbers(Acad.Ask(options.Message));
            status = a == null ? PromptStatus.Cancel : PromptStatus.OK;
            return new PromptDoubleResult(status, a == null ? 0 : a[0] * Math.PI / 180);
        }
    }

    public abstract class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);
        protected internal abstract bool Update();
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity)
        {
            Entity = entity;
        }

        protected Entity Entity { get; private set; }
    }

    public class Editor
    {
        internal Editor() { }

        public Matrix3d CurrentUserCoordinateSystem
        {
            // This is always the identity here, so converting between UCS and world coordinates
            // changes nothing; AutoCAD returns the user coordinate system that is current in the
            // editor.
            get { return Matrix3d.Identity; }
        }

        public void WriteMessage(string message)
        {
            Acad.Out.Write(message);
        }

        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            string answer = Acad.Ask("\n" + options.MessageForAdding + " (handles or ALL): ");
            if (answer == "")
                return new PromptSelectionResult(PromptStatus.Cancel, null);
            Database db = Acad.Document.Database;
            IEnumerable<Entity> picked = answer.Equals("ALL", StringComparison.OrdinalIgnoreCase)
                ? db.model.entities.Where(e => e is BlockReference && !e.layer.IsFrozen)
                : answer.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(h => db.model.entities.FirstOrDefault(e => e.Handle.ToString() == h.ToUpperInvariant()))
                    .Where(e => e != null);
            return Result(picked.Distinct());
        }

        public PromptSelectionResult SelectLast()
        {
            return Result(Acad.Document.Database.model.entities.Skip(Acad.Document.Database.model.entities.Count - 1));
        }

        static PromptSelectionResult Result(IEnumerable<Entity> entities)
        {
            SelectionSet set = new SelectionSet();
            set.items.AddRange(entities.Select(e => new SelectedObject(e.ObjectId)));
            return new PromptSelectionResult(set.items.Count > 0 ? PromptStatus.OK : PromptStatus.Error, set);
        }

        /// <summary>One answer is one sample; the jig then updates its entity.</summary>
        public PromptResult Drag(Jig jig)
        {
            JigPrompts prompts = new JigPrompts();
            SamplerStatus sampled = jig.Sampler(prompts);
            if (prompts.status != PromptStatus.OK || sampled == SamplerStatus.Cancel)
                return new PromptResult(PromptStatus.Cancel);
            jig.Update();
            return new PromptResult(PromptStatus.OK);
        }
    }
}
