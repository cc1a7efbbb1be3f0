/*
 * Looks up the program that Windows associates with a given file and returns that program's path.
 * If the lookup fails, it returns an "Error: (n)" string holding the shell's return code instead.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace BriteRex
{
    public class FindExe
    {
        [DllImport("shell32.dll", EntryPoint = "FindExecutable")]
        public static extern IntPtr FindExecutableA(
            string lpFile,
            string lpDirectory,
            StringBuilder lpResult);

        public static string FindExecutable(string pv_strFilename)
        {
            StringBuilder sb = new StringBuilder(1024);
            Int64 result = FindExe.FindExecutableA(
                pv_strFilename,
                "",
                sb).ToInt64();

            // Return codes of 32 or more count as success. A return of 2, for example, yields
            // "Error: (2)", so callers must check for that prefix.
            if (result >= 32)
            {
                // Successfull.
                return sb.ToString();
            }
            else
            {
                // Error getting associated app.
                return "Error: (" + result.ToString() + ")";
            }
        }
    }
}
