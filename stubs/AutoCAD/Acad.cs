// Stand-in for AutoCAD: the session the host program drives (the open drawing, the system
// variables, the command table, the command line's input and output) and AutoCAD's own commands
// that the plug-ins run: _insert, _cuiload/_cuiunload, _menuload/_menuunload, Ribbon, and LIST
// (each block reference: handle, name, layer, position, rotation, scale, attributes) and LAYERS.
// Also CaddZone's CommandLine.Command, which runs a command with the answers to its prompts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Windows;

namespace StandIn
{
    public static class Acad
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static Queue<string> s_pending = new Queue<string>();

        public static TextReader In = TextReader.Null;
        public static TextWriter Out = Console.Out;
        public static Document Document;
        public static Dictionary<string, object> Variables;
        public static readonly Dictionary<string, Action> Commands = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);

        static readonly Dictionary<string, Action> BuiltIn = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
        {
            { "INSERT", Insert },
            { "CUILOAD", CuiLoad },
            { "CUIUNLOAD", CuiUnload },
            { "MENULOAD", CuiLoad },
            { "MENUUNLOAD", CuiUnload },
            { "RIBBON", ShowRibbon },
            { "LIST", List },
            { "LAYERS", Layers }
        };

        static Acad()
        {
            Open(null);
        }

        /// <summary>A new session on the drawing (null: an empty one); the main CUI is
        /// acad.cuix in the user's application data folder.</summary>
        public static void Open(string drawing)
        {
            Database db = new Database(true, false);
            if (drawing != null)
                db.ReadDwgFile(drawing, FileShare.Read, true, "");
            Document = new Document(db);
            ComponentManager.Ribbon = null;
            Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "ACADVER", "18.1s (LMS Tech)" }, { "ATTREQ", 1 }, { "INSUNITS", 1 }, { "INSUNITSDEFSOURCE", 1 },
                { "INSUNITSDEFTARGET", 1 }, { "OSMODE", 4133 }, { "ELEVATION", 0.0 }, { "OSNAPZ", 0 }, { "3DOSMODE", 11 },
                { "FILEDIA", 1 }, { "DRAGP1", 10 }, { "DRAGP2", 25 }, { "WSCURRENT", "2D Drafting & Annotation" },
                { "MENUNAME", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "acad") }
            };
        }

        /// <summary>Runs a command; the further arguments answer its prompts before the input does.</summary>
        public static void Command(params object[] args)
        {
            Queue<string> saved = s_pending;
            s_pending = new Queue<string>(args.Skip(1).Select(a => Convert.ToString(a, Inv)));
            try
            {
                string name = Convert.ToString(args[0], Inv).Trim().TrimStart('_', '.');
                Action command;
                if (BuiltIn.TryGetValue(name, out command) || Commands.TryGetValue(name, out command))
                    command();
                else if (name != "")
                    Out.WriteLine("Unknown command \"" + name.ToUpperInvariant() + "\".");
            }
            finally
            {
                s_pending = saved;
            }
        }

        /// <summary>The answer to a prompt: the next command argument, else the next input line
        /// (end of input: empty, which cancels).</summary>
        internal static string Ask(string prompt)
        {
            Out.Write(prompt);
            bool given = s_pending.Count > 0;
            string answer = given ? s_pending.Dequeue() : (In.ReadLine() ?? "");
            if (given || Echo)
                Out.WriteLine(answer);
            return answer.Trim();
        }

        /// <summary>Whether answers are echoed: unless a terminal shows what is typed.</summary>
        public static bool Echo
        {
            get { return In != Console.In || Console.IsInputRedirected; }
        }

        /// <summary>Comma-separated numbers, or null for an empty or unreadable answer.</summary>
        internal static double[] Numbers(string answer)
        {
            if (answer == "")
                return null;
            try
            {
                return answer.Split(',').Select(s => double.Parse(s.Trim(), NumberStyles.Float, Inv)).ToArray();
            }
            catch (FormatException)
            {
                Out.WriteLine("Invalid input.");
                return null;
            }
        }

        static Database Db
        {
            get { return Document.Database; }
        }

        static void Insert()
        {
            string file = Ask("\nEnter block name or file: ").Trim('"');
            if (file == "")
                return;
            string name = GroupName(file);
            BlockTableRecord block = Db.blocks.Find(name);
            if (block == null)
            {
                // Only an existing path is accepted here, whereas AutoCAD's INSERT also searches
                // its support file path for the named drawing.
                if (!File.Exists(file))
                {
                    Out.WriteLine("\"" + file + "\": Can't find file.");
                    return;
                }
                Database source = new Database(false, true);
                source.ReadDwgFile(file, FileShare.Read, true, "");
                block = (BlockTableRecord)Db.Insert(name, source, true).obj;
            }
            double[] p = Numbers(Ask("\nSpecify insertion point: "));
            // An empty answer to a scale or rotation prompt cancels here and leaves no block
            // reference. AutoCAD's INSERT would take the default value instead.
            double[] x = p == null ? null : Numbers(Ask("\nEnter X scale factor: "));
            double[] y = x == null ? null : Numbers(Ask("\nEnter Y scale factor: "));
            double[] r = y == null ? null : Numbers(Ask("\nSpecify rotation angle: "));
            if (r == null)
                return;
            BlockReference br = new BlockReference(new Point3d(p[0], p[1], p.Length > 2 ? p[2] : 0), block.ObjectId)
            {
                ScaleFactors = new Scale3d(x[0], y[0], x[0]),
                Rotation = r[0] * Math.PI / 180
            };
            Db.model.AppendEntity(br);
            // Attributes take their definitions' default values without prompting, whereas AutoCAD
            // with ATTREQ at 1 asks for each value during INSERT.
            foreach (AttributeDefinition ad in block.entities.OfType<AttributeDefinition>().Where(d => !d.Constant))
            {
                AttributeReference ar = new AttributeReference();
                ar.SetAttributeFromBlock(ad, br.BlockTransform);
                br.AttributeCollection.AppendAttribute(ar);
            }
        }

        static CustomizationSection MainCui()
        {
            return new CustomizationSection(Variables["MENUNAME"] + ".cuix");
        }

        /// <summary>A menu group's name: its file name without folder and extension.</summary>
        internal static string GroupName(string file)
        {
            string name = file.Substring(file.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            return name.Contains(".") ? name.Substring(0, name.LastIndexOf('.')) : name;
        }

        /// <summary>The partial CUI file of a loaded menu group, or null.</summary>
        internal static string MenuGroupFile(string group)
        {
            return MainCui().PartialCuiFiles.Cast<string>().FirstOrDefault(f => GroupName(f).Equals(group, StringComparison.OrdinalIgnoreCase));
        }

        static void CuiLoad()
        {
            string file = Ask("\nEnter name of customization file to load: ").Trim('"');
            if (file == "")
                return;
            if (!File.Exists(file))
                Out.WriteLine("\nUnable to find customization file \"" + file + "\".");
            else if (MenuGroupFile(GroupName(file)) != null)
                Out.WriteLine("\nCustomization group " + GroupName(file).ToUpperInvariant() + " is already loaded.");
            else
            {
                CustomizationSection main = MainCui();
                main.PartialCuiFiles.Add(file);
                main.Save();
                FillRibbon();
            }
        }

        static void CuiUnload()
        {
            string group = Ask("\nEnter name of customization group to unload: ").Trim('"');
            string file = MenuGroupFile(GroupName(group));
            if (file == null)
            {
                Out.WriteLine("\nCustomization group \"" + group + "\" is not loaded.");
                return;
            }
            CustomizationSection main = MainCui();
            main.PartialCuiFiles.Remove(file);
            main.Save();
            FillRibbon();
        }

        static void ShowRibbon()
        {
            if (ComponentManager.Ribbon == null)
                ComponentManager.Ribbon = new RibbonControl();
            FillRibbon();
        }

        /// <summary>A tab for each loaded partial CUI (its title), keeping the active one.</summary>
        static void FillRibbon()
        {
            if (ComponentManager.Ribbon == null)
                return;
            RibbonTabCollection tabs = ComponentManager.Ribbon.Tabs;
            string active = tabs.Where(t => t.IsActive).Select(t => t.Title).FirstOrDefault();
            tabs.Clear();
            foreach (string file in MainCui().PartialCuiFiles.Cast<string>().Where(File.Exists))
            {
                // Each partial file is read as plain text and gives one tab, titled by its first
                // non-blank line. AutoCAD instead reads the ribbon tabs defined inside the CUIX
                // package.
                string title = File.ReadAllLines(file).FirstOrDefault(l => l.Trim() != "") ?? GroupName(file);
                tabs.Add(new RibbonTab { Title = title.Trim(), IsActive = title.Trim() == active });
            }
            foreach (RibbonTab tab in tabs)
                Out.WriteLine("Ribbon tab: " + tab.Title);
        }

        static void List()
        {
            foreach (BlockReference br in Db.model.entities.OfType<BlockReference>())
            {
                Out.WriteLine(string.Format(Inv, "{0} {1} layer={2} at {3},{4},{5} rotation={6} scale={7} {8}", br.Handle, br.Name, br.Layer,
                    Math.Round(br.Position.X, 6), Math.Round(br.Position.Y, 6), Math.Round(br.Position.Z, 6),
                    Math.Round(br.Rotation * 180 / Math.PI, 6), Math.Round(br.ScaleFactors.X, 6),
                    string.Join(" ", br.AttributeCollection.items.Select(a => a.Tag + "=" + a.TextString))));
            }
        }

        static void Layers()
        {
            foreach (LayerTableRecord layer in Db.layers.records)
                Out.WriteLine(layer.Name + (layer.IsLocked ? " locked" : "") + (layer.IsFrozen ? " frozen" : ""));
        }
    }
}

namespace CaddZone.ApplicationServices
{
    /// <summary>Stand-in for CaddZone's CommandLine helper: runs an AutoCAD command with the
    /// answers to its prompts.</summary>
    public static class CommandLine
    {
        public static void Command(params object[] args)
        {
            StandIn.Acad.Command(args);
        }
    }
}
