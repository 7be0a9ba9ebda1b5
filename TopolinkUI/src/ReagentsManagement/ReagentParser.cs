/*
 * Converts cross-linker reagents to and from a plain-text format made of a Name line, a commented
 * header, one linktype line per link and a Description line. UnParse builds that text from a
 * ReagentCrossLinker and writes each link through UnParseLinkType. Parse reads a file, scans its
 * lines for the name and description labels, then calls ParseLinkTypes to pick out the link lines
 * and hand each one to InputParser. Lines that match none of these, such as the header, are
 * ignored when reading.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TopolinkWrapper;
using TopolinkWrapper.Input;

namespace TopolinkUI.ReagentsManagement
{
    static class ReagentParser
    {
        const string nameText = "Name:";
        const string headerText =
            "# Possible types of cross-links and maximum distances\n" +
            "  # ResType  Chain  ResNum   AtomType    ResType  Chain  ResNum   AtomType  MaxDist ";
        const string descriptionText = "Description:";
        internal static string UnParse(ReagentCrossLinker xl)
        {
            string r =
                $"Name: {xl.Name}\n" +
                headerText + "\n" +
                string.Join("\n", xl.LinkTypes.Select(a => UnParseLinkType(a))) + "\n" +
                "Description: " + xl.Description;
            return r;
        }

        internal static ReagentCrossLinker Parse(string path)
        {
            var ls = File.ReadAllLines(path);
            string name = null;
            List<LinkType> linkTypes = null;
            string descr = null;
            foreach (var l in ls)
            {
                if (l == null)
                    continue;
                // A line holding both labels counts as the name. When a label appears more than
                // once, the last matching line wins, and a missing label leaves the value null.
                if (l.Contains(nameText))
                {
                    name = l.Replace("Name: ", "").Trim();
                }
                else if (l.Contains(descriptionText))
                {
                    descr = l.Replace("Description: ", "").Trim();
                }
            }

            linkTypes = ParseLinkTypes(ls);
            ReagentCrossLinker x = new ReagentCrossLinker(name, linkTypes, descr);
            return x;
        }

        static List<LinkType> ParseLinkTypes(string[] lines)
        {
            Regex rx = new Regex(@"\S+");
            List<LinkType> lts = new List<LinkType>();
            foreach (string l in lines)
            {
                if (!l.Trim().StartsWith("linktype"))
                    continue;
                var mch = rx.Matches(l);
                // The tenth token must parse as a number. In UnParseLinkType output, tokens 0 to 9
                // are the word linktype, eight fields and then MaxDist, so index 9 is MaxDist.
                // Other lines are dropped without notice.
                if (mch.Count >= 10 && float.TryParse(mch[9].Value, out float maxDist))
                {
                    lts.Add(InputParser.ParseLinkTypeLine(l));
                }
            }

            return lts;
        }

        internal static string UnParseLinkType(LinkType lt)
        {
            return
                $"linktype   {lt.ResType1}     {lt.Chain1}     {lt.ResNum1}      {lt.AtomType1}          {lt.ResType2}     {lt.Chain2}     {lt.ResNum2}       {lt.AtomType2}        {lt.MaxDist}    #Note: {lt.Notes}";
        }
    }
}
