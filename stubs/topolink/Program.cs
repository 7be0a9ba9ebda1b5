/*
 * Plain stand-in for the external TopoLink program, which no registry serves. It is called as
 * TopolinkProcess calls it:  topolink "<input file>" -o "<output file>"
 * It reads the input file that InputParser.Unparse writes and the PDB file's atoms, and writes an
 * output file in the form that OutputParser reads. The real program searches for a path around
 * the protein's atoms; that search is not rebuilt: here the topological distance of a link is the
 * straight-line distance between its two atoms.
 *
 * What it writes, for each experiment:
 * - Pairs: with "compute observed" each observed link, joined by the first link type that matches
 *   it; with "reactive" or "all" every pair of residues that a link type matches, observed YES
 *   when it is one of the experiment's observed links, else NO. With "interchain", pairs on one
 *   chain are left out. A link type matches two residues when its residue types are theirs (in
 *   either order) and its chains and residue numbers are "all" or equal; the link joins its atoms.
 * - Each pair: result "OK: FOUND" when the distance is within the link type's maximum, else
 *   "BAD: EUCL"; minimum distance 0. The counts "n/ m" are, for the observed one, how many of the
 *   two residues are in an observed or dead-end link of the experiment, of 2, and, for the
 *   reactive one, how many are of a residue type of its link types, of 2. The first flag pair
 *   tells per residue (Y or N) whether it is in an observed or dead-end link, the second whether
 *   its link atom is in the structure.
 * - An observed link whose residue or atom is not in the structure, or that no link type
 *   matches, gives an ERROR block instead of a pair.
 * - Statistics: type-reactive pairs = pairs written; observed reactive pairs = those observed,
 *   within reach (OK) or out of reach (BAD); missing links = non-observed pairs within reach;
 *   observed links = observed lines, in the structure or not; score sum = consistent pairs minus
 *   inconsistent pairs; sensitivity = within reach / (within reach + missing links); false
 *   assignment = out of reach / observed reactive pairs (each 0 when the divisor is 0);
 *   experimental likelihood = product over observed pairs of (1 - false assignment) when within
 *   reach and false assignment when not; user likelihood = the same product with pgood and pbad;
 *   each with its natural logarithm.
 * - Final results: experiments, pairs, observed links, consistent and inconsistent observed
 *   pairs, consistent and inconsistent non-observed pairs, the sum of the user log-likelihoods and
 *   the product of the user likelihoods.
 * - With "printlinks yes", each link found is written into linkdir as a PDB file holding the
 *   ATOM records of its two residues.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace TopolinkStandIn
{
    class Atom
    {
        public string Name;
        public double X, Y, Z;
        public string Record;
    }

    /// <summary>A residue of the structure, with its atoms.</summary>
    class Res : ResidueRef
    {
        public List<Atom> Atoms = new List<Atom>();

        public Atom Find(string name) => Atoms.Find(a => a.Name == name);
    }

    class LinkTypeLine
    {
        public string[] Side1;
        public string[] Side2;
        public double MaxDist;

        // Side: ResType, Chain, ResNum, AtomType
        public static bool SideMatches(string[] side, Res r) =>
            side[0] == r.Type && (side[1] == "all" || side[1] == r.Chain) && (side[2] == "all" || side[2] == r.Number.ToString());
    }

    class ResidueRef
    {
        public string Type;
        public string Chain;
        public int Number;
        public override string ToString() => $"{Type} {Chain} {Number}";
    }

    class Experiment
    {
        public string Name;
        public List<LinkTypeLine> LinkTypes = new List<LinkTypeLine>();
        public List<ResidueRef[]> Observed = new List<ResidueRef[]>();
        public List<ResidueRef> DeadEnds = new List<ResidueRef>();
    }

    class Pair
    {
        public Res R1, R2;
        public Atom A1, A2;
        public LinkTypeLine LinkType;
        public bool Observed;
        public double Distance => Math.Sqrt(Math.Pow(A1.X - A2.X, 2) + Math.Pow(A1.Y - A2.Y, 2) + Math.Pow(A1.Z - A2.Z, 2));
        public bool Found => Distance <= LinkType.MaxDist;
        public bool Consistent => Found == Observed;
    }

    static class Program
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static string pdbFile;
        static string linkDir = "";
        static string endRead = "ENDMDL";
        static bool printLinks;
        static string compute = "observed";
        static bool interchain;
        static double pgood = 0.7, pbad = 0.01;
        static readonly List<Experiment> experiments = new List<Experiment>();

        static int Main(string[] args)
        {
            if (args.Length < 3 || args[1] != "-o")
            {
                Console.Error.WriteLine("usage: topolink <input file> -o <output file>");
                return 1;
            }

            string inputDir = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            ReadInput(args[0]);
            List<Res> structure = ReadPdb(Path.Combine(inputDir, pdbFile));

            var links = new StringBuilder();
            var errors = new StringBuilder();
            var stats = new StringBuilder("RESULTS:\n\n");
            var all = new List<Pair>();
            int observedLinks = 0;
            double logLikelihoodSum = 0, likelihoodProduct = 1;

            foreach (Experiment exp in experiments)
            {
                List<Pair> pairs = Pairs(exp, structure, errors, out int notInStructure);
                foreach (Pair p in pairs)
                    links.AppendLine(LinkLine(exp, p));
                all.AddRange(pairs);
                observedLinks += exp.Observed.Count;

                int obsPairs = pairs.Count(p => p.Observed);
                int reachY = pairs.Count(p => p.Observed && p.Found);
                int reachN = obsPairs - reachY;
                int missing = pairs.Count(p => !p.Observed && p.Found);
                double falseAssignment = obsPairs == 0 ? 0 : (double)reachN / obsPairs;
                double expLikelihood = 1, userLikelihood = 1;
                foreach (Pair p in pairs.Where(p => p.Observed))
                {
                    expLikelihood *= p.Found ? 1 - falseAssignment : falseAssignment;
                    userLikelihood *= p.Found ? pgood : pbad;
                }
                logLikelihoodSum += Math.Log(userLikelihood);
                likelihoodProduct *= userLikelihood;

                stats.AppendLine("Experiment: " + exp.Name);
                stats.AppendLine("  Number of type-reactive atom pairs: " + pairs.Count);
                stats.AppendLine("  Observed reactive atom pairs: " + obsPairs);
                stats.AppendLine("  Observed reactive pairs within reach: " + reachY);
                stats.AppendLine("  Observed reactive pairs out of reach: " + reachN);
                stats.AppendLine("  Missing links: " + missing);
                stats.AppendLine("  Observed links: " + exp.Observed.Count);
                stats.AppendLine("  Observed links in the structure: " + (exp.Observed.Count - notInStructure));
                stats.AppendLine("  Observed links not in the structure: " + notInStructure);
                stats.AppendLine("  Score sum: " + (pairs.Count(p => p.Consistent) - pairs.Count(p => !p.Consistent)));
                stats.AppendLine("  Sensitivity: " + Num(reachY + missing == 0 ? 0 : (double)reachY / (reachY + missing)));
                stats.AppendLine("  False assignment: " + Num(falseAssignment));
                stats.AppendLine("  Experimental likelihood: " + Num(expLikelihood));
                stats.AppendLine("  Experimental log-likelihood: " + Num(Math.Log(expLikelihood)));
                stats.AppendLine("  User likelihood: " + Num(userLikelihood));
                stats.AppendLine("  User log-likelihood: " + Num(Math.Log(userLikelihood)));
                stats.AppendLine($"  Using: pgood = {Num(pgood)}; pbad = {Num(pbad)}");
                stats.AppendLine("  " + new string('-', 60));
            }

            string[] finals =
            {
                experiments.Count + " : Number of experiments",
                all.Count + " : Number of pairs",
                observedLinks + " : Number of observed links",
                all.Count(p => p.Observed && p.Found) + " : Consistent observed pairs",
                all.Count(p => p.Observed && !p.Found) + " : Inconsistent observed pairs",
                all.Count(p => !p.Observed && !p.Found) + " : Consistent non-observed pairs",
                all.Count(p => !p.Observed && p.Found) + " : Inconsistent non-observed pairs",
                Num(logLikelihoodSum) + " : Sum of user log-likelihoods",
                Num(likelihoodProduct) + " : Product of user likelihoods",
            };
            stats.AppendLine("FINAL RESULTS:");
            for (int i = 0; i < finals.Length; i++)
                stats.AppendLine($"RESULT{i}: {finals[i]}");

            File.WriteAllText(args[2], errors.ToString() + links + "\n" + stats);

            if (printLinks)
                WriteLinkPdbs(all.Where(p => p.Found), Path.Combine(inputDir, linkDir));
            return 0;
        }

        static string Num(double v) => v.ToString("0.######", Inv);

        static string RestOf(string line, string keyword) => line.Substring(keyword.Length).Trim().Trim('"');

        static ResidueRef Ref(string[] t, int i) =>
            new ResidueRef { Type = t[i], Chain = t[i + 1], Number = int.Parse(t[i + 2], Inv) };

        static void ReadInput(string path)
        {
            Experiment exp = null;
            foreach (string raw in File.ReadLines(path))
            {
                int hash = raw.IndexOf('#');
                string line = (hash >= 0 ? raw.Substring(0, hash) : raw).Trim();
                string[] t = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0)
                    continue;

                if (exp != null)
                {
                    switch (t[0])
                    {
                        case "linktype":
                            exp.LinkTypes.Add(new LinkTypeLine
                            {
                                Side1 = t.Skip(1).Take(4).ToArray(),
                                Side2 = t.Skip(5).Take(4).ToArray(),
                                MaxDist = double.Parse(t[9], Inv)
                            });
                            break;
                        case "observed":
                            exp.Observed.Add(new[] { Ref(t, 1), Ref(t, 4) });
                            break;
                        case "deadend":
                            exp.DeadEnds.Add(Ref(t, 1));
                            break;
                        case "end":
                            exp = null;
                            break;
                    }
                    continue;
                }

                switch (t[0])
                {
                    case "exit":
                        return;
                    case "pdbfile":
                        pdbFile = RestOf(line, "pdbfile");
                        break;
                    case "linkdir":
                        linkDir = RestOf(line, "linkdir");
                        break;
                    case "endread":
                        endRead = t[1];
                        break;
                    case "printlinks":
                        printLinks = t.Length > 1 && t[1] == "yes";
                        break;
                    case "compute":
                        compute = t[1];
                        break;
                    case "interchain":
                        interchain = true;
                        break;
                    case "pgood":
                        pgood = double.Parse(t[1], Inv);
                        break;
                    case "pbad":
                        pbad = double.Parse(t[1], Inv);
                        break;
                    case "experiment":
                        exp = new Experiment { Name = RestOf(line, "experiment") };
                        experiments.Add(exp);
                        break;
                }
            }
        }

        static List<Res> ReadPdb(string path)
        {
            var residues = new List<Res>();
            foreach (string line in File.ReadLines(path))
            {
                if (line.StartsWith(endRead))
                    break;
                if (!line.StartsWith("ATOM") && !line.StartsWith("HETATM"))
                    continue;

                string l = line.PadRight(54);
                string chain = l.Substring(21, 1).Trim();
                int number = int.Parse(l.Substring(22, 4), Inv);
                Res res = residues.Find(r => r.Chain == chain && r.Number == number);
                if (res == null)
                {
                    res = new Res { Type = l.Substring(17, 3).Trim(), Chain = chain, Number = number };
                    residues.Add(res);
                }
                res.Atoms.Add(new Atom
                {
                    Name = l.Substring(12, 4).Trim(),
                    X = double.Parse(l.Substring(30, 8), Inv),
                    Y = double.Parse(l.Substring(38, 8), Inv),
                    Z = double.Parse(l.Substring(46, 8), Inv),
                    Record = line
                });
            }
            return residues;
        }

        /// <summary>
        /// Joins two residues by a link type, in the link type's order, or returns null when it
        /// does not match them or one of its atoms is missing.
        /// </summary>
        static Pair Join(LinkTypeLine lt, Res a, Res b)
        {
            if (!LinkTypeLine.SideMatches(lt.Side1, a) || !LinkTypeLine.SideMatches(lt.Side2, b))
            {
                if (!LinkTypeLine.SideMatches(lt.Side1, b) || !LinkTypeLine.SideMatches(lt.Side2, a))
                    return null;
                (a, b) = (b, a);
            }
            Atom a1 = a.Find(lt.Side1[3]), a2 = b.Find(lt.Side2[3]);
            return a1 == null || a2 == null ? null : new Pair { R1 = a, R2 = b, A1 = a1, A2 = a2, LinkType = lt };
        }

        static bool IsObserved(Experiment exp, Res a, Res b) =>
            exp.Observed.Any(o => (Same(o[0], a) && Same(o[1], b)) || (Same(o[0], b) && Same(o[1], a)));

        static bool Same(ResidueRef r, Res res) => r.Type == res.Type && r.Chain == res.Chain && r.Number == res.Number;

        static List<Pair> Pairs(Experiment exp, List<Res> structure, StringBuilder errors, out int notInStructure)
        {
            var pairs = new List<Pair>();
            notInStructure = 0;

            foreach (ResidueRef[] o in exp.Observed)
            {
                Res a = structure.Find(r => Same(o[0], r)), b = structure.Find(r => Same(o[1], r));
                string name = $"observed link {o[0]} - {o[1]} of experiment {exp.Name}";
                Pair pair = a == null || b == null ? null : exp.LinkTypes.Select(lt => Join(lt, a, b)).FirstOrDefault(p => p != null);
                if (pair == null)
                {
                    notInStructure++;
                    errors.AppendLine(a == null || b == null
                        ? $"ERROR: Residue {(a == null ? o[0] : o[1])} of {name} is not in the structure."
                        : $"ERROR: No link type with atoms in the structure matches {name}.");
                    errors.AppendLine();
                }
                else if (compute == "observed" && !(interchain && a.Chain == b.Chain))
                {
                    pair.Observed = true;
                    pairs.Add(pair);
                }
            }

            if (compute == "observed")
                return pairs;

            foreach (LinkTypeLine lt in exp.LinkTypes)
            {
                for (int i = 0; i < structure.Count; i++)
                {
                    for (int j = i + 1; j < structure.Count; j++)
                    {
                        Pair p = Join(lt, structure[i], structure[j]);
                        if (p == null || (interchain && p.R1.Chain == p.R2.Chain))
                            continue;
                        if (pairs.Exists(q => q.A1 == p.A1 && q.A2 == p.A2 || q.A1 == p.A2 && q.A2 == p.A1))
                            continue;
                        p.Observed = IsObserved(exp, p.R1, p.R2);
                        pairs.Add(p);
                    }
                }
            }
            return pairs;
        }

        static string LinkLine(Experiment exp, Pair p)
        {
            bool InLink(Res r) => exp.Observed.Any(o => Same(o[0], r) || Same(o[1], r)) || exp.DeadEnds.Any(d => Same(d, r));
            bool Reactive(Res r) => exp.LinkTypes.Any(lt => lt.Side1[0] == r.Type || lt.Side2[0] == r.Type);
            bool inLink1 = InLink(p.R1), inLink2 = InLink(p.R2);
            int inLink = (inLink1 ? 1 : 0) + (inLink2 ? 1 : 0);
            int reactive = (Reactive(p.R1) ? 1 : 0) + (Reactive(p.R2) ? 1 : 0);

            return string.Format(Inv,
                "  LINK: {0,-4} {1,-2} {2,4} {3,-4} {4,-4} {5,-2} {6,4} {7,-4} {8,10:F3} {8,10:F3} {9,5} {10,10:F3} {11,10:F3}     {12} {13,4}/ 2 {14,4}/ 2 {15}{16} YY",
                p.R1.Type, p.R1.Chain, p.R1.Number, p.A1.Name, p.R2.Type, p.R2.Chain, p.R2.Number, p.A2.Name,
                p.Distance, p.Observed ? "YES" : "NO", 0.0, p.LinkType.MaxDist,
                p.Found ? "OK: FOUND" : "BAD: EUCL", inLink, reactive,
                inLink1 ? "Y" : "N", inLink2 ? "Y" : "N");
        }

        static void WriteLinkPdbs(IEnumerable<Pair> found, string dir)
        {
            Directory.CreateDirectory(dir);
            string baseName = Path.GetFileNameWithoutExtension(pdbFile);
            foreach (Pair p in found)
            {
                string name = $"{baseName}_{p.R1.Type}{p.R1.Chain}{p.R1.Number}{p.A1.Name}-{p.R2.Type}{p.R2.Chain}{p.R2.Number}{p.A2.Name}.pdb";
                var records = p.R1.Atoms.Concat(p.R2.Atoms).Select(a => a.Record).Append("END");
                File.WriteAllLines(Path.Combine(dir, name), records);
            }
        }
    }
}
