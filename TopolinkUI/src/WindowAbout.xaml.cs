/*
 * Shows the About window with the file version of the running assembly.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TopolinkUI
{
    /// <summary>
    /// Interaction logic for WindowAbout.xaml
    /// </summary>
    public partial class WindowAbout : Window
    {
        public WindowAbout()
        {
            InitializeComponent();
            SetVersionText();
        }

        private void SetVersionText()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The version comes from the version resource of the assembly file on disk, not from
            // the assembly's own version number.
            var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            var version = fileVersionInfo.FileVersion;
            TextVersion.Text = "Version " + version;
        }
    }
} 
