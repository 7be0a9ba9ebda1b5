/*
 * Holds the parsed result of one TopoLink run: cross-links, per-experiment statistics, errors and
 * final results, along with the raw output and the statistics text. The list and result properties
 * create empty values on first read, and only this assembly can replace them. After parsing,
 * UpdatePDBOutputPaths links each cross-link to a model file in the link folder. It does this by
 * decoding each file name back into residue, chain, number and atom for both ends, then matching
 * those values against the parsed links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace TopolinkWrapper.Output
{
    [Serializable]
    public class OutputPackage
    {
        List<ObservedCrossLink> crossLinks;
        List<OutputStatistics> statistics;
        List<TopolinkError> errors;
        OutputFinalResults finalResults;

        public string FullText { get; set; }
        public string StatisticsAsText { get; set; }

        public List<ObservedCrossLink> CrossLinks
        {
            get
            {
                if (crossLinks == null)
                    crossLinks = new List<ObservedCrossLink>();


                return crossLinks;
            }
            internal set
            {
                crossLinks = value;
            }
        }

        public List<OutputStatistics> Statistics
        {
            get
            {
                if (statistics == null)
                    statistics = new List<OutputStatistics>();


                return statistics;
            }
            internal set
            {
                statistics = value;
            }
        }

        public List<TopolinkError> Errors
        {
            get
            {
                if (errors == null)
                    errors = new List<TopolinkError>();
                return errors;
            }
            internal set
            {
                errors = value;
            }
        }

        /// <summary>
        /// Only files whose extension is exactly ".pdb" are considered. The extension check is
        /// case-sensitive, so ".PDB" files are skipped.
        /// </summary>
        internal void UpdatePDBOutputPaths(string linkDirFolder)
        {
            Console.WriteLine("Starting Output PDB files update from folder: " + linkDirFolder);

            List<FileInfo> pdbFiles = Directory.GetFiles(linkDirFolder).Select(a=> new FileInfo(a)).Where(a=>a.Extension == ".pdb").ToList();

            Console.WriteLine(string.Format("Found {0} pdb files.", pdbFiles.Count()));
            // Every path is cleared first so that links with no matching file end up with a null
            // path, not one left over from an earlier call.
            CrossLinks.ForEach(a => a.Output.PDBFilePath = null);

            int correct = 0;
            foreach (var entry in pdbFiles)
            {

                string[] split = ParseFileName(entry.Name);
                // Find returns the first matching link only, so if two links have identical keys,
                // only the first gets the path. The residue number is compared as its integer's
                // string form, so a file token such as "012" would not match residue 12.
                ObservedCrossLink crossLink = this.CrossLinks.Find(a => a.Residue1.ResType == split[0] && a.Residue1.Chain == split[1] && a.Residue1.ResidueNumber.ToString() == split[2] && a.Output.Atom1 == split[3] && a.Residue2.ResType == split[4] && a.Residue2.Chain == split[5] && a.Residue2.ResidueNumber.ToString() == split[6] && a.Output.Atom2 == split[7]);

                if (crossLink == null)
                    continue;

                crossLink.Output.PDBFilePath = entry.FullName;
                crossLink.Output.IsPDBSelected = true;
                correct++;
            }

            Console.WriteLine(string.Format("Finished updating PDB files. {0} associations succeeded.", correct));
        }

        /// <summary>
        /// Example: "model_LYSA12CB-LYSB34NZ.pdb" keeps only the part after the last underscore,
        /// "LYSA12CB-LYSB34NZ". It splits on '-' into two halves. The pattern then splits
        /// "LYSA12CB" into "LYS", "A", "12", "CB", because a run of capitals matches at most three
        /// letters. With no underscore, LastIndexOf gives -1 and the whole name is used. Only the
        /// first four tokens of each half are read, and fewer than four, or a missing '-', throws.
        /// </summary>
        private string[] ParseFileName(string name)
        {

            string nonspacepattern = @"[A-Z]{1,3}|\d+";
            
            int lastindex = name.LastIndexOf('_');
            string[] containers = name.Substring(lastindex+1).Replace(".pdb", "").Split(new char[] { '-' });

            var c1 = Regex.Matches(containers[0], nonspacepattern);
            var c2 = Regex.Matches(containers[1], nonspacepattern);

            string restType1 = c1[0].Value;
            string chain1 = c1[1].Value;
            string res1 = c1[2].Value;
            string atom1 = c1[3].Value;

            string restType2 = c2[0].Value;
            string chain2 = c2[1].Value;
            string res2 = c2[2].Value;
            string atom2 = c2[3].Value;

            return new string[] { restType1, chain1, res1, atom1, restType2, chain2, res2, atom2 };
        }

        public OutputFinalResults FinalResults {
            get
            {
                if (this.finalResults == null)
                    finalResults = new OutputFinalResults();
                
                return finalResults;
            }
            internal set
            {
                this.finalResults = value;
            }
        }
    }

}
