/*
 * Runs the external TopoLink executable for an InputPackage and parses what it writes. First it
 * clears the link folder, copies the structure file into the run folder if it lives elsewhere, and
 * writes the input text. Then it starts the process with the input and output paths, waits for it,
 * and restores the package's original PdbFile. Finally it reads and parses the output file. The
 * package is changed while the run is in progress (LinkDir stays set, PdbFile is swapped and
 * restored), and DeleteTempPDBAfterRunning records whether a copy must be removed.
 */
using System;
using System.IO;
using System.Linq;
using TopolinkWrapper.Input;
using TopolinkWrapper.Output;

namespace TopolinkWrapper
{
    public class TopolinkProcess
    {
        public string RunFolder { get; set; }

        private string InputFilePath => Path.Combine(RunFolder, InputFileName);
        private string OutputFilePath => Path.Combine(RunFolder, OutputFileName);
        private string LinkDirectoryPath => Path.Combine(RunFolder, LinkDirectoryName);

        public string InputFileName { get; set; } = "input_last_run.txt";
        public string OutputFileName { get; set; } = "output_last_run.txt";
        public string LinkDirectoryName { get; set; } = "OutputPDBs";

        private bool DeleteTempPDBAfterRunning { get; set; }

        public string TopoLinkExePath { get; set; }

        private FileInfo initialInputPDBFile;

        private InputPackage input;

        /// <summary>
        /// Path.GetFullPath only validates the string's form; the folder is neither checked for
        /// existence nor created. Any failure is rethrown as a plain Exception.
        /// </summary>
        public TopolinkProcess(InputPackage input, string runFolder)
        {
            this.input = input;
            RunFolder = runFolder;
            try
            {
                Path.GetFullPath(runFolder);
            }
            catch
            {
                throw new Exception("Run folder is invalid.");
            }
        }

        /// <summary>
        /// If the file already sits in the run folder (exact string comparison of full paths), its
        /// own path is returned and nothing is copied or flagged. Otherwise it is copied in, and on
        /// an IOException, such as the name already existing, it is copied under the name plus a
        /// GUID and " (2).pdb", overwriting if needed.
        /// </summary>
        private FileInfo SetupTempPDBFile(string path)
        {
            var pdbRunFileInfo = new FileInfo(path);
            var newPDBFilePath = Path.Combine(RunFolder, pdbRunFileInfo.Name);

            if (pdbRunFileInfo.FullName != newPDBFilePath)
            {
                try
                {
                    File.Copy(path, newPDBFilePath);
                }
                catch (IOException)
                {
                    newPDBFilePath = Path.Combine(RunFolder,
                        Path.GetFileNameWithoutExtension(newPDBFilePath) + Guid.NewGuid() + " (2).pdb");
                    File.Copy(path, newPDBFilePath, true);
                }

                DeleteTempPDBAfterRunning = true;
            }


            return new FileInfo(newPDBFilePath);
        }

        private void SetupInputFile(string path, string text)
        {
            try
            {
                File.WriteAllText(path, text);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Creates the folder if needed and deletes only ".pdb" files. Model files from an earlier
        /// run therefore cannot be matched to this run's links by UpdatePDBOutputPaths.
        /// </summary>
        private void SetupLinkDir(string path, bool clearFolder = true)
        {
            Directory.CreateDirectory(path);

            if (clearFolder)
            {
                var deleteFiles = Directory.GetFiles(path).Select(a => new FileInfo(a)).ToList();
                deleteFiles.Where(a => a.Extension == ".pdb").ToList().ForEach(a => a.Delete());
            }
        }

        private string CreateTempLinkDir(string fullName)
        {
            // GetTempPath ends with a directory separator, so plain concatenation gives a new
            // subfolder named by a GUID.
            var path = Path.GetTempPath() + Guid.NewGuid().ToString();
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        private string CreateTempInputFile(InputPackage input)
        {
            // The file is written only if that GUID-named path does not already exist, and the
            // path is returned either way.
            var path = Path.GetTempPath() + Guid.NewGuid() + ".inp";
            if (!File.Exists(path))
            {
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.Write(input.ToTextFile());
                    sw.Close();
                }
            }

            return path;
        }

        private string CreateTempPDBFile(string pdbFilePath)
        {
            // File.Copy without overwrite throws if the target exists.
            var path = Path.GetTempPath() + Guid.NewGuid() + ".pdb";
            File.Copy(pdbFilePath, path);
            return path;
        }

        /// <summary>
        /// Win32 call used to place the TopoLink console window on screen; this works only on
        /// Windows.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        public OutputPackage RunTopolinkProcess()
        {
            var topoLinkInfo = new FileInfo(TopoLinkExePath);
            if (!topoLinkInfo.Exists)
            {
                throw new System.IO.FileNotFoundException("Topolink exe could not be found.", TopoLinkExePath);
            }

            // The link folder is cleared before the input text is built, so the path written into
            // the input points at an empty set of model files.
            SetupLinkDir(LinkDirectoryPath);
            input.LinkDir = LinkDirectoryPath ?? "";

            // The original file is saved so the package can be given back its own PdbFile after
            // the run or on failure. The flag is reset so a copy from an earlier run is not
            // deleted again.
            initialInputPDBFile = input.PdbFile;
            DeleteTempPDBAfterRunning = false;
            input.PdbFile = SetupTempPDBFile(input.PdbFile.FullName);

            // The input text is written after PdbFile is swapped, so it names the copy inside the
            // run folder.
            SetupInputFile(InputFilePath, input.ToTextFile());

            try
            {
                // Both paths are quoted so that spaces in the run folder survive argument parsing.
                string args = "\"" + InputFilePath + "\" -o \"" + OutputFilePath + "\"";
                using (System.Diagnostics.Process p = new System.Diagnostics.Process()
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        WorkingDirectory = RunFolder,
                        CreateNoWindow = false,
                        UseShellExecute = false,
                        FileName = TopoLinkExePath,
                        RedirectStandardOutput = false,
                        WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                        Arguments = args,
                    }
                })
                {
                    p.Start();
                    // The 100 ms pause gives the process time to create its window before it is
                    // moved. If the process has already exited by then, the move and the wait are
                    // skipped.
                    System.Threading.Thread.Sleep(100);
                    if (!p.HasExited)
                    {
                        Console.Write(p.MainWindowHandle);

                        MoveWindow(p.MainWindowHandle, 0, 0, 1200, 500, true);
                        p.WaitForExit();
                        p.Close();
                    }

                    // The copy is removed only when SetupTempPDBFile made one, never the caller's
                    // original file.
                    if (DeleteTempPDBAfterRunning)
                        input.PdbFile.Delete();

                    input.PdbFile = initialInputPDBFile;


                    string str = File.ReadAllText(OutputFilePath);

                    OutputPackage package = OutputParser.Parse(str);
                    // Model files are matched only when the settings asked TopoLink to print
                    // links.
                    if (input.Settings.PrintLinks)
                        package.UpdatePDBOutputPaths(Path.Combine(RunFolder, LinkDirectoryName));
                    return package;
                }
            }
            catch (SystemException e)
            {
                // Only SystemException is caught. If the failure came after the restore, PdbFile
                // already equals the original and nothing is deleted. Failures in the setup steps
                // before the try are not handled here.
                if (input.PdbFile.FullName != initialInputPDBFile.FullName)
                {
                    input.PdbFile.Delete();
                    input.PdbFile = initialInputPDBFile;
                }

                throw e;
            }
        }
    }
}
