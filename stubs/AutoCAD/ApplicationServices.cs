// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices (older API) and
// ApplicationServices.Core (newer API): one open document, the system variables, alerts, the
// version (R18.1) and the COM application object.
using System;
using System.Windows.Forms;
using StandIn;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        internal Document(Autodesk.AutoCAD.DatabaseServices.Database database)
        {
            Database = database;
            Editor = new Autodesk.AutoCAD.EditorInput.Editor();
        }

        public Autodesk.AutoCAD.DatabaseServices.Database Database { get; private set; }
        public Autodesk.AutoCAD.EditorInput.Editor Editor { get; private set; }

        /// <summary>One document on one thread: the lock has nothing to guard.</summary>
        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }
    }

    public class DocumentLock : IDisposable
    {
        /// <summary>
        /// Disposing releases nothing here, while in AutoCAD it unlocks the document.
        /// </summary>
        public void Dispose() { }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument
        {
            get { return Acad.Document; }
        }
    }

    public static class Application
    {
        public static DocumentCollection DocumentManager
        {
            get { return Core.Application.DocumentManager; }
        }

        public static Version Version
        {
            get { return Core.Application.Version; }
        }

        public static object AcadApplication
        {
            get { return new Autodesk.AutoCAD.Interop.AcadApplication(); }
        }

        public static object GetSystemVariable(string name)
        {
            return Core.Application.GetSystemVariable(name);
        }

        public static void SetSystemVariable(string name, object value)
        {
            Core.Application.SetSystemVariable(name, value);
        }

        public static void ShowAlertDialog(string message)
        {
            Core.Application.ShowAlertDialog(message);
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager
        {
            get { return new DocumentCollection(); }
        }

        public static Version Version
        {
            // Always 18.1 here, whatever release the program is run against.
            get { return new Version(18, 1); }
        }

        public static object GetSystemVariable(string name)
        {
            // Only the names Acad.Open puts in the table exist, so other variables that AutoCAD
            // knows throw eInvalidInput here.
            if (!Acad.Variables.ContainsKey(name))
                throw new Autodesk.AutoCAD.Runtime.Exception("eInvalidInput");
            return Acad.Variables[name];
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (!Acad.Variables.ContainsKey(name))
                throw new Autodesk.AutoCAD.Runtime.Exception("eInvalidInput");
            Acad.Variables[name] = value;
        }

        public static void ShowAlertDialog(string message)
        {
            MessageBox.Show(message, "AutoCAD Message");
        }
    }
}
