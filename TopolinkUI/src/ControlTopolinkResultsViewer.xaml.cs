/*
 * Shows the results of one Topolink run and lets the user open the link structure files in PyMol.
 * The constructor stores the output, input and save directory, fills the link grids and the text
 * tabs, and lists the links that have a PDB path. Buttons and double-clicks build a list of PDB
 * files and pass it to TryRunningPyMol, which gets the PyMol path from the shared
 * TopoSharpSettings instance. If PyMol is not found, it asks the user for the executable and
 * retries. Links are sorted into grids by text matches on each link's Result and Observed strings.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using TopolinkWrapper;
using TopolinkWrapper.Input;
using TopolinkWrapper.Output;

namespace TopolinkUI
{
    /// <summary>
    /// Interaction logic for ControlTopolinkResultsViewer.xaml
    /// </summary>
    public partial class ControlTopolinkResultsViewer : UserControl
    {
        private OutputPackage Output { get; set; }
        private InputPackage Input { get; set; }
       
        private DirectoryInfo SaveDirectory { get; set; }

        public ControlTopolinkResultsViewer(OutputPackage output, InputPackage input, DirectoryInfo saveDirectory)
        {
            InitializeComponent();
            Output = output;
            Input = input;
            SaveDirectory = saveDirectory;
            // Without an existing save directory there are no link files on disk to open, so both
            // PyMol-related buttons start disabled.
            if (SaveDirectory == null || SaveDirectory.Exists == false)
            {
                ButtonRunPymol.IsEnabled = false;
                ButtonOpenPDBFolder.IsEnabled = false;
            }
            
            // UpdateResultsDatagrid can also disable ButtonRunPymol, so its checks add to the
            // directory check above.
            UpdateResultsDatagrid();
            UpdateResultsText();
            // Only links whose output has a PDB path appear in the list, so a double-click there
            // always has a path to open.
            ListBoxPDBFiles.ItemsSource = Output.CrossLinks.FindAll(a => a.Output.PDBFilePath != null);
        }

        private void UpdateResultsText()
        {
            // Selecting everything and then setting Selection.Text replaces the whole document
            // instead of appending to it.
            RichTextFullOutput.SelectAll();
            RichTextFullOutput.Selection.Text = Output.FullText;
            if (Output.StatisticsAsText != null)
            {
                RichTextStatistics.Selection.Text = Output.StatisticsAsText;
            }
            
            if (Input != null)
            {
                RichTextFullInput.SelectAll();
                RichTextFullInput.Selection.Text = Input.ToTextFile();
            }
        }

        private void UpdateResultsDatagrid()
        {
            // The PDB columns and the PyMol panel are turned off when links were not printed or no
            // link has a PDB path.
            if (!Input.Settings.PrintLinks || Output.CrossLinks.All(a => a.Output.PDBFilePath == null))
            {
                Column13.Visibility = Visibility.Hidden;
                Column13B.Visibility = Visibility.Hidden;
                ExpanderPymol.IsEnabled = false;
                ButtonRunPymol.IsEnabled = false;
            }
            // Observed consistent
            DataGridResults.ItemsSource = Output.CrossLinks.FindAll(a => a.Output.Result.Contains("OK") && a.Output.Observed.Contains("YES")); 
            LabelConsistent.Content = $"Consistent Observed Links ({DataGridResults.Items.Count}):";
            // Observed inconsistent
            DataGridResultsBad.ItemsSource = Output.CrossLinks.FindAll(a => a.Output.Result.Contains("BAD") && a.Output.Observed.Contains("YES"));
            LabelInconsistent.Content = $"Inconsistent Observed Links ({DataGridResultsBad.Items.Count}):";

            // Non observed
            if (Input.Settings.XLtoCompute != "observed")
            {
                TabItemNonObserved.IsEnabled = true;

                // Non-observed consistent
                DataGridResultsNonObservedCons.ItemsSource = Output.CrossLinks.FindAll(a => a.Output.Result.Contains("BAD") && a.Output.Observed.Contains("NO"));
                LabelConsistentNon.Content = $"Consistent Non-Observed Links ({DataGridResultsNonObservedCons.Items.Count}):";
                // Non-observed inconsistent
                DataGridResultsNonObservedIncons.ItemsSource = Output.CrossLinks.FindAll(a => a.Output.Result.Contains("OK") && a.Output.Observed.Contains("NO"));
                LabelInconsistentNon.Content = $"Inconsistent Non-Observed Links ({DataGridResultsNonObservedIncons.Items.Count}):";
            }
            
        }

        // External function to call from window that launches this
        // Selects the text output as tab when loading window
        internal void FocusOnTopolinkOutputText()
        {
            // Index 1 selects the second tab in both the main and the text tab controls.
            TabControlMain.SelectedIndex = 1;
            TabControlAsText.SelectedIndex = 1;
        }

        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the link's PDB file with the input PDB, as "Run PyMol" does for the checked links.
            var crossLink = (ObservedCrossLink)((ListBoxItem)sender).Content;
            // The link's own PDB comes first and the input structure second, the same order
            // ButtonRunPymol_Click uses.
            TryRunningPyMol(new List<FileInfo> { new FileInfo(crossLink.Output.PDBFilePath), Input.PdbFile });
        }

        private void ButtonRunPymol_Click(object sender, RoutedEventArgs e)
        {
            var pdbs = new List<FileInfo>();
            // File.Exists returns false for a null path, so a checked link with no PDB path is
            // counted here and shown as "Expected Path: None".
            var problemCrossLinks = Output.CrossLinks.Where(a => a.Output.IsPDBSelected && !File.Exists(a.Output.PDBFilePath)).ToList();
            var crossLinks = Output.CrossLinks.ToList();
            // Problem links are dropped before building FileInfo objects, so a run the user
            // accepts never passes a missing file to PyMol.
            crossLinks.RemoveAll(a => problemCrossLinks.Contains(a));
            if (problemCrossLinks.Count > 0)
            {
                var problemCrossLinksString = problemCrossLinks.Select(a => "RES1: " + a.Residue1.ResType + a.Residue1.ResidueNumber + "\nRES2: " + a.Residue2.ResType + a.Residue2.ResidueNumber + "\nExpected Path: " + ((String.IsNullOrWhiteSpace(a.Output.PDBFilePath)) ? "None" : a.Output.PDBFilePath));
                var answer = MessageBox.Show("The following crosslinks are checked but no .pdb file was found: \n\n" + String.Join("\n\n", problemCrossLinksString) + "\n\n Run without these pdbs?", "PDB not found error", MessageBoxButton.YesNo);
                // Any answer other than Yes cancels the whole run.
                if (answer != MessageBoxResult.Yes)
                    return;
            }
            
            // Each checkbox adds only links that are both checked and consistent, and the two
            // filters can add to the same list.
            if (CheckBoxObserved.IsChecked == true)
            {
                pdbs.AddRange(crossLinks.Where(a => a.Output.IsPDBSelected && a.Output.IsConsistent && a.Output.Observed.Contains("YES")).Select(a => new FileInfo(a.Output.PDBFilePath)).ToList());
            }
            if (CheckBoxNonObserved.IsChecked == true)
            {
                pdbs.AddRange(crossLinks.Where(a => a.Output.IsPDBSelected && a.Output.IsConsistent && a.Output.Observed.Contains("NO")).Select(a => new FileInfo(a.Output.PDBFilePath)).ToList());
            }
            // The count is checked before the input PDB is added, so zero here means no link file
            // was chosen.
            if (pdbs.Count==0)
            {
                MessageBox.Show("No links were selected");
                return;
            }
            pdbs.Add(Input.PdbFile);
            TryRunningPyMol(pdbs);
        }

        private void TryRunningPyMol(List<FileInfo> pdbs)
        {
            var pymol = new PyMolWrapper.PyMolProcess(pdbs, null);
            // The path is read from the shared settings on each call, so a path picked during an
            // earlier retry is used.
            pymol.PyMolExePath = TopoSharpSettings.Instance.PyMolPath;
            try
            {
                pymol.RunPyMolProcess("");
                // Settings are saved only after PyMol starts, so a path picked in the file dialog
                // is kept only if it works.
                TopoSharpSettings.Instance.SaveSettings();
            }
            catch (FileNotFoundException fexcep)
            {
                MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("PyMol exe not found at " + fexcep.FileName + ". \n Would you like to find it yourself?", "PyMol Not Found", System.Windows.MessageBoxButton.YesNo);
                if (messageBoxResult == System.Windows.MessageBoxResult.No)
                    return;
                var fileDialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "Executable File (.exe)|*.exe"
                };

                // Launch OpenFileDialog by calling ShowDialog method
                bool? result = fileDialog.ShowDialog();
                if (result == false)
                    return;
                TopoSharpSettings.Instance.PyMolPath = fileDialog.FileName;
                // Retries with the new path. This repeats until PyMol starts, the user answers No,
                // or the dialog is cancelled.
                TryRunningPyMol(pdbs);
            }
        }

        private void ExpanderPymol_Expanded(object sender, RoutedEventArgs e)
        {
            TextBlockPymol.Text = "Close";
            // Widening the window to its content makes room for the expanded PyMol panel.
            Window.GetWindow(this).SizeToContent = System.Windows.SizeToContent.Width;
        }

        private void ExpanderPymol_Collapsed(object sender, RoutedEventArgs e)
        {
            TextBlockPymol.Text = "PyMol";
        }

        private void ButtonPBDsOpenFolderInExplorer_Click(object sender, RoutedEventArgs e)
        {
            if (SaveDirectory == null)
                return;
            try
            {
                System.Diagnostics.Process.Start(Input.LinkDir);
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show("Could not open folder: " + System.IO.Path.Combine(SaveDirectory.FullName, Input.LinkDir + "\n Error: " + exception.Message));
            }
        }

        private void MenuItemSaveOutput_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
            };

            var result = saveFileDialog.ShowDialog();
            if (result != true)
                return;
            try
            {
                // Saves the full output text that is shown in the output tab.
                File.WriteAllText(saveFileDialog.FileName, Output.FullText);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Save error!\nError: " + ex.Message);
            }
            
        }
    }
}
