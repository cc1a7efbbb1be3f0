// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices: a drawing held in memory (layers, block
// definitions with attribute definitions, block references with their attributes), read from the
// stand-in's plain XML .dwg files:
//   <drawing><layer name locked frozen/><block name><attdef tag text x y z justify constant/></block>
//   <insert handle block layer x y z rotation scale><attrib tag text/></insert></drawing>
// (rotation in degrees; a file's top-level attdefs are its model space, which makes a symbol's block).
// Open modes and locks are not modelled; an uncommitted transaction drops the objects it added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public enum AttachmentPoint { BaseLeft, BaseCenter, BaseRight, MiddleCenter }

    public struct Handle
    {
        public Handle(long value) : this()
        {
            Value = value;
        }

        public long Value { get; private set; }

        public override string ToString()
        {
            return Value.ToString("X");
        }
    }

    public struct ObjectId
    {
        internal DBObject obj;

        internal ObjectId(DBObject o)
        {
            obj = o;
        }

        /// <summary>
        /// The open mode and both flags are ignored here, so an entity on a locked layer still
        /// opens for write, where AutoCAD throws eOnLockedLayer unless forceOpenOnLockedLayer is
        /// true.
        /// </summary>
        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            return obj;
        }
    }

    public abstract class DBObject : IDisposable
    {
        internal Database db;
        internal long handle;
        internal DBObject owner;

        public ObjectId ObjectId
        {
            get { return db == null ? new ObjectId() : new ObjectId(this); }
        }

        public Handle Handle
        {
            get { return new Handle(handle); }
        }

        public void UpgradeOpen() { }

        public void DowngradeOpen() { }

        /// <summary>Takes the object (and a block reference's attributes) out of the drawing.</summary>
        public void Erase()
        {
            // The object is taken out of its owner and out of the handle map here, so a later
            // GetObjectId on its handle throws; AutoCAD keeps an erased object in the database,
            // flagged as erased, and can still open it with openErased.
            BlockTableRecord record = owner as BlockTableRecord;
            BlockReference reference = owner as BlockReference;
            if (record != null)
                record.entities.Remove(this as Entity);
            if (reference != null)
                reference.AttributeCollection.items.Remove(this as AttributeReference);
            BlockReference self = this as BlockReference;
            if (self != null)
                foreach (AttributeReference a in self.AttributeCollection.items.ToList())
                    a.Erase();
            if (db != null)
                db.objects.Remove(handle);
        }

        /// <summary>A copy outside the drawing.</summary>
        public virtual object Clone()
        {
            DBObject copy = (DBObject)MemberwiseClone();
            copy.db = null;
            copy.handle = 0;
            copy.owner = null;
            return copy;
        }

        public void Dispose() { }
    }

    public abstract class Entity : DBObject
    {
        string m_layer = "0";
        internal LayerTableRecord layer;

        /// <summary>In a drawing, the name of its layer record (which follows a rename).</summary>
        public string Layer
        {
            get { return layer != null ? layer.Name : m_layer; }
            // A layer name the drawing does not have yet creates that layer here, where AutoCAD
            // throws eKeyNotFound.
            set
            {
                m_layer = value;
                layer = db == null ? null : db.Layer(value);
            }
        }

        public abstract void TransformBy(Matrix3d transform);
    }

    public abstract class DBText : Entity
    {
        string m_text = "";

        public Point3d Position { get; set; }
        public Point3d AlignmentPoint { get; set; }
        public AttachmentPoint Justify { get; set; }

        public string TextString
        {
            get { return m_text; }
            set { m_text = value; }
        }

        /// <summary>
        /// Only the two points move here; AutoCAD also changes the text's rotation, height and
        /// normal by the transform.
        /// </summary>
        public override void TransformBy(Matrix3d transform)
        {
            Position = Position.TransformBy(transform);
            AlignmentPoint = AlignmentPoint.TransformBy(transform);
        }
    }

    public class AttributeDefinition : DBText
    {
        public string Tag { get; set; }
        public bool Constant { get; set; }
    }

    public class AttributeReference : DBText
    {
        public string Tag { get; set; }

        /// <summary>The stand-in's attributes are single-line text.</summary>
        public bool IsMTextAttribute
        {
            get { return false; }
        }

        public void UpdateMTextAttribute() { }

        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            // Only the tag, text, justification and the two points are taken from the definition
            // here; AutoCAD also copies height, rotation, layer and the other text properties.
            Tag = definition.Tag;
            TextString = definition.TextString;
            Justify = definition.Justify;
            Position = definition.Position.TransformBy(blockTransform);
            AlignmentPoint = definition.AlignmentPoint.TransformBy(blockTransform);
        }
    }

    public class BlockReference : Entity
    {
        internal BlockTableRecord block;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            block = (BlockTableRecord)blockTableRecord.obj;
            ScaleFactors = new Scale3d(1);
            AttributeCollection = new AttributeCollection(this);
        }

        public Point3d Position { get; set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; }
        public AttributeCollection AttributeCollection { get; private set; }

        public string Name
        {
            get { return block.Name; }
        }

        public Matrix3d BlockTransform
        {
            get
            {
                return Matrix3d.Translate(Position.X, Position.Y, Position.Z)
                    * Matrix3d.Rotation(Rotation, new Vector3d(0, 0, 1), new Point3d())
                    * Matrix3d.Scaling(ScaleFactors);
            }
        }

        /// <summary>Moves and turns the reference (about Z) with its attributes.</summary>
        public override void TransformBy(Matrix3d transform)
        {
            // Scale factors are never changed here, and only the turn about Z is kept, so a
            // scaling or mirroring transform is lost; AutoCAD applies the whole transform to the
            // reference.
            Position = Position.TransformBy(transform);
            double r = (Rotation + Math.Atan2(transform.m[1, 0], transform.m[0, 0])) % (2 * Math.PI);
            Rotation = r < 0 ? r + 2 * Math.PI : r;
            foreach (AttributeReference a in AttributeCollection.items)
                a.TransformBy(transform);
        }

        public override object Clone()
        {
            BlockReference copy = (BlockReference)base.Clone();
            copy.AttributeCollection = new AttributeCollection(copy);
            return copy;
        }
    }

    public class AttributeCollection : IEnumerable
    {
        internal readonly List<AttributeReference> items = new List<AttributeReference>();
        readonly BlockReference m_owner;

        internal AttributeCollection(BlockReference owner)
        {
            m_owner = owner;
        }

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            m_owner.db.Add(attribute);
            attribute.owner = m_owner;
            items.Add(attribute);
            return attribute.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            return items.Select(a => a.ObjectId).ToList().GetEnumerator();
        }
    }

    public class BlockTableRecord : DBObject, IEnumerable
    {
        internal readonly List<Entity> entities = new List<Entity>();

        public string Name { get; set; }

        public bool HasAttributeDefinitions
        {
            get { return entities.Any(e => e is AttributeDefinition); }
        }

        public ObjectId AppendEntity(Entity entity)
        {
            db.Add(entity);
            entity.Layer = entity.Layer;
            entity.owner = this;
            entities.Add(entity);
            return entity.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            return entities.Select(e => e.ObjectId).ToList().GetEnumerator();
        }
    }

    public class BlockTable : DBObject, IEnumerable
    {
        internal readonly List<BlockTableRecord> records = new List<BlockTableRecord>();

        internal BlockTableRecord Find(string name)
        {
            return records.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool Has(string key)
        {
            return Find(key) != null;
        }

        public ObjectId this[string key]
        {
            get
            {
                if (Find(key) == null)
                    throw new Autodesk.AutoCAD.Runtime.Exception("eKeyNotFound");
                return Find(key).ObjectId;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return records.Select(r => r.ObjectId).ToList().GetEnumerator();
        }
    }

    public class LayerTableRecord : DBObject
    {
        string m_name;

        /// <summary>In a drawing, a name that another layer has is refused, as AutoCAD refuses it.</summary>
        public string Name
        {
            get { return m_name; }
            set
            {
                if (db != null && db.layers.records.Any(l => l != this && string.Equals(l.Name, value, StringComparison.OrdinalIgnoreCase)))
                    throw new Autodesk.AutoCAD.Runtime.Exception("eDuplicateRecordName");
                m_name = value;
            }
        }
        public bool IsLocked { get; set; }
        public bool IsFrozen { get; set; }
    }

    public class LayerTable : DBObject, IEnumerable
    {
        internal readonly List<LayerTableRecord> records = new List<LayerTableRecord>();

        public IEnumerator GetEnumerator()
        {
            return records.Select(r => r.ObjectId).ToList().GetEnumerator();
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public class Transaction : IDisposable
    {
        readonly List<DBObject> m_added = new List<DBObject>();
        bool m_done;

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.obj;
        }

        /// <summary>
        /// As in ObjectId.GetObject, the mode and flags are ignored, so a write open on a locked
        /// layer succeeds, where AutoCAD throws eOnLockedLayer unless forceOpenOnLockedLayer is
        /// true.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            return id.obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add)
                m_added.Add(obj);
        }

        public void Commit()
        {
            m_done = true;
        }

        /// <summary>Without a commit, the objects added through this transaction are dropped.</summary>
        public void Dispose()
        {
            // Only the objects that were added are erased; edits made to objects already in the
            // drawing are kept, whereas an aborted AutoCAD transaction undoes every change made
            // under it.
            if (!m_done)
                foreach (DBObject o in m_added)
                    o.Erase();
            m_done = true;
        }
    }

    public class Database : IDisposable
    {
        internal readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        internal readonly BlockTable blocks = new BlockTable();
        internal readonly LayerTable layers = new LayerTable();
        internal readonly BlockTableRecord model = new BlockTableRecord { Name = "*Model_Space" };
        long m_nextHandle = 1;

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            // Both arguments are ignored, so model space and layer 0 are always built; in AutoCAD,
            // passing false for buildDefaultDrawing gives an empty database meant to be filled by
            // ReadDwgFile.
            Add(blocks);
            Add(layers);
            Add(model);
            blocks.records.Add(model);
            Layer("0");
        }

        internal void Add(DBObject o)
        {
            if (o.handle == 0 || objects.ContainsKey(o.handle))
                o.handle = m_nextHandle;
            m_nextHandle = Math.Max(m_nextHandle, o.handle + 1);
            o.db = this;
            objects[o.handle] = o;
        }

        internal LayerTableRecord Layer(string name)
        {
            LayerTableRecord layer = layers.records.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
            if (layer == null)
            {
                layer = new LayerTableRecord { Name = name };
                Add(layer);
                layers.records.Add(layer);
            }
            return layer;
        }

        public ObjectId BlockTableId
        {
            get { return blocks.ObjectId; }
        }

        public ObjectId LayerTableId
        {
            get { return layers.ObjectId; }
        }

        public ObjectId CurrentSpaceId
        {
            // This is always model space here, where AutoCAD returns whichever space is current.
            get { return model.ObjectId; }
        }

        public TransactionManager TransactionManager
        {
            get { return new TransactionManager(); }
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            DBObject o;
            if (!objects.TryGetValue(objHandle.Value, out o))
                throw new Autodesk.AutoCAD.Runtime.Exception("eUnknownHandle");
            return o.ObjectId;
        }

        /// <summary>Defines block blockName from the model space of dataBase.</summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            // A new record is added even when a block of that name already exists, and name
            // lookups then find the older one; AutoCAD's Insert redefines the existing block
            // instead.
            BlockTableRecord block = new BlockTableRecord { Name = blockName };
            Add(block);
            blocks.records.Add(block);
            foreach (Entity e in dataBase.model.entities)
                block.AppendEntity((Entity)e.Clone());
            return block.ObjectId;
        }

        public void ReadDwgFile(string fileName, FileShare mode, bool allowCPConversion, string password)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(fileName);
            // The drawing's own handles come first; new objects are numbered after them.
            foreach (XmlElement e in doc.GetElementsByTagName("insert"))
                m_nextHandle = Math.Max(m_nextHandle, Convert.ToInt64(e.GetAttribute("handle"), 16) + 1);
            foreach (XmlElement e in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                if (e.Name == "layer")
                {
                    LayerTableRecord layer = Layer(e.GetAttribute("name"));
                    layer.IsLocked = e.GetAttribute("locked") == "true";
                    layer.IsFrozen = e.GetAttribute("frozen") == "true";
                }
                else if (e.Name == "block")
                {
                    BlockTableRecord block = new BlockTableRecord { Name = e.GetAttribute("name") };
                    Add(block);
                    blocks.records.Add(block);
                    foreach (XmlElement a in e.GetElementsByTagName("attdef"))
                        block.AppendEntity(ReadAttDef(a));
                }
                else if (e.Name == "attdef")
                    model.AppendEntity(ReadAttDef(e));
                else if (e.Name == "insert")
                {
                    BlockTableRecord block = blocks.Find(e.GetAttribute("block"));
                    BlockReference br = new BlockReference(Point(e), block.ObjectId);
                    br.handle = Convert.ToInt64(e.GetAttribute("handle"), 16);
                    br.Layer = e.GetAttribute("layer") == "" ? "0" : e.GetAttribute("layer");
                    br.Rotation = Number(e, "rotation", 0) * Math.PI / 180;
                    br.ScaleFactors = new Scale3d(Number(e, "scale", 1));
                    model.AppendEntity(br);
                    foreach (XmlElement a in e.GetElementsByTagName("attrib"))
                    {
                        AttributeReference ar = new AttributeReference();
                        AttributeDefinition ad = block.entities.OfType<AttributeDefinition>().FirstOrDefault(d => d.Tag == a.GetAttribute("tag"));
                        if (ad != null)
                            ar.SetAttributeFromBlock(ad, br.BlockTransform);
                        ar.Tag = a.GetAttribute("tag");
                        ar.TextString = a.GetAttribute("text");
                        br.AttributeCollection.AppendAttribute(ar);
                    }
                }
            }
        }

        static AttributeDefinition ReadAttDef(XmlElement e)
        {
            string justify = e.GetAttribute("justify");
            return new AttributeDefinition
            {
                Tag = e.GetAttribute("tag"),
                TextString = e.GetAttribute("text"),
                Position = Point(e),
                AlignmentPoint = Point(e),
                Justify = justify == "" || justify == "Left" ? AttachmentPoint.BaseLeft : (AttachmentPoint)Enum.Parse(typeof(AttachmentPoint), justify, true),
                Constant = e.GetAttribute("constant") == "true"
            };
        }

        static Point3d Point(XmlElement e)
        {
            return new Point3d(Number(e, "x", 0), Number(e, "y", 0), Number(e, "z", 0));
        }

        static double Number(XmlElement e, string name, double missing)
        {
            return e.HasAttribute(name) ? double.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture) : missing;
        }

        public void Dispose() { }
    }
}
