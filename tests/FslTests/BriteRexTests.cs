/*
 * Builds a throwaway XDG tree in which text/html maps to a desktop entry whose Exec names an
 * executable placed first on PATH. It then checks that FindExe.FindExecutable resolves an HTML
 * file to that executable's full path. A file type with no association and a missing file each
 * return their own error string. The environment variables stay changed for the rest of the
 * process.
 */
using System;
using System.IO;
using BriteRex;
using Xunit;

namespace FslTests
{
    public class BriteRexTests
    {
        [Fact]
        public void FindExecutableFollowsTheDesktopAssociation()
        {
            // A GUID in the folder name keeps repeated runs from sharing a tree.
            string root = Path.Combine(Path.GetTempPath(), "fsl-findexe-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "config"));
            Directory.CreateDirectory(Path.Combine(root, "data", "applications"));
            Directory.CreateDirectory(Path.Combine(root, "bin"));
            File.WriteAllText(Path.Combine(root, "config", "mimeapps.list"), "[Default Applications]\ntext/html=fslviewer.desktop\n");
            File.WriteAllText(Path.Combine(root, "data", "applications", "fslviewer.desktop"),
                "[Desktop Entry]\nType=Application\nName=FSL viewer\nExec=fslviewer %f\n");
            string viewer = Path.Combine(root, "bin", "fslviewer");
            File.WriteAllText(viewer, "#!/bin/sh\n");
            // WaitForExit makes sure the execute bit is set before the lookup searches PATH.
            System.Diagnostics.Process.Start("chmod", "+x " + viewer).WaitForExit();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            string page = Path.Combine(root, "report.html");
            string unknown = Path.Combine(root, "report.fslnone");
            File.WriteAllText(page, "<html/>");
            File.WriteAllText(unknown, "x");

            Assert.Equal(viewer, FindExe.FindExecutable(page));
            // The two error strings differ, so the unassociated type and the missing file are told
            // apart by code.
            Assert.Equal("Error: (31)", FindExe.FindExecutable(unknown));
            Assert.Equal("Error: (2)", FindExe.FindExecutable(Path.Combine(root, "missing.html")));
        }
    }
}
