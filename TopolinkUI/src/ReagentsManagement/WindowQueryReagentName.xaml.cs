/*
 * Dialog that collects a new reagent name. OK stores the text box contents and clears Cancelled,
 * while Cancel or closing the window any other way leaves Cancelled true.
 */
using System.Windows;

namespace TopolinkUI.ReagentsManagement
{
    /// <summary>
    /// Interaction logic for WindowQueryReagentName.xaml
    /// </summary>
    public partial class WindowQueryReagentName : Window
    {
        public bool Cancelled = true;
        public string NewName;

        public WindowQueryReagentName()
        {
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Cancelled = false;
            NewName = TextBoxNewReagentName.Text;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            NewName = null;
            this.Close();
        }
    }
}
