using System;
using System.Linq;

namespace TopolinkWrapper.Input
{
    [Serializable]
    public class InputSettings
    {
        public InputSettings()
        {

        }

        #region Fields

        /// <summary>
        /// Option to print the links.
        /// Settings keyword: printlinks
        /// </summary>
        public bool PrintLinks { get; set; } = false;

        /// <summary>
        /// The tag to mark the end of the pdb file for parsing.
        /// Settings keyword: endread
        /// </summary>
        public string EndReadTag { get; set; } = "ENDMDL";

        /// <summary>
        /// Atoms to be considered in topology calculations.
        /// Settings keyword: readatoms
        /// </summary>
        public string ReadAtoms { get; set; } = OptionsReadAtoms[0];

        private string randomSeed = "random";

        /// <summary>
        /// Cross-links types to be computed.
        /// Settings keyword: compute
        /// </summary>
        public string XLtoCompute { get; set; } = OptionsXLtoCompute[0];

        /// <summary>
        /// Option if only the interchain model should be computed.
        /// Settings keyword: interchain
        /// </summary>
        public bool OnlyInterchain { get; set; } = false;

        /// <summary>
        /// Excludes the worst scoring from the computed models.
        /// Settings keyword: scorecut
        /// </summary>
        public float ScoreCut { get; set; } = 0;

        /// <summary>
        /// Probability that any given distance restraint is right.
        /// Settings keyword: pgood
        /// </summary>
        public float PGood { get; set; } = 0.7f;

        /// <summary>
        /// Probability that any given distance restraint is wrong.
        /// Settings keyword: pbad
        /// </summary>
        public float PBad { get; set; } = 0.01f;

        /// <summary>
        /// Backbone atoms will not get closer to each other than this value.
        /// Settings keyword: vdwrad
        /// </summary>
        public float VDWRad { get; set; } = 3;

        /// <summary>
        /// Option to write more in the output file.
        /// Settings keyword: print
        /// </summary>
        public bool ExtensivePrint { get; set; } = false;

        /// <summary>
        /// Option to write cross-links not found into output file.
        /// Settings keyword: printnotfound
        /// </summary>
        public bool PrintNotFoundXL { get; set; } = true;

        /// <summary>
        /// Option to write cross-links found into output file.
        /// Settings keyword: printallfound
        /// </summary>
        public bool PrintAllFound { get; set; } = true;

        /// <summary>
        /// Option to write PDB not found cross-links into output file.
        /// Settings keyword: printPDBnotfound
        /// </summary>
        public bool PrintPDBNotFound { get; set; } = true;

        /// <summary>
        /// Option to quit if good models are found.
        /// Settings keyword: quitgood
        /// </summary>
        public bool QuitGood { get; set; } = false;

        /// <summary>
        /// Determine how power of restraints.
        /// Settings keyword: dbond, kbond, kpath, kvdw
        /// </summary>
        public float DBond { get; set; } = 1.5f;
        public float KBond { get; set; } = 10;
        public float KPath { get; set; } = 10;
        public float KVDW { get; set; } = 2;

        /// <summary>
        /// Set limits on parameters involved in the restraints
        /// Settings keyword: search_limit
        /// </summary>
        public float SearchLimitDistance { get; set; } = 1.5f;
        public string SearchLimitType { get; set; } = "relative";

        //  IMPORTANT RANDOM SEEDS: set some positive values, a higher accuracy you need set these values higher. 
        //  CorrectSPP (internal) and topology.out (you can change the name) will be reproducible (the same) 
        //  again if you use the positive values. Otherwise, if you set zero or minus values, you will get 
        //  the different data (sets of models) again even using the same input files your calculation.
        //  Ntrial can be used to get good enough sampling. If you use higher values of Ntrial, random seeds are 
        //  reset automatically. Let see which random seeds or Ntrial you use and which experiment you tried.
        //  First step, you set Ntrial 200 and random seeds = 21534331. Afterwards you can set random seeds = 
        //  zaro or minus, but remember the best results (the most topologically consistent results from 
        //  different sets of models). Then next time set seeds to positive value and try the best options. 
        //  (NTrial is setting the sampling accuracy and seeds is the proper sampling set. 
        /// <summary>
        /// How many times to try randomizing.
        /// Settings keyword: ntrial
        /// </summary>
        public int NTrial { get; set; } = 200;
        /// <summary>
        /// Max number of candidates ununsured collected
        /// Settings keyword: nbest
        /// </summary>
        public int NBest { get; set; } = 5;
        /// <summary>
        /// How many functional evalutations per cycle?
        /// Settings keyword: maxfunc
        /// </summary>
        public int MaxFunc { get; set; } = 50;
        /// <summary>
        /// Number of conjugate gradient cycles that are run.
        /// Settings keyword: maxcg
        /// </summary>
        public int MaxCG { get; set; } = 20;
        public string RandomSeed
        {
            get
            {
                if (int.TryParse(randomSeed, out int result))
                    return result.ToString();
                else
                {
                    Console.WriteLine("Getting Random value NAN. Defaulting to \"random\"");
                    return "random";
                }
            }
            set
            {
                if (int.TryParse(value, out int result))
                    randomSeed = value;
                else
                {
                    Console.WriteLine("Setting Random value NAN. Defaulting to \"random\"");
                    randomSeed = "random";
                }
            }
        }

        #endregion Fields

        #region Options

        public static string[] OptionsReadAtoms = new string[] { "heavy", "all", "backbone", "backplusCB" };
        public static string[] OptionsXLtoCompute = new string[] { "observed", "reactive", "all" };

        #endregion Options


        #region Functions
        internal void SetReadAtoms(string v)
        {
            if (OptionsReadAtoms.Contains(v))
            {
                ReadAtoms = OptionsReadAtoms[OptionsReadAtoms.ToList().IndexOf(v)];
            }
            else
            {
                ReadAtoms = OptionsReadAtoms[0];
            }
        }

        internal void SetCompute(string v)
        {
            if (OptionsXLtoCompute.Contains(v))
            {
                XLtoCompute = OptionsXLtoCompute[OptionsXLtoCompute.ToList().IndexOf(v)];
            }
            else
            {
                XLtoCompute = OptionsXLtoCompute[0];
            }
        }

        #endregion Functions

        public static InputSettings GetDefaultParameters()
        {
            return new InputSettings();
        }
    }
}
