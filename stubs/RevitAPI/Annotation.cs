// Stand-in for the Revit API: tags, dimensions and multi-rebar annotations.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
    public enum TagMode { TM_ADDBY_CATEGORY, TM_ADDBY_MULTICATEGORY, TM_ADDBY_MATERIAL }
    public enum TagOrientation { Horizontal, Vertical, AnyModelDirection }
    public enum LeaderEndCondition { Attached, Free }

    public class IndependentTag : Element
    {
        internal XYZ head = XYZ.Zero;
        private XYZ leaderEnd;
        private LeaderEndCondition leaderEndCondition;

        public ElementId TaggedLocalElementId { get; internal set; }

        internal override void Read(XElement x)
        {
            TaggedLocalElementId = new ElementId((int?)x.Attribute("tagged") ?? -1);
        }

        public ICollection<Element> GetTaggedLocalElements()
        {
            Element tagged = Document.GetElement(TaggedLocalElementId);
            return tagged == null ? new List<Element>() : new List<Element> { tagged };
        }

        internal static IndependentTag Make(Document document, ElementId viewId, ElementId tagged, XYZ point)
        {
            IndependentTag tag = new IndependentTag();
            tag.category = BuiltInCategory.OST_RebarTags;
            tag.views.Add(viewId);
            tag.TaggedLocalElementId = tagged;
            tag.head = point;
            tag.AddParameter("Angle", StorageType.Double).value = 0.0;
            tag.AddParameter("Orientation", StorageType.Integer).value = 0;
            return tag;
        }

        /// <summary>
        /// tagMode and tagOrientation are ignored here and addLeader only reaches the journal line,
        /// whereas Revit uses them to choose the tag and its orientation and to draw a leader.
        /// </summary>
        public static IndependentTag Create(Document document, ElementId ownerDBViewId, Reference referenceToTag, bool addLeader, TagMode tagMode, TagOrientation tagOrientation, XYZ pnt)
        {
            IndependentTag tag = Make(document, ownerDBViewId, referenceToTag.ElementId, pnt);
            return document.Create(tag, "tagging " + referenceToTag.ElementId + " in view " + ownerDBViewId + " at " + Journal.Text(pnt) + (addLeader ? " with leader" : ""));
        }

        public XYZ TagHeadPosition
        {
            get { return head; }
            set { head = value; Journal.Write("IndependentTag " + Id + ": TagHeadPosition = " + Journal.Text(value)); }
        }

        public LeaderEndCondition LeaderEndCondition
        {
            get { return leaderEndCondition; }
            set { leaderEndCondition = value; Journal.Write("IndependentTag " + Id + ": LeaderEndCondition = " + value); }
        }

        public XYZ LeaderEnd
        {
            get { return leaderEnd; }
            set { leaderEnd = value; Journal.Write("IndependentTag " + Id + ": LeaderEnd = " + Journal.Text(value)); }
        }

        public void SetLeaderEnd(Reference referenceTagged, XYZ pnt)
        {
            leaderEnd = pnt;
            Journal.Write("IndependentTag " + Id + ": leader end on " + referenceTagged.ElementId + " = " + Journal.Text(pnt));
        }
    }

    public class Dimension : Element
    {
        public XYZ Origin { get; internal set; }
        public List<Reference> References { get; internal set; }

        internal override void Read(XElement x)
        {
            References = Document.Ids((string)x.Attribute("references")).Select(id => new Reference(new Element { Id = id })).ToList();
            Origin = XYZ.Parse((string)x.Attribute("origin") ?? "0,0,0");
        }
    }

    public class MultiReferenceAnnotationType : ElementType { }

    public class MultiReferenceAnnotationOptions
    {
        private List<ElementId> elementsToDimension = new List<ElementId>();

        public MultiReferenceAnnotationOptions(MultiReferenceAnnotationType type) { MultiReferenceAnnotationType = type; }

        public MultiReferenceAnnotationType MultiReferenceAnnotationType { get; set; }
        public XYZ TagHeadPosition { get; set; }
        public XYZ DimensionLineOrigin { get; set; }
        public XYZ DimensionLineDirection { get; set; }
        public XYZ DimensionPlaneNormal { get; set; }
        public bool TagHasLeader { get; set; }

        public void SetElementsToDimension(ICollection<ElementId> elementIds) { elementsToDimension = elementIds.ToList(); }
        public ICollection<ElementId> GetElementsToDimension() { return elementsToDimension; }
    }

    public class MultiReferenceAnnotation : Element
    {
        public ElementId TagId { get; private set; }
        public ElementId DimensionId { get; private set; }

        /// <summary>
        /// DimensionLineDirection, DimensionPlaneNormal and TagHasLeader are ignored here, though
        /// Revit lays out the dimension line from the direction and the plane normal.
        /// </summary>
        public static MultiReferenceAnnotation Create(Document document, ElementId ownerViewId, MultiReferenceAnnotationOptions options)
        {
            List<ElementId> ids = options.GetElementsToDimension().ToList();
            Dimension dimension = new Dimension();
            dimension.category = BuiltInCategory.OST_Dimensions;
            dimension.views.Add(ownerViewId);
            dimension.Origin = options.DimensionLineOrigin;
            dimension.References = ids.Select(id => new Reference(document.GetElement(id))).ToList();
            List<XYZ> bars = ids.SelectMany(id => document.GetElement(id).lines).Select(l => l.GetEndPoint(0)).ToList();
            // Revit measures a dimension from its references; here the value is stored as a
            // parameter, taken from the start of the first bar line to the start of the last.
            dimension.AddParameter("Value", StorageType.Double).value = bars.Count == 0 ? 0.0 : bars.First().DistanceTo(bars.Last());
            document.Add(dimension);
            IndependentTag tag = IndependentTag.Make(document, ownerViewId, dimension.Id, options.TagHeadPosition);
            tag.typeId = options.MultiReferenceAnnotationType.Id;
            document.Add(tag);
            MultiReferenceAnnotation annotation = new MultiReferenceAnnotation { TagId = tag.Id, DimensionId = dimension.Id };
            annotation.category = BuiltInCategory.OST_MultiReferenceAnnotations;
            annotation.views.Add(ownerViewId);
            return document.Create(annotation, "of type '" + options.MultiReferenceAnnotationType.Name + "' for [" + string.Join(", ", ids) + "] in view " + ownerViewId
                + ": tag " + tag.Id + " at " + Journal.Text(options.TagHeadPosition) + ", dimension " + dimension.Id + " at " + Journal.Text(options.DimensionLineOrigin));
        }
    }
}
