// Stand-in for the Revit API: views, sheets, viewports, view filters and graphic overrides.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewType { Undefined, FloorPlan, Section, ThreeD, DrawingSheet }

    public class View : Element
    {
        private ElementId viewTemplateId = ElementId.InvalidElementId;
        private readonly List<ElementId> halftone = new List<ElementId>();
        private readonly List<ElementId> filters = new List<ElementId>();

        public virtual ViewType ViewType { get { return ViewType.Undefined; } }
        public XYZ ViewDirection { get; internal set; }
        public int Scale { get; internal set; }
        public bool IsTemplate { get; internal set; }

        public ElementId ViewTemplateId
        {
            get { return viewTemplateId; }
            set
            {
                viewTemplateId = value;
                Journal.Write(GetType().Name + " " + Id + ": ViewTemplateId = " + value);
            }
        }

        internal override void Read(XElement x)
        {
            ViewDirection = XYZ.Parse((string)x.Attribute("direction") ?? "0,0,1");
            Scale = (int?)x.Attribute("scale") ?? 100;
            IsTemplate = (bool?)x.Attribute("template") ?? false;
            viewTemplateId = new ElementId((int?)x.Attribute("viewTemplate") ?? -1);
            halftone.AddRange(Document.Ids((string)x.Attribute("halftone")));
        }

        internal void CopyTo(View copy)
        {
            copy.ViewDirection = ViewDirection;
            copy.Scale = Scale;
            copy.IsTemplate = IsTemplate;
            copy.filters.AddRange(filters);
        }

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId)
        {
            // Only halftone reflects the model here, read from its halftone attribute; Revit
            // returns every override set for the element.
            return new OverrideGraphicSettings().SetHalftone(halftone.Contains(elementId));
        }

        /// <summary>
        /// Nothing is hidden in this stub, which only journals the ids; Revit hides the elements
        /// until the temporary hide is reset.
        /// </summary>
        public void HideElementsTemporary(ICollection<ElementId> elementIds)
        {
            Journal.Write(GetType().Name + " " + Id + ": hidden temporarily [" + string.Join(", ", elementIds.Select(i => i.ToString())) + "]");
        }

        public ICollection<ElementId> GetFilters() { return new List<ElementId>(filters); }

        public void AddFilter(ElementId filterId)
        {
            filters.Add(filterId);
            Journal.Write(GetType().Name + " " + Id + ": filter added " + FilterName(filterId));
        }

        public void RemoveFilter(ElementId filterId)
        {
            filters.Remove(filterId);
            Journal.Write(GetType().Name + " " + Id + ": filter removed " + FilterName(filterId));
        }

        /// <summary>
        /// Filter visibility and overrides are only journaled, not stored, unlike Revit, which
        /// keeps them per view.
        /// </summary>
        public void SetFilterVisibility(ElementId filterId, bool visible)
        {
            Journal.Write(GetType().Name + " " + Id + ": filter " + FilterName(filterId) + " visible = " + visible);
        }

        public void SetFilterOverrides(ElementId filterId, OverrideGraphicSettings settings)
        {
            Journal.Write(GetType().Name + " " + Id + ": filter " + FilterName(filterId) + " overrides " + settings);
        }

        private string FilterName(ElementId filterId)
        {
            return filterId + " '" + Document.GetElement(filterId).Name + "'";
        }
    }

    public class ViewPlan : View
    {
        public override ViewType ViewType { get { return ViewType.FloorPlan; } }
    }

    public class ViewSection : View
    {
        public override ViewType ViewType { get { return ViewType.Section; } }
    }

    public class View3D : View
    {
        public override ViewType ViewType { get { return ViewType.ThreeD; } }
    }

    public class ViewSheet : View
    {
        public override ViewType ViewType { get { return ViewType.DrawingSheet; } }
    }

    public class Viewport : Element
    {
        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            Element sheet = document.GetElement(viewSheetId);
            string number = sheet.LookupParameter("Sheet Number").AsString();
            Viewport viewport = new Viewport();
            viewport.category = BuiltInCategory.OST_Viewports;
            viewport.views.Add(viewSheetId);
            viewport.AddParameter("Sheet Number", StorageType.String).value = number;
            document.Create(viewport, "on sheet " + number + " for view " + viewId + " at " + Journal.Text(point));
            document.GetElement(viewId).LookupParameter("Sheet Number").Set(number);
            return viewport;
        }
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }
        public override string ToString() { return "RGB " + Red + "-" + Green + "-" + Blue; }
    }

    public class OverrideGraphicSettings
    {
        private readonly SortedDictionary<string, object> values = new SortedDictionary<string, object>();

        public bool Halftone { get { return values.ContainsKey("Halftone") && (bool)values["Halftone"]; } }

        private OverrideGraphicSettings Set(string key, object value)
        {
            values[key] = value;
            return this;
        }

        public OverrideGraphicSettings SetHalftone(bool halftone) { return Set("Halftone", halftone); }
        public OverrideGraphicSettings SetProjectionLineColor(Color color) { return Set("ProjectionLineColor", color); }
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) { return Set("SurfaceForegroundPatternColor", color); }
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) { return Set("SurfaceForegroundPatternId", id); }
        public OverrideGraphicSettings SetSurfaceTransparency(int transparency) { return Set("SurfaceTransparency", transparency); }
        public OverrideGraphicSettings SetCutLineColor(Color color) { return Set("CutLineColor", color); }
        public OverrideGraphicSettings SetCutForegroundPatternColor(Color color) { return Set("CutForegroundPatternColor", color); }
        public OverrideGraphicSettings SetCutForegroundPatternId(ElementId id) { return Set("CutForegroundPatternId", id); }

        public override string ToString()
        {
            return "{" + string.Join(", ", values.Select(v => v.Key + " " + v.Value)) + "}";
        }
    }

    public enum FillPatternTarget { Drafting, Model }

    public class FillPatternElement : Element
    {
        /// <summary>
        /// The target is ignored here and the first pattern with that name is returned; Revit also
        /// matches the target.
        /// </summary>
        public static FillPatternElement GetFillPatternElementByName(Document document, FillPatternTarget target, string name)
        {
            return document.elements.OfType<FillPatternElement>().FirstOrDefault(e => e.Name == name);
        }
    }
}
