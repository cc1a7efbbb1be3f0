/*
 * Passes a command string to AutoCAD's native acedMenuCmd, choosing the import whose string
 * marshaling suits the running AutoCAD major version, which is read once when the class is first
 * used.
 */
using Autodesk.AutoCAD.Runtime;
using System;
using System.Runtime.InteropServices;
using System.Security;
using MgdAcApplication = Autodesk.AutoCAD.ApplicationServices.Application;

namespace WELRADEX
{
	public class MenuCommands
	{
		static int AcadVersion = MgdAcApplication.Version.Major;

		/// <summary>
		/// Version 16 takes ANSI strings, while versions 17 and 18 take Unicode, so the same entry
		/// point is declared with different CharSet values.
		/// </summary>
		[DllImport("acad.exe", EntryPoint = "acedMenuCmd", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		[SuppressUnmanagedCodeSecurityAttribute()]
		static extern int acedMenuCmd16(string cmd);

		[DllImport("acad.exe", EntryPoint = "acedMenuCmd", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[SuppressUnmanagedCodeSecurityAttribute()]
		static extern int acedMenuCmd17(string cmd);

		[DllImport("acad.exe", EntryPoint = "acedMenuCmd", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		[SuppressUnmanagedCodeSecurityAttribute()]
		static extern int acedMenuCmd18(string cmd);


		public static int acedMenuCmd(string cmd)
		{
			switch (AcadVersion)
			{
				case 16:
					return acedMenuCmd16(cmd);
				case 17:
					return acedMenuCmd17(cmd);
				case 18:
					return acedMenuCmd18(cmd);
				// Any other version returns -1 without calling into acad.exe.
				default:
					return -1;
			}
		}

	}
}
