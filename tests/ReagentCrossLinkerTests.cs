/*
 * Checks that ReagentCrossLinker.CompareProperties matches two reagents built alike and rejects
 * them when only the second link type's MaxDist differs (11 against 13).
 */
using System.Collections.Generic;
using TopolinkWrapper;
using Xunit;

namespace Topolink.Tests
{
    public class ReagentCrossLinkerTests
    {
        /// <summary>
        /// Each call builds a new reagent, so the comparison never sees the same instance twice.
        /// </summary>
        private static ReagentCrossLinker Dss(float maxDist) =>
            new ReagentCrossLinker("DSS", new List<LinkType>
            {
                new LinkType { ResType1 = "LYS", ResType2 = "LYS", MaxDist = 12 },
                new LinkType { ResType1 = "LYS", ResType2 = "SER", AtomType2 = "OG", MaxDist = maxDist, Notes = "hydroxyl" }
            }, "amine reactive");

        [Fact]
        public void CompareProperties_EqualReagentsMatch_AndOneDifferentLinkTypeValueDoesNot()
        {
            Assert.True(ReagentCrossLinker.CompareProperties(Dss(11), Dss(11)));
            Assert.False(ReagentCrossLinker.CompareProperties(Dss(11), Dss(13)));
        }
    }
}
