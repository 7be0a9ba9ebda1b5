/*
 * Tests that InputParser turns TopoLink input text into an InputPackage, and that the text from
 * InputPackage.ToTextFile parses back to the same values. The first test writes a file by hand and
 * checks each parsed setting and experiment. That file has comments, settings, two experiment
 * blocks, an exit line and a block after it. The second test builds a package in code and writes
 * it under a culture that uses a decimal comma. It parses the text again, compares the settings by
 * reflection and compares the links through the parser's own unparse methods.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using TopolinkWrapper;
using TopolinkWrapper.Input;
using Xunit;

namespace Topolink.Tests
{
    public class InputParserTests
    {
        /// <summary>
        /// Each call makes a new random name with the .inp extension in the temp folder; the file
        /// is never deleted.
        /// </summary>
        private static string WriteTemp(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".inp");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ParseFromFile_ReadsSettingsAndExperiments_AndStopsAtExit()
        {
            // The "#" starts a comment both on its own line and after a value. A linktype line
            // gives residue type, chain, number and atom for each end, then the maximum distance,
            // then an optional "#Note:" text. Reading stops at "exit", so the experiment "Late"
            // that follows must not appear.
            string path = WriteTemp(string.Join("\n",
                "# input",
                "readatoms all",
                "printlinks yes # print them",
                "compute reactive",
                "interchain",
                "pgood 0.8",
                "pbad 0.05",
                "ntrial 100",
                "seed 12345",
                "search_limit sum 2.5",
                "experiment DSS",
                "  linktype LYS A all NZ GLU all 5 CB 12.7 #Note: short arm",
                "  observed LYS A 6  GLU A 9",
                "  deadend LYS B 20",
                "end experiment DSS",
                "experiment EDC",
                "  linktype ASP all all CB LYS all all NZ 8",
                "end experiment EDC",
                "exit",
                "experiment Late",
                "end experiment Late"));

            InputPackage input = InputParser.ParseFromFile(path);

            InputSettings s = input.Settings;
            Assert.Equal("all", s.ReadAtoms);
            Assert.True(s.PrintLinks);
            Assert.Equal("reactive", s.XLtoCompute);
            Assert.True(s.OnlyInterchain);
            Assert.Equal(0.8f, s.PGood);
            Assert.Equal(0.05f, s.PBad);
            Assert.Equal(100, s.NTrial);
            // The seed is kept as the text from the file, not as a number.
            Assert.Equal("12345", s.RandomSeed);
            Assert.Equal("sum", s.SearchLimitType);
            Assert.Equal(2.5f, s.SearchLimitDistance);

            // Only the two blocks before "exit" are read, in file order.
            Assert.Equal(new[] { "DSS", "EDC" }, input.Experiments.ConvertAll(e => e.Name));
            XLExperiment dss = input.Experiments[0];
            LinkType lt = Assert.Single(dss.Reagent.LinkTypes);
            // The eight fields are compared in input order, so a swapped column shows up here.
            Assert.Equal(new[] { "LYS", "A", "all", "NZ", "GLU", "all", "5", "CB" },
                new[] { lt.ResType1, lt.Chain1, lt.ResNum1, lt.AtomType1, lt.ResType2, lt.Chain2, lt.ResNum2, lt.AtomType2 });
            Assert.Equal(12.7f, lt.MaxDist);
            // The "#Note:" marker and the space after it are removed, leaving only the note text.
            Assert.Equal("short arm", lt.Notes);

            // Both "observed" and "deadend" lines go into ObservedCrossLinks, in the order they
            // appear.
            Assert.Equal(2, dss.ObservedCrossLinks.Count);
            ObservedCrossLink observed = dss.ObservedCrossLinks[0];
            Assert.False(observed.IsDeadEnd);
            // The input line has two spaces between the residues; the parsed fields are joined
            // with single spaces so that spacing does not matter.
            Assert.Equal("LYS A 6 GLU A 9", $"{observed.Residue1.ResType} {observed.Residue1.Chain} {observed.Residue1.ResidueNumber} {observed.Residue2.ResType} {observed.Residue2.Chain} {observed.Residue2.ResidueNumber}");
            ObservedCrossLink deadEnd = dss.ObservedCrossLinks[1];
            Assert.True(deadEnd.IsDeadEnd);
            Assert.Null(deadEnd.Residue2);
            Assert.Equal("LYS B 20", $"{deadEnd.Residue1.ResType} {deadEnd.Residue1.Chain} {deadEnd.Residue1.ResidueNumber}");
        }

        [Fact]
        public void ToTextFile_ReadBack_GivesTheSameSettingsAndExperiments()
        {
            var exp = new XLExperiment("BS3");
            // Chain1, ResNum1 and AtomType1 are left unset, so whatever defaults LinkType gives
            // them must survive the write and the read.
            exp.Reagent.LinkTypes.Add(new LinkType { ResType1 = "LYS", ResType2 = "SER", Chain2 = "B", ResNum2 = "14", AtomType2 = "OG", MaxDist = 11.5f });
            exp.ObservedCrossLinks.Add(new ObservedCrossLink(new Residue { ResType = "LYS", Chain = "A", ResidueNumber = 3 }, new Residue { ResType = "SER", Chain = "B", ResidueNumber = 14 }));
            // A dead end has only Residue1 and is marked by IsDeadEnd rather than by a second
            // residue.
            exp.ObservedCrossLinks.Add(new ObservedCrossLink { Residue1 = new Residue { ResType = "LYS", Chain = "A", ResidueNumber = 8 }, IsDeadEnd = true });
            var written = new InputPackage();
            written.Experiments.Add(exp);
            // An experiment with no link types and no links must still be written and read back
            // (checked by name below).
            written.Experiments.Add(new XLExperiment("Empty"));
            // s is the package's own Settings object, so the assignments below change what
            // ToTextFile writes.
            InputSettings s = written.Settings;
            s.ReadAtoms = "backbone";
            s.PrintLinks = true;
            s.XLtoCompute = "all";
            s.OnlyInterchain = true;
            s.ScoreCut = 1.5f;
            s.PGood = 0.65f;
            s.PBad = 0.02f;
            s.VDWRad = 2.5f;
            s.ExtensivePrint = true;
            s.PrintNotFoundXL = false;
            s.PrintAllFound = false;
            s.PrintPDBNotFound = false;
            s.QuitGood = true;
            s.DBond = 1.25f;
            s.KBond = 11;
            s.KPath = 12;
            s.KVDW = 3;
            s.NTrial = 50;
            s.NBest = 7;
            s.MaxFunc = 60;
            s.MaxCG = 30;
            s.RandomSeed = "4242";
            s.SearchLimitType = "fixed";
            s.SearchLimitDistance = 9;

            // Written and read on a locale with a decimal comma, the numbers keep TopoLink's decimal point.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // InputCulture.InvariantCulture is read-only, so a writable clone is changed instead,
            // with comma decimals and point grouping.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            InputPackage read;
            string text;
            try
            {
                // Writing and parsing both run under the comma culture. A culture-dependent format
                // would write "0,65", and a culture-dependent parse would misread "0.65".
                CultureInfo.CurrentCulture = comma;
                text = written.ToTextFile();
                read = InputParser.ParseFromFile(WriteTemp(text));
            }
            finally
            {
                // The culture is restored in finally, so a failed assertion or exception does not
                // leave the comma culture on this thread for later tests.
                CultureInfo.CurrentCulture = culture;
            }

            // The written text uses a decimal point even though the current culture at the time of
            // writing used a comma.
            Assert.Contains("pgood 0.65", text);
            // Describe lists every public property as name=value, so any setting that changed in
            // the round trip makes the strings differ.
            Assert.Equal(Describe(s), Describe(read.Settings));
            Assert.Equal(2, read.Experiments.Count);
            Assert.Equal("Empty", read.Experiments[1].Name);
            XLExperiment back = read.Experiments[0];
            Assert.Equal("BS3", back.Name);
            // The expected reagent is rebuilt from the written link types with null as its third
            // argument, and CompareProperties compares it with the parsed reagent.
            Assert.True(ReagentCrossLinker.CompareProperties(new ReagentCrossLinker("BS3", exp.Reagent.LinkTypes, null), back.Reagent));
            // The links are compared through their unparsed text rather than by object identity.
            Assert.Equal(InputParser.UnparseObservedCrossLink(exp.ObservedCrossLinks[0]), InputParser.UnparseObservedCrossLink(back.ObservedCrossLinks[0]));
            Assert.True(back.ObservedCrossLinks[1].IsDeadEnd);
            Assert.Equal(InputParser.UnparseDeadendCrossLink(exp.ObservedCrossLinks[1]), InputParser.UnparseDeadendCrossLink(back.ObservedCrossLinks[1]));
        }

        /// <summary>Every setting as "name=value", to compare two settings objects.</summary>
        private static string Describe(InputSettings s) =>
            string.Join(";", typeof(InputSettings).GetProperties().Select(p => p.Name + "=" + p.GetValue(s)));
    }
}
