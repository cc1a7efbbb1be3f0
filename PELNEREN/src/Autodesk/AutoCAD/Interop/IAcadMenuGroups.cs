/*
 * COM interop view of AutoCAD's menu group collection: Item, the default member with DispId 0,
 * takes a VARIANT index. Load opens a menu file with an optional BaseMenu VARIANT, and the
 * collection can be enumerated.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Autodesk.AutoCAD.Interop
{
    
    [ComImport, TypeIdentifier, Guid("B666B981-69C9-4108-912B-F5DEC87C7399"), DefaultMember("Item")]
    public interface IAcadMenuGroups : IEnumerable
    {
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        AcadMenuGroup Item([In, MarshalAs(UnmanagedType.Struct)] object Index);
        [DispId(0x60030005)]
        [return: MarshalAs(UnmanagedType.Interface)]
        AcadMenuGroup Load([In, MarshalAs(UnmanagedType.BStr)] string MenuFileName, [In, Optional, MarshalAs(UnmanagedType.Struct)] object BaseMenu);
    }
}
