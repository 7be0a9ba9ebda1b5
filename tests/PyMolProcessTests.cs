/*
 * Runs PyMOL through PyMolProcess with a command that prints the names of the loaded objects. The
 * tests check that each given PDB file is loaded under its file name without extension. They also
 * check that, without a run folder, a time-stamped folder under "Runs" beside the executable is
 * used, and that a missing executable throws when the run starts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using PyMolWrapper;
using Xunit;

namespace Topolink.Tests
{
    /// <summary>
    /// Runs Debian's PyMOL (/usr/bin/pymol, whose launcher needs Debian's python3 first on PATH).
    /// </summary>
    public class PyMolProcessTests
    {
        private const string PyMol = "/usr/bin/pymol";
        /// <summary>
        /// "-c" runs PyMOL without its window, "-q" hides the start-up text and "-d" runs the
        /// Python command that follows.
        /// </summary>
        private const string PrintNames = "-cq -d \"print(cmd.get_names())\"";

        private static string Run(PyMolProcess pymol)
        {
            using (Process process = pymol.RunPyMolProcess(PrintNames))
            {
                // Standard output is read to the end before WaitForExit, so PyMOL cannot block on
                // a full output pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void RunPyMolProcess_LoadsEveryPdbFile()
        {
            string folder = TestFiles.NewFolder();
            var pdbs = new List<FileInfo> { TestFiles.WritePdb(folder, "alpha.pdb"), TestFiles.WritePdb(folder, "beta.pdb") };

            string output = Run(new PyMolProcess(pdbs, folder) { PyMolExePath = PyMol });

            Assert.Contains("['alpha', 'beta']", output);
        }

        [Fact]
        public void RunPyMolProcess_WithoutRunFolderUsesADatedRunsFolder_AndAMissingExecutableThrows()
        {
            string exeFolder = TestFiles.NewFolder();
            string link = Path.Combine(exeFolder, "pymol");
            // The symbolic link puts the executable path in a fresh folder, so the "Runs" folder
            // is made there rather than beside the real executable.
            File.CreateSymbolicLink(link, PyMol);
            var pdbs = new List<FileInfo> { TestFiles.WritePdb(TestFiles.NewFolder(), "alpha.pdb") };
            var pymol = new PyMolProcess(pdbs) { PyMolExePath = link };

            Assert.Contains("['alpha']", Run(pymol));
            Assert.True(Directory.Exists(pymol.RunFolder));
            Assert.Equal(Path.Combine(exeFolder, "Runs"), Path.GetDirectoryName(pymol.RunFolder));
            // ParseExact throws if the folder name does not follow the "yyyy MM dd HH-mm-ss"
            // pattern, which fails the test.
            DateTime.ParseExact(Path.GetFileName(pymol.RunFolder), "yyyy MM dd HH-mm-ss", CultureInfo.InvariantCulture);

            var missing = new PyMolProcess(pdbs, exeFolder) { PyMolExePath = Path.Combine(exeFolder, "none") };
            // The missing file is reported when RunPyMolProcess is called, not when the object is
            // built.
            Assert.Throws<FileNotFoundException>(() => missing.RunPyMolProcess(PrintNames));
        }
    }
}
