/*
 * Collects a reagent name that is not already in the caller's list. After the window closes, the
 * caller reads ReagentName and checks IsOk to tell a confirmed name from a dismissed window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TopolinkUI
{
    public partial class WindowReagentName : Window
    {
        public string ReagentName { get { return TextBoxReagentName.Text; } }
        public List<string> Reagents { get; set; }

        /// <summary>
        /// Stays false if the window closes any way other than the OK path below.
        /// </summary>
        public bool IsOk = false;

        public WindowReagentName(List<string> reagentList)
        {
            Reagents = reagentList;
            InitializeComponent();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // The match is exact and case-sensitive, so "NaCl" passes when only "nacl" is listed.
            if (Reagents.Contains(TextBoxReagentName.Text))
            {
                MessageBox.Show("A reagent with that name already exists.");
                return;
            }
            IsOk = true;
            this.Close();
        }
    }
}
