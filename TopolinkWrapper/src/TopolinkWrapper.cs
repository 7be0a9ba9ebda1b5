/*
 * Defines the shared model types. ObservedCrossLink pairs two residues with the values parsed for
 * that link. LinkType describes one allowed residue pairing and distance for a reagent, and
 * ReagentCrossLinker groups these under a name. Residue identifies a residue by type, number and
 * chain and also lists the twenty standard three-letter amino acid codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopolinkWrapper.Output;
using TopolinkWrapper.Input;

namespace TopolinkWrapper
{
    public class ObservedCrossLink
    {
        public Residue Residue1
        {
            get; set;
        }

        public Residue Residue2
        {
            get; set;
        }

        public OutputCrossLink Output
        {
            get; set;
        }

        /// <summary>
        /// Defaults to false, and nothing here sets it.
        /// </summary>
        public bool IsDeadEnd
        {
            get; set;
        } = false;

        public ObservedCrossLink() { }

        /// <summary>
        /// Output is left null by this constructor; the parser sets it when it builds links from
        /// output.
        /// </summary>
        public ObservedCrossLink(Residue res1, Residue res2)
        {
            Residue1 = res1;
            Residue2 = res2;
        }
    }

    [Serializable]
    public class LinkType
    {

        public string ShortHand
        {
            get
            {
                // For example, ResType1 "LYS", ResType2 "LYS" and MaxDist 11.5 give "LYS LYS -
                // 11.5", with the float formatted by the current culture.
                return string.Format("{0} {1} - {2}", ResType1, ResType2, MaxDist);
            }
            
        }

        /// <summary>
        /// Defaults are "all" for chain and residue number, "CB" for atoms, null residue types, a
        /// MaxDist of 0 and empty notes.
        /// </summary>
        public string Chain1 { get; set; } = "all";
        public string ResType1 { get; set; } = null;
        public string ResNum1 { get; set; } = "all";
        public string AtomType1 { get; set; } = "CB";
        public string Chain2 { get; set; } = "all";
        public string ResType2 { get; set; } = null;
        public string ResNum2 { get; set; } = "all";
        public string AtomType2 { get; set; } = "CB";

        public float MaxDist { get; set; } = default;
        public string Notes { get; set; } = "";
        public LinkType() { }
    }

    [Serializable]
    public class ReagentCrossLinker
    {
        List<LinkType> linkTypes = null;

        public string Name
        {
            get;
            set;
        }

        public string Description
        {
            get; set;
        }

        public List<LinkType> LinkTypes
        {
            get
            {
                // A null list, including one passed to the constructor, becomes an empty list on
                // the next read.
                return linkTypes != null ? linkTypes : (linkTypes = new List<LinkType>());
            }
            set
            {
                linkTypes = value;
            }
        }

        public ReagentCrossLinker(string name, List<LinkType> linkTypes, string description) 
        {
            this.Name = name;
            this.LinkTypes = linkTypes;
            this.Description = description;
        }

        public ReagentCrossLinker() { }


        /// <summary>
        /// Compares the names, then the link types pair by pair in list order across all ten
        /// fields, with MaxDist compared as exact floats. The same link types in a different order
        /// give false, and Description is ignored. Null lists read as empty, but a null a or b
        /// throws.
        /// </summary>
        public static bool CompareProperties(ReagentCrossLinker a, ReagentCrossLinker b)
        {
            if (a.Name != b.Name)
                return false;

            if (a.LinkTypes.Count != b.LinkTypes.Count)
                return false;
            else
            {
                for (int z = 0; z < a.LinkTypes.Count; z++)
                {
                    var aa = a.LinkTypes[z];
                    var ab = b.LinkTypes[z];
                    if
                    (
                        aa.AtomType1 != ab.AtomType1 ||
                        aa.AtomType2 != ab.AtomType2 ||
                        aa.Chain1 != ab.Chain1 ||
                        aa.Chain2 != ab.Chain2 ||
                        aa.MaxDist != ab.MaxDist ||
                        aa.ResNum1 != ab.ResNum1 ||
                        aa.ResNum2 != ab.ResNum2 ||
                        aa.ResType1 != ab.ResType1 ||
                        aa.ResType2 != ab.ResType2 ||
                        aa.Notes != ab.Notes
                    )
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }

    public class Residue
    {
        public string ResType
        {
            get;
            set;
        }

        public int ResidueNumber
        {
            get; set;
        }

        public string Chain
        {
            get; set;
        }

        public Residue() { }

        /// <summary>
        /// The array is public and static, so every caller shares one instance.
        /// </summary>
        public static string[] AminoAcids = new string[20]
        {
            "ALA", "ARG",
            "ASN", "ASP",
            "CYS", "GLU",
            "GLN", "GLY",
            "HIS", "ILE",
            "LEU", "LYS",
            "MET", "PHE",
            "PRO", "SER",
            "THR", "TRP",
            "TYR", "VAL"
        };
    }
}
