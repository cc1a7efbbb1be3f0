/*
 * Sets up a separate sample install for each test. Install runs the install script into a new temp
 * folder, clears the program's user and machine registry keys and loads the machine values from
 * elribex.reg, with @PREFIX@ replaced by the install folder. SetMachineValue changes a single
 * machine value afterward. Browser and Opened let a test see what the program hands to the
 * browser.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace FslTests
{
    /// <summary>
    /// A fresh sample install (ELRIBEX/sample/install.sh) in a temporary folder, with its HKLM
    /// values written through this process's registry and the user's FSL settings removed.
    /// </summary>
    public static class Sample
    {
        /// <summary>
        /// Resolved four folders up from the test output folder into the sample folder, which holds
        /// the reference data the tests compare against.
        /// </summary>
        public static readonly string Dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../ELRIBEX/sample"));

        public static string Install()
        {
            // Ticks make the folder name unique per call, so each test gets an install of its own.
            string prefix = Path.Combine(Path.GetTempPath(), "fsl-sample-" + DateTime.Now.Ticks);
            // The script gets its own MONO_REGISTRY_PATH, so anything it writes to the registry
            // stays apart from this process's registry, which is filled below instead.
            Run("bash", "\"" + Path.Combine(Dir, "install.sh") + "\" \"" + prefix + "\"", prefix + "/unused-registry");
            // Passing false means a missing key is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Fenvalor", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Fenvalor", false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Fenvalor\ELRIBEX"))
            {
                foreach (string line in File.ReadAllLines(Path.Combine(Dir, "elribex.reg")))
                {
                    // Comment lines and lines without "=" are skipped. A value keeps everything
                    // after the first "=", so a value may itself contain "=".
                    if (line.StartsWith("#") || line.IndexOf('=') < 0)
                        continue;
                    key.SetValue(line.Substring(0, line.IndexOf('=')), line.Substring(line.IndexOf('=') + 1).Replace("@PREFIX@", prefix));
                }
            }
            return prefix;
        }

        public static void SetMachineValue(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Fenvalor\ELRIBEX"))
                key.SetValue(name, value);
        }

        /// <summary>Makes BROWSER a script that writes what it is given to the returned file.</summary>
        public static string Browser(string prefix)
        {
            string opened = prefix + "/opened.txt";
            // echo overwrites the file each time, so Opened sees only the last thing opened.
            File.WriteAllText(prefix + "/browser", "#!/bin/sh\necho \"$@\" > " + opened + "\n");
            Process.Start("chmod", "+x " + prefix + "/browser").WaitForExit();
            Environment.SetEnvironmentVariable("BROWSER", prefix + "/browser");
            return opened;
        }

        /// <summary>What the browser was given, once it has run (waiting up to 5 s).</summary>
        public static string Opened(string opened)
        {
            // Waits for the file for up to 5 s; if it never appears, ReadAllText throws.
            for (int i = 0; i < 50 && !File.Exists(opened); i++)
                System.Threading.Thread.Sleep(100);
            return File.ReadAllText(opened).Trim();
        }

        /// <summary>
        /// Runs without the shell and throws on a non-zero exit code, so a failed install stops the
        /// test.
        /// </summary>
        static void Run(string file, string args, string registry)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, args) { UseShellExecute = false };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (Process p = Process.Start(start))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception(file + " " + args + " failed");
            }
        }
    }
}
