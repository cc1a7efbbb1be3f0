// Stand-in for AutoCAD's customization files: Autodesk.AutoCAD.Customization (CUI files), the COM
// menu groups of Autodesk.AutoCAD.Interop and the ribbon of Autodesk.Windows. A CUI file here is
// plain text: the main one lists the paths of its partial CUI files, one a line; a partial one holds
// its ribbon tab title on its first line. A partial CUI is a menu group named by its file name.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using StandIn;

namespace Autodesk.AutoCAD.Customization
{
    public class CustomizationSection
    {
        readonly string m_file;

        public CustomizationSection(string fileName)
        {
            m_file = fileName;
            PartialCuiFiles = new StringCollection();
            if (File.Exists(fileName))
                PartialCuiFiles.AddRange(File.ReadAllLines(fileName).Where(l => l.Trim() != "").ToArray());
        }

        public StringCollection PartialCuiFiles { get; private set; }

        public bool Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_file));
            File.WriteAllLines(m_file, PartialCuiFiles.Cast<string>());
            return true;
        }
    }
}

namespace Autodesk.AutoCAD.Interop
{
    public class AcadApplication
    {
        public AcadMenuGroups MenuGroups
        {
            get { return new AcadMenuGroups(); }
        }
    }

    public class AcadMenuGroups
    {
        /// <summary>The loaded menu group of that name; throws when there is none.</summary>
        public AcadMenuGroup Item(object Index)
        {
            if (Acad.MenuGroupFile(Index.ToString()) == null)
                throw new Autodesk.AutoCAD.Runtime.Exception("eInvalidIndex");
            return new AcadMenuGroup();
        }

        public AcadMenuGroup Load(string MenuFileName, object BaseMenu)
        {
            CaddZone.ApplicationServices.CommandLine.Command("_cuiload", MenuFileName);
            return Item(Acad.GroupName(MenuFileName));
        }
    }

    /// <summary>The stand-in's CUI files hold no toolbars.</summary>
    public class AcadMenuGroup
    {
        public AcadToolbars Toolbars
        {
            get { return new AcadToolbars(); }
        }
    }

    public class AcadToolbars
    {
        public int Count
        {
            get { return 0; }
        }

        public AcadToolbar Item(object Index)
        {
            throw new Autodesk.AutoCAD.Runtime.Exception("eInvalidIndex");
        }
    }

    public class AcadToolbar
    {
        public bool Visible { get; set; }
    }
}

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>Null until the RIBBON command first shows the ribbon.</summary>
        public static RibbonControl Ribbon { get; internal set; }
    }

    public class RibbonControl
    {
        public RibbonControl()
        {
            Tabs = new RibbonTabCollection();
        }

        public RibbonTabCollection Tabs { get; private set; }
    }

    public class RibbonTabCollection : System.Collections.ObjectModel.Collection<RibbonTab> { }

    public class RibbonTab
    {
        public string Title { get; set; }
        public bool IsActive { get; set; }
    }
}

// Namespaces the plug-ins name in using lines without taking anything from them.
namespace Autodesk.AutoCAD.Colors { class Unused { } }
namespace Autodesk.AutoCAD.Interop.Common { class Unused { } }
namespace Autodesk.AutoCAD.Windows { class Unused { } }
