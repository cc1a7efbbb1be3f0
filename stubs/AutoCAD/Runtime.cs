// Stand-in for AutoCAD's Autodesk.AutoCAD.Runtime: what a plug-in needs to be loaded and to
// declare its commands, and AutoCAD's own exception.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        Transparent = 1,
        UsePickSet = 2,
        NoUndoMarker = 0x20000
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(globalName, CommandFlags.Modal) { }

        public CommandMethodAttribute(string globalName, CommandFlags flags)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; private set; }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }
}
