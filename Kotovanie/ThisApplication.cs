/*
 * Tags the rebars in the active Revit view that have no tag yet. Execute runs a license check and
 * a cancel check, then dll reads a settings file and collects the non-halftone rebars in the view.
 * Unless the view's "Sheet Number" reads "---", it keeps only rebars whose filter parameter equals
 * that number, then removes every rebar already referenced by a rebar tag. Rebars that accept a
 * presentation mode get a multi-reference annotation; the rest get an independent tag, and a
 * failed annotation falls back to a tag. The geometry helpers pick a representative bar line, its
 * direction, placement points and a text angle, sharing the view, document and type lists through
 * a Variables struct passed by ref. Several branches switch on the Revit version number.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using SA = Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Architecture;

namespace myModule
{
    /// <summary>
    /// Manual mode is required because dll opens and commits its own Transaction objects. Each
    /// annotation and each tag is created in a separate transaction.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public sealed class ThisApplication : Autodesk.Revit.UI.Macros.ApplicationEntryPoint, Autodesk.Revit.UI.IExternalCommand
    {
        /// <summary>
        /// Command entry point. It stores the Revit user name in LogName and returns Failed when
        /// DLL.Verify.TestLicense reports false. It returns Cancelled when DLL.Form1.Cancel is set.
        /// Only after both checks does it run dll, and it reports Succeeded even when dll returns
        /// early or skips rebars.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            LogName = uidoc.Document.Application.Username;
            if (!DLL.Verify.TestLicense())
                return Result.Failed;
            if (DLL.Form1.Cancel)
                return Result.Cancelled;
            dll(uidoc);
            return Result.Succeeded;

        }

        private void Module_Startup(object sender, EventArgs e)
        {
        }

        private void Module_Shutdown(object sender, EventArgs e)
        {
        }

        #region Revit Macros generated code
        /// <summary>
        /// Attaches the empty startup and shutdown handlers. FinishInitialization calls it before
        /// raising Startup, so the handlers are attached by the time the event fires.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new EventHandler(Module_Startup);
            this.Shutdown += new EventHandler(Module_Shutdown);
        }
        #endregion

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        [DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void OnStartup()
        {
        }

        /// <summary>
        /// The order is base initialization, then OnStartup, then handler wiring, then raising
        /// Startup. Raising Startup before InternalStartup would run no handlers.
        /// </summary>
        [DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            base.FinishInitialization();
            OnStartup();
            InternalStartup();
            if (Startup != null)
                Startup(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shutdown is raised before the base shutdown runs, so handlers still see an initialized
        /// module.
        /// </summary>
        [DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            if (Shutdown != null)
                Shutdown(this, EventArgs.Empty);
            base.OnShutdown();
        }

        [DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override string PrimaryCookie
        {
            get { return "ThisApplication"; }
        }

        /// <summary>
        /// Overwritten with the Revit user name by both Execute and dll; the initial value only
        /// lasts until then.
        /// </summary>
        public static string LogName = "xx";
        /// <summary>
        /// Name of the rebar parameter compared with the view's sheet number. dll replaces it with
        /// line index 3 of the settings file on every run.
        /// </summary>
        public static string FilterParameterPublic = "SOFiSTiK_Assignment";
        /// <summary>
        /// Bundle of per-run state handed by ref to the helpers. AnoType holds the multi-reference
        /// annotation types and SAnoType the rebar tag types, both collected document-wide. orient
        /// is the view direction, and SingRebar lists the rebars that will get an independent tag;
        /// FindLongRebars also reads it.
        /// </summary>
        struct Variables
        {
            public List<Autodesk.Revit.DB.Element> AnoType;
            public Autodesk.Revit.DB.View view;
            public XYZ orient;
            public Autodesk.Revit.DB.Document doc;
            public List<Element> SingRebar;
            public List<Autodesk.Revit.DB.Element> SAnoType;
        }
        public static string txt1;
        public static string txt2;
        public static string txt3;

        /// <summary>
        /// Returns Resources\SetupRENTERA.txt beside the executing assembly. If that path contains
        /// the Program Files folder path (a plain substring test), it returns SetupRENTERA.txt in
        /// the roaming ApplicationData folder instead.
        /// </summary>
        private static string SettingsFilePath()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SetupRENTERA.txt";
            // CodeBase is a file URI, so LocalPath turns it into an ordinary path before the
            // directory is taken.
            string assemblyPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            string resourcesPath = System.IO.Path.GetDirectoryName(assemblyPath) + "\\Resources\\SetupRENTERA.txt";
            string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (resourcesPath.Contains(programFilesPath))
                return appDataPath;
            else return resourcesPath;
        }

        /// <summary>
        /// Runs the whole tagging pass. It filters the rebars, subtracts the already tagged ones
        /// and splits the remainder into annotation and single-tag candidates. It then places
        /// multi-reference annotations, collecting their head points to spread out close ones, and
        /// finally creates independent tags for SingRebar. An exception for one rebar never stops
        /// the loop.
        /// </summary>
        public void dll(UIDocument uidoc)
        {
            // A default struct leaves every list null. AnoType and SAnoType are filled below, and
            // SingRebar is assigned before any helper that reads it runs.
            Variables V = default(Variables);
            V.doc = uidoc.Document;
            V.view = V.doc.ActiveView;
            V.orient = V.view.ViewDirection;
            Autodesk.Revit.ApplicationServices.Application app = V.doc.Application;
            string userName = app.Username;
            LogName = userName;

            ElementCategoryFilter rebarFilter = new ElementCategoryFilter(BuiltInCategory.OST_Rebar);
            // The view-scoped collector returns only elements visible in the active view. Types,
            // by contrast, are collected from the whole document.
            List<Element> rebarsInView = new FilteredElementCollector(V.doc, V.doc.ActiveView.Id).WherePasses(rebarFilter).ToElements() as List<Element>;
            ElementCategoryFilter rebarTagFilter = new ElementCategoryFilter(BuiltInCategory.OST_RebarTags);
            List<Element> rebarTagsInView = new FilteredElementCollector(V.doc, V.doc.ActiveView.Id).WherePasses(rebarTagFilter).ToElements() as List<Element>;
            ElementCategoryFilter multiReferenceFilter = new ElementCategoryFilter(BuiltInCategory.OST_MultiReferenceAnnotations);
            // Annotation types are matched later by Name in Annotype. If none exist, Annotype
            // returns null and that rebar falls back to a single tag.
            V.AnoType = new FilteredElementCollector(V.doc).WherePasses(multiReferenceFilter).WhereElementIsElementType().ToElements() as List<Element>;
            ElementCategoryFilter rebarTagTypeFilter = new ElementCategoryFilter(BuiltInCategory.OST_RebarTags);
            V.SAnoType = new FilteredElementCollector(V.doc).WherePasses(rebarTagTypeFilter).WhereElementIsElementType().ToElements() as List<Element>;

            List<Element> visibleRebars = new List<Element>();
            List<ElementId> visibleRebarIds = new List<ElementId>();

            string settingsPath = SettingsFilePath();
            List<string> settings = new List<string>();
            // The filter parameter name must be on line index 3. A missing file or a file with
            // fewer than four lines throws, and the catch shows the message and ends the run
            // before anything is created.
            try
            {
                settings = File.ReadAllLines(settingsPath).ToList();
                FilterParameterPublic = settings[3];
                // This placeholder text counts as "not configured" and stops the run just like an
                // unreadable file.
                if (FilterParameterPublic == "Please Select parameter !!!")
                {
                    MessageBox.Show("First you need to set the FILTER RULE PARAMETER in SETTINGS!!! (Partition or SOFiSTiK_Assignment or enter some reinforcement parameter)");
                    return;
                }
            }
            catch
            {
                MessageBox.Show("First you need to set the FILTER RULE PARAMETER in SETTINGS!!! (Partition or SOFiSTiK_Assignment or enter some reinforcement parameter)");
                return;
            }

            // The view's "Sheet Number" value decides whether rebars are filtered by the
            // configured parameter. With "---", every non-halftone rebar in the view is kept.
            string sheetNumber = V.view.LookupParameter("Sheet Number").AsString();

            if (sheetNumber == "---")
            {
                foreach (Element rebar in rebarsInView)
                {
                    // Rebars drawn halftone in this view are never tagged, in either branch.
                    if (!V.doc.ActiveView.GetElementOverrides(rebar.Id).Halftone)
                    {
                        visibleRebars.Add(rebar);
                        visibleRebarIds.Add(rebar.Id);
                    }
                }
            }
            else
            {
                foreach (Element rebar in rebarsInView)
                {
                    if (!V.doc.ActiveView.GetElementOverrides(rebar.Id).Halftone)
                    {
                        // LookupParameter returns null when the rebar lacks the parameter, so
                        // AsString throws. The catch then keeps the rebar instead of dropping it.
                        try
                        {
                            if (rebar.LookupParameter(FilterParameterPublic).AsString() == sheetNumber)
                            {
                                visibleRebars.Add(rebar);
                                visibleRebarIds.Add(rebar.Id);
                            }
                        }
                        catch
                        {
                            visibleRebars.Add(rebar);
                            visibleRebarIds.Add(rebar.Id);
                        }
                    }
                }
            }

            // Collect the rebars that already carry a tag or a multi-rebar annotation
            List<ElementId> taggedIds = new List<ElementId>();
            // Each rebar tag in the view is resolved to the element it points at, and those ids
            // are treated as already tagged.
            foreach (Element tagElement in rebarTagsInView)
            {
                IndependentTag tag = tagElement as IndependentTag;
                ElementId taggedId;
                // Versions above 2022 read the tagged element through GetTaggedLocalElements; 2022
                // and older use the TaggedLocalElementId property.
                if (Convert.ToInt32(V.doc.Application.VersionNumber) > 2022)
                    taggedId = GetTaggedLocalElementId(tag);
                else
                    taggedId = GetTaggedLocalElementId_2022(tag);

                // A tag with no local element yields InvalidElementId, for which GetElement gives
                // null, so the tag is skipped.
                Element tagged = V.doc.GetElement(taggedId);
                if (tagged == null)
                    continue;
                // The tag of a multi-reference annotation is attached to a Dimension rather than
                // to a rebar. Collecting every element the dimension references marks all rebars
                // covered by that annotation as tagged.
                if (tagged.GetType().ToString() == "Autodesk.Revit.DB.Dimension")
                {
                    Dimension dimension = (Dimension)tagged;
                    foreach (Reference reference in dimension.References)
                    {
                        taggedIds.Add(reference.ElementId);
                    }
                }
                else
                {
                    taggedIds.Add(taggedId);
                }
            }

            List<ElementId> distinctTaggedIds = taggedIds.Distinct().ToList();
            // Except compares ElementId values and also removes duplicates. Only visible, filtered
            // rebars with no tag or annotation remain.
            List<ElementId> untaggedIds = visibleRebarIds.Except(distinctTaggedIds).ToList();
            List<Element> untaggedRebars = new List<Element>();
            foreach (ElementId id in untaggedIds)
            {
                untaggedRebars.Add(V.doc.GetElement(id));
            }

            // Nothing left to tag. The message says all rebars are tagged in plan and section
            // views and asks for such a view otherwise; no element is changed.
            if (untaggedRebars.Count() == 0)
            {
                using (Transaction tx = new Transaction(V.doc))
                {
                    tx.Start("task dialog1");
                    string viewType = V.view.GetType().ToString();
                    if (viewType == "Autodesk.Revit.DB.ViewPlan" || viewType == "Autodesk.Revit.DB.ViewSection")
                        TaskDialog.Show("Tag ALL Rebars:", "All rebars are tagged");
                    else
                        TaskDialog.Show("Tag ALL Rebars:", "Go to ViewPlan or ViewSection");
                    tx.Commit();
                }
                return;
            }

            // Splitting is done by the runtime type name from ToString. A Rebar or RebarInSystem
            // that accepts a presentation mode in this view gets an annotation, and every
            // RebarContainer goes straight to a single tag.
            V.SingRebar = new List<Element>();
            List<Element> multiRebars = new List<Element>();
            foreach (Element item in untaggedRebars)
            {
                if (item.ToString() == "Autodesk.Revit.DB.Structure.Rebar")
                {
                    Rebar rebar = item as Rebar;
                    if (rebar.CanApplyPresentationMode(V.view))
                        multiRebars.Add(rebar);
                    else
                        V.SingRebar.Add(rebar);
                }
                else if (item.ToString() == "Autodesk.Revit.DB.Structure.RebarContainer")
                {
                    RebarContainer rebar = item as RebarContainer;
                    V.SingRebar.Add(rebar);
                }
                else
                {
                    // Any element that is neither Rebar nor RebarContainer is handled as a
                    // RebarInSystem.
                    RebarInSystem rebarInSystem = item as RebarInSystem;
                    if (rebarInSystem.CanApplyPresentationMode(V.view))
                        multiRebars.Add(rebarInSystem);
                    else
                        V.SingRebar.Add(rebarInSystem);
                }
            }

            string typesPath = SettingsFilePath();
            try
            {
                List<string> typeNames = File.ReadAllLines(typesPath).ToList();
                txt1 = typeNames[0];
                txt2 = typeNames[1];
                txt3 = typeNames[2];
            }
            catch
            {
                txt1 = "Multi-Rebar Annotations - Default";
                txt2 = "Multi-Rebar Annotations - Default";
                txt3 = "Single Rebar Annotations - Default";
            }

            // Head points of annotations placed so far in this run. Only plain Rebar elements add
            // to it; the RebarInSystem branch does not.
            List<XYZ> tagPositions = new List<XYZ>();
            foreach (Element rebar in multiRebars)
            {
                try
                {
                    // An exception from any step here, such as a missing "Quantity" parameter or a
                    // null annotation type, lands in the catch. The rebar is then tagged singly
                    // instead.
                    string annotationName = Annotype(rebar, ref V).Name.ToString();
                    Curve curve = GetCurve(rebar, ref V);
                    Rebar singleRebar = rebar as Rebar;
                    RebarInSystem rebarInSystem = rebar as RebarInSystem;
                    XYZ direction = Vector(rebar, ref V);
                    // Crossing the bar direction with the view direction gives the in-view
                    // direction perpendicular to the bar, along which the dimension line runs.
                    XYZ dimensionDirection = direction.CrossProduct(V.view.ViewDirection);
                    List<ElementId> rebarIds = new List<ElementId>();
                    rebarIds.Add(rebar.Id);
                    // Only groups of fewer than four bars get a leader, matching the threshold
                    // Annotype uses to choose txt2.
                    bool hasLeader = TagHasLeader(rebar);
                    MultiReferenceAnnotationType annotationType = Annotype(rebar, ref V);
                    // Index 0 is the tag head start point, index 1 the midpoint of the
                    // representative bar, and index 2 the direction used for every later shift.
                    List<XYZ> endPoints = GetEndRebars(rebar, ref V);
                    MultiReferenceAnnotationOptions options = new MultiReferenceAnnotationOptions(annotationType);
                    options.TagHeadPosition = endPoints[0];
                    options.DimensionLineOrigin = endPoints[1];
                    options.DimensionLineDirection = dimensionDirection;
                    options.DimensionPlaneNormal = V.view.ViewDirection;
                    options.SetElementsToDimension(rebarIds);
                    options.TagHasLeader = hasLeader;

                    // If an exception escapes before Commit, disposing the transaction rolls back
                    // the half-built annotation.
                    using (Transaction tx = new Transaction(V.doc, "Kotovanie"))
                    {
                        tx.Start();
                        MultiReferenceAnnotation annotation = MultiReferenceAnnotation.Create(V.doc, V.view.Id, options);
                        Element tag = V.doc.GetElement(annotation.TagId);
                        Element dimensionElement = V.doc.GetElement(annotation.DimensionId);
                        // Offsets scale with the view so they keep the same printed size. At 1:50,
                        // scale is 50 × 0.02 = 1.0 foot; at 1:100 it is 2.0 feet.
                        double scale = V.view.Scale * 0.02;

                        // From 2022 the tag's "Angle" parameter takes the radian value from angle.
                        // Older versions only get "Orientation" set to 0 when the angle is exactly
                        // 0, and 1 otherwise.
                        if (Convert.ToInt32(V.doc.Application.VersionNumber) >= 2022)
                        {
                            tag.LookupParameter("Angle").Set(angle(rebar, ref V));
                        }
                        else
                        {
                            if (angle(rebar, ref V) == 0)
                                tag.LookupParameter("Orientation").Set(0);
                            else
                                tag.LookupParameter("Orientation").Set(1);
                        }

                        // Lengths are in feet, so multiplying by 304.8 gives millimetres. With
                        // presentation mode "All", or a bar shorter than 200 mm, the annotation
                        // moves half the bar length plus 0.4·scale along endPoints[2]. Example: a
                        // 1500 mm bar (4.92 ft) at 1:50 moves 2.46 + 0.4 = 2.86 ft. Otherwise it
                        // moves a fixed 1.2 ft.
                        if (rebar.ToString() == "Autodesk.Revit.DB.Structure.RebarInSystem")
                        {
                            if (rebarInSystem.GetPresentationMode(V.view).ToString() == "All")
                            {
                                ElementTransformUtils.MoveElement(V.doc, annotation.Id, endPoints[2] * curve.Length * 0.5 + endPoints[2] * 0.4 * scale);
                            }
                            else if (curve.Length * 304.8 < 200)
                            {
                                ElementTransformUtils.MoveElement(V.doc, annotation.Id, endPoints[2] * curve.Length * 0.5 + endPoints[2] * 0.4 * scale);
                            }
                            else
                            {
                                ElementTransformUtils.MoveElement(V.doc, annotation.Id, endPoints[2] * 1.2);
                            }
                        }
                        else
                        {
                            XYZ headPosition = endPoints[0];
                            int quantity = rebar.LookupParameter("Quantity").AsInteger();
                            // More than three bars under 1000 mm: shift by half the length plus
                            // 0.7·scale. Four or more bars of 1000 mm and longer fall through to
                            // the last branch below.
                            if (curve.Length * 304.8 < 1000 && quantity > 3)
                            {
                                ElementTransformUtils.MoveElement(V.doc, annotation.Id, endPoints[2] * curve.Length * 0.5 + endPoints[2] * 0.7 * scale);
                                tagPositions.Add(headPosition);
                            }
                            else if (quantity < 4)
                            {
                                XYZ shift = endPoints[2];
                                XYZ side = endPoints[2].CrossProduct(V.view.ViewDirection);
                                if (quantity == 3)
                                {
                                    // Three bars: the tag moves half a scale unit back along the
                                    // bar and 2.5 scale units to the side.
                                    ElementTransformUtils.MoveElement(V.doc, tag.Id, endPoints[2] * -0.5 * scale + side * 2.5 * scale);
                                    tagPositions.Add(headPosition);
                                }
                                else
                                {
                                    // One or two bars: the tag moves by the dimension origin minus
                                    // the head point, plus half the dimension's "Value" and one
                                    // scale unit sideways. This places it beside the dimension
                                    // line.
                                    Dimension dimension = dimensionElement as Dimension;
                                    XYZ origin = dimension.Origin;
                                    double value = dimension.LookupParameter("Value").AsDouble();
                                    ElementTransformUtils.MoveElement(V.doc, tag.Id, origin - headPosition + side * value * 0.5 + side * scale);
                                    tagPositions.Add(headPosition);
                                }

                                // Under 40 mm the annotation moves half the length plus half a
                                // scale unit. Up to 4500 mm it moves half the length minus 0.5 ft;
                                // for example, 3000 mm (9.84 ft) gives 4.92 − 0.5 = 4.42 ft.
                                // Longer bars move a fixed 1.2 ft.
                                if (curve.Length * 304.8 < 4500)
                                {
                                    if (curve.Length * 304.8 < 40)
                                        ElementTransformUtils.MoveElement(V.doc, annotation.Id, shift * curve.Length * 0.5 + shift * 0.5 * scale);
                                    else
                                        ElementTransformUtils.MoveElement(V.doc, annotation.Id, shift * curve.Length * 0.5 - shift * 0.5);
                                }
                                else
                                {
                                    ElementTransformUtils.MoveElement(V.doc, annotation.Id, shift * 1.2);
                                }
                            }
                            else
                            {
                                // Four or more bars of at least 1000 mm. In mode "All" the shift
                                // is half the length plus 0.4·scale; otherwise it is 1.2·scale.
                                if (singleRebar.GetPresentationMode(V.view).ToString() == "All")
                                    ElementTransformUtils.MoveElement(V.doc, annotation.Id, endPoints[2] * curve.Length * 0.5 + endPoints[2] * 0.4 * scale);
                                else
                                    ElementTransformUtils.MoveElement(V.doc, annotation.Id, endPoints[2] * 1.2 * scale);
                                tagPositions.Add(headPosition);
                            }

                            // Push the annotation away from annotations placed close to it before
                            if (tagPositions.Count > 1)
                            {
                                // The last entry is this annotation's own head point, so it is
                                // removed before comparing. Each earlier point within 225 mm
                                // triggers its own move of (1.5 − distance in feet)·scale along
                                // endPoints[2], and moves for several close points add up.
                                // Example: points 0.5 ft (152.4 mm) apart at 1:50 give a 1.0 ft
                                // push.
                                tagPositions.RemoveAt(tagPositions.Count - 1);
                                XYZ newPosition = XYZ.Zero;
                                foreach (XYZ position in tagPositions)
                                {
                                    if (position.DistanceTo(headPosition) * 304.8 < 225)
                                    {
                                        ElementTransformUtils.MoveElement(V.doc, annotation.Id, endPoints[2] * (1.5 - position.DistanceTo(headPosition)) * scale);
                                        newPosition = headPosition + endPoints[2] * (1.5 - position.DistanceTo(headPosition)) * scale;
                                    }
                                    else
                                    {
                                        newPosition = headPosition;
                                    }
                                }
                                // The stored point depends only on the last earlier position
                                // compared. It is the pushed point if that one was close, and the
                                // original head point otherwise.
                                tagPositions.Add(newPosition);
                            }
                        }
                        tx.Commit();
                    }
                }
                catch
                {
                    // Appending here keeps the bar untagged by an annotation but still tagged in
                    // the next loop.
                    V.SingRebar.Add(rebar);
                }
            }

            foreach (Element singleRebarElement in V.SingRebar)
            {
                // A foreach variable cannot be passed by ref, so the element is copied into h for
                // CreateReference.
                Element h = singleRebarElement;
                try
                {
                    Curve curve = GetCurve(h, ref V);
                    List<XYZ> endPoints = GetEndRebars(h, ref V);
                    // side is the in-view direction perpendicular to the bar, used for sideways
                    // offsets of the tag head.
                    XYZ side = endPoints[2].CrossProduct(V.view.ViewDirection);
                    using (Transaction tx = new Transaction(V.doc, "Kotovanie"))
                    {
                        tx.Start();
                        double scale = V.view.Scale * 0.02;
                        IList<Subelement> subelements = h.GetSubelements();
                        Reference reference = CreateReference(ref V, ref h, ref subelements);
                        // The tag gets a leader and is placed at the bar midpoint, then its head
                        // is moved. Any exception in this block rolls the tag back and the rebar
                        // stays untagged.
                        IndependentTag tag = IndependentTag.Create(V.doc, V.view.Id, reference, true, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Vertical, endPoints[1]);
                        tag.LeaderEndCondition = LeaderEndCondition.Free;
                        // Head offset from the midpoint: 1.2·scale along the bar and 0.6·scale to
                        // the opposite side. At 1:50 that is 1.2 ft and −0.6 ft.
                        tag.TagHeadPosition = endPoints[1] + endPoints[2] * 1.2 * scale + side * -0.6 * scale;

                        // The tag is retyped only when txt3 matches a rebar tag type's "Family :
                        // Type" name; otherwise the category default type stays.
                        if (AnnoTypes(txt3, ref V) != null)
                            tag.ChangeTypeId(AnnoTypes(txt3, ref V).Id);

                        // Both branches put the leader end on the bar midpoint, endPoints[1]. 2023
                        // and newer must name the tagged reference; older versions set LeaderEnd
                        // directly.
                        if (Convert.ToInt32(V.doc.Application.VersionNumber) >= 2023)
                            setpoint(tag, reference, h, ref V);
                        else
                            setpointv2(tag, h, ref V);

                        // From 2022 the tag angle is the bar angle plus a quarter turn (about
                        // 1.5708 rad). Older versions always set "Orientation" to 1, and for a
                        // non-zero angle they move the head to one scale unit beside the midpoint.
                        if (Convert.ToInt32(V.doc.Application.VersionNumber) >= 2022)
                        {
                            tag.LookupParameter("Angle").Set(angle(h, ref V) + 1.57079632500000);
                        }
                        else
                        {
                            if (angle(h, ref V) == 0)
                            {
                                tag.LookupParameter("Orientation").Set(1);
                            }
                            else
                            {
                                tag.LookupParameter("Orientation").Set(1);
                                tag.TagHeadPosition = endPoints[1] + side * 1 * scale;
                            }
                        }

                        // Only bars from 1000 mm up to 4500 mm are shifted, by half the length
                        // minus 0.5 ft; shorter and longer ones keep the head offset set above.
                        if (curve.Length * 304.8 >= 1000 && curve.Length * 304.8 < 4500)
                        {
                            ElementTransformUtils.MoveElement(V.doc, tag.Id, endPoints[2] * curve.Length * 0.5 - endPoints[2] * 0.5);
                        }
                        tx.Commit();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Version 2022 and older: the tag exposes a single tagged local element id.
        /// </summary>
        internal static ElementId GetTaggedLocalElementId_2022(Autodesk.Revit.DB.IndependentTag Itag)
        {
            return Itag.TaggedLocalElementId;
        }
        /// <summary>
        /// Newer API: a tag may reference several local elements. The first one is used, and
        /// InvalidElementId is returned when there are none.
        /// </summary>
        internal static ElementId GetTaggedLocalElementId(Autodesk.Revit.DB.IndependentTag Itag)
        {
            var elm = Itag.GetTaggedLocalElements();
            Autodesk.Revit.DB.Element t = elm.FirstOrDefault();
            return t == null ? ElementId.InvalidElementId : t.Id;
        }

        /// <summary>
        /// The leader end is set through the tag reference. The return value is not read by dll.
        /// </summary>
        private static bool setpoint(IndependentTag tag, Reference tagRef, Element h, ref Variables V)
        {
            //Set the leader's end point
            tag.SetLeaderEnd(tagRef, GetEndRebars(h, ref V)[1]);
            return true;
        }

        /// <summary>
        /// Older API path: LeaderEnd is set directly without a reference.
        /// </summary>
        private static bool setpointv2(IndependentTag tag, Element h, ref Variables V)
        {
            //Set the leader's end point
            tag.LeaderEnd = GetEndRebars(h, ref V)[1];
            return true;
        }

        /// <summary>
        /// Picks the annotation type by name: txt2 for fewer than four bars, txt1 otherwise,
        /// returning the first match. With no match it returns the first annotation type in the
        /// document, or null when there is none.
        /// </summary>
        private static MultiReferenceAnnotationType Annotype(Autodesk.Revit.DB.Element Rebar, ref Variables V)
        {
            string name1 = txt1;
            string name2 = txt2;

            int quantity = Rebar.LookupParameter("Quantity").AsInteger();
            var tagtypelist = new List<Autodesk.Revit.DB.Element>();
            if (quantity < 4)
            {
                foreach (var item in V.AnoType)
                {
                    string name = item.Name.ToString();
                    if (name == name2)
                        tagtypelist.Add(item);
                }
            }
            else
            {

                foreach (var item in V.AnoType)
                {
                    string name = item.Name.ToString();
                    if (name == name1)
                        tagtypelist.Add(item);
                }
            }
            if (tagtypelist.Count == 0)
            { 
                return V.AnoType.FirstOrDefault() as MultiReferenceAnnotationType;
            }
            else return tagtypelist.First() as MultiReferenceAnnotationType;
        }


        /// <summary>
        /// Returns a vector made of the absolute values of each component.
        /// </summary>
        internal static XYZ ABSvector(XYZ Vector)
        {
            double x = Math.Abs(Vector.X);
            double y = Math.Abs(Vector.Y);
            double z = Math.Abs(Vector.Z);

            XYZ ABS = new XYZ(x, y, z);
            return ABS;
        }

        /// <summary>
        /// Unit direction from the curve's start point to its end point, so reversing the curve
        /// flips the sign.
        /// </summary>
        internal static XYZ normvector(Curve ln)
        {
            Curve acceptedCurve = ln;
            XYZ startPoint = acceptedCurve.GetEndPoint(0);
            XYZ endPoint = acceptedCurve.GetEndPoint(1);
            XYZ normvector = (endPoint - startPoint).Normalize();
            return normvector;
        }


        /// <summary>
        /// Finds the bar direction. It takes the view geometry, including hidden objects, and keeps
        /// only Line objects not parallel to the view direction. Lines whose rounded millimetre
        /// length differs from the total bar length go to CurList, and equal ones to CurList1. With
        /// more than two in CurList, the direction comes from the third line for "Free Form"
        /// geometry or from maxlengthbar otherwise. If not, it comes from the second line of
        /// CurList1, which then must hold at least two lines.
        /// </summary>
        private static XYZ Vector(Element Rebar, ref Variables V)
        {
            Options options = new Options();
            options.View = V.view;
            options.IncludeNonVisibleObjects = true;
            GeometryElement ge = Rebar.get_Geometry(options);

            List<Curve> CurList = new List<Curve>();
            List<Curve> CurList1 = new List<Curve>();
            List<Autodesk.Revit.DB.XYZ> VectorList = new List<XYZ>();
            foreach (GeometryObject go in ge)
            {
                try
                {
                    string gotype = go.ToString();
                    // the rebar should be a line only so make sure then collect the data:
                    if (gotype == "Autodesk.Revit.DB.Line")
                    {
                        Curve acceptedCurve = go as Curve;

                        XYZ startPoint = acceptedCurve.GetEndPoint(0);
                        XYZ endPoint = acceptedCurve.GetEndPoint(1);
                        XYZ normvectoraverage = normvector(acceptedCurve);

                        // Both lengths are rounded to whole millimetres before comparing, so
                        // 1234.4 mm and 1233.6 mm both count as 1234.
                        double distance = Math.Round(startPoint.DistanceTo(endPoint) * 304.8);
                        double rebardistance = Math.Round(Rebar.get_Parameter(BuiltInParameter.REBAR_ELEM_TOTAL_LENGTH).AsDouble() * 304.8);

                        // Lines seen end-on, parallel or antiparallel to the view direction, are
                        // skipped in both directions.
                        if (!V.orient.IsAlmostEqualTo(normvectoraverage) && !V.orient.IsAlmostEqualTo(normvectoraverage.Negate()))
                        {
                            if (rebardistance != distance)
                                CurList.Add(acceptedCurve);
                            if (rebardistance == distance)
                                CurList1.Add(acceptedCurve);
                        }



                    }
                }
                catch
                {
                }


            }

            if (CurList.Count > 2)
            {
                try
                {
                    // If "Geometry" is missing, the exception leads to the maxlengthbar choice,
                    // the same as for any other geometry value.
                    if (Rebar.LookupParameter("Geometry").AsValueString() == "Free Form")
                        VectorList.Add(normvector(CurList[2]));
                    else VectorList.Add(normvector(maxlengthbar(Rebar, CurList, ref V)));
                }
                catch
                {
                    VectorList.Add(normvector(maxlengthbar(Rebar, CurList, ref V)));
                }

            }
            else VectorList.Add(normvector(CurList1[1]));

            // Exactly one vector is ever added, so First returns it.
            return VectorList.First();
        }

        /// <summary>
        /// Among the curves with the largest rounded millimetre length, it returns the middle one
        /// by index. Five longest curves give index 2, four give index 2, and one gives index 0. An
        /// empty list throws in Max.
        /// </summary>
        internal static Curve MiddleCycle(List<Curve> CurList)
        {
            List<double> length = new List<double>();
            foreach (var item in CurList)
            {
                length.Add(Math.Round(item.Length * 304.8));
            }
            List<Curve> longestbar = new List<Curve>();
            var maxlength = length.Max();
            foreach (var item in CurList)
            {
                if (maxlength == Math.Round(item.Length * 304.8))
                    longestbar.Add(item);
            }
            return longestbar[(longestbar.Count / 2)];
        }
        /// <summary>
        /// If the rebar accepts a presentation mode in this view, the second curve cl[1] is used;
        /// otherwise the middle longest curve is. Type is read from the name, and anything not
        /// named RebarInSystem is cast to Rebar.
        /// </summary>
        private static Curve maxlengthbar(Element Reb, List<Curve> cl, ref Variables V)
        {
            List<Curve> CurList = new List<Curve>();
            if (Reb.ToString() == "Autodesk.Revit.DB.Structure.RebarInSystem")
            {
                List<Curve> CurList1 = new List<Curve>();
                RebarInSystem r2 = Reb as RebarInSystem;
                if (r2.CanApplyPresentationMode(V.view))
                { CurList1.Add(cl[1]); }
                else { CurList1.Add(MiddleCycle(cl)); }
                CurList.Add(CurList1[0]);
            }
            else
            {
                List<Curve> CurList1 = new List<Curve>();
                Rebar r2 = Reb as Rebar;
                if (r2.CanApplyPresentationMode(V.view))
                { CurList1.Add(cl[1]); }
                else { CurList1.Add(MiddleCycle(cl)); }
                CurList.Add(CurList1[0]);
            }

            return CurList[0];
        }

        /// <summary>
        /// Picks one representative bar line, using the same filtering as Vector. With more than
        /// two unequal-length lines, it keeps those parallel to the main direction after the first
        /// two and returns the middle longest of them, or of all remaining if none are parallel.
        /// Otherwise it returns the middle equal-length line parallel to the second one; seven such
        /// lines give index 3.
        /// </summary>
        private static Curve GetCurve(Element Rebar, ref Variables V)
        {
            Options options = new Options();
            options.View = V.view;
            options.IncludeNonVisibleObjects = true;
            GeometryElement ge = Rebar.get_Geometry(options);

            List<Curve> CurList = new List<Curve>();
            List<Curve> CurList1 = new List<Curve>();
            List<Curve> CurList2 = new List<Curve>();
            List<Curve> CurList3 = new List<Curve>();
            List<Curve> CurList4 = new List<Curve>();
            foreach (GeometryObject go in ge)
            {
                try
                {

                    string gotype = go.ToString();
                    // the rebar should be a line only so make sure then collect the data:
                    if (gotype == "Autodesk.Revit.DB.Line")
                    {
                        Curve acceptedCurve = go as Curve;

                        XYZ startPoint = acceptedCurve.GetEndPoint(0);
                        XYZ endPoint = acceptedCurve.GetEndPoint(1);
                        XYZ normvectoraverage = normvector(acceptedCurve);

                        double distance = Math.Round(startPoint.DistanceTo(endPoint) * 304.8);
                        double rebardistance = Math.Round(Rebar.get_Parameter(BuiltInParameter.REBAR_ELEM_TOTAL_LENGTH).AsDouble() * 304.8);

                        if (!V.orient.IsAlmostEqualTo(normvectoraverage) && !V.orient.IsAlmostEqualTo(normvectoraverage.Negate()))
                        {
                            if (rebardistance != distance)
                            { CurList.Add(acceptedCurve); }

                            if (rebardistance == distance)
                            { CurList1.Add(acceptedCurve); }
                        }



                    }
                }
                catch
                {
                }


            }

            if (CurList.Count > 2)
            {
                var Main = normvector(maxlengthbar(Rebar, CurList, ref V));
                // Main must be computed before the first two lines are removed, because
                // maxlengthbar may read cl[1].
                CurList.RemoveRange(0, 2);

                foreach (var item in CurList)
                {
                    Curve acceptedCurve = item as Curve;
                    XYZ endPoint = normvector(acceptedCurve);
                    if (Main.IsAlmostEqualTo(endPoint) || Main.IsAlmostEqualTo(endPoint.Negate()))
                        CurList2.Add(acceptedCurve);
                }

                if (CurList2.Count > 0)
                    CurList3.Add(MiddleCycle(CurList2));
                else
                    CurList3.Add(MiddleCycle(CurList));

            }
            else
            {
                var Main = normvector(CurList1[1]);

                foreach (var item in CurList1)
                {
                    Curve acceptedCurve = item as Curve;
                    XYZ endPoint = normvector(acceptedCurve);

                    if (Main.IsAlmostEqualTo(endPoint) || Main.IsAlmostEqualTo(endPoint.Negate()))
                        CurList4.Add(acceptedCurve);
                }
                CurList3.Add(CurList4[(CurList4.Count / 2)]);
            }
            return CurList3.First();
        }

        /// <summary>
        /// True for fewer than four bars. A missing "Quantity" parameter throws here.
        /// </summary>
        internal static bool TagHasLeader(Element Rebar)
        {
            int quantity = Rebar.LookupParameter("Quantity").AsInteger();
            if (4 > quantity)
                return true;
            else return false;
        }

        /// <summary>
        /// Returns the rotation angle, in radians, of the active project location's position at the
        /// internal origin.
        /// </summary>
        private static double ProjectPositionAngle(ref Variables V)
        {
            ProjectLocation ProjectLocation = V.doc.ActiveProjectLocation;
            XYZ projectposition = new XYZ();
            ProjectPosition ProjectPosition = ProjectLocation.GetProjectPosition(projectposition);
            double ProjectAngle = ProjectPosition.Angle; //radian
            return ProjectAngle;
        }

        /// <summary>
        /// True only when the rebar is already in SingRebar. In the annotation loop a rebar is
        /// appended only after its own attempt fails, so this is false there. In the single-tag
        /// loop it is true for every element.
        /// </summary>
        private static bool FindLongRebars(Element Rebar, ref Variables V)
        {
            if (V.SingRebar.Count() > 0)
            {

                bool te = true;
                try
                {
                    // Checks if the item is contained in the list
                    if (V.SingRebar.Contains(Rebar))
                    {
                        te = true;
                    }
                    else
                    {
                        te = false;
                    }

                }
                catch (System.Exception)
                {
                }

                return te;
            }
            else return false;
        }
        /// <summary>
        /// Returns the tag rotation in radians. The bar direction is flipped to a fixed half-space,
        /// its angle to a reference axis is rounded to whole degrees, and exact 180 and 90 degrees
        /// map to 0 and about 1.5708. Other angles get a sign from one direction component and the
        /// view side. Example: view direction X = 1 and a bar 30 degrees from vertical with Y &gt;
        /// 0 give −30 × 0.0174532925 = −0.5236.
        /// </summary>
        private static double angle(Element Rebar, ref Variables V)
        {
            XYZ Orientation = V.view.ViewDirection;
            XYZ normvectoraverage = Vector(Rebar, ref V);

            #region Top
            // These exact comparisons match only views looking straight along an axis. Rotated
            // views reach the final else.
            if (Orientation.X == 1)
            {
                if (normvectoraverage.Z < 0)
                    normvectoraverage = normvectoraverage.Negate();

                XYZ normvector = XYZ.BasisZ;

                double _angle = 0;
                _angle = Math.Round(normvector.AngleTo(normvectoraverage) * 57.2957795);


                if (_angle == 180)
                {
                    return 0;
                }
                else if (_angle == 90)
                {
                    return 1.57079632500000;
                }
                else
                {
                    if (normvectoraverage.Y > 0)
                        return _angle * -0.0174532925;
                    else return _angle * 0.0174532925;
                }

            }
            #endregion
            #region Bottom
            if (Orientation.X == -1)
            {

                if (normvectoraverage.Z < 0)
                    normvectoraverage = normvectoraverage.Negate();
                XYZ normvector = XYZ.BasisZ;

                double _angle = 0;
                _angle = Math.Round(normvector.AngleTo(normvectoraverage) * 57.2957795);

                if (_angle == 180)
                {
                    return 0;
                }
                else if (_angle == 90)
                {
                    return 1.57079632500000;
                }
                else
                {
                    if (normvectoraverage.Y > 0)
                        return _angle * 0.0174532925;
                    else return _angle * -0.0174532925;
                }

            }
            #endregion
            #region left side
            if (Orientation.Y == 1)
            {
                if (normvectoraverage.Z < 0)
                    normvectoraverage = normvectoraverage.Negate();
                XYZ normvector = XYZ.BasisZ;

                double _angle = 0;
                _angle = Math.Round(normvector.AngleTo(normvectoraverage) * 57.2957795);

                if (_angle == 180)
                {
                    return 0;
                }
                else if (_angle == 90)
                {
                    return 1.57079632500000;
                }
                else
                {
                    if (normvectoraverage.X > 0)
                        return _angle * 0.0174532925;
                    else return _angle * -0.0174532925;
                }

            }
            #endregion
            #region right side
            if (Orientation.Y == -1)
            {
                if (normvectoraverage.Z < 0)
                    normvectoraverage = normvectoraverage.Negate();
                XYZ normvector = XYZ.BasisZ;

                double _angle = 0;
                _angle = Math.Round(normvector.AngleTo(normvectoraverage) * 57.2957795);

                if (_angle == 180)
                {
                    return 0;
                }
                else if (_angle == 90)
                {
                    return 1.57079632500000;
                }
                else
                {
                    if (normvectoraverage.X > 0)
                        return _angle * -0.0174532925;
                    else return _angle * 0.0174532925;
                }

            }
            #endregion
            #region Script
            // Plan views looking along +Z: the bar is flipped so Y is at least 0 and measured
            // against the Y axis. When the view's "Orientation" reads "True North", the project
            // angle is added or subtracted depending on the quadrant of the bar direction.
            if (Orientation.Z == 1)
            {
                if (normvectoraverage.Y < 0)
                    normvectoraverage = normvectoraverage.Negate();
#region Vector
                XYZ normvector = XYZ.BasisY;
                double _angle = 0;
                double angle = 0;
                if (V.view.LookupParameter("Orientation").AsValueString() == "True North")
                {
                    if (Vector(Rebar, ref V).Y == 1 || Vector(Rebar, ref V).Y == -1 || Vector(Rebar, ref V).X == 1 || Vector(Rebar, ref V).X == -1)
                    {
                        _angle = Math.Round((normvector.AngleTo(normvectoraverage) + ProjectPositionAngle(ref V)) * 57.2957795);
                        if (FindLongRebars(Rebar, ref V))
                            return _angle * 0.0174532925;
                        else
                        {
                            // Unless the rebar is in SingRebar, rounded angles over 90 and under
                            // 270, or below −89, are turned by 180 degrees. Example: 120 becomes
                            // 300 degrees, about 5.236 rad.
                            if (_angle > 90 && _angle < 270 || _angle < -89)
                            {
                                angle = (_angle + 180) * 0.0174532925;
                                return angle;
                            }
                            else
                            {
                                angle = _angle * 0.0174532925;
                                return angle;
                            }
                        }
                    }
                    else if (Vector(Rebar, ref V).X < 0 && Vector(Rebar, ref V).Y > 0 || (Vector(Rebar, ref V).X > 0 && Vector(Rebar, ref V).Y < 0))
                    {
                        _angle = Math.Round((normvector.AngleTo(normvectoraverage) + ProjectPositionAngle(ref V)) * 57.2957795);
                        if (FindLongRebars(Rebar, ref V))
                            return _angle * 0.0174532925;
                        else
                        {
                            if (_angle > 90 && _angle < 270 || _angle < -89)
                            {
                                angle = (_angle + 180) * 0.0174532925;
                                return angle;
                            }
                            else
                            {
                                angle = _angle * 0.0174532925;
                                return angle;
                            }
                        }
                    }
                    else if (Vector(Rebar, ref V).X > 0 && Vector(Rebar, ref V).Y > 0 || (Vector(Rebar, ref V).X < 0 && Vector(Rebar, ref V).Y < 0))
                    {
                        // Bars with X and Y of the same sign measure the angle negatively and
                        // subtract the project angle before rounding.
                        _angle = Math.Round(-1 * (normvector.AngleTo(normvectoraverage) - ProjectPositionAngle(ref V)) * 57.2957795);
                        if (FindLongRebars(Rebar, ref V))
                            return _angle * 0.0174532925;
                        else
                        {
                            if (_angle > 90 && _angle < 270 || _angle < -89)
                            {
                                angle = (_angle + 180) * 0.0174532925;
                                return angle;
                            }
                            else
                            {
                                angle = _angle * 0.0174532925;
                                return angle;
                            }
                        }
                    }
                    else
                    {
                        // Directions matched by none of the branches above get the project angle
                        // subtracted, without the 180-degree adjustment.
                        return _angle = Math.Round((normvector.AngleTo(normvectoraverage) - ProjectPositionAngle(ref V)) * 57.2957795) * 0.0174532925;
                    }
                }
                else
                {
                    // Project-north plans ignore the project angle. Only the rounded angle to the
                    // Y axis and the sign of X decide the result.
                    _angle = Math.Round(normvector.AngleTo(normvectoraverage) * 57.2957795);
                    // Specific behaviours for situations when rebar is horizontal or vertical
                    if (_angle == 180)
                    {
                        return 0;
                    }
                    else if (_angle == 90)
                    {
                        return 1.57079632500000;
                    }
                    else
                    {
                        if (normvectoraverage.X > 0)
                            return _angle * -0.0174532925;
                        else return _angle * 0.0174532925;
                    }
                }
#endregion

            }
#endregion Script
            else
            {

                // Every view direction not handled above ends here, including views looking along
                // −Z and non-axis-aligned views. The angle is measured against the Z axis.
                if (normvectoraverage.Z < 0)
                    normvectoraverage = normvectoraverage.Negate();

                XYZ normvector = XYZ.BasisZ;

                double _angle = 0;
                _angle = Math.Round(normvector.AngleTo(normvectoraverage) * 57.2957795);

                if (_angle == 180)
                {
                    return 0;
                }
                else if (_angle == 90)
                {
                    return 1.57079632500000;
                }
                else
                {
                    double multiply = 1;

                    // The sign flips when the view direction has a negative Y and a non-zero X.
                    // Example: orient (0.7, −0.7, 0) with a 45-degree bar with X > 0 gives −45 ×
                    // 0.0174532925 = −0.785.
                    if (V.orient.X > 0 && V.orient.Y < 0)
                        multiply = -1;
                    if (V.orient.X < 0 && V.orient.Y < 0)
                        multiply = -1;


                    if (normvectoraverage.X > 0)
                        return _angle * (multiply * 0.0174532925);
                    else return _angle * (multiply * -0.0174532925);
                }
            }
        }

        /// <summary>
        /// Returns the first rebar tag type whose "Family Name : Type Name" equals str, or null
        /// when none matches. A type missing either parameter throws.
        /// </summary>
        private static Element AnnoTypes(string str, ref Variables V)
        {

            foreach (var item in V.SAnoType)
            {
                string name = item.LookupParameter("Family Name").AsString().ToString();
                string type = item.LookupParameter("Type Name").AsString().ToString();
                string element = name + " : " + type;

                if (str == element)
                    return item;
            }
            return null;

        }

        /// <summary>
        /// Returns three vectors. Index 0 is a tag head start half a scale unit off the midpoint,
        /// and index 1 is the midpoint of GetCurve's line (normalized parameter 0.5). Index 2 is
        /// the direction dll shifts along. At 1:100, scale is 2 ft, so each half-unit offset is 1
        /// ft.
        /// </summary>
        private static List<XYZ> GetEndRebars(Element Rebar, ref Variables V)
        {
            Curve cur = GetCurve(Rebar, ref V) as Curve;
            List<XYZ> XYZlist = new List<XYZ>();
            XYZ middle = cur.Evaluate(0.5, true);
            XYZ Vector1 = Vector(Rebar, ref V);
            XYZ Orientation = V.view.ViewDirection;
            double scale = V.view.Scale * 0.02 * 1;
            
            // Views along ±X: the bar is flipped upward. A bar lying along Y gets a fixed offset
            // down and against the view side and the direction −Y·X-sign. Any other bar gets an
            // offset back across the bar plus half a unit along it, with its own direction.
            if (Orientation.X == 1 || Orientation.X == -1)
            {
                double yz = Orientation.X;
                if (Vector1.Z < 0) { Vector1 = Vector1.Negate(); }
                if (Vector1.IsAlmostEqualTo(XYZ.BasisY) || Vector1.IsAlmostEqualTo(XYZ.BasisY.Negate()))
                {
                    XYZ start = middle - yz * XYZ.BasisY * 0.5 * (scale) - XYZ.BasisZ * 0.5 * (scale);
                    XYZ Endo = middle;
                    XYZlist.Add(start);
                    XYZlist.Add(Endo);
                    XYZlist.Add(-yz * XYZ.BasisY);
                }
                else
                {
                    XYZ VectorNot = Vector1.CrossProduct(V.view.ViewDirection);
                    XYZ start = middle - VectorNot * 0.5 * (scale) + Vector1 * 0.5 * (scale);
                    XYZ Endo = middle;
                    XYZlist.Add(start);
                    XYZlist.Add(Endo);
                    XYZlist.Add(Vector1);
                }
                return XYZlist;
            }
            else if (Orientation.Y == -1 || Orientation.Y == 1)
            {
                // Views along ±Y mirror the X case. A bar along X uses +X scaled by the view's Y
                // sign as its direction.
                double xy = Orientation.Y;
                if (Vector1.Z < 0) { Vector1 = Vector1.Negate(); }
                if (Vector1.IsAlmostEqualTo(XYZ.BasisX) || Vector1.IsAlmostEqualTo(XYZ.BasisX.Negate()))
                {
                    XYZ start = middle + xy * XYZ.BasisX * 0.5 * (scale) - XYZ.BasisZ * 0.5 * (scale);
                    XYZ Endo = middle;
                    XYZlist.Add(start);
                    XYZlist.Add(Endo);
                    XYZlist.Add(xy * XYZ.BasisX);
                }
                else
                {
                    XYZ VectorNot = Vector1.CrossProduct(V.view.ViewDirection);
                    XYZ start = middle - VectorNot * 0.5 * (scale) + Vector1 * 0.5 * (scale);
                    XYZ Endo = middle;
                    XYZlist.Add(start);
                    XYZlist.Add(Endo);
                    XYZlist.Add(Vector1);
                }


                return XYZlist;
            }
            else if (Orientation.Z == 1 || Orientation.Z == -1)
            {
                // Plan views along ±Z: the bar is flipped so Y is at least 0. A bar along X always
                // uses −X as its direction, with the start offset down and to the left of the
                // midpoint.
                if (Vector1.Y < 0) { Vector1 = Vector1.Negate(); }
                if (Vector1.IsAlmostEqualTo(XYZ.BasisX) || Vector1.IsAlmostEqualTo(XYZ.BasisX.Negate()))
                {
                    XYZ start = middle - XYZ.BasisX * 0.5 * (scale) - XYZ.BasisY * 0.5 * (scale);
                    XYZ Endo = middle;
                    XYZlist.Add(start);
                    XYZlist.Add(Endo);
                    XYZlist.Add(-XYZ.BasisX);
                }
                else
                {
                    XYZ VectorNot = Vector1.CrossProduct(V.view.ViewDirection);
                    XYZ start = middle - VectorNot * 0.5 * (scale) + Vector1 * 0.5 * (scale);
                    XYZ Endo = middle;
                    XYZlist.Add(start);
                    XYZlist.Add(Endo);
                    XYZlist.Add(Vector1);
                }
                return XYZlist;
            }
            else
            {
                // Other views: createmultiply becomes −1 for the four combinations of view
                // direction signs and bar Y sign listed, but only when the bar's Z rounds to 0. It
                // then flips both the start offset and the returned direction.
                double createmultiply = 1;

                if (V.orient.X < 0 && V.orient.Y > 0 && Vector1.Y < 0 && Math.Round(Vector1.Z) == 0)
                    createmultiply = -1;
                if (V.orient.X > 0 && V.orient.Y < 0 && Vector1.Y > 0 && Math.Round(Vector1.Z) == 0)
                    createmultiply = -1;
                if (V.orient.X < 0 && V.orient.Y < 0 && Vector1.Y < 0 && Math.Round(Vector1.Z) == 0)
                    createmultiply = -1;
                if (V.orient.X > 0 && V.orient.Y > 0 && Vector1.Y > 0 && Math.Round(Vector1.Z) == 0)
                    createmultiply = -1;

                // Rounding to two decimals keeps tiny negative Z values from flipping an almost
                // horizontal bar.
                if (Math.Round(Vector1.Z, 2) < 0) { Vector1 = Vector1.Negate(); }


                
                XYZ VectorNot = Vector1.CrossProduct(V.view.ViewDirection);
                XYZ start = middle - createmultiply * VectorNot * 0.5 * (scale) + createmultiply * Vector1 * 0.5 * (scale);
                XYZ Endo = middle;
                XYZlist.Add(start);
                XYZlist.Add(Endo);
                XYZlist.Add(createmultiply * Vector1);
                return XYZlist;
            }
        }

        /// <summary>
        /// Neither h nor subelements is reassigned here. The newer path needs at least one
        /// subelement; otherwise the exception reaches the caller's empty catch and that rebar
        /// stays untagged.
        /// </summary>
        private static Reference CreateReference(ref Variables V, ref Element h, ref IList<Subelement> subelements)
        {
            if (Convert.ToInt32(V.doc.Application.VersionNumber) >= 2023)
            {
                // Revit 2023 and newer: reference of the first subelement
                Reference reference = subelements[0].GetReference();
                return reference;
            }
            else
            {
                // Revit 2022 and older: reference of the element itself
                Reference reference = new Reference(h);
                return reference;
            }

        }

    }


}
