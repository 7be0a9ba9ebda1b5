/*
 * A WPF control for editing a list of reagent cross-linkers. Users add or remove reagents and
 * their link types, edit descriptions, and import or export .linktype files. The constructor keeps
 * a JSON snapshot of the list. Cancel, or closing without OK, replaces ReagentList with a copy
 * rebuilt from that snapshot. Edits are made in place on the list the caller passed in, so after
 * closing the caller must read ReagentList, not its own reference. The list box and data grid bind
 * straight to plain lists, so each change is followed by Items.Refresh.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TopolinkWrapper;

namespace TopolinkUI
{
    /// <summary>
    /// Interaction logic for ControlReagentLibrary.xaml
    /// </summary>
    public partial class ControlReagentLibrary : UserControl
    {
        #region Properties

        /// <summary>
        /// This is the only copy that in-place edits never touch. Cancel rebuilds ReagentList from
        /// it.
        /// </summary>
        private string UnmodifiedReagentList { get; set; }
        public List<ReagentCrossLinker> ReagentList { get; set; }
        /// <summary>
        /// This is set only by ButtonOK_Click. Window_Closing reads it to decide whether to undo.
        /// </summary>
        public bool IsOkPressed = false;

        #endregion

        #region Constructor
        public ControlReagentLibrary(List<ReagentCrossLinker> reagentCrossLinkers)
        {
            // The list is serialized before ReagentList takes the same reference, so later Add,
            // Remove and LinkTypes edits cannot reach the snapshot.
            UnmodifiedReagentList = JsonConvert.SerializeObject(reagentCrossLinkers);

            ReagentList = reagentCrossLinkers;

            InitializeComponent();

            ComboBoxResidue1.ItemsSource = Residue.AminoAcids;
            ComboBoxResidue2.ItemsSource = Residue.AminoAcids;

            UpdateGUI();
        }
        #endregion

        #region Methods

        public void UpdateGUI()
        {
            ListBoxReagents.ItemsSource = ReagentList;

            // ItemsSource is given the same List instance again, and a List sends no change
            // notifications, so the items are rebuilt here.
            ListBoxReagents.Items.Refresh();
        }

        #endregion

        #region Eventhandler
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // This flag must be set before Close, because Close raises Closing and Window_Closing
            // checks it.
            IsOkPressed = true;
            Window.GetWindow(this).Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {

            // IsOkPressed is still false here, so Window_Closing rebuilds the list from the
            // snapshot once more as the window closes.
            ReagentList = JsonConvert.DeserializeObject<List<ReagentCrossLinker>>(UnmodifiedReagentList);
            Window.GetWindow(this).Close();
        }

        private void ExportLib()
        {
            var dialog = new CommonOpenFileDialog()
            {
                IsFolderPicker = true
            };

            if (dialog.ShowDialog() != CommonFileDialogResult.Ok) return;


            DirectoryInfo directory = new DirectoryInfo(dialog.FileName);

            foreach (var r in ReagentList)
            {
                string reagentFileName = ReagentsManagement.ReagentManager.SafeFileName(r.Name);

                // The folder is listed again for each reagent, so files written earlier in this
                // loop also count. The test uses the safe file name, but the prompt shows the raw
                // Name.
                if (directory.GetFiles().ToList().Exists(a => a.Name == reagentFileName+ ".linktype"))
                {
                    MessageBoxResult f = MessageBox.Show("File " + r.Name + ".linktype already exists in this directory, \noverwrite?", "Overwrite File?", MessageBoxButton.YesNo);
                    if (f != MessageBoxResult.Yes)
                    { continue; }
                }


                try
                {
                    ReagentsManagement.ReagentManager.SaveReagentFile(directory, r);
                }
                catch(Exception ex)
                {
                    MessageBox.Show("ERROR: " + ex.Message);
                    // The first failed save ends the export. Files already written stay.
                    break;
                }
            }
            
        }

        private void ImportLib()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Multiselect = true,
                Filter = "Reagent File (.linktype)|*.linktype"
            };

            bool? result = dialog.ShowDialog();

            if (result == false) return;

            foreach (var f in dialog.FileNames)
            {
                // Exceptions from parsing are not caught here.
                ReagentCrossLinker r = ReagentsManagement.ReagentParser.Parse(f);
                // Names are compared exactly. On Yes, every reagent with that name is removed and
                // the import is added at the end. A second file in the same selection with the
                // same name prompts again.
                if (ReagentList.Exists(a => a.Name == r.Name))
                {
                    MessageBoxResult mr = MessageBox.Show("Reagent " + r.Name + " already exists in current library, \noverwrite?", "Overwrite reagent?", MessageBoxButton.YesNo);
                    if (mr == MessageBoxResult.Yes)
                    {
                        ReagentList.RemoveAll(a => a.Name == r.Name);
                    }
                    else
                    { continue; }
                }
                ReagentList.Add(r);

            }


            UpdateGUI();
        }
        #endregion

        #region Eventlisteners

        internal void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(!IsOkPressed)
                ReagentList = JsonConvert.DeserializeObject<List<ReagentCrossLinker>>(UnmodifiedReagentList);
            
        }

        private void ListBoxReagents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection becomes null when a reagent is removed. The grid and description then keep
            // their content until cleared elsewhere.
            if (ListBoxReagents.SelectedItem == null)
                return;

            LoadLinkTypesDataGrid(ListBoxReagents.SelectedItem as ReagentCrossLinker);
            // Setting Text raises TextBoxReagentsDescription_TextChanged, which writes the same
            // text back to this reagent.
            TextBoxReagentsDescription.Text = (ListBoxReagents.SelectedItem as ReagentCrossLinker).Description;
            
        }

        private void LoadLinkTypesDataGrid(ReagentCrossLinker reagentCrossLinker)
        {
            if (reagentCrossLinker is null)
                return;

            DataGridLinkTypes.ItemsSource = reagentCrossLinker.LinkTypes;
            
            DataGridLinkTypes.Items.Refresh();
        }


        private void ButtonAddNewLinkType_Click(object sender, RoutedEventArgs e)
        {
            ReagentCrossLinker rcl = ListBoxReagents.SelectedItem as ReagentCrossLinker;
            // The initializer reads every field before Add runs. A null reagent, an unselected
            // combo box or an empty distance (Value.Value on null) throws, and nothing is added.
            try
            {
                rcl.LinkTypes.Add(new LinkType
                {
                    ResType1 = ComboBoxResidue1.SelectedItem.ToString(),
                    Chain1 = TextBoxChain1.Text,
                    ResNum1 = TextBoxResidueNumber1.Text,
                    AtomType1 = TextBoxAtomType1.Text,

                    ResType2 = ComboBoxResidue2.SelectedItem.ToString(),
                    Chain2 = TextBoxChain2.Text,
                    ResNum2 = TextBoxResidueNumber2.Text,
                    AtomType2 = TextBoxAtomType2.Text,

                    MaxDist = (float)UpDownMaximumDistance.Value.Value,

                    Notes = TextBoxLinkTypeDescription.Text.Trim()
                });

                LoadLinkTypesDataGrid(rcl);
            }
            catch
            {
                if (rcl is null)
                    MessageBox.Show("Reagent not selected");
                else
                    MessageBox.Show("Set all Link Type values");
            }
        }



        private void ButtonAddNewReagent_Click(object sender, RoutedEventArgs e)
        {
            WindowReagentName win = new WindowReagentName(ReagentList.Select(a => a.Name).ToList());
            win.ShowDialog();

            if (win.IsOk)
            {
                ReagentCrossLinker r = new ReagentCrossLinker()
                {
                    Name = win.ReagentName
                };

                ReagentList.Add(r);

                UpdateGUI();
            }

        }

        private void MenuItemRemove_Click(object sender, RoutedEventArgs e)
        {
            // The menu is found through its ContextMenu's PlacementTarget, so the menu must sit on
            // a ListBoxItem or the cast fails.
            MenuItem mi = (MenuItem)e.Source;
            ContextMenu cm = (ContextMenu)mi.Parent;
            ListBoxItem lbi = (ListBoxItem)cm.PlacementTarget;

            ReagentCrossLinker rcl = lbi.Content as ReagentCrossLinker;

            // Deselecting first makes SelectionChanged see null and return, rather than load the
            // reagent being removed.
            lbi.IsSelected = false;
            ReagentList.Remove(rcl);
            UpdateGUI();

            // ItemsSource is cleared before Items.Clear, because WPF refuses Items.Clear while an
            // ItemsSource is set.
            DataGridLinkTypes.ItemsSource = null;
            DataGridLinkTypes.Items.Refresh();
            DataGridLinkTypes.Items.Clear();
            
        }

        private void DataGridLinkTypesRow_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)e.Source;
            ContextMenu cm = (ContextMenu)mi.Parent;
            DataGridRow row = (DataGridRow)cm.PlacementTarget;

            LinkType type = (LinkType)row.Item;

            // The grid shows the selected reagent's LinkTypes, so the row is removed from that
            // reagent.
            ReagentCrossLinker rcl = ListBoxReagents.SelectedItem as ReagentCrossLinker;


            rcl.LinkTypes.Remove(type);

            DataGridLinkTypes.Items.Refresh();
        }


        private void TextBoxReagentsDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while InitializeComponent is still running, before this field
            // is assigned.
            if (TextBoxReagentsDescription is null)
                return;

            TextBox tb = (TextBox)e.Source;

            ReagentCrossLinker rcl = ListBoxReagents.SelectedItem as ReagentCrossLinker;

            // With no reagent selected, the typed text is not stored anywhere.
            if (rcl is null)
                return;

            rcl.Description = tb.Text;
        }

        private void MenuItemExportLibrary_Click(object sender, RoutedEventArgs e)
        {
            ExportLib();
        }

        private void MenuItemImportLibrary_Click(object sender, RoutedEventArgs e)
        {
            ImportLib();
        }

        #endregion
    }
}
