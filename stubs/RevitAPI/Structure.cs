// Stand-in for the Revit API: rebars, rebar containers and rebars in area/path systems, with their per-view display settings.
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public enum RebarPresentationMode { All, First, Last, FirstLast, Middle, Select }

    /// <summary>What Rebar and RebarInSystem share; they stay separate classes, as in Revit.</summary>
    public abstract class RebarElement : Element
    {
        private readonly Dictionary<ElementId, RebarPresentationMode> modes = new Dictionary<ElementId, RebarPresentationMode>();
        private readonly HashSet<ElementId> unobscured = new HashSet<ElementId>();
        private readonly HashSet<ElementId> solid = new HashSet<ElementId>();

        internal override void Read(XElement x)
        {
            unobscured.UnionWith(Document.Ids((string)x.Attribute("unobscuredIn")));
            solid.UnionWith(Document.Ids((string)x.Attribute("solidIn")));
            foreach (ElementId view in Document.Ids((string)x.Attribute("middleIn"))) modes[view] = RebarPresentationMode.Middle;
        }

        private int Quantity
        {
            get { Parameter p = LookupParameter("Quantity"); return p == null ? 1 : p.AsInteger(); }
        }

        /// <summary>
        /// The view argument is ignored here and only a Quantity above 1 decides, whereas in Revit
        /// the answer also depends on the rebar's host and the given view.
        /// </summary>
        public bool CanApplyPresentationMode(View view) { return Quantity > 1; }

        public RebarPresentationMode GetPresentationMode(View view)
        {
            RebarPresentationMode mode;
            return modes.TryGetValue(view.Id, out mode) ? mode : RebarPresentationMode.All;
        }

        public void SetPresentationMode(View view, RebarPresentationMode mode)
        {
            if (!CanApplyPresentationMode(view)) throw new ArgumentException("A single bar has no presentation mode.");
            modes[view.Id] = mode;
            Journal.Write(GetType().Name + " " + Id + ": presentation mode in view " + view.Id + " = " + mode);
        }

        public bool IsUnobscuredInView(View view) { return unobscured.Contains(view.Id); }
        public bool IsSolidInView(View3D view) { return solid.Contains(view.Id); }

        public void SetUnobscuredInView(View view, bool value)
        {
            Toggle(unobscured, view, value);
            Journal.Write(GetType().Name + " " + Id + ": unobscured in view " + view.Id + " = " + value);
        }

        public void SetSolidInView(View3D view, bool value)
        {
            Toggle(solid, view, value);
            Journal.Write(GetType().Name + " " + Id + ": solid in view " + view.Id + " = " + value);
        }

        private static void Toggle(HashSet<ElementId> set, View view, bool value)
        {
            if (value) set.Add(view.Id); else set.Remove(view.Id);
        }
    }

    public class Rebar : RebarElement { }

    public class RebarInSystem : RebarElement { }

    public class RebarContainer : Element { }
}
