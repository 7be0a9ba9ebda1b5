/*
 * Tests OutputParser.Parse on TopoLink output text. The text includes ERROR blocks with indented
 * content, fixed-column LINK lines, RESULTS statistics blocks in full and short forms, and FINAL
 * RESULTS lines. The first test checks every field of each part of a full output. It also checks
 * that a parse with no statistics keeps none from an earlier parse, and that parallel parses never
 * mix their statistics text. The second test checks the short statistics form and a FINAL RESULTS
 * list with only four entries.
 */
using System.Linq;
using System.Threading.Tasks;
using TopolinkWrapper.Output;
using Xunit;

namespace Topolink.Tests
{
    public class OutputParserTests
    {
        /// <summary>
        /// The ERROR line is followed by an indented line that becomes the error's content, ending
        /// at the blank line. The LINK lines list the atoms, two distances, observed flag, min and
        /// max distance, result, two counts written like "2/ 2", and two flag groups.
        /// </summary>
        private const string Links =
            "ERROR: Residue LYS A 99 of observed link LYS A 99 - GLU A 9 is not in the structure.\n" +
            "  checked chain A\n" +
            "\n" +
            "  LINK: LYS  A    6 CB   GLU  A    9 CB      5.000     5.100   YES      0.000    12.700     OK: FOUND    2/ 2    1/ 2 YN YY\n" +
            "  LINK: LYS  B   20 CB   GLU  A    9 CB     20.616    20.616   YES      0.000    12.700     BAD: EUCL    2/ 2    2/ 2 YY YY\n" +
            "  LINK: LYS  B   20 CB   ASP  B   25 CB     16.279    16.279    NO      0.000    12.700     BAD: EUCL    1/ 2    2/ 2 YN YY\n" +
            "  LINK: LYS  A    6 CB   ASP  B   25 CB      5.000     5.000    NO      0.000    12.700     OK: FOUND    1/ 2    2/ 2 YN YY\n" +
            "\n";

        [Fact]
        public void Parse_ReadsErrorsLinksStatisticsAndFinalResults()
        {
            // Each statistics value is the text after the colon on its line, and values are
            // assigned to fields by position, not by label.
            string text = Links +
                "RESULTS:\n\n" +
                "Experiment: DSS\n" +
                "  Number of type-reactive atom pairs: 4\n  Observed reactive atom pairs: 2\n" +
                "  Observed reactive pairs within reach: 1\n  Observed reactive pairs out of reach: 1\n" +
                "  Missing links: 1\n  Observed links: 3\n  Observed links in the structure: 2\n" +
                "  Observed links not in the structure: 1\n  Score sum: 0\n  Sensitivity: 0.5\n" +
                "  False assignment: 0.5\n  Experimental likelihood: 0.25\n  Experimental log-likelihood: -1.386294\n" +
                "  User likelihood: 0.007\n  User log-likelihood: -4.961845\n" +
                "  Using: pgood = 0.7; pbad = 0.01\n  ----------\n" +
                "FINAL RESULTS:\n" +
                "RESULT0: 1 : a\nRESULT1: 4 : b\nRESULT2: 3 : c\nRESULT3: 1 : d\nRESULT4: 1 : e\n" +
                "RESULT5: 1 : f\nRESULT6: 1 : g\nRESULT7: -4.961845 : h\nRESULT8: 0.007 : i\n";

            OutputPackage output = OutputParser.Parse(text);

            // FullText is the whole input, unchanged.
            Assert.Equal(text, output.FullText);
            TopolinkError error = Assert.Single(output.Errors);
            Assert.Equal("Residue LYS A 99 of observed link LYS A 99 - GLU A 9 is not in the structure.", error.Message);
            // The content holds the indented line only, without the ERROR line or the blank line.
            Assert.Equal(new[] { "  checked chain A" }, error.Content);

            // Only the four LINK lines become cross-links; the ERROR line and its content are not
            // counted.
            Assert.Equal(4, output.CrossLinks.Count);
            var first = output.CrossLinks[0];
            Assert.Equal("LYS A 6 GLU A 9", $"{first.Residue1.ResType} {first.Residue1.Chain} {first.Residue1.ResidueNumber} {first.Residue2.ResType} {first.Residue2.Chain} {first.Residue2.ResidueNumber}");
            OutputCrossLink o = first.Output;
            // The counts lose the inner space ("2/ 2" becomes "2/2"), "OK: FOUND" stays one field,
            // and the first flag group "YN" is split into RA1 and RA2, while "YY" stays whole as
            // AA.
            Assert.Equal(new[] { "CB", "CB", "5.000", "5.100", "YES", "0.000", "12.700", "OK: FOUND", "2/2", "1/2", "Y", "N", "YY" },
                new[] { o.Atom1, o.Atom2, o.EuclideanDistance, o.TopoDistance, o.Observed, o.MinimumDistance, o.MaximumDistance, o.Result, o.OBSRES, o.REACRES, o.RA1, o.RA2, o.AA });
            // Observed and found, observed and not found, not observed and not found, not observed and found.
            Assert.Equal(new[] { true, false, true, false }, output.CrossLinks.ConvertAll(l => l.Output.IsConsistent));

            OutputStatistics s = Assert.Single(output.Statistics);
            // All sixteen fields come from the full block, in the order of its lines.
            Assert.Equal(new[] { "DSS", "4", "2", "1", "1", "1", "3", "2", "1", "0", "0.5", "0.5", "0.25", "-1.386294", "0.007", "-4.961845" },
                new[] { s.ExperimentName, s.TypeReactiveAP, s.ObservedReactiveAP, s.ObservedReactiveAPReachY, s.ObservedReactiveAPReachN, s.MissingLinks,
                    s.ObservedLinks, s.ObservedLinksStructureY, s.ObservedLinksStructureN, s.ScoreSum, s.XLSensitivity, s.FalseAssignment,
                    s.ExperimentalLikelihood, s.ExperimentalLogLikelihood, s.UserLikelihood, s.UserLogLikelihood });
            // StatisticsAsText covers both the experiment block and the FINAL RESULTS lines.
            Assert.Contains("Experiment: DSS", output.StatisticsAsText);
            Assert.Contains("RESULT8: 0.007", output.StatisticsAsText);

            OutputFinalResults f = output.FinalResults;
            // Each RESULTn value is the text between the first colon and " : "; the label after it
            // is dropped.
            Assert.Equal(new[] { "1", "4", "3", "1", "1", "1", "1", "-4.961845", "0.007" },
                new[] { f.Result0, f.Result1, f.Result2, f.Result3, f.Result4, f.Result5, f.Result6, f.Result7, f.Result8 });

            // A later output with only an ERROR block keeps none of these statistics.
            Assert.Null(OutputParser.Parse("ERROR: Could not read the PDB file.\n").StatisticsAsText);

            // Outputs parsed at the same time keep their own statistics text.
            string[] texts = { text, text.Replace("DSS", "BS3") };
            // The expected texts are parsed one at a time, before any parallel run.
            string[] expected = texts.Select(t => OutputParser.Parse(t).StatisticsAsText).ToArray();
            // Twenty thousand parallel parses alternate between the two inputs. Any statistics
            // text that leaks from one call into another fails the equality check.
            Parallel.For(0, 20000, i => Assert.Equal(expected[i % 2], OutputParser.Parse(texts[i % 2]).StatisticsAsText));
        }

        [Fact]
        public void Parse_ShortStatisticsBlockAndFourFinalResults()
        {
            // The labels here differ from the full form, so the six values are matched by
            // position: the name, then five counts.
            string text =
                "RESULTS:\n" +
                "Experiment: EDC\n  Type reactive pairs: 6\n  Observed reactive pairs: 2\n" +
                "  Within reach: 2\n  Out of reach: 0\n  Missing: 4\n  ----------\n" +
                "FINAL RESULTS:\n" +
                "RESULT0: 6 : a\nRESULT1: 2 : b\nRESULT2: 0.5 : c\nRESULT3: 0.9 : d\n";

            OutputPackage output = OutputParser.Parse(text);

            OutputStatistics s = Assert.Single(output.Statistics);
            Assert.Equal(new[] { "EDC", "6", "2", "2", "0", "4" },
                new[] { s.ExperimentName, s.TypeReactiveAP, s.ObservedReactiveAP, s.ObservedReactiveAPReachY, s.ObservedReactiveAPReachN, s.MissingLinks });
            // In the short form the later fields such as ObservedLinks stay null.
            Assert.Null(s.ObservedLinks);
            OutputFinalResults f = output.FinalResults;
            Assert.Equal(new[] { "6", "2", "0.5", "0.9" }, new[] { f.Result0, f.Result1, f.Result2, f.Result3 });
            // With only RESULT0 to RESULT3 present, Result4 and later stay null.
            Assert.Null(f.Result4);
            // With no LINK lines, CrossLinks is an empty list, not null.
            Assert.Empty(output.CrossLinks);

            // A block of 15 values, one short of the full form, is read in the short form.
            string fifteen = "RESULTS:\nExperiment: BS3\n" + string.Concat(Enumerable.Range(1, 14).Select(i => $"  Value {i}: {i}\n")) +
                "  ----------\nFINAL RESULTS:\nRESULT0: 6 : a\nRESULT1: 2 : b\nRESULT2: 0.5 : c\nRESULT3: 0.9 : d\n";
            // Fourteen value lines fill the fields by position: the fifth value, "5", lands in
            // MissingLinks.
            s = Assert.Single(OutputParser.Parse(fifteen).Statistics);
            Assert.Equal("5", s.MissingLinks);
            // The block is read in the short form, so the fields after MissingLinks stay unset.
            Assert.Null(s.ObservedLinks);
        }
    }
}
