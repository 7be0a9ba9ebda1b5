/*
 * Edits one XLExperiment in a WPF user control. The user picks a cross-linking reagent from the
 * current reagent library, views that reagent's link types, and maintains the experiment's list of
 * observed cross-links and dead ends. Assigning Experiment refills the residue combo boxes from
 * the reagent's link types, and choosing another reagent clears the entry fields and rebinds the
 * link-type grid. Observed links are added from the entry fields, pasted as text lines containing
 * "observed" or "deadend", copied out through InputParser, or deleted, from either the context
 * menu or the keyboard. Each change to the plain List<ObservedCrossLink> is followed by rebinding
 * the grid, because the list raises no change notifications.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TopolinkWrapper;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TopolinkWrapper.Input;

namespace TopolinkUI
{
    /// <summary>
    /// Interaction logic for ControlExpTabs.xaml
    /// </summary>
    public partial class ControlExpTabs : UserControl
    {
        /// <summary>
        /// Backing field; the rest of the control reads it through the Experiment property.
        /// </summary>
        XLExperiment experiment;

        public XLExperiment Experiment
        {
            get { return experiment; }
            // The setter touches the residue combo boxes and dereferences Experiment.Reagent, so
            // the controls must exist and the reagent must be non-null before assignment.
            set
            {
                experiment = value;
                RefreshObservedLinksComboBoxes();
            }
        }

        /// <summary>
        /// Rebuilt on every read as all ResType1 values followed by all ResType2 values, with
        /// duplicates removed. For example, link types (LYS,ASP) and (LYS,GLU) give LYS, ASP, GLU.
        /// </summary>
        private List<string> CurrentLinkTypeResidues => Experiment.Reagent.LinkTypes.Select(a => a.ResType1).Concat(Experiment.Reagent.LinkTypes.Select(a => a.ResType2)).Distinct().ToList();


        #region Events


        public ControlExpTabs(XLExperiment experiment)
        {
            // Must run before the Experiment setter, which fills combo boxes created here.
            InitializeComponent();
            Experiment = experiment;

            DataGridObservedLinks.ItemsSource = Experiment.ObservedCrossLinks;
            ComboBoxReagentCrossLinker.ItemsSource = TopolinkUI.ReagentsManagement.ReagentManager.CurrentLibrary.Reagents;
            RefreshLinkTypesDatagrid();
        }

        /// <summary>
        /// Rebinds the reagent combo box after the library changes and restores the earlier choice
        /// by Name rather than by reference, so an equivalent reagent object in the new library is
        /// reselected.
        /// </summary>
        public void RefreshCurrentReagentLibrary()
        {
            var previousReagent = (ReagentCrossLinker)ComboBoxReagentCrossLinker.SelectedItem;
            var l = TopolinkUI.ReagentsManagement.ReagentManager.CurrentLibrary;
            // Clearing ItemsSource first forces a rebind even when the library hands back the same
            // list instance.
            ComboBoxReagentCrossLinker.ItemsSource = null;
            ComboBoxReagentCrossLinker.ItemsSource = l.Reagents;
            if (previousReagent != null && l.Reagents.Exists(a => a.Name == previousReagent.Name))
                ComboBoxReagentCrossLinker.SelectedItem = l.Reagents.Find(a => a.Name == previousReagent.Name);
            else
                ComboBoxReagentCrossLinker.SelectedItem = null;
            RefreshLinkTypesDatagrid();
        }

        /// <summary>
        /// Also blanks the typed residues, so a residue from the previous reagent does not stay in
        /// the boxes.
        /// </summary>
        private void RefreshObservedLinksComboBoxes()
        {
            ComboObservedResidue1.ItemsSource = CurrentLinkTypeResidues;
            ComboObservedResidue1.Text = "";
            ComboObservedResidue2.ItemsSource = CurrentLinkTypeResidues;
            ComboObservedResidue2.Text = "";
        }

        private void RefreshObservedDatagrid()
        {
            // The grid is reset to null and then given the same list again, because an in-place
            // List change would not show otherwise.
            DataGridObservedLinks.ItemsSource = null;
            DataGridObservedLinks.ItemsSource = Experiment.ObservedCrossLinks;
            DataGridObservedLinks.UpdateLayout();
            DataGridObservedLinks.Items.Refresh();
        }

        private void RefreshLinkTypesDatagrid()
        {
            DataGridLinkTypes.ItemsSource = null;
            DataGridLinkTypes.ItemsSource = Experiment.Reagent.LinkTypes;
            DataGridLinkTypes.Items.Refresh();
        }

        private void ClearNewLinkValues()
        {
            ComboObservedResidue1.Text = "";
            ComboObservedResidue2.Text = "";
            // Chain boxes return to the default chain "A" instead of being left empty.
            ComboObservedChain1.Text = "A";
            ComboObservedChain2.Text = "A";
            TextObservedResidueNumber1.Text = "";
            TextObservedResidueNumber2.Text = "";
        }

        private void CopySelectedCrossLinksToClipboard()
        {
            try
            {
                // An empty selection returns silently without touching the clipboard.
                if (DataGridObservedLinks.SelectedItems.Count == 0)
                    return;
                var selection = DataGridObservedLinks.SelectedItems.Cast<ObservedCrossLink>().ToList();
                var sb = new StringBuilder();
                foreach (var observedCrossLink in selection)
                {
                    // Dead ends and two-residue links are written by separate InputParser methods,
                    // one line per link in selection order.
                    if (observedCrossLink.IsDeadEnd)
                    {
                        sb.AppendLine(InputParser.UnparseDeadendCrossLink(observedCrossLink));
                    }
                    else
                    {
                        sb.AppendLine(InputParser.UnparseObservedCrossLink(observedCrossLink));
                    }
                }
                Clipboard.SetText(sb.ToString());
                RefreshObservedDatagrid();
                MessageBox.Show("Copied: \n" + sb.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not copy links to clipboard. \nError: " + ex.Message);
            }
        }

        private void RemoveSelectedObservedCrossLinks()
        {
            try
            {
                // RemoveAll matches with Contains on the selected items, so removal relies on
                // ObservedCrossLink equality. Any exception is swallowed with no message.
                var xl = DataGridObservedLinks.SelectedItems as System.Collections.IList;
                Experiment.ObservedCrossLinks.RemoveAll(a => xl.Contains(a));
                RefreshObservedDatagrid();
            }
            catch { }
        }

        private void PasteObservedLinksFromText(string text)
        {
            try
            {
                // -1 means append at the end. Last() throws when nothing is selected, and the
                // empty catch keeps the -1.
                int indexToInsert = -1;
                try
                {
                    var lastSelected = DataGridObservedLinks.SelectedItems.Cast<ObservedCrossLink>().ToList().Last();
                    indexToInsert = DataGridObservedLinks.Items.IndexOf(lastSelected);
                }
                catch
                {

                }

                var lines = text.Split('\n').ToList();
                // Lines containing neither keyword are dropped. A line containing "observed" is
                // parsed as an observed link even if it also contains "deadend".
                lines.RemoveAll(a => !a.Contains("observed") && !a.Contains("deadend"));

                var linksToInsert = lines.Select(a => a.Contains("observed") ? InputParser.ParseObservedLinkLine(a) : InputParser.ParseDeadEndLinkLine(a)).ToList();
                if (linksToInsert.Count == 0)
                {
                    // Reaching the catch below shows the format example when no usable line is
                    // found. Parse errors from InputParser are shown the same way.
                    throw new Exception("Text : " + text);
                }

                if (indexToInsert <= -1)
                {
                    Experiment.ObservedCrossLinks.AddRange(linksToInsert);
                }
                else
                {
                    // Inserts just after the last selected row. If that row is at index 2, the
                    // pasted links start at index 3 in their pasted order.
                    Experiment.ObservedCrossLinks.InsertRange(indexToInsert + 1, linksToInsert);
                }
                RefreshObservedDatagrid();
            }
            catch (Exception e)
            {
                MessageBox.Show("Clipboard text not in correct format: \nExample: \nobserved GLU A 5 ASP A 4\nobserved LYS A 18 ASP A 4\ndeadend ASP A 14\nError: " + e.Message);
            }
        }

        private void ComboBoxReagentCrossLinker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var a = ((ComboBox)e.Source).SelectedItem;
            // A null selection, such as after a library refresh found no match, leaves the
            // experiment untouched.
            if (a != null)
                Experiment.Reagent = (ReagentCrossLinker)a;
            else
                return;

            ClearNewLinkValues();
            RefreshLinkTypesDatagrid();
            RefreshObservedLinksComboBoxes();
        }

        /// <summary>
        /// Index 1 is dead-end mode, which hides the second residue's chain, type and number.
        /// </summary>
        private void ComboObservedOrDeadEnd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the handler firing before these controls are created, as can happen
            // while the XAML is initialized.
            if (ComboObservedChain2 == null || ComboObservedChain1 == null) return;
            if (ComboObservedOrDeadEnd.SelectedIndex == 1)
            {
                ComboObservedChain2.Visibility = Visibility.Hidden;
                ComboObservedResidue2.Visibility = Visibility.Hidden;
                TextObservedResidueNumber2.Visibility = Visibility.Hidden;
                ComboObservedResidue1.ItemsSource = CurrentLinkTypeResidues;
            }
            else
            {
                ComboObservedChain2.Visibility = Visibility.Visible;
                ComboObservedResidue2.Visibility = Visibility.Visible;
                TextObservedResidueNumber2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// When the other box holds a residue and the form is not in dead-end mode, only partners
        /// of that residue are offered. With (LYS,ASP) and (LYS,GLU) and LYS typed opposite, the
        /// list is ASP, GLU. The list is not deduplicated, so two link types with the same pair
        /// list the partner twice.
        /// </summary>
        private void ComboObservedResidue1_DropDownOpened(object sender, EventArgs e)
        {
            var complementaryResidue = ComboObservedResidue2.Text;
            if (!String.IsNullOrWhiteSpace(complementaryResidue) && ComboObservedOrDeadEnd.SelectedIndex != 1)
            {
                // only show what is valid
                ComboObservedResidue1.ItemsSource = Experiment.Reagent.LinkTypes.Where(a => a.ResType1 == complementaryResidue || a.ResType2 == complementaryResidue).Select(a => a.ResType1 == complementaryResidue ? a.ResType2 : a.ResType1);
            }
            else
            {
                ComboObservedResidue1.ItemsSource = CurrentLinkTypeResidues;
            }
        }

        /// <summary>
        /// Mirror of the residue-1 handler, filtering by the text typed in the first residue box.
        /// </summary>
        private void ComboObservedResidue2_DropDownOpened(object sender, EventArgs e)
        {
            var complementaryResidue = ComboObservedResidue1.Text;
            if (!String.IsNullOrWhiteSpace(complementaryResidue) && ComboObservedOrDeadEnd.SelectedIndex != 1)
            {
                // only show what is valid
                ComboObservedResidue2.ItemsSource = Experiment.Reagent.LinkTypes.Where(a => a.ResType1 == complementaryResidue || a.ResType2 == complementaryResidue).Select(a => a.ResType1 == complementaryResidue ? a.ResType2 : a.ResType1);
            }
            else
            {
                ComboObservedResidue2.ItemsSource = CurrentLinkTypeResidues;
            }
        }

        private void ButtonNewObservedLink_Click(object sender, RoutedEventArgs e)
        {

            Residue r1 = null, r2 = null;
            int rn1;
            // Residue 1 is built only when its number parses as an int and a residue type is
            // typed. The chain text is taken as is.
            if (int.TryParse(TextObservedResidueNumber1.Text, out rn1) && !String.IsNullOrWhiteSpace(ComboObservedResidue1.Text))
            {
                r1 = new Residue() { ResType = ComboObservedResidue1.Text, Chain = ComboObservedChain1.Text, ResidueNumber = rn1 };
            }
            int rn2;
            // Residue 2 is ignored in dead-end mode and, as with residue 1, is built only when
            // both its number and type are valid.
            if (ComboObservedOrDeadEnd.SelectedIndex != 1 && (int.TryParse(TextObservedResidueNumber2.Text, out rn2) && !String.IsNullOrWhiteSpace(ComboObservedResidue2.Text)))
            {
                r2 = new Residue() { ResType = ComboObservedResidue2.Text, Chain = ComboObservedChain2.Text, ResidueNumber = rn2 };
            }
            if (r1 == null)
            {
                MessageBox.Show("Please fill in the residue type and number.");
                return;
            }

            // IsDeadEnd is true whenever r2 is null, so in observed mode an unparsable second
            // residue silently produces a dead end.
            Experiment.ObservedCrossLinks.Add(new ObservedCrossLink() { Residue1 = r1, Residue2 = r2, IsDeadEnd = !(r1 != null && r2 != null) }); 
            RefreshObservedDatagrid();
        }

        private void TextBoxAssertIsNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            // The cast assumes the handler is attached only to WatermarkTextBox controls.
            var source = (Xceed.Wpf.Toolkit.WatermarkTextBox)e.Source;

            int num;
            // Empty text is allowed, and any other non-integer text is cleared when focus leaves.
            if (!Int32.TryParse(source.Text, out num) && source.Text != "")
            {
                source.Text = "";
            }
        }


        #endregion

        #region Observed Links Datagrid Actions

        private void DataGridObserveLinksRowRemove_Click(object sender, RoutedEventArgs e)
        {
            RemoveSelectedObservedCrossLinks();
        }

        private void DataGridObserveLinksRowPasteFromClipboard_Click(object sender, RoutedEventArgs e)
        {
            PasteObservedLinksFromText(Clipboard.GetText());
        }

        private void DataGridObserveLinksRowToFromClipboard_Click(object sender, RoutedEventArgs e)
        {
            CopySelectedCrossLinksToClipboard();
        }

        private void DataGridObservedLinks_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The menu is enabled by whether the list has any links, not by whether rows are
            // selected. Copy with no selection then does nothing, and remove finds nothing to
            // remove.
            var list = (List<ObservedCrossLink>)DataGridObservedLinks.ItemsSource;
            if (list.Count() == 0)
            {
                MenuItemObservedRemove.IsEnabled = false;
                MenuItemObservedCopy.IsEnabled = false;
            }
            else
            {
                MenuItemObservedRemove.IsEnabled = true;
                MenuItemObservedCopy.IsEnabled = true;
            }
        }

        private void DataGridObservedLinks_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the left Ctrl key is checked, so right Ctrl combinations fall through to the
            // grid.
            if (e.Key == Key.C && Keyboard.IsKeyDown(Key.LeftCtrl)) // COPY
            {
                CopySelectedCrossLinksToClipboard();
            }
            else if (e.Key == Key.V && Keyboard.IsKeyDown(Key.LeftCtrl)) // Paste
            {
                PasteObservedLinksFromText(Clipboard.GetText());
            }
            else if (e.Key == Key.Delete)
            {
                RemoveSelectedObservedCrossLinks();
            }
            else
                return;
            // Reached only for the three handled keys. It keeps the DataGrid from also running its
            // own copy, paste or delete handling.
            e.Handled = true;
        }
        #endregion
    }
}
