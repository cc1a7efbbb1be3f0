/*
 * Declares an AutoCAD extension application whose load and unload hooks do nothing, and exposes
 * this assembly's internal types to WELRADEX.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("WELRADEX")]
namespace PELNEREN
{
    public class MyPlugin : IExtensionApplication
    {
        void IExtensionApplication.Initialize()
        {
        }
        void IExtensionApplication.Terminate()
        {
        }
    }
}
