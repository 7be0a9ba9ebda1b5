/*
 * Holds the shared current reagent library and builds the default library from a Reagents folder
 * beside the application, creating that folder if it is missing. It also writes reagents to
 * .linktype files under file-safe names. When a parsed reagent has a blank name, it asks the user,
 * first with a Yes/No box and then with a name dialog, and rewrites the file with the new name.
 */
using System.IO;
using System.Windows;
using TopolinkWrapper;

namespace TopolinkUI.ReagentsManagement
{
    public class ReagentManager
    {
        private static ReagentLibrary currentLibrary = null;

        public static ReagentLibrary CurrentLibrary
        {
            get { return currentLibrary; }
            set { currentLibrary = value; }
        }

        public static string ReagentsDirectoryPath
        {
            get { return Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Reagents"); }
        }

        public static ReagentLibrary GetDefaultLibrary()
        {
            if (!Directory.Exists(ReagentsDirectoryPath))
                Directory.CreateDirectory(ReagentsDirectoryPath);

            return new ReagentLibrary(ReagentsDirectoryPath);
        }

        // The reagent's name made safe for a file name
        internal static string SafeFileName(string reagentName)
        {
            // Each of \ / : * ? " < > | becomes an underscore, so "A/B:C" gives "A_B_C".
            return System.Text.RegularExpressions.Regex.Replace(reagentName, @"([\\/:*?""<>|])", "_");
        }

        internal static void SaveReagentFile(DirectoryInfo dinfo, ReagentCrossLinker reagent)
        {
            File.WriteAllText(Path.Combine(dinfo.FullName, SafeFileName(reagent.Name) + ".linktype"), ReagentParser.UnParse(reagent));
        }

        /// <summary>
        /// Returns true when the reagent can be used, either because its name was not blank or
        /// because the user gave a name and the file was rewritten. False tells the caller to skip
        /// the file.
        /// </summary>
        internal static bool HandleEmptyNameProperty(ReagentCrossLinker reagent, FileInfo file)
        {
            // if reagent has no name, ask the user for one and rewrite the file
            if (string.IsNullOrWhiteSpace(reagent.Name))
            {
                string newName;
                if (QueryNewReagentName(reagent, file, out newName))
                {
                    reagent.Name = newName;
                    file.Delete();
                    File.WriteAllText(file.FullName, ReagentParser.UnParse(reagent));
                }
                else
                    return false;
            }

            return true;
        }

        private static bool QueryNewReagentName(ReagentCrossLinker reagent, FileInfo file, out string newName)
        {
            newName = "";

            MessageBoxResult result = MessageBoxResult.None;
            if (string.IsNullOrWhiteSpace(reagent.Name))
            {
                result = MessageBox.Show("Reagent file " + file.Name + " has no Name property. Give it one?", "No Name Property", MessageBoxButton.YesNo);
            }
            else
            {
                return false;
            }

            if (result == MessageBoxResult.Yes)
            {
                WindowQueryReagentName windowQuery = new WindowQueryReagentName();
                windowQuery.ShowDialog();
                if (!windowQuery.Cancelled)
                    newName = windowQuery.NewName;
                else
                    return false;
            }

            // Answering No, or pressing OK with empty or whitespace-only text, ends here as false.
            return !string.IsNullOrWhiteSpace(newName);
        }
    }
}
