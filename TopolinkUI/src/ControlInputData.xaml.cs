/*
 * WPF user control that edits an InputPackage: the PDB file path, a few search settings, and a
 * list of experiments that each get one tab. SetupControlProperties takes a package and rebuilds
 * the controls from it through SetXamlValues and AddExperimentTabItem. UpdateInputPackageValues
 * copies the controls back into the package. Users rename and remove experiments through each tab
 * header's context menu, and a rename swaps the header TextBlock for a TextBox. isRenaming and
 * previousExperimentTabItemHeader carry state from the menu click to the Enter-key or focus-loss
 * handler that ends the rename. Experiment names act as keys, so names must stay unique.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using TopolinkWrapper;
using TopolinkWrapper.Input;

namespace TopolinkUI
{
    /// <summary>
    /// Lógica interna para ControlInputData.xaml
    /// </summary>
    public partial class ControlInputData : UserControl
    {     
        /// <summary>
        /// Backing field for Input. The private SetupControlProperties writes through it directly,
        /// so the control reads and changes the very InputPackage object the caller passed in.
        /// </summary>
        private InputPackage input;
        public InputPackage Input
        {
            set { input = value; }
            get { return input; }
        }
        /// <summary>
        /// True only between a Rename click and the Enter key or focus loss that ends it. When it
        /// is false the focus handler does nothing, so a header already rebuilt after Enter is not
        /// rebuilt again.
        /// </summary>
        private bool isRenaming = false;
        /// <summary>
        /// Name shown before the rename began. It is used to find the experiment to rename and to
        /// restore the header when the edit is abandoned.
        /// </summary>
        private string previousExperimentTabItemHeader = null;
       
        public ControlInputData()
        {
            InitializeComponent();
            // Options are loaded here so that SetXamlValues can later select the stored
            // XLtoCompute value among them.
            ComboBoxXLCompute.ItemsSource = InputSettings.OptionsXLtoCompute;
        }
        /// <summary>
        /// Updates every value of a InputPackage if there are no exceptions when parsing the values
        /// </summary>
        /// <returns>Returns true if successful</returns>
        public bool UpdateInputPackageValues()
        {
            // Any exception aborts with false, for example a combo box with no selection or an
            // empty distance box whose Value is null. Fields assigned before the failing line keep
            // their new values.
            try
            {
                // A path that does not point to an existing file leaves PdbFile as it was instead
                // of failing. CheckIfInputsAreValid is the check that rejects such a path.
                if (File.Exists(TextBoxInputPDB.Text))
                    Input.PdbFile = new FileInfo(TextBoxInputPDB.Text);
                Input.Settings.XLtoCompute = ComboBoxXLCompute.SelectedItem.ToString();
                Input.Settings.PrintLinks = CheckBoxPrintLinks.IsChecked.Value;
                Input.Settings.OnlyInterchain = CheckBoxInterChain.IsChecked.Value;
                Input.Settings.SearchLimitType = ComboSearchLimitType.Text;
                Input.Settings.SearchLimitDistance = (float)UpDownSearchDistanceLimit.Value.Value;
            }
            catch
            {
                return false;
            }
            return true;
        }

        private void ButtonBrowsePDB_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "PDB File (.pdb)|*.pdb"
            };

            // ShowDialog returns a nullable bool. Cancelling yields false and leaves the text box
            // unchanged.
            if (!openFileDialog.ShowDialog().Value)
                return;

            TextBoxInputPDB.Text = openFileDialog.FileName;
        }
        public void SetXamlValues()
        {
            // A package without a PDB file shows an empty path.
            TextBoxInputPDB.Text = Input.PdbFile?.FullName ?? "";
            CheckBoxPrintLinks.IsChecked = Input.Settings.PrintLinks;
            ComboBoxXLCompute.SelectedItem = Input.Settings.XLtoCompute;
            CheckBoxInterChain.IsChecked = Input.Settings.OnlyInterchain;
            ComboSearchLimitType.Text = Input.Settings.SearchLimitType;
            UpDownSearchDistanceLimit.Value = Input.Settings.SearchLimitDistance;
        }
        /// <summary>
        /// Add or update values for controlInputData
        /// </summary>
        /// <param name="experiments">experiments that need to be added or updated</param>
        /// <param name="settings">settings</param>
        private void SetupControlProperties(List<XLExperiment> experiments, InputSettings settings)
        {
            // Uses the field, so input must already be set. The internal overload assigns it
            // first.
            input.Experiments = experiments;
            input.Settings = settings;

            SetXamlValues();
            // Clearing first makes loading a package replace the experiment tabs instead of
            // appending to them.
            ClearTabItems();
            foreach (XLExperiment experiment in Input.Experiments)
            {
                AddExperimentTabItem(experiment);
            }
        }
        /// <summary>
        /// Set all the Ui elements from an input package
        /// </summary>
        /// <param name="newInput"></param>
        internal void SetupControlProperties(InputPackage newInput)
        {
            Input = newInput;
            // Passes the package's own lists, so the other overload reassigns the same values and
            // then rebuilds the controls.
            SetupControlProperties(Input.Experiments, Input.Settings);
        }
        private void ClearTabItems()
        {
            TabControlExperiments.Items.Clear();
        }
        private void AddExperimentTabItem(XLExperiment experiment)
        {
            // RefreshReagents casts each tab's Content back to ControlExpTabs, so every experiment
            // tab must be built here.
            TabItem newItem = new TabItem
            {
                Header = BuildTabHeader(experiment.Name),
                Content = new ControlExpTabs(experiment),
                IsSelected = true
            };
            TabControlExperiments.Items.Add(newItem);
        }

        /// <summary>
        /// Create the custom header of a TabItem containing specific events
        /// </summary>
        /// <param name="name">name of a given experiment</param>
        /// <returns>TextBlock containing right event handlers</returns>
        private TextBlock BuildTabHeader(string name)
        {
            // Each header gets its own context menu. The Rename and Remove handlers find their tab
            // by walking from the menu item to its ContextMenu, then to the TextBlock it is placed
            // on, then to that block's parent TabItem.
            MenuItem rename = new MenuItem
            {
                Header = "Rename",
            };
            rename.Click += MenuRename_Click;

            MenuItem remove = new MenuItem
            {
                Header = "Remove"
            };
            remove.Click += MenuRemove_Click;

            ContextMenu context = new ContextMenu();
            context.Items.Add(rename);
            context.Items.Add(remove);

            // A transparent rather than null background makes the whole header area respond to the
            // right-click, not only the drawn text.
            return new TextBlock
            {
                Text = name,
                ContextMenu = context,
                Background = System.Windows.Media.Brushes.Transparent,
            };
        }

        /// <summary>
        /// Adds a new experiment to the program
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonAddExperiment_Click(object sender, RoutedEventArgs e)
        {
            // The name is trimmed before the check. A blank entry such as "   " trims to "", and
            // CheckIfExperimentNameExists then replaces "" with the raw box text "   " before
            // comparing.
            if (CheckIfExperimentNameExists(TextExperimentName.Text.Trim()))
            {
                MessageBox.Show("An experiment with this name already exists.");
                return;
            }

            XLExperiment newExp = new XLExperiment(TextExperimentName.Text.Trim());

            Input.Experiments.Add(newExp);
            // Suggests the next default name from the new count. With two experiments after this
            // add, the box shows "Experiment 3".
            TextExperimentName.Text = $"Experiment {Input.Experiments.Count + 1}";
            AddExperimentTabItem(newExp);
        }

        /// <summary>
        /// Closes rename textbox without renaming when it loses focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabItemHeader_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!isRenaming)
                return;
            // The TextBox was set directly as the tab's Header, so its Parent is the TabItem.
            TextBox textBox = (TextBox)e.Source;
            TabItem tab = (TabItem)textBox.Parent;
            // The typed text is discarded and the header is rebuilt with the old name.
            tab.Header = BuildTabHeader(previousExperimentTabItemHeader);
            isRenaming = false;
            previousExperimentTabItemHeader = null;
        }
        /// <summary>
        /// Renames tabItem if enter key is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabItemHeader_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            TextBox textBox = (TextBox)e.Source;
            TabItem tab = (TabItem)textBox.Parent;
            string newName = textBox.Text.Trim();
            // The unchanged name is accepted even though it exists, because it belongs to this
            // experiment. Any other existing name, or an empty one, is refused and the TextBox
            // stays open.
            if (newName == "" || (newName != previousExperimentTabItemHeader && CheckIfExperimentNameExists(newName)))
            {
                MessageBox.Show("The experiment name is empty or already exists.");
                return;
            }
            // The experiment is looked up by its old name, so names must be unique for the right
            // experiment to be renamed.
            Input.Experiments.Find(a => a.Name.Equals(previousExperimentTabItemHeader)).Name = newName;

            tab.Header = BuildTabHeader(newName);
            // isRenaming is cleared before ClearFocus so that the LostKeyboardFocus that follows
            // does not restore the old header.
            isRenaming = false;
            previousExperimentTabItemHeader = null;
            Keyboard.ClearFocus();
        }
        /// <summary>
        /// Disable rename Copy, Cut and Paste commands from tabHeader
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabItemHeader_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy ||
                e.Command == ApplicationCommands.Cut ||
                e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        // Event Handler for rename's context menu
        private void MenuRename_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)e.Source;
            ContextMenu parentContext = (ContextMenu)item.Parent;
            TextBlock parentBlock = (TextBlock)parentContext.PlacementTarget;
            TabItem tab = (TabItem)parentBlock.Parent;

            TextBox rename = new TextBox {
                Text = parentBlock.Text
            };
            rename.LostKeyboardFocus += TabItemHeader_LostKeyboardFocus;
            rename.KeyUp += TabItemHeader_KeyUp;

            // Replacing the header detaches the TextBlock and its menu. Both ways of ending the
            // rename build a fresh header with BuildTabHeader.
            tab.Header = rename;
            isRenaming = true;
            previousExperimentTabItemHeader = parentBlock.Text;

            // Focus waits for Loaded because the TextBox only just became the header and is not
            // yet in the visual tree.
            rename.Loaded += FocusOnLoaded;
        }
        /// <summary>
        /// Focus on a WPF element when it is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FocusOnLoaded(object sender, EventArgs e)
        {
            UIElement element = (UIElement)sender; 
            element.Focus();
        }

        // Event Handler for remove's context menu
        private void MenuRemove_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)e.Source;
            ContextMenu parentContext = (ContextMenu)item.Parent;
            TextBlock parentBlock = (TextBlock)parentContext.PlacementTarget;
            TabItem tab = (TabItem)parentBlock.Parent;

            // The tab is removed first, then the first experiment whose name equals the header
            // text. If no experiment matches, Find returns null and removing null changes nothing.
            TabControlExperiments.Items.Remove(tab);
            Input.Experiments.Remove(Input.Experiments.Find(a => a.Name.Equals(parentBlock.Text)));  
        }
        /// <summary>
        /// Check if an experiment name already exists
        /// </summary>
        /// <param name="name">name to check</param>
        /// <returns>false if doesn't exist</returns>
        private bool CheckIfExperimentNameExists(string name = "")
        {
            // An empty argument, including the default, falls back to the raw, untrimmed text of
            // the name box.
            if (name == "")
                name = TextExperimentName.Text;
            return Input.Experiments.Exists(experiment => String.Equals(experiment.Name, name));
        }
        /// <summary>
        /// Only the PDB path is validated here; the settings are not checked.
        /// </summary>
        public bool CheckIfInputsAreValid()
        {
            if(!IsPdbFileValid())
            {
                MessageBox.Show("PDB File invalid!" +
                    "\n Please select a valid file before proceeding.");
                return false;
            }
            return true;
        }
        private bool IsPdbFileValid()
        {
            if (string.IsNullOrWhiteSpace(TextBoxInputPDB.Text))
                return false;
            FileInfo pdbFile = new FileInfo(TextBoxInputPDB.Text);
            // The extension check ignores case, so "protein.PDB" also passes.
            if (!pdbFile.Exists || !pdbFile.Extension.Equals(".pdb", StringComparison.OrdinalIgnoreCase))
                return false;
            return true;
        }

        //refreshes reagents lists when a cross linker editor is defined
        internal void RefreshReagents()
        {
            // Assumes every tab's Content is the ControlExpTabs created in AddExperimentTabItem.
            foreach (TabItem item in TabControlExperiments.Items)
            {   
                ((ControlExpTabs)item.Content).RefreshCurrentReagentLibrary();
            }
        }
    }
}
