/*
 * Runs TopolinkProcess end to end with the executable at StandIn and the small structure from
 * TestFiles. The first test checks the parsed links, the error, the statistics and the per-link
 * PDB files. The others check that a PDB file already in the run folder survives a failed start
 * and a repeated run, and that a missing executable throws.
 */
using System;
using System.IO;
using System.Linq;
using TopolinkWrapper;
using TopolinkWrapper.Input;
using TopolinkWrapper.Output;
using Xunit;

namespace Topolink.Tests
{
    public class TopolinkProcessTests
    {
        /// <summary>
        /// The executable is looked up beside the test assembly's output.
        /// </summary>
        private static readonly string StandIn = Path.Combine(AppContext.BaseDirectory, "topolink");

        private static ObservedCrossLink Observed(string res1, string chain1, int num1, string res2, string chain2, int num2) =>
            new ObservedCrossLink(new Residue { ResType = res1, Chain = chain1, ResidueNumber = num1 }, new Residue { ResType = res2, Chain = chain2, ResidueNumber = num2 });

        /// <summary>
        /// A compact key for each link, used to check the order in which the links come back.
        /// </summary>
        private static string Names(ObservedCrossLink l) =>
            $"{l.Residue1.ResType}{l.Residue1.Chain}{l.Residue1.ResidueNumber}-{l.Residue2.ResType}{l.Residue2.Chain}{l.Residue2.ResidueNumber}";

        [Fact]
        public void RunTopolinkProcess_ReturnsParsedLinksAndStatistics_WithTheirPdbFiles()
        {
            FileInfo pdb = TestFiles.WritePdb(TestFiles.NewFolder(), "protein.pdb");
            string runFolder = TestFiles.NewFolder();
            var exp = new XLExperiment("DSS");
            exp.Reagent.LinkTypes.Add(new LinkType { ResType1 = "LYS", ResType2 = "GLU", MaxDist = 12.7f });
            exp.Reagent.LinkTypes.Add(new LinkType { ResType1 = "LYS", ResType2 = "ASP", MaxDist = 12.7f });
            exp.ObservedCrossLinks.Add(Observed("LYS", "A", 6, "GLU", "A", 9));
            // This link is listed GLU first, but the output reports it as LYSB20-GLUA9, following
            // the LYS-first order of the link types.
            exp.ObservedCrossLinks.Add(Observed("GLU", "A", 9, "LYS", "B", 20));
            // Residue LYS A 99 is not in the structure, so this link produces the one error
            // checked below.
            exp.ObservedCrossLinks.Add(Observed("LYS", "A", 99, "GLU", "A", 9));
            var input = new InputPackage { PdbFile = pdb };
            input.Experiments.Add(exp);
            input.Settings.PrintLinks = true;
            input.Settings.XLtoCompute = "reactive";

            var process = new TopolinkProcess(input, runFolder) { TopoLinkExePath = StandIn };
            OutputPackage output = process.RunTopolinkProcess();

            // All four LYS pairs with GLU or ASP are listed, not only the observed ones, because
            // XLtoCompute is "reactive".
            Assert.Equal(new[] { "LYSA6-GLUA9", "LYSB20-GLUA9", "LYSA6-ASPB25", "LYSB20-ASPB25" }, output.CrossLinks.Select(Names));
            Assert.Equal(new[] { "YES OK: FOUND", "YES BAD: EUCL", "NO OK: FOUND", "NO BAD: EUCL" },
                output.CrossLinks.Select(l => l.Output.Observed + " " + l.Output.Result));
            // The CB atoms of LYS A 6 and GLU A 9 lie at x=1 and x=6, so the distance is 5.000.
            Assert.Equal("5.000", output.CrossLinks[0].Output.TopoDistance);
            // For LYS B 20 (1,20,0) and GLU A 9 (6,0,0) the distance is sqrt(25+400) = 20.616.
            // That is beyond the 12.7 maximum, hence "BAD: EUCL".
            Assert.Equal("20.616", output.CrossLinks[1].Output.EuclideanDistance);
            Assert.Contains("LYS A 99", Assert.Single(output.Errors).Message);

            OutputStatistics s = Assert.Single(output.Statistics);
            Assert.Equal(new[] { "DSS", "4", "2", "1", "1", "1", "3", "2", "1", "0", "0.007" },
                new[] { s.ExperimentName, s.TypeReactiveAP, s.ObservedReactiveAP, s.ObservedReactiveAPReachY, s.ObservedReactiveAPReachN,
                    s.MissingLinks, s.ObservedLinks, s.ObservedLinksStructureY, s.ObservedLinksStructureN, s.ScoreSum, s.UserLikelihood });
            Assert.Equal("4", output.FinalResults.Result1);

            // Only the links found get a PDB file, named after the structure and the link.
            string linkDir = Path.Combine(runFolder, "OutputPDBs");
            // The file name is the structure name without its extension, then each end's residue,
            // chain, number and atom.
            Assert.Equal(Path.Combine(linkDir, "protein_LYSA6CB-GLUA9CB.pdb"), output.CrossLinks[0].Output.PDBFilePath);
            Assert.Equal(new[] { true, false, true, false }, output.CrossLinks.Select(l => l.Output.IsPDBSelected));
            // A link that was not found has no PDB path.
            Assert.Null(output.CrossLinks[1].Output.PDBFilePath);
            Assert.Equal(3, File.ReadAllLines(output.CrossLinks[0].Output.PDBFilePath).Count(l => l.StartsWith("ATOM")));

            // The input file is written into the run folder.
            Assert.True(File.Exists(Path.Combine(runFolder, process.InputFileName)));
            // After the run, no copy of the PDB file is left in the run folder.
            Assert.False(File.Exists(Path.Combine(runFolder, "protein.pdb")));
            // The package keeps the same FileInfo object it was given.
            Assert.Same(pdb, input.PdbFile);
        }

        [Fact]
        public void RunTopolinkProcess_KeepsAPdbFileThatLiesInTheRunFolder()
        {
            string runFolder = TestFiles.NewFolder();
            FileInfo pdb = TestFiles.WritePdb(runFolder, "protein.pdb");
            var input = new InputPackage { PdbFile = pdb };

            // TopoLink cannot start: a file that is no program.
            var failing = new TopolinkProcess(input, runFolder) { TopoLinkExePath = pdb.FullName };
            // Running a data file as a program fails to start, and that failure must not delete
            // the PDB file that lies in the run folder.
            Assert.ThrowsAny<SystemException>(() => failing.RunTopolinkProcess());
            Assert.True(File.Exists(pdb.FullName));

            // The same process runs again on it, after a run that copied a PDB file from elsewhere.
            var other = new InputPackage { PdbFile = TestFiles.WritePdb(TestFiles.NewFolder(), "other.pdb") };
            var process = new TopolinkProcess(other, runFolder) { TopoLinkExePath = StandIn };
            // This first run uses a PDB file from another folder; the second run then uses the
            // file already in the run folder.
            process.RunTopolinkProcess();
            other.PdbFile = pdb;
            process.RunTopolinkProcess();
            // The PDB file in the run folder still exists after the repeated run.
            Assert.True(File.Exists(pdb.FullName));
        }

        [Fact]
        public void RunTopolinkProcess_MissingExecutable_ThrowsFileNotFound()
        {
            var input = new InputPackage { PdbFile = TestFiles.WritePdb(TestFiles.NewFolder(), "protein.pdb") };
            var process = new TopolinkProcess(input, TestFiles.NewFolder()) { TopoLinkExePath = Path.Combine(TestFiles.NewFolder(), "topolink") };

            // The missing executable is reported as FileNotFoundException when RunTopolinkProcess
            // is called.
            Assert.Throws<FileNotFoundException>(() => process.RunTopolinkProcess());
        }
    }
}
