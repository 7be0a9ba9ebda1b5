/*
 * Carries the per-link values TopoLink reports for one cross-link, all kept as the raw text
 * tokens. It also holds the path of the matching link model file, which OutputPackage fills in
 * after parsing, and a derived flag that compares the computed result with whether the link was
 * observed.
 */
using System;
using System.Linq;

namespace TopolinkWrapper.Output
{
    public class OutputCrossLink
    {
        public string Atom1
        {
            get;
            set;
        }
        public string Atom2
        {
            get;
            set;
        }
        public string TopoDistance
        {
            get;
            set;
        }
        public string EuclideanDistance
        {
            get;
            set;
        }
        public string MinimumDistance
        {
            get;
            set;
        }
        public string MaximumDistance
        {
            get;
            set;
        }
        public string Result
        {
            get;
            set;
        }
        public string OBSRES
        {
            get;
            set;
        }
        public string REACRES
        {
            get;
            set;
        }
        public string RA1
        {
            get;
            set;
        }
        public string RA2
        {
            get;
            set;
        }
        public string AA
        {
            get;
            set;
        }
        public string Observed
        {
            get;
            set;
        }
        /// <summary>
        /// Set to true by OutputPackage.UpdatePDBOutputPaths when a model file in the link folder
        /// matches this link.
        /// </summary>
        public bool IsPDBSelected
        {
            get;
            set;
        } = false;
        public string PDBFilePath
        {
            get;
            set;
        }
        /// <summary>
        /// Recomputed on every read from Result and Observed; nothing is cached.
        /// </summary>
        public bool IsConsistent
        {
            get
            {
                return GetConsistency();
            }
        }

        private bool GetConsistency()
        {
            // True when Result contains "OK" and Observed contains "YES", or Result contains "BAD"
            // and Observed contains "NO". Any other mix gives false. A null Result or Observed
            // throws.
            if (Result.Contains("OK") && Observed.Contains("YES") || (Result.Contains("BAD") && Observed.Contains("NO")))
            {
                return true;
            }
            return false;
        }

    }
}
