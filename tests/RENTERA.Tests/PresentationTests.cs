extern alias Visibility;
extern alias ShowMiddle;
extern alias ShowAll;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Xunit;

namespace RENTERA.Tests
{
    // Visibility, ShowMiddle and ShowALL: their dll() run behind the licence check, and the check itself.
    public class PresentationTests
    {
        /// <summary>
        /// Section view with id 10, the default active view of Models.Open.
        /// </summary>
        const string Section = "<Element id='10' class='ViewSection' category='OST_Views' direction='0,-1,0'/>";

        [Fact]
        public void VisibilitySetsRebarsOfTheSectionUnobscured()
        {
            // Rebar 23 is declared in view 11 only, so the test expects it to stay obscured while
            // 21 and 22 in the section are set unobscured.
            Document doc = Models.Open(Section + Models.Rebar(21, "Rebar", 4) + Models.Rebar(22, "RebarInSystem", 3) + Models.Rebar(23, "Rebar", 4, views: "11"));
            new Visibility::myModule.ThisApplication().dll(Models.UI(doc));
            Assert.True(((Rebar)doc.GetElement(new ElementId(21))).IsUnobscuredInView(doc.ActiveView));
            Assert.True(((RebarInSystem)doc.GetElement(new ElementId(22))).IsUnobscuredInView(doc.ActiveView));
            Assert.False(((Rebar)doc.GetElement(new ElementId(23))).IsUnobscuredInView(doc.ActiveView));
        }

        [Fact]
        public void VisibilityIn3DBefore2023TogglesUnobscuredAndSolidOff()
        {
            string view = "<Element id='10' class='View3D' category='OST_Views' direction='1,1,1'/>";
            // Version 2022, with both flags preset on through the unobscuredIn and solidIn id
            // lists, so the test expects the module to switch them off.
            Document doc = Models.Open(view + Models.Rebar(21, "Rebar", 4, "unobscuredIn='10' solidIn='10'") + Models.Rebar(22, "RebarInSystem", 3, "unobscuredIn='10' solidIn='10'"), version: "2022");
            new Visibility::myModule.ThisApplication().dll(Models.UI(doc));
            View3D view3D = (View3D)doc.ActiveView;
            Assert.False(((Rebar)doc.GetElement(new ElementId(21))).IsUnobscuredInView(view3D));
            Assert.False(((RebarInSystem)doc.GetElement(new ElementId(22))).IsSolidInView(view3D));
        }

        [Fact]
        public void ShowMiddleChangesOnlySetsOfThreeOrMoreBars()
        {
            // Quantities are 4, 3 and 2. The stub would accept a mode for the two-bar set, since
            // it only needs Quantity above 1, so keeping bar 23 at All tests the module's own
            // threshold of three.
            Document doc = Models.Open(Section + Models.Rebar(21, "Rebar", 4) + Models.Rebar(22, "RebarInSystem", 3) + Models.Rebar(23, "Rebar", 2));
            new ShowMiddle::myModule.ThisApplication().dll(Models.UI(doc));
            Assert.Equal(RebarPresentationMode.Middle, ((Rebar)doc.GetElement(new ElementId(21))).GetPresentationMode(doc.ActiveView));
            Assert.Equal(RebarPresentationMode.Middle, ((RebarInSystem)doc.GetElement(new ElementId(22))).GetPresentationMode(doc.ActiveView));
            Assert.Equal(RebarPresentationMode.All, ((Rebar)doc.GetElement(new ElementId(23))).GetPresentationMode(doc.ActiveView));
        }

        [Fact]
        public void ShowAllSetsEveryRebarSetOfTheViewToAll()
        {
            // middleIn='10' presets Middle on the two sets. The single bar 23 would make
            // SetPresentationMode throw in the stub, so the test passes only if the module skips
            // it.
            Document doc = Models.Open(Section + Models.Rebar(21, "Rebar", 4, "middleIn='10'") + Models.Rebar(22, "RebarInSystem", 3, "middleIn='10'") + Models.Rebar(23, "Rebar", 1));
            new ShowAll::myModule.ThisApplication().dll(Models.UI(doc));
            Assert.Equal(RebarPresentationMode.All, ((Rebar)doc.GetElement(new ElementId(21))).GetPresentationMode(doc.ActiveView));
            Assert.Equal(RebarPresentationMode.All, ((RebarInSystem)doc.GetElement(new ElementId(22))).GetPresentationMode(doc.ActiveView));
        }

        [Fact]
        public void ShowMiddleThroughRenteraStopsAtTheLicenceCheck()
        {
            Document doc = Models.Open(Section + Models.Rebar(21, "Rebar", 4));
            // The test expects a TargetInvocationException whose inner stack trace passes through
            // DLL.Activation.GetPCid, and the rebar still at All afterwards.
            TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => Models.Invoke("RENTERA.InvokeShowMiddle", doc));
            Assert.Contains("DLL.Activation.GetPCid", e.InnerException.StackTrace);
            Assert.Equal(RebarPresentationMode.All, ((Rebar)doc.GetElement(new ElementId(21))).GetPresentationMode(doc.ActiveView));
        }
    }
}
