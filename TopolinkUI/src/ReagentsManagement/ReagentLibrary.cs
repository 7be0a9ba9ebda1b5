/*
 * Loads every file ending in ".linktype" in one folder into a list of cross-linker reagents. Each
 * file is parsed, and ReagentManager settles any blank name. A reagent whose name matches one
 * already loaded replaces it.
 */
using System.Collections.Generic;
using System.IO;
using TopolinkWrapper;

namespace TopolinkUI.ReagentsManagement
{
    public class ReagentLibrary
    {
        public List<ReagentCrossLinker> Reagents { get; set; }

        internal ReagentLibrary(string path)
        {
            Reagents = new List<ReagentCrossLinker>();
            AddReagentsFromFolder(path);
        }

        internal void AddReagentsFromFolder(string path)
        {
            DirectoryInfo folder = new DirectoryInfo(path);
            foreach (FileInfo reagentFile in folder.GetFiles())
            {
                // The comparison is case-sensitive, so a file ending in ".LINKTYPE" is skipped.
                if (reagentFile.Extension != ".linktype")
                    continue;

                ReagentCrossLinker newReagent = ReagentParser.Parse(reagentFile.FullName);
                if (!ReagentManager.HandleEmptyNameProperty(newReagent, reagentFile))
                    continue;

                // The later file wins, and its reagent moves to the end of the list.
                ReagentCrossLinker repeat = Reagents.Find(a => a.Name == newReagent.Name);
                if (repeat != null)
                    Reagents.Remove(repeat);

                Reagents.Add(newReagent);
            }
        }
    }
}
