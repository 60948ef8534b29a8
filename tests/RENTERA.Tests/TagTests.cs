/*
 * Tests run TagChecker and TagALL through their dll() entries on section view 10, which is placed
 * on sheet S-101. Bar builds the rebars and Tag builds the independent tags. Each test seeds the
 * four-line settings file first. TagChecker's hiding and both tools' TaskDialog messages are read
 * from the journal that Models.Journal returns. TagALL's output is read back as annotations and
 * tags from the document.
 */
extern alias RebarTag;
extern alias Kotovanie;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;

namespace RENTERA.Tests
{
    // TagChecker (RebarTag.dll) and TagALL (Kotovanie.dll): their dll() run behind the licence check.
    public class TagTests
    {
        /// <summary>
        /// The halftone attribute lists rebar 24 as halftone in this view, which the counting
        /// theory below relies on.
        /// </summary>
        const string Section = "<Element id='10' class='ViewSection' category='OST_Views' direction='0,-1,0' scale='50' halftone='24'><Param name='Sheet Number' string='S-101'/></Element>";
        const string Types = "<Element id='31' class='MultiReferenceAnnotationType' category='OST_MultiReferenceAnnotations' name='Set Default'/>"
            + "<Element id='32' class='MultiReferenceAnnotationType' category='OST_MultiReferenceAnnotations' name='Set 45'/>"
            + "<Element id='41' class='FamilySymbol' category='OST_RebarTags'><Param name='Family Name' string='Rebar Tag'/><Param name='Type Name' string='Standard'/></Element>";

        /// <summary>
        /// Partition holds the sheet value, and the total length is quantity times 2; each line is
        /// 2 long on x, stepped 0.5 in z, so Bar(22, 3, "S-101", 3, 3) has lines at z 3, 3.5 and 4.
        /// </summary>
        static string Bar(int id, int quantity, string sheet, double z, int lines)
        {
            string xml = "<Element id='" + id + "' class='Rebar' category='OST_Rebar' views='10'><Param name='Quantity' int='" + quantity + "'/>"
                + "<Param name='Partition' string='" + sheet + "'/><Param name='REBAR_ELEM_TOTAL_LENGTH' double='" + (quantity * 2) + "'/>";
            for (int i = 0; i < lines; i++) xml += "<Line start='0,0," + (z + i * 0.5) + "' end='2,0," + (z + i * 0.5) + "'/>";
            return xml + "</Element>";
        }

        /// <summary>
        /// A tagged id of -1 stands for a tag of a linked model's element, as used in the theory
        /// below.
        /// </summary>
        static string Tag(int id, int tagged)
        {
            return "<Element id='" + id + "' class='IndependentTag' category='OST_RebarTags' views='10' tagged='" + tagged + "'/>";
        }

        [Fact]
        public void TagCheckerHidesTaggedRebarsAndLeavesUntaggedVisible()
        {
            Models.SettingsFile("Set 45", "Set Default", "Rebar Tag : Standard", "Partition");
            Document doc = Models.Open(Section + Bar(21, 4, "S-101", 0, 0) + Bar(22, 1, "S-101", 0, 0) + Tag(51, 21));
            string journal = Models.Journal(() => new RebarTag::myModule.ThisApplication().dll(Models.UI(doc)));
            // Rebar 21 has tag 51, so it is the only one hidden temporarily in view 10.
            Assert.Contains("ViewSection 10: hidden temporarily [21]", journal);
            // Untagged rebar 22 must not appear anywhere in the journal.
            Assert.DoesNotContain("22", journal);
        }

        [Fact]
        public void TagALLAnnotatesSetsAndTagsSingleBarsWithTheSettingsTypes()
        {
            Models.SettingsFile("Set 45", "Set Default", "Rebar Tag : Standard", "Partition");
            Document doc = Models.Open(Section + Types + Bar(21, 4, "S-101", 0, 4) + Bar(22, 3, "S-101", 3, 3) + Bar(23, 1, "S-101", 6, 2)
                + Bar(26, 1, "S-101", 9, 2).Replace("'Rebar'", "'RebarContainer'"));
            new Kotovanie::myModule.ThisApplication().dll(Models.UI(doc));
            var annotations = new FilteredElementCollector(doc).OfClass(typeof(MultiReferenceAnnotation)).Cast<MultiReferenceAnnotation>()
                .Select(a => (IndependentTag)doc.GetElement(a.TagId)).ToList();
            // Annotation types follow the settings file, 32 for its first line "Set 45" and 31 for
            // its second line "Set Default", in that order.
            Assert.Equal(new[] { 32, 31 }, annotations.Select(t => t.GetTypeId().IntegerValue));
            IndependentTag single = new FilteredElementCollector(doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>().Single(t => t.TaggedLocalElementId.IntegerValue == 23);
            // The single bar 23 gets the "Rebar Tag : Standard" symbol 41 from the third settings
            // line.
            Assert.Equal(41, single.GetTypeId().IntegerValue);
            // The tag angle must be π to six decimal places.
            Assert.Equal(System.Math.PI, single.LookupParameter("Angle").AsDouble(), 6);
            IndependentTag container = new FilteredElementCollector(doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>().Single(t => t.TaggedLocalElementId.IntegerValue == 26);
            // The container is tagged like a single bar, with symbol 41.
            Assert.Equal(41, container.GetTypeId().IntegerValue);
        }

        // Counted are the rebars of the sheet's filter value that are not halftone; a multi-rebar
        // annotation tags its dimension, whose references count as tagged; a tag of a linked model's element counts nothing.
        [Theory]
        [InlineData("2024")]
        [InlineData("2022")]
        public void BothSayAllRebarsAreTaggedWhenEveryCountedRebarIsTagged(string version)
        {
            Models.SettingsFile("Set 45", "Set Default", "Rebar Tag : Standard", "Partition");
            // Rebar 21 is tagged by tag 51, and 25 counts through dimension 60, which tag 52 tags.
            // Rebar 22 is on S-102 and 24 is halftone, so neither is counted. Tag 53 points at -1
            // and adds nothing.
            string model = Section + Bar(21, 4, "S-101", 0, 0) + Bar(22, 2, "S-102", 0, 0) + Bar(24, 2, "S-101", 0, 0) + Bar(25, 3, "S-101", 0, 0)
                + Tag(51, 21) + Tag(52, 60) + "<Element id='60' class='Dimension' category='OST_Dimensions' views='10' references='25'/>" + Tag(53, -1);
            // The same model is opened once as a 2024 document and once as a 2022 document.
            Document doc = Models.Open(model, version: version);
            string checker = Models.Journal(() => new RebarTag::myModule.ThisApplication().dll(Models.UI(doc)));
            string tagAll = Models.Journal(() => new Kotovanie::myModule.ThisApplication().dll(Models.UI(doc)));
            // Trim removes the journal's line ending; the dialog must be its only entry.
            Assert.Equal("TaskDialog: Rebars Tag Checker: All rebars are tagged", checker.Trim());
            Assert.Equal("TaskDialog: Tag ALL Rebars: All rebars are tagged", tagAll.Trim());
        }
    }
}
