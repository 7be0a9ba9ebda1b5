/*
 * Holds one project's input, output, name and save folder, and builds the starting project used
 * before anything is loaded or saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TopolinkWrapper;
using TopolinkWrapper.Input;
using TopolinkWrapper.Output;

namespace TopolinkUI.ProjectManagement
{


    [Serializable()]
    public class ProjectPackage
    {
        private InputPackage input;
        private OutputPackage output = null;

        private DirectoryInfo saveDirectory;

        public string ProjectName { get; set; }
        public InputPackage Input { get => input; set => input = value; }
        public OutputPackage Output { get => output; set => output = value; }
        public DirectoryInfo SaveDirectory { get => saveDirectory; set => saveDirectory = value; }

        /// <summary>
        /// The starting project has no experiments, default settings, no PDB file, no output and no
        /// save directory. Its LinkDir uses the same OutputPDBs folder name that saving creates.
        /// </summary>
        internal static ProjectPackage GetInitialProject()
        {
            return new ProjectPackage()
            {
                input = new InputPackage()
                {
                    Experiments = new List<XLExperiment>(),
                    Settings = InputSettings.GetDefaultParameters(),
                    LinkDir = "./OutputPDBs",
                    PdbFile = null
                }
            };
        }

    }
}
