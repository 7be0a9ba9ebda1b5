/*
 * Sets up the main window: it forces a dot decimal separator, builds an empty project and loads
 * the default reagent library, and every later project change passes through UpdateCurrentProject
 * into the input control. Before the external program runs, a valid PDB file must be chosen, the
 * input control's values are copied into the project, the project must have a save directory (a
 * save is forced if it has none), and the user may be asked to confirm. The program's output then
 * goes through error display and into a separate results window. Menu handlers create, load and
 * save projects through SaveManager and open modal editors for parameters and reagents.
 */
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using TopolinkUI.ProjectManagement;
using TopolinkUI.ReagentsManagement;
using TopolinkWrapper;
using TopolinkWrapper.Input;
using TopolinkWrapper.Output;
using System.Threading.Tasks;
using Squirrel;
using System.Diagnostics;

namespace TopolinkUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The project being edited. Loading or creating a project replaces the whole object, while
        /// loading an input or output file swaps only one of its packages.
        /// </summary>
        public ProjectPackage Project { get; private set; }

        public MainWindow()
        {
            // Clone gives a writable copy of the thread culture. Setting the separator to "."
            // makes numbers format and parse as 1.5 instead of 1,5 on locales that use a comma.
            var customCulture = (System.Globalization.CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            customCulture.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = customCulture;

            // InitializeComponent must run first because InitialSetup touches a menu item it
            // creates. UpdateCurrentProject then relies on the Project that InitialSetup assigns.
            InitializeComponent();
            InitialSetup();

            UpdateCurrentProject();
        }

        private async Task CheckForUpdates()
        {
            using (var manager = new UpdateManager(
                "URL", null, null, null))
            {
                await manager.UpdateApp();
            }
        }

        /// <summary>
        /// Resets to a fresh, unsaved project and the default reagent library. The project-folder
        /// menu item is disabled because the new project has no save directory yet.
        /// </summary>
        private void InitialSetup()
        {
            MenuItemOpenProjectFolder.IsEnabled = false;
            Project = ProjectPackage.GetInitialProject();
            ReagentManager.CurrentLibrary = ReagentManager.GetDefaultLibrary();
        }

        /// <summary>
        /// Optionally replaces Project, then pushes its input into the input control and reloads
        /// the reagent list. This method can only enable the project-folder item, never disable it;
        /// disabling is left to InitialSetup.
        /// </summary>
        private void UpdateCurrentProject(ProjectPackage newProject=null)
        {
            
            if (newProject != null)
                Project = newProject;

            if (Project.SaveDirectory != null)
                MenuItemOpenProjectFolder.IsEnabled = true; // Allow the user to open project folder since there is one

            ControlInputData.SetupControlProperties(Project.Input);
            ControlInputData.RefreshReagents();
        }

        /// <summary>
        /// Opens a non-modal results window whose width follows its content but stays between 1000
        /// and 1200. When topolinkErrors is true, the viewer focuses the program's raw output text.
        /// </summary>
        private void ShowResults(OutputPackage output, bool topolinkErrors)
        {

            ControlTopolinkResultsViewer controlResultViewer = new ControlTopolinkResultsViewer(output, Project.Input, Project.SaveDirectory);

            if (topolinkErrors)
                controlResultViewer.FocusOnTopolinkOutputText();

            Window window = new Window()
            {
                Content = controlResultViewer,
                ResizeMode = ResizeMode.CanResize,
                Width = SystemParameters.PrimaryScreenWidth * 0.5,
                Height = SystemParameters.PrimaryScreenHeight * 0.5,
                MinWidth = 1000,
                MaxWidth = 1200,
                MinHeight = 600,
                Title = "Results",
                SizeToContent = SizeToContent.Width
            };

            window.Show();
        }

        private void ButtonRunTopolink_Click(object sender, RoutedEventArgs e)
        {
            // Stops when no valid PDB file is chosen.
            if (!ControlInputData.CheckIfInputsAreValid()) return;
            // Stops when the input control rejects the values entered in it.
            if (!ControlInputData.UpdateInputPackageValues()) return;
            // The process writes into the save directory, so an unsaved project must be saved
            // first; cancelling the save also cancels the run.
            if (Project.SaveDirectory == null)
            {
                bool saveSuccessful = RequestAndSaveProject();
                if (!saveSuccessful) return;

                MenuItemOpenProjectFolder.IsEnabled = true;
            }

            string warningText = null;

            if (!Project.Input.Experiments.Any())
            {
                warningText = "No experiments in project. Run anyway?";
            }

            // This check runs after the empty-experiments test, so its message replaces that one.
            // With zero experiments and mode "observed", Exists is false and the user sees only
            // this second warning.
            if(Project.Input.Settings.XLtoCompute == "observed" && !Project.Input.Experiments.Exists( a => a.ObservedCrossLinks.Any()))
            {
                warningText = "Execution mode is: observed, but there are no observed cross links in any experiment. Run anyway?";
            }

            if(warningText != null)
            {
                MessageBoxResult result = MessageBox.Show(warningText, "Run anyway?", MessageBoxButton.YesNo);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
            }
            
            TryRunningTopolink();
        }

        private void TryRunningTopolink()
        {
            // Runs the external program synchronously on the UI thread, with linked structures
            // going to "OutputPDBs" under the save directory. Settings are saved only after a run
            // returns, so a newly chosen executable path is kept once a run completes.
            TopolinkProcess topolinkProcess = new TopolinkProcess(Project.Input, Project.SaveDirectory.FullName)
            {
                LinkDirectoryName = SaveManager.defaultLinkDirFolderName,
                TopoLinkExePath = TopoSharpSettings.Instance.TopolinkPath
            };

            try
            {
                OutputPackage outputPackage = topolinkProcess.RunTopolinkProcess();
                TopoSharpSettings.Instance.SaveSettings();
                Project.Output = outputPackage;
      
                bool topolinkErrors = ShowTopolinkErrors(Project.Output);
                ShowResults(Project.Output, topolinkErrors);

            }
            catch (FileNotFoundException exception)
            {
                // When the executable is missing, the user may browse for it. The new path is
                // stored in the settings and the method calls itself again, repeating until a run
                // gets through or the user declines or cancels a dialog.
                var dialog = MessageBox.Show("Topolink.exe not found at " + exception.FileName + ". \n Would you like to find it yourself?", "Topolink Not Found", MessageBoxButton.YesNo);
                
                if(dialog == MessageBoxResult.No) return;

                //Locate Topolink myself
                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.Filter = "Executable File (.exe)|*.exe";
                if (fileDialog.ShowDialog() == false) return;

                TopoSharpSettings.Instance.TopolinkPath = fileDialog.FileName;
                //Try again

                TryRunningTopolink();
            }
            catch ( Exception ex)
            {
                // Any other failure ends the run and shows only the exception type and message.
                MessageBox.Show("Error: " + ex.GetType().ToString() + "\n" + ex.Message + "\n");
            }
        }

        /// <summary>
        /// Asks before opening SaveManager's folder dialog. Returns true only when the project was
        /// actually saved, so Project.SaveDirectory is set afterwards.
        /// </summary>
        private bool RequestAndSaveProject()
        {
            MessageBoxResult result = MessageBox.Show("Please save the project before running", "Save current Project", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.Cancel)
            {
                return false;
            }

            if (SaveManager.SaveProject(Project))
            {
                MessageBox.Show("Project " + Project.ProjectName + " saved to: \n" + Project.SaveDirectory.FullName);
                return true;
            }
            return false;
        }

        private void MenuItemNewProject_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Do you wish to close the current project?", "Close current Project", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.Cancel)
            {
                return;
            }
            // InitialSetup replaces Project with an empty one. Passing that same object to
            // UpdateCurrentProject therefore only refreshes the controls.
            InitialSetup();
            UpdateCurrentProject(Project);
        }

        private void MenuItemLoadProjectFile_Click(object sender, RoutedEventArgs e)
        {
            ProjectPackage project = null;

            // Confirmation is asked only when the current project has experiments; an empty
            // project is dropped without a prompt.
            if (Project.Input.Experiments.Count != 0)
            {
                MessageBoxResult result = MessageBox.Show("Do you wish to close the current project?", "Close current Project", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
                        
            // A cancelled dialog, or a folder without the settings file, leaves the current
            // project untouched.
            if (!SaveManager.LoadProject(out project))
                return;

            UpdateCurrentProject(project);
        }

        private void MenuItemSaveProject_Click(object sender, RoutedEventArgs e)
        {
            // Copies the values in the input control into the input package, so the saved
            // input.txt reflects the current edits.
            ControlInputData.UpdateInputPackageValues();

            if (SaveManager.SaveProject(Project))
            {
                MessageBox.Show("Project " + Project.ProjectName + " saved to: \n" + Project.SaveDirectory.FullName);
                MenuItemOpenProjectFolder.IsEnabled = true;
            }                
        }

        private void MenuItemAdvancedParameters_Click(object sender, RoutedEventArgs e)
        {
            // The dialog receives the settings object held by the input control's package; nothing
            // is copied back here after it closes.
            ControlParameters parametersControl = new ControlParameters(ControlInputData.Input.Settings);

            Window window = new Window()
            {
                Content = parametersControl,
                MinHeight = 230,
                Width = 480,
                ResizeMode = ResizeMode.NoResize,
                Title = "Parameters",
                SizeToContent = SizeToContent.Height
            };
            window.ShowDialog();
        }

        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            WindowAbout about = new WindowAbout();
            about.ShowDialog();
        }
        
        private void MenuItemLoadInputFile_Click(object sender, RoutedEventArgs e)
        {            
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Text File (.txt)|*.txt|Topolink Input File (.inp)|*.inp|All files (*.*)|*.*";

            // Returns when the dialog is cancelled.
            if (!(bool)fileDialog.ShowDialog())
                return;

            try
            {
                // Replaces only the input; the output and save directory stay as they were. A
                // parse failure throws before the assignment, so Project is left unchanged.
                Project.Input = InputParser.ParseFromFile(fileDialog.FileName);
                UpdateCurrentProject(Project);
            }
            catch (Exception exception)
            {
                MessageBox.Show("Error loading file: " + exception.Message);
            }
        }

        private void MenuItemLoadOutputFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Text File (.txt)|*.txt|All files (*.*)|*.*";

            if (!(bool)fileDialog.ShowDialog())
                return;
            try
            {
                // Replaces only the output, then shows its errors and results just as after a run.
                Project.Output = OutputParser.ParseFromFile(fileDialog.FileName);
                UpdateCurrentProject(Project);

                bool topolinkErrors = ShowTopolinkErrors(Project.Output);
                ShowResults(Project.Output, topolinkErrors);
                
            }
            catch (Exception exception)
            {
                MessageBox.Show("Error loading file: " + exception.Message);
            }
        }

        /// <summary>
        /// Shows all reported errors in one message box, separated by blank lines, and returns
        /// whether any were present. A null error list counts as no errors.
        /// </summary>
        private bool ShowTopolinkErrors(OutputPackage output)
        {
            if (output.Errors != null && output.Errors.Count() > 0)
            {
                MessageBox.Show("Topolink run finished with the following errors:\n " + string.Join("\n\n", 
                    output.Errors.Select(a => a.ToText())));
                return true;
            }
            return false;
        }

        private void MenuItemReagentEditLibrary_Click(object sender, RoutedEventArgs e)
        {
            // The editor works on the current library's reagent list.
            ControlReagentLibrary controlLibrary = new ControlReagentLibrary(ReagentManager.CurrentLibrary.Reagents);

            Window window = new Window()
            {
                Content = controlLibrary,
                Width = SystemParameters.PrimaryScreenWidth * 0.5,
                Height = SystemParameters.PrimaryScreenHeight * 0.5,
                MinHeight = 600,
                MinWidth = 1000,
                ResizeMode = ResizeMode.NoResize,
                Title = "Reagent Library"
            };
            // Lets the control handle the window closing, for example to record whether OK was
            // pressed.
            window.Closing += controlLibrary.Window_Closing;
            window.ShowDialog();
            // On Cancel the editor's list is the saved copy, so the library takes it back either way.
            ReagentManager.CurrentLibrary.Reagents = controlLibrary.ReagentList;

            // The input control reloads its reagents only when the editor was closed with OK.
            if (controlLibrary.IsOkPressed)
            {
                ControlInputData.RefreshReagents();
            }
        }

        private void MenuItemOpenDefaultReagentsFolderInExplorer_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a folder path opens that folder in the shell's file browser.
            System.Diagnostics.Process.Start(ReagentManager.ReagentsDirectoryPath);
        }

        private void MenuItemOpenProjectReagentsFolderInExplorer_Click(object sender, RoutedEventArgs e)
        {
            // This item is enabled only once SaveDirectory is set, so the path always points at
            // the LinkTypes folder of the saved project.
            System.Diagnostics.Process.Start(Path.Combine(Project.SaveDirectory.FullName, SaveManager.defaultReagentsFolderName));
        }
    }
}
