/*
 * Saves and loads project folders, each recognised by a TopoSharp.settings file directly inside
 * it. Saving starts with a folder choice: an existing project folder is cleared of its known files
 * and rewritten in place, while any other folder gets a new named subfolder. The project folder
 * then receives input.txt, output.txt, the settings JSON and, in LinkTypes, only the reagents that
 * differ from the default library. The project's name and directory change only after all of that
 * succeeds. Loading reverses this, parsing whichever text files exist and adding the folder's
 * reagents to the current library.
 */
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using TopolinkUI.ReagentsManagement;
using TopolinkWrapper;
using TopolinkWrapper.Input;
using TopolinkWrapper.Output;

namespace TopolinkUI.ProjectManagement
{
    public static class SaveManager
    {
        public static bool SaveProject(ProjectPackage project)
        {
            string projectRootLocation = "";
            string projectName = "";

            CommonOpenFileDialog saveProjectDialog = new CommonOpenFileDialog() { IsFolderPicker = true };
            if (saveProjectDialog.ShowDialog() != CommonFileDialogResult.Ok)
            {
                return false;
            }

            DirectoryInfo chosenFolder = new DirectoryInfo(saveProjectDialog.FileName);

            if (IsTopoSharpFolder(chosenFolder))
            {
                MessageBoxResult buttonClicked = MessageBox.Show("Overwrite project " + Path.GetFileName(saveProjectDialog.FileName) + "?", "Overwrite", MessageBoxButton.YesNo);
                if (buttonClicked == MessageBoxResult.No)
                {
                    return false;
                }

                projectName = Path.GetFileName(saveProjectDialog.FileName);
                // Example: picking Work\ProjA, which holds the settings file, gives projectName
                // "ProjA" and root Work\, so the same folder is rewritten.
                projectRootLocation = Path.GetFullPath(Path.Combine(saveProjectDialog.FileName, "..\\"));

                // If clearing fails, the save stops before anything new is written.
                if (!ClearFolder(Path.Combine(projectRootLocation, projectName))) return false;
            }
            else
            {
                WindowProjectName projectNameWindow = new WindowProjectName();
                projectNameWindow.ShowDialog();
                if (!projectNameWindow.IsOk) return false;

                projectName = projectNameWindow.ProjectName;
                // Example: picking Work, which has no settings file, and entering "ProjB" creates
                // Work\ProjB.
                projectRootLocation = saveProjectDialog.FileName;
            }

            if (!AssembleProjectFolder(project, projectName, projectRootLocation)) {
                return false;
            }  
            else
            {
                // The name and directory are set only after the folder is written, so a failed
                // save leaves the project unsaved.
                UpdateProject(project, projectName, new DirectoryInfo(Path.Combine(projectRootLocation, projectName)));
                return true;
            }
        }        

        public static bool LoadProject(out ProjectPackage project)
        {
            project = null;

            CommonOpenFileDialog dialog = new CommonOpenFileDialog()
            {
                IsFolderPicker = true
            };

            if (dialog.ShowDialog() != CommonFileDialogResult.Ok)
            {
                return false;
            }

            DirectoryInfo chosenFolder = new DirectoryInfo(dialog.FileName);          

            // A folder without the settings file is rejected without any message.
            if (!IsTopoSharpFolder(chosenFolder))
            {
                return false;
            }


            FileInfo inputFile = new FileInfo( Path.Combine(chosenFolder.FullName, "input.txt"));
            FileInfo outputFile = new FileInfo( Path.Combine(chosenFolder.FullName, "output.txt"));


            InputPackage inputPackage;
            OutputPackage outputPackage;
            try
            {
                // A missing file gives a null package rather than an error, so a loaded project
                // may lack input or output.
                inputPackage = inputFile.Exists ? InputParser.ParseFromFile(inputFile.FullName) : null;
                outputPackage = outputFile.Exists ? OutputParser.ParseFromFile(outputFile.FullName) : null;
            }
            catch(Exception e)
            {
                MessageBox.Show("Load Error: " + e.Message);
                return false;
            }

            project = new ProjectPackage()
            {
                Input = inputPackage,
                Output = outputPackage,
                ProjectName = chosenFolder.Name,
                SaveDirectory = chosenFolder
            };

            // Reagents in the project's LinkTypes folder are added to the current library. That
            // library is not reset here first, so reagents from earlier loads remain in it.
            ReagentManager.CurrentLibrary.AddReagentsFromFolder(Path.Combine(chosenFolder.FullName,defaultReagentsFolderName));

            return true;            
        }

        public const string defaultTopoSharpSettingFileName = "TopoSharp.settings";
        public const string defaultLinkDirFolderName = "OutputPDBs";
        public const string defaultReagentsFolderName = "LinkTypes";

        /// <summary>
        /// Checks only files directly inside di, and the name must match exactly, including case.
        /// </summary>
        private static bool IsTopoSharpFolder(DirectoryInfo di) => 
            di.GetFiles().ToList().Exists(a => a.Name.Equals(defaultTopoSharpSettingFileName));

        /// <summary>
        /// Removes only the items a save creates, so other files in the folder stay. File.Delete
        /// does not throw for an absent file, so a partly populated folder can still be cleared.
        /// Any exception returns false.
        /// </summary>
        private static bool ClearFolder(string folderPath)
        {
            try
            {
                DirectoryInfo linkDirFolder = new DirectoryInfo(Path.Combine(folderPath, defaultLinkDirFolderName));
                DirectoryInfo reagentsFolder = new DirectoryInfo(Path.Combine(folderPath, defaultReagentsFolderName));

                if (linkDirFolder.Exists) linkDirFolder.Delete(true);
                if (reagentsFolder.Exists) reagentsFolder.Delete(true);

                File.Delete(Path.Combine(folderPath, "input.txt"));
                File.Delete(Path.Combine(folderPath, "output.txt"));
                File.Delete(Path.Combine(folderPath, defaultTopoSharpSettingFileName));
            }
            catch
            {
                return false;
            }
            return true;
        }

        private static bool AssembleProjectFolder(ProjectPackage project, string projectName, string rootFolder)
        {
            try
            {
                DirectoryInfo projectFolder = new DirectoryInfo(Path.Combine(rootFolder, projectName));
                // CreateDirectory also succeeds when a folder already exists, so rewriting a
                // cleared project folder works the same as creating a new one.
                Directory.CreateDirectory(projectFolder.FullName);                                                              //  -ProjectFolder
                Directory.CreateDirectory(Path.Combine(projectFolder.FullName, defaultLinkDirFolderName));                      //      -OutputPDBs
                DirectoryInfo reagentsDirectory = Directory.CreateDirectory(Path.Combine(projectFolder.FullName, defaultReagentsFolderName)); //      -LinkTypes

                AssembleReagentsFolder(reagentsDirectory);


                // A null input or output is skipped, so that file is absent and LoadProject later
                // yields a null package for it.
                if (project.Input != null) File.WriteAllText(Path.Combine(projectFolder.FullName, "input.txt"), project.Input.ToTextFile());           //      -input.txt
                if (project.Output != null) File.WriteAllText(Path.Combine(projectFolder.FullName, "output.txt"), project.Output.FullText);            //      -output.txt


                string jsonSettings = TopoSharpSettings.Instance.ToJson();
                // The settings file is always written, and its presence is what lets
                // IsTopoSharpFolder recognise the folder as a project.
                File.WriteAllText(Path.Combine(projectFolder.FullName, defaultTopoSharpSettingFileName), jsonSettings);                                                                                  //      -TopoSharp.settings
            }
            catch
            {
                MessageBox.Show("Something went wrong in the SaveManager.AssembleProjectFolder");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies over non-default reagents to the chosen folder
        /// </summary>
        /// <param name="extraReagentsFolder"></param>
        private static void AssembleReagentsFolder(DirectoryInfo extraReagentsFolder)
        {
            // Loads a fresh default library to compare against, independent of any edits made to
            // the current library.
            List<ReagentCrossLinker> defaultLibrary = ReagentManager.GetDefaultLibrary().Reagents;

            foreach (var reagent in ReagentManager.CurrentLibrary.Reagents)
            {
                //If default contains the reagent, compare values
                var defaultReagent = defaultLibrary.Find(a => a.Name == reagent.Name);
                // A reagent is skipped only when a default reagent with exactly the same name has
                // equal properties. Renamed, edited and new reagents are all written to the
                // folder.
                if (defaultReagent != null && ReagentCrossLinker.CompareProperties(defaultReagent, reagent))
                {
                    //Don't need to save it because it's default and unchanged.
                }
                else
                    ReagentManager.SaveReagentFile(extraReagentsFolder, reagent);                
            }
        }

        private static void UpdateProject(ProjectPackage project, string projectName, DirectoryInfo saveDirectory)
        {
            project.ProjectName = projectName;
            project.SaveDirectory = saveDirectory;
        }
    }
}
