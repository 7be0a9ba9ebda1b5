/*
 * Holds everything needed to write one TopoLink input file: the cross-link experiments, the run
 * settings, the structure file and the folder where link models go. TopolinkProcess sets LinkDir
 * and swaps PdbFile before calling ToTextFile, so the text always reflects the current values.
 */
using System.Collections.Generic;
using System.IO;

namespace TopolinkWrapper.Input
{
    public class InputPackage
    {
        List<XLExperiment> experiments;
        InputSettings settings;
        FileInfo pdbFile = null;
        string linkDir = null;

        public List<XLExperiment> Experiments
        {
            // The list is created on first read and then kept, so callers can add experiments
            // without setting the property first. Setting it to null makes the next read create a
            // fresh empty list.
            get => experiments != null ? experiments : (experiments = new List<XLExperiment>());
            set => experiments = value;
        }
        public InputSettings Settings
        {
            // Like Experiments, a null value is replaced by a new default InputSettings on the
            // next read, so Settings is never null to callers.
            get => settings != null ? settings : (settings = new InputSettings());
            set => settings = value;
        }
        public FileInfo PdbFile
        {
            get => pdbFile;
            set => pdbFile = value;
        }
        public string LinkDir
        {
            get => linkDir;
            set => linkDir = value;
        }


        /// <summary>
        /// Reads through the properties rather than the fields, so any missing experiment list or
        /// settings is created before InputParser.Unparse serialises them.
        /// </summary>
        public string ToTextFile()
        {
            return InputParser.Unparse(Experiments, Settings, PdbFile, LinkDir);
        }
    }
}
