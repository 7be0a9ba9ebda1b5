/*
 * Content of a dialog that edits the numeric and print options of an InputSettings object held by
 * reference. The constructor fills the controls from the settings. Apply checks that every needed
 * number box has a value, writes all controls back into that same object, and closes the hosting
 * window. Closing the window any other way leaves the settings unchanged. The random seed is
 * stored as one string, either "random" or an integer, and is shown as a check box plus a number
 * box.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TopolinkWrapper.Input;

namespace TopolinkUI
{
    /// <summary>
    /// Lógica interna para ControlParameters.xaml
    /// </summary>
    public partial class ControlParameters : UserControl
    {
        /// <summary>
        /// The caller's object, changed in place by UpdateSettingsParameters.
        /// </summary>
        InputSettings Settings { set; get; }

        public ControlParameters(InputSettings inputParameters)
        {
            InitializeComponent();
            Settings = inputParameters;
            // The options are set before SetDefaultXAMLValues so the stored ReadAtoms value can be
            // selected among them.
            ComboBoxReadAtoms.ItemsSource = InputSettings.OptionsReadAtoms;
            SetDefaultXAMLValues();
        }

        public void SetDefaultXAMLValues()
        {
            ComboBoxReadAtoms.SelectedItem = Settings.ReadAtoms;
            UpDownScoreCut.Value = Settings.ScoreCut;
            CheckBoxExtensivePrint.IsChecked = Settings.ExtensivePrint;
            CheckBoxPrintNotFoundXL.IsChecked = Settings.PrintNotFoundXL;
            CheckBoxPrintAllFound.IsChecked = Settings.PrintAllFound;
            CheckBoxPrintPDBNotFound.IsChecked = Settings.PrintPDBNotFound;
            CheckBoxQuitGood.IsChecked = Settings.QuitGood;
            UpDownPGood.Value = Settings.PGood;
            UpDownPBad.Value = Settings.PBad;
            UpDownVdwRad.Value = Settings.VDWRad;
            UpDownDBond.Value = Settings.DBond;
            UpDownKBond.Value = Settings.KBond;
            UpDownKPath.Value = Settings.KPath;
            UpDownKvdw.Value = Settings.KVDW;
            UpDownNTrial.Value = Settings.NTrial;
            UpDownNBest.Value = Settings.NBest;
            UpDownMaxFunc.Value = Settings.MaxFunc;
            UpDownMaxCG.Value = Settings.MaxCG;
            // "random" checks the box and leaves the number empty because TryParse fails on it. A
            // numeric string such as "42" leaves the box unchecked and shows 42.
            CheckBoxRandom.IsChecked = Settings.RandomSeed == "random";
            UpDownSeedNumber.Value = int.TryParse(Settings.RandomSeed, out int seed) ? seed : (int?)null;
        }
        private void ButtonApplyParameters_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs first so that the .Value.Value reads below never meet an empty box.
            if (!CheckIfInputsAreValid())
                return;
            UpdateSettingsParameters();
            // Assumes this control is hosted inside a Window.
            Window.GetWindow(this).Close();
        }
        private void UpdateSettingsParameters()
        {
            Settings.ReadAtoms = ComboBoxReadAtoms.SelectedItem.ToString();
            Settings.ScoreCut = (float)UpDownScoreCut.Value.Value;
            Settings.ExtensivePrint = CheckBoxExtensivePrint.IsChecked.Value;
            Settings.PrintNotFoundXL = CheckBoxPrintNotFoundXL.IsChecked.Value;
            Settings.PrintAllFound = CheckBoxPrintAllFound.IsChecked.Value;
            Settings.PrintPDBNotFound = CheckBoxPrintPDBNotFound.IsChecked.Value;
            Settings.QuitGood = CheckBoxQuitGood.IsChecked.Value;
            Settings.PGood = (float)UpDownPGood.Value.Value;
            Settings.PBad = (float)UpDownPBad.Value.Value;
            Settings.VDWRad = (float)UpDownVdwRad.Value.Value;
            Settings.DBond = (float) UpDownDBond.Value.Value;
            Settings.KBond = (float) UpDownKBond.Value.Value;
            Settings.KPath = (float)UpDownKPath.Value.Value;
            Settings.KVDW = (float)UpDownKvdw.Value.Value;
            Settings.NTrial = UpDownNTrial.Value.Value;
            Settings.NBest = UpDownNBest.Value.Value;
            Settings.MaxFunc = UpDownMaxFunc.Value.Value;
            Settings.MaxCG = UpDownMaxCG.Value.Value;
            // When the box is checked the seed number is not read, so it may be empty.
            Settings.RandomSeed = CheckBoxRandom.IsChecked.Value ? "random" : UpDownSeedNumber.Value.Value.ToString();
        }

        private void CheckBoxRandom_Unchecked(object sender, RoutedEventArgs e)
        {
            UpDownSeedNumber.IsEnabled = true;
        }
        private void CheckBoxRandom_Checked(object sender, RoutedEventArgs e)
        {
            // The seed box may not exist yet if this fires while the XAML is still loading; the
            // null check skips that call.
            if (UpDownSeedNumber == null)
                return;

            UpDownSeedNumber.IsEnabled = false;
        }
        private bool CheckIfInputsAreValid()
        {
            // An empty field's null Value boxes to null; the seed counts only when random is unchecked.
            object[] values = { UpDownScoreCut.Value, UpDownPGood.Value, UpDownPBad.Value, UpDownVdwRad.Value,
                UpDownDBond.Value, UpDownKBond.Value, UpDownKPath.Value, UpDownKvdw.Value, UpDownNTrial.Value,
                UpDownNBest.Value, UpDownMaxFunc.Value, UpDownMaxCG.Value, CheckBoxRandom.IsChecked.Value ? 0 : UpDownSeedNumber.Value };
            // A single empty box blocks Apply, and the message does not say which one it is.
            if (values.Contains(null))
            {
                MessageBox.Show("Parameter value missing!" +
                    "\n Please fill in every parameter value before proceeding.");
                return false;
            }
            return true;
        }
    }
}
