/*
 * Reads a line-oriented keyword input file into an InputPackage and writes settings and
 * experiments back out as text. ParseFromFile reads lines until end of stream or a line starting
 * with "exit", and dispatches each line on its leading keyword. Most keywords cut off a trailing
 * '#' comment and parse the text after an offset equal to the keyword's length. An "experiment"
 * line passes the same reader to ParseExperiment, which consumes lines through its "end" line, so
 * the outer loop resumes after the block. Unparse fills the placeholders of
 * Resources.InputModelFull, and ExperimentsToText writes the experiment blocks with tokens in the
 * order the line parsers read them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TopolinkWrapper.Input
{
    public static class InputParser
    {
        /// <summary>
        /// Any exception is logged to the console and rethrown, so callers get either a fully read
        /// package or an exception. Keys that never appear keep the defaults that InputPackage and
        /// InputSettings start with.
        /// </summary>
        public static InputPackage ParseFromFile(string path)
        {

            var result = new InputPackage();

            try
            {
                // Used only for DirectoryName, which is the base for resolving pdbfile paths that
                // start with '.'.
                var fi = new FileInfo(path);
                StreamReader stream = new StreamReader(path);
                string line = "";

                using (stream)
                while ((line = stream.ReadLine()) != null && !line.StartsWith("exit"))
                {
                    // Only a '#' in the first column marks a whole-line comment. An indented
                    // comment line reaches the switch, matches no keyword and falls to default.
                    if (string.IsNullOrWhiteSpace(line) || line[0].Equals('#'))
                        continue;

                    // Cases are prefix tests and the first match wins. Keywords sharing a prefix
                    // are kept apart by their spelling, for example "print " with its trailing
                    // space, so printlinks, printnotfound and similar lines never land in the
                    // print case.
                    switch (line)
                    {
                        // Comment stripping and path resolution happen inside
                        // ParsePDBFileFromInput.
                        case string em when line.StartsWith("pdbfile"):
                            result.PdbFile = ParsePDBFileFromInput(em, fi.DirectoryName);
                            break;

                        case string em when line.StartsWith("endread"):
                            em = ClearFortranComment(em);
                            result.Settings.EndReadTag = em.Substring(7).Trim();
                            break;

                        case string em when line.StartsWith("readatoms"):
                            em = ClearFortranComment(em);
                            // An unrecognised value falls back to the first option, "heavy",
                            // rather than failing.
                            result.Settings.SetReadAtoms(em.Substring(9).Trim());
                            break;

                        case string em when line.StartsWith("printlinks"):
                            em = ClearFortranComment(em);
                            // Only the exact lowercase text "yes" gives true; "Yes" or any other
                            // value gives false.
                            result.Settings.PrintLinks = (em.Substring(10).Trim().Equals("yes"));
                            break;

                        case string em when line.StartsWith("linkdir"):
                            // The value is kept as written, minus surrounding spaces and quotes;
                            // it is not resolved against the input file's directory.
                            result.LinkDir = ParseLinkDir(em, fi.DirectoryName);
                            break;

                        case string em when line.StartsWith("compute"):
                            em = ClearFortranComment(em);
                            // An unrecognised value falls back to "observed".
                            result.Settings.SetCompute(em.Substring(7).Trim());
                            break;

                        case string em when line.StartsWith("interchain"):
                            em = ClearFortranComment(em);
                            // The keyword alone turns this on and any text after it is ignored.
                            // Omitting the line is the only way to leave it off.
                            result.Settings.OnlyInterchain = true;
                            break;

                        case string em when line.StartsWith("scorecut"):
                            em = ClearFortranComment(em);
                            // Removing 'd' accepts the Fortran-style exponent that Unparse writes.
                            // For example, "scorecut 2.5d0" becomes "2.5d0", then "2.50", which
                            // parses as 2.5.
                            result.Settings.ScoreCut = float.Parse(em.Substring(8).Trim().Replace("d", ""), CultureInfo.InvariantCulture);
                            break;

                        case string em when line.StartsWith("experiment"):
                            // The original line carries the experiment name. The reader is
                            // advanced past the whole block before the loop continues.
                            result.Experiments.Add(ParseExperiment(line, stream));
                            break;

                        case string em when line.StartsWith("pgood"):
                            em = ClearFortranComment(em);
                            // The invariant culture means the decimal separator is always '.',
                            // whatever the machine's locale.
                            result.Settings.PGood = float.Parse(em.Substring(5).Trim(), CultureInfo.InvariantCulture);
                            break;
                        case string em when line.StartsWith("pbad"):
                            em = ClearFortranComment(em);
                            result.Settings.PBad = float.Parse(em.Substring(4).Trim(), CultureInfo.InvariantCulture);
                            break;

                        case string em when line.StartsWith("vdwrad"):
                            em = ClearFortranComment(em);
                            result.Settings.VDWRad = float.Parse(em.Substring(6).Trim(), CultureInfo.InvariantCulture);
                            break;

                        // Substring(5) leaves " 1" for "print 1". Only "1" turns extensive
                        // printing on.
                        case string em when line.StartsWith("print "):
                            em = ClearFortranComment(em);
                            result.Settings.ExtensivePrint = em.Substring(5).Trim().Equals("1");
                            break;

                        case string em when line.StartsWith("printnotfound"):
                            em = ClearFortranComment(em);
                            result.Settings.PrintNotFoundXL = em.Substring(13).Trim().Equals("yes");
                            break;

                        case string em when line.StartsWith("printallfound"):
                            em = ClearFortranComment(em);
                            result.Settings.PrintAllFound = em.Substring(13).Trim().Equals("yes");
                            break;

                        case string em when line.StartsWith("printPDBnotfound"):
                            em = ClearFortranComment(em);
                            result.Settings.PrintPDBNotFound = em.Substring(16).Trim().Equals("yes");
                            break;

                        case string em when line.StartsWith("quitgood"):
                            em = ClearFortranComment(em);
                            result.Settings.QuitGood = em.Substring(8).Trim().Equals("yes");
                            break;


                        // The four restraint constants are parsed with the invariant culture, like
                        // the other floats.
                        case string em when line.StartsWith("dbond"):
                            em = ClearFortranComment(em);
                            result.Settings.DBond = float.Parse(em.Substring(5).Trim(), CultureInfo.InvariantCulture);
                            break;

                        case string em when line.StartsWith("kbond"):
                            em = ClearFortranComment(em);
                            result.Settings.KBond = float.Parse(em.Substring(5).Trim(), CultureInfo.InvariantCulture);
                            break;
                        case string em when line.StartsWith("kpath"):
                            em = ClearFortranComment(em);
                            result.Settings.KPath = float.Parse(em.Substring(5).Trim(), CultureInfo.InvariantCulture);
                            break;
                        case string em when line.StartsWith("kvdw"):
                            em = ClearFortranComment(em);
                            result.Settings.KVDW = float.Parse(em.Substring(4).Trim(), CultureInfo.InvariantCulture);
                            break;

                        case string em when line.StartsWith("ntrial"):
                            em = ClearFortranComment(em);
                            // Integer keys take whole numbers only. A value such as "200.0" throws
                            // FormatException, which the catch below logs and rethrows.
                            result.Settings.NTrial = int.Parse(em.Substring(6).Trim());
                            break;
                        case string em when line.StartsWith("nbest"):
                            em = ClearFortranComment(em);
                            result.Settings.NBest = int.Parse(em.Substring(5).Trim());
                            break;
                        case string em when line.StartsWith("maxfunc"):
                            em = ClearFortranComment(em);
                            result.Settings.MaxFunc = int.Parse(em.Substring(7).Trim());
                            break;
                        case string em when line.StartsWith("maxcg"):
                            em = ClearFortranComment(em);
                            result.Settings.MaxCG = int.Parse(em.Substring(5).Trim());
                            break;

                        case string em when line.StartsWith("seed"):
                            em = ClearFortranComment(em);
                            // The RandomSeed setter replaces any non-integer text with "random".
                            result.Settings.RandomSeed = (em.Substring(4).Trim());
                            break;
                        
                        case string em when line.StartsWith("search_limit"):
                            em = ClearFortranComment(em);
                            // Only the type and the distance are stored on the settings.
                            ParseSearchLimit(em, out bool applySearchLimit, out float searchLimitDistance, out string searchLimitType);
                            result.Settings.SearchLimitDistance = searchLimitDistance;
                            result.Settings.SearchLimitType = searchLimitType;
                            break;

                        // Unknown keywords are skipped silently.
                        default:
                            break;
                    }
                }

            }
            catch (FileNotFoundException e)
            {
                // Logged for the console user and then rethrown unchanged to the caller.
                Console.WriteLine("File not found at " + path);
                throw e;
            }
            catch (Exception e)
            {
                Console.WriteLine("Parser error: " + e.Message);
                throw e;
            }

            return result;
        }

        /// <summary>
        /// Splits a line into whitespace-separated tokens; token 0 is always the keyword itself.
        /// </summary>
        private static Regex nonWhiteSpacePattern = new Regex(@"\S+");

        /// <summary>
        /// "search_limit relative 1.5" yields the tokens [search_limit, relative, 1.5], giving type
        /// "relative" and distance 1.5. If the number does not parse, TryParse leaves the distance
        /// at 0. With fewer than three tokens, the indexer throws ArgumentOutOfRangeException.
        /// </summary>
        private static void ParseSearchLimit(string line, out bool applySearchLimit, out float searchLimitDistance, out string searchLimitType)
        {
            applySearchLimit = true;
            var matches = nonWhiteSpacePattern.Matches(line);
            searchLimitType = matches[1].Value;
            Single.TryParse(matches[2].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out searchLimitDistance);
        }

        /// <summary>
        /// Tokens 1–8 are two residue/chain/number/atom groups and token 9 is the maximum distance.
        /// Token 10 is skipped and tokens 11 onward are joined with single spaces into Notes. For
        /// "linktype LYS A 1 NZ LYS A 2 NZ 11.4 # near loop", Notes becomes "near loop".
        /// </summary>
        public static LinkType ParseLinkTypeLine(string l)
        {
            var matches = nonWhiteSpacePattern.Matches(l);

            return new LinkType { ResType1 = matches[1].Value, Chain1 = matches[2].Value, ResNum1 = matches[3].Value, AtomType1 = matches[4].Value, ResType2 = matches[5].Value, Chain2 = matches[6].Value, ResNum2 = matches[7].Value, AtomType2 = matches[8].Value, MaxDist = float.Parse(matches[9].Value, CultureInfo.InvariantCulture), Notes = String.Join(" ", matches.OfType<Match>().ToList().Skip(11)) };


        }

        /// <summary>
        /// Keeps everything before the first '#', or the whole line if there is none. "pgood 0.7 #
        /// prior" becomes "pgood 0.7 ", and callers trim the remainder.
        /// </summary>
        private static string ClearFortranComment(string l)
        {
            int loc = l.IndexOf('#');
            return l.Substring(0, loc != -1 ? loc : l.Length);
        }

        /// <summary>
        /// The text after the 10-character "experiment" keyword names both the experiment and its
        /// reagent. The block ends at a line that starts with "end" in its first column, or at end
        /// of stream. Lines that are not linktype, observed or deadend are ignored.
        /// </summary>
        private static XLExperiment ParseExperiment(string firstLine, StreamReader stream)
        {
            var result = new XLExperiment(firstLine.Substring(10).Trim());
            result.Reagent.Name = firstLine.Substring(10).Trim();

            string line = "";

            while ((line = stream.ReadLine()) != null && !line.StartsWith("end"))
            {
                // Trimming lets indented entries match, while the loop condition tests the
                // untrimmed line, so an indented "end" does not close the block.
                switch (line.Trim())
                {
                    case string em when em.StartsWith("linktype"):
                        result.Reagent.LinkTypes.Add(ParseLinkTypeLine(em));
                        break;
                    case string em when em.StartsWith("observed"):
                        result.ObservedCrossLinks.Add(ParseObservedLinkLine(em));
                        break;

                    case string em when em.StartsWith("deadend"):
                        // Dead ends share the ObservedCrossLinks list with pair links and are told
                        // apart only by IsDeadEnd.
                        result.ObservedCrossLinks.Add(ParseDeadEndLinkLine(em));
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads a single residue from tokens 1–3. Residue2 stays null, so writers must check
        /// IsDeadEnd before touching it.
        /// </summary>
        public static ObservedCrossLink ParseDeadEndLinkLine(string l)
        {
            var matches = nonWhiteSpacePattern.Matches(l);

            return new ObservedCrossLink { Residue1 = new Residue { ResType = matches[1].Value, Chain = matches[2].Value, ResidueNumber = int.Parse(matches[3].Value) }, Residue2 = null, IsDeadEnd = true };
        }

        /// <summary>
        /// Tokens 1–3 and 4–6 give the two residues. A non-integer residue number makes int.Parse
        /// throw.
        /// </summary>
        public static ObservedCrossLink ParseObservedLinkLine(string l)
        {
            var matches = nonWhiteSpacePattern.Matches(l);

            return new ObservedCrossLink { Residue1 = new Residue { ResType = matches[1].Value, Chain = matches[2].Value, ResidueNumber = int.Parse(matches[3].Value) }, Residue2 = new Residue { ResType = matches[4].Value, Chain = matches[5].Value, ResidueNumber = int.Parse(matches[6].Value) } };

        }

        private static string ParseLinkDir(string l, string directory)
        {
            l = ClearFortranComment(l);
            // Seven characters is the length of "linkdir"; surrounding spaces and double quotes
            // are trimmed off.
            var val = l.Substring(7).Trim(new char[] { ' ', '"' });
            return val;
        }
        /// <summary>
        /// Seven characters is also the length of "pdbfile". Path.GetFullPath serves only as a
        /// validity check, and any failure there becomes a generic "PDBFile not valid!" exception.
        /// </summary>
        private static FileInfo ParsePDBFileFromInput(string l ,string directory)
        {
            l = ClearFortranComment(l);

            var val = l.Substring(7).Trim(new char[] { ' ', '"' });
            try
            {
                Path.GetFullPath(val);
            }
            catch
            {
                throw new Exception("PDBFile not valid!");
            }

            // Paths starting with '.' are taken relative to the input file's folder. For example,
            // "./model.pdb" with directory "/data/run" gives "/data/run/./model.pdb". Any other
            // relative path is resolved by FileInfo against the process's current directory.
            if (val.StartsWith("."))
            {
                return new FileInfo(Path.Combine(directory, val));
            }
            else
            {
                return new FileInfo(val);
            }
        }

        
        /// <summary>
        /// Only the PDB file's name is written, as "./name". When the output is parsed again, that
        /// leading '.' resolves it against the new input file's folder. A null or missing file
        /// writes "./".
        /// </summary>
        public static string Unparse(List<XLExperiment> experiments, InputSettings settings, FileInfo pdbFile, string linkDir)
        {
            var pdbFileString = @"./";
            if (pdbFile != null && pdbFile.Exists)
                pdbFileString = @"./" + pdbFile.Name;


            // Each placeholder is replaced with a full keyword line. A ScoreCut of 0.25 becomes
            // "scorecut 0.25d0", which ParseFromFile reads back as 0.25. PGood of 0.7f is rounded
            // to two places and written as "pgood 0.7". When OnlyInterchain is false its
            // placeholder becomes empty, and RandomSeed writes "random" for any non-integer seed.
            string resultString = new StringBuilder(Resources.InputModelFull)
                                .Replace("<PDBFILE>", @"pdbfile " + "\""+ pdbFileString + "\"")
                                .Replace("<READATOMS>", @"readatoms " + settings.ReadAtoms + " # Which atoms to consider (all/heavy(no-H)/backbone/backplusCB)")
                                .Replace("<PRINTLINKS>", @"printlinks " + (settings.PrintLinks ? "yes" : "no"))
                                .Replace("<LINKDIR>", @"linkdir " + "\"" + linkDir + "\"")
                                .Replace("<XLTOCOMPUTE>", "compute " + settings.XLtoCompute)
                                .Replace("<ONLYINTERCHAIN>", settings.OnlyInterchain ? "interchain" : "")
                                .Replace("<SCORECUT>", string.Format(CultureInfo.InvariantCulture, "scorecut {0:0.0###}d0", settings.ScoreCut))
                                .Replace("<CROSSLINKEXPERIMENTS>", ExperimentsToText(experiments))
                                .Replace("<PGOOD>", string.Format(CultureInfo.InvariantCulture, "pgood {0}", Math.Round(settings.PGood, 2)))
                                .Replace("<PBAD>", string.Format(CultureInfo.InvariantCulture, "pbad {0}", Math.Round(settings.PBad, 2)))
                                .Replace("<VDWRAD>", string.Format(CultureInfo.InvariantCulture, "vdwrad {0}", settings.VDWRad))
                                .Replace("<PRINT>", "print " + (settings.ExtensivePrint ? "1" : "0"))
                                .Replace("<PRINTNOTFOUND>", "printnotfound " + (settings.PrintNotFoundXL ? "yes" : "no"))
                                .Replace("<PRINTALLFOUND>", "printallfound " + (settings.PrintAllFound ? "yes" : "no"))
                                .Replace("<PRINTPDBNOTFOUND>", "printPDBnotfound " + (settings.PrintPDBNotFound ? "yes" : "no"))
                                .Replace("<QUITGOOD>", "quitgood " + (settings.QuitGood ? "yes" : "no"))
                                .Replace("<DBOND>", string.Format(CultureInfo.InvariantCulture, "dbond {0}", settings.DBond))
                                .Replace("<KBOND>", string.Format(CultureInfo.InvariantCulture, "kbond {0}", settings.KBond))
                                .Replace("<KPATH>", string.Format(CultureInfo.InvariantCulture, "kpath {0}", settings.KPath))
                                .Replace("<KVDW>", string.Format(CultureInfo.InvariantCulture, "kvdw {0}", settings.KVDW))
                                .Replace("<NTRIAL>", string.Format("ntrial {0}", settings.NTrial))
                                .Replace("<NBEST>", string.Format("nbest {0}", settings.NBest))
                                .Replace("<MAXFUNC>", string.Format("maxfunc {0}", settings.MaxFunc))
                                .Replace("<MAXCG>", string.Format("maxcg {0}", settings.MaxCG))
                                .Replace("<RANDOMSEED>", "seed " + settings.RandomSeed)
                                .Replace("<SEARCH_LIMIT>", string.Format(CultureInfo.InvariantCulture, "search_limit {0} {1}", settings.SearchLimitType, settings.SearchLimitDistance)).ToString();
            
            return resultString;
        }

        /// <summary>
        /// Each experiment becomes a block of header and column comments, one linktype line per
        /// link type, the observed and dead-end lines, and a closing "end experiment" line.
        /// </summary>
        private static string ExperimentsToText(List<XLExperiment> experiments)
        {
            StringBuilder result = new StringBuilder();

            foreach (XLExperiment exp in experiments)
            {
                // The embedded "\n" plus AppendLine's own newline leave a blank line after the
                // header.
                result.AppendLine($"experiment {exp.Name}\n");
                result.AppendLine("  # Possible types of cross-links and maximum distances");
                result.AppendLine("  #        ResType  Chain  ResNum   AtomType    ResType  Chain  ResNum   AtomType  MaxDist ");
                foreach (LinkType l in exp.Reagent.LinkTypes)
                {
                    // MaxDist uses the invariant culture so the parser reads it back correctly;
                    // Notes is not written out.
                    result.AppendLine($"  linktype   {l.ResType1}     {l.Chain1}     {l.ResNum1}      {l.AtomType1}          {l.ResType2}     {l.Chain2}     {l.ResNum2}       {l.AtomType2}        {l.MaxDist.ToString(CultureInfo.InvariantCulture)}");
                }

                result.AppendLine();
                foreach (ObservedCrossLink l in exp.ObservedCrossLinks)
                {
                    // Dead ends have no second residue, so they must be routed here before
                    // UnparseObservedCrossLink would dereference Residue2.
                    if (l.IsDeadEnd)
                    {
                        result.AppendLine(UnparseDeadendCrossLink(l));
                        continue;
                    }
                        result.AppendLine(UnparseObservedCrossLink(l));
                }

                result.AppendLine();
                // The line starts with "end" in its first column, which is what ParseExperiment
                // needs to close the block. The two '\n' characters add blank lines after it.
                result.AppendLine($@"end experiment {exp.Name} {'\n'}{'\n'}");
            }


            return result.ToString();
        }

        /// <summary>
        /// Writes "deadend" followed by the type, chain and number tokens that ParseDeadEndLinkLine
        /// reads back as tokens 1–3.
        /// </summary>
        public static string UnparseDeadendCrossLink(ObservedCrossLink xl)
        {
            return $"  deadend {xl.Residue1.ResType} {xl.Residue1.Chain} {xl.Residue1.ResidueNumber}"; 
        }

        /// <summary>
        /// The six residue tokens appear in the same order ParseObservedLinkLine indexes them; the
        /// double space between the residues is ignored when the line is tokenised.
        /// </summary>
        public static string UnparseObservedCrossLink(ObservedCrossLink xl)
        {
            return $"  observed {xl.Residue1.ResType} {xl.Residue1.Chain} {xl.Residue1.ResidueNumber}  {xl.Residue2.ResType} {xl.Residue2.Chain} {xl.Residue2.ResidueNumber}";
        }
    }
}
