/*
 * Does with both libraries what the desktop program does for "Run Topolink" and then "Run PyMol":
 *   RunTopolink <input file> <PDB file> <run folder> <TopoLink executable> [<PyMOL executable> <PyMOL commands>...]
 * It reads the input file, takes the PDB file as the desktop program's PDB field does, runs TopoLink
 * in the run folder and prints its errors, links and statistics; then, when PyMOL is given, it opens
 * the PDB files of the links found with the input PDB in PyMOL and prints what PyMOL writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PyMolWrapper;
using TopolinkWrapper;
using TopolinkWrapper.Input;
using TopolinkWrapper.Output;

namespace RunTopolink
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: RunTopolink <input file> <PDB file> <run folder> <TopoLink executable> [<PyMOL executable> <PyMOL commands>...]");
                return 1;
            }

            InputPackage input = InputParser.ParseFromFile(args[0]);
            input.PdbFile = new FileInfo(args[1]);
            Directory.CreateDirectory(args[2]);

            var topolink = new TopolinkProcess(input, Path.GetFullPath(args[2]))
            {
                LinkDirectoryName = "OutputPDBs",
                TopoLinkExePath = args[3]
            };
            OutputPackage output = topolink.RunTopolinkProcess();

            foreach (TopolinkError error in output.Errors)
                Console.WriteLine(error.ToText());

            foreach (ObservedCrossLink link in output.CrossLinks)
            {
                Console.WriteLine($"{link.Residue1.ResType} {link.Residue1.Chain} {link.Residue1.ResidueNumber} {link.Output.Atom1} - " +
                    $"{link.Residue2.ResType} {link.Residue2.Chain} {link.Residue2.ResidueNumber} {link.Output.Atom2}: " +
                    $"euclidean {link.Output.EuclideanDistance}, topological {link.Output.TopoDistance}, observed {link.Output.Observed}, " +
                    $"{link.Output.Result}, PDB file {link.Output.PDBFilePath ?? "none"}");
            }
            Console.WriteLine(output.StatisticsAsText);

            if (args.Length > 4)
            {
                List<FileInfo> pdbs = output.CrossLinks.Where(a => a.Output.PDBFilePath != null).Select(a => new FileInfo(a.Output.PDBFilePath)).ToList();
                pdbs.Add(input.PdbFile);

                var pymol = new PyMolProcess(pdbs, topolink.RunFolder) { PyMolExePath = args[4] };
                // Quote again each command argument that the shell unquoted.
                string commands = string.Join(" ", args.Skip(5).Select(a => a.Contains(' ') ? "\"" + a + "\"" : a));
                using (var process = pymol.RunPyMolProcess(commands))
                {
                    Console.WriteLine(process.StandardOutput.ReadToEnd());
                    process.WaitForExit();
                }
            }
            return 0;
        }
    }
}
