/*
 * A dialog that asks for a project name; IsOk becomes true only when the button closes it, so
 * other ways of closing read as cancel.
 */
using System.Windows;

namespace TopolinkUI.ProjectManagement
{
    /// <summary>
    /// Interaction logic for WindowProjectName.xaml
    /// </summary>
    public partial class WindowProjectName : Window
    {
        public string ProjectName => TextProjectName.Text;
        public bool IsOk = false;

        public WindowProjectName()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            IsOk = true;
            Close();
        }
    }
}
