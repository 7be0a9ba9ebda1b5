/*
 * Starts a PyMOL executable on a list of PDB files, passed as quoted command-line arguments and
 * followed by optional extra commands. The constructor stores the files and an optional working
 * folder. RunPyMolProcess checks that the exe exists and, if no folder was given, creates a
 * timestamped one under the exe's "Runs" directory. It then starts the process with standard
 * output redirected and returns it without waiting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PyMolWrapper
{
    public class PyMolProcess
    {
        public string PyMolExePath { get; set; } = @"C:\ProgramData\PyMOL\PyMOLWin.exe";
        private List<FileInfo> PdbFiles { get; set; }
        public string RunFolder { get; private set; }


        public PyMolProcess(List<FileInfo> pdbFiles, string runFolder = null)
        {
            this.PdbFiles = pdbFiles;
            this.RunFolder = runFolder;
        }

        public Process RunPyMolProcess(string commands = "")
        {
            #region Validation
            if (!new FileInfo(PyMolExePath).Exists)
                throw new FileNotFoundException("PyMol exe could not be found.", PyMolExePath);

            if (string.IsNullOrEmpty(RunFolder))
            {
                var exeFile = new FileInfo(PyMolExePath);
                string format = "yyyy MM dd HH-mm-ss";
                string newDir = Path.Combine(
                    exeFile.DirectoryName,
                    "Runs",
                    DateTime.Now.ToString(format));

                Directory.CreateDirectory(newDir);

                // Storing the new folder means later calls on this instance reuse it instead of
                // making another.
                RunFolder = newDir;
            }
            #endregion


            // Two files give "\"C:\a.pdb\" \"C:\b.pdb\"".
            string argJoinedFileNames = string.Join(" ",
                PdbFiles.Select(a =>
                    //Surround each input with quotes.
                    "\"" + a.FullName + "\""));

            var psi = new ProcessStartInfo()
            {
                WorkingDirectory = RunFolder,
                CreateNoWindow = true,
                UseShellExecute = false,
                FileName = PyMolExePath,
                RedirectStandardOutput = true,
                WindowStyle = ProcessWindowStyle.Normal,


                Arguments = argJoinedFileNames + " " + commands
            };

            // The caller owns the returned Process and must read its StandardOutput to see PyMOL's
            // output.
            Process proc = Process.Start(psi);
            return proc;
        }
    }
}
