// Stand-in for the Revit API (Revit is a CAD host and is not rebuilt here).
// A plain in-memory document: elements by id, their parameters, and a journal line on
// standard output for every change that the project's code makes through it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public static class Journal
    {
        public static void Write(string line)
        {
            Console.WriteLine("Journal: " + line);
        }

        internal static string Text(XYZ p)
        {
            return p == null ? "null" : string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", p.X, p.Y, p.Z);
        }
    }

    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) { IntegerValue = (int)category; }

        public int IntegerValue { get; private set; }

        public bool Equals(ElementId other) { return !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue; }
        public override bool Equals(object obj) { return Equals(obj as ElementId); }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(CultureInfo.InvariantCulture); }
        public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
    }

    public class Category
    {
        internal Category(BuiltInCategory category)
        {
            Id = new ElementId(category);
            // Revit gives the category's display name; here it is the enum name without its OST_
            // prefix.
            Name = category.ToString().Replace("OST_", "");
        }

        public ElementId Id { get; private set; }
        public string Name { get; private set; }
    }

    public class Document
    {
        internal readonly List<Element> elements = new List<Element>();
        private readonly Dictionary<string, ElementId> parameterIds = new Dictionary<string, ElementId>();
        private int nextId = 1;

        public Document(Autodesk.Revit.ApplicationServices.Application application)
        {
            Application = application;
            Settings = new Settings();
            ParameterBindings = new BindingMap(this);
            ActiveProjectLocation = new ProjectLocation();
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; private set; }
        public View ActiveView { get; set; }
        public Settings Settings { get; private set; }
        public BindingMap ParameterBindings { get; private set; }
        public ProjectLocation ActiveProjectLocation { get; private set; }

        public Element GetElement(ElementId id)
        {
            if (id == null) return null;
            return elements.FirstOrDefault(e => e.Id == id);
        }

        /// <summary>
        /// Does nothing here, whereas in Revit it regenerates the model so that derived geometry
        /// and values are brought up to date.
        /// </summary>
        public void Regenerate() { }

        /// <summary>Adds an element that the model file or the host made (no journal line).</summary>
        public T Add<T>(T element, int id = 0) where T : Element
        {
            if (id == 0) id = nextId;
            nextId = Math.Max(nextId, id + 1);
            element.Id = new ElementId(id);
            element.Document = this;
            elements.Add(element);
            return element;
        }

        /// <summary>Adds an element that the project's code created, with a journal line.</summary>
        internal T Create<T>(T element, string what) where T : Element
        {
            Add(element);
            Journal.Write("created " + element.GetType().Name + " " + element.Id + " " + what);
            return element;
        }

        internal ElementId ParameterId(string name)
        {
            ElementId id;
            if (!parameterIds.TryGetValue(name, out id))
            {
                id = new ElementId(900000 + parameterIds.Count);
                parameterIds[name] = id;
            }
            return id;
        }

        internal string ParameterName(ElementId id)
        {
            return parameterIds.FirstOrDefault(p => p.Value == id).Key;
        }

        // Model file: see README ("The Revit stand-in").
        internal static Document Load(Autodesk.Revit.ApplicationServices.Application app, string path)
        {
            XElement root = XDocument.Load(path).Root;
            app.VersionNumber = (string)root.Attribute("version") ?? "2024";
            app.Username = (string)root.Attribute("user") ?? "user";
            app.LoginUserId = (string)root.Attribute("login") ?? app.Username;
            Document doc = new Document(app);
            doc.ActiveProjectLocation.Angle = (double?)root.Attribute("projectAngle") ?? 0;
            foreach (XElement x in root.Elements("Element"))
            {
                string cls = (string)x.Attribute("class") ?? "Element";
                Type type = typeof(Element).Assembly.GetTypes().First(t => t.Name == cls && typeof(Element).IsAssignableFrom(t));
                Element e = (Element)Activator.CreateInstance(type, true);
                string category = (string)x.Attribute("category");
                if (category != null) e.category = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), category);
                e.name = (string)x.Attribute("name") ?? "";
                e.typeId = new ElementId((int?)x.Attribute("type") ?? -1);
                e.views = Ids((string)x.Attribute("views"));
                if (x.Attribute("location") != null) e.Location = new LocationPoint(XYZ.Parse((string)x.Attribute("location")));
                foreach (XElement p in x.Elements("Param"))
                {
                    Parameter parameter = e.AddParameter((string)p.Attribute("name"), StorageType.String);
                    if (p.Attribute("int") != null) { parameter.StorageType = StorageType.Integer; parameter.value = (int)p.Attribute("int"); }
                    else if (p.Attribute("double") != null) { parameter.StorageType = StorageType.Double; parameter.value = (double)p.Attribute("double"); }
                    else if (p.Attribute("id") != null) { parameter.StorageType = StorageType.ElementId; parameter.value = new ElementId((int)p.Attribute("id")); }
                    else parameter.value = (string)p.Attribute("string");
                }
                foreach (XElement l in x.Elements("Line"))
                {
                    e.lines.Add(Line.CreateBound(XYZ.Parse((string)l.Attribute("start")), XYZ.Parse((string)l.Attribute("end"))));
                }
                e.Read(x);
                doc.Add(e, (int)x.Attribute("id"));
            }
            doc.ActiveView = doc.GetElement(new ElementId((int)root.Attribute("activeView"))) as View;
            return doc;
        }

        internal static List<ElementId> Ids(string text)
        {
            return (text ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => new ElementId(int.Parse(s))).ToList();
        }
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public class Parameter
    {
        internal object value;
        private readonly Element owner;

        internal Parameter(Element owner, string name, StorageType storageType)
        {
            this.owner = owner;
            Definition = new InternalDefinition(name);
            StorageType = storageType;
        }

        public Definition Definition { get; private set; }
        public StorageType StorageType { get; internal set; }
        public ElementId Id { get { return owner.Document.ParameterId(Definition.Name); } }

        public string AsString() { return StorageType == StorageType.String ? (string)value : null; }
        public int AsInteger() { return value is int ? (int)value : 0; }
        public double AsDouble() { return value is double ? (double)value : 0; }
        public ElementId AsElementId() { return value as ElementId ?? ElementId.InvalidElementId; }

        /// <summary>
        /// Gives plain invariant text here, without the unit formatting that Revit applies.
        /// </summary>
        public string AsValueString()
        {
            return value is double ? ((double)value).ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public bool Set(string v) { return Change(StorageType.String, v); }
        public bool Set(int v) { return StorageType == StorageType.Double ? Change(StorageType.Double, (double)v) : Change(StorageType.Integer, v); }
        public bool Set(double v) { return Change(StorageType.Double, v); }
        public bool Set(ElementId v) { return Change(StorageType.ElementId, v); }

        /// <summary>
        /// Set switches the storage type to the value's type and never fails, whereas in Revit the
        /// storage type is fixed by the parameter and a wrong type or a read-only parameter makes
        /// Set fail.
        /// </summary>
        private bool Change(StorageType type, object v)
        {
            StorageType = type;
            value = v;
            Journal.Write(owner.GetType().Name + " " + owner.Id + ": " + Definition.Name + " = " + AsValueString());
            return true;
        }
    }

    public class Element
    {
        internal BuiltInCategory? category;
        internal string name = "";
        internal ElementId typeId = ElementId.InvalidElementId;
        internal List<ElementId> views = new List<ElementId>();
        internal readonly List<Line> lines = new List<Line>();
        internal readonly List<Parameter> parameters = new List<Parameter>();

        public ElementId Id { get; internal set; }
        public Document Document { get; internal set; }
        public Location Location { get; internal set; }
        public Category Category { get { return category == null ? null : new Category(category.Value); } }

        public virtual string Name
        {
            get { return name; }
            set
            {
                name = value;
                Journal.Write(GetType().Name + " " + Id + ": Name = " + value);
            }
        }

        /// <summary>Reads what an element class of its own keeps in the model file.</summary>
        internal virtual void Read(XElement x) { }

        internal bool IsVisibleIn(ElementId viewId)
        {
            return views.Contains(viewId);
        }

        internal Parameter AddParameter(string parameterName, StorageType type)
        {
            Parameter p = new Parameter(this, parameterName, type);
            parameters.Add(p);
            return p;
        }

        public Parameter LookupParameter(string parameterName)
        {
            return parameters.FirstOrDefault(p => p.Definition.Name == parameterName);
        }

        /// <summary>
        /// Finds the parameter whose name is the enum member's name, whereas Revit looks built-in
        /// parameters up by their id.
        /// </summary>
        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            return LookupParameter(parameterId.ToString());
        }

        public ElementId GetTypeId() { return typeId; }

        public void ChangeTypeId(ElementId id)
        {
            typeId = id;
            Journal.Write(GetType().Name + " " + Id + ": type = " + id);
        }

        /// <summary>
        /// Options are ignored and only the element's stored lines come back, whereas Revit builds
        /// the full geometry that the options ask for.
        /// </summary>
        public GeometryElement get_Geometry(Options options)
        {
            return new GeometryElement(lines.Cast<GeometryObject>().ToList());
        }

        public IList<Subelement> GetSubelements()
        {
            return new List<Subelement> { new Subelement(this) };
        }

        public static ChangeType GetChangeTypeAny() { return new ChangeType("Any"); }
        public static ChangeType GetChangeTypeElementAddition() { return new ChangeType("ElementAddition"); }
    }

    public class ElementType : Element { }

    public class FamilySymbol : ElementType { }

    public class Level : Element { }

    public class FamilyInstance : Element { }

    public class Location { }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; internal set; }
    }

    public class Subelement
    {
        private readonly Element element;
        internal Subelement(Element element) { this.element = element; }
        public Reference GetReference() { return new Reference(element); }
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; private set; }
    }

    public class ProjectLocation
    {
        internal double Angle;
        /// <summary>
        /// The point is ignored and only the angle is set, whereas Revit's ProjectPosition also
        /// carries the east-west, north-south and elevation values of that point.
        /// </summary>
        public ProjectPosition GetProjectPosition(XYZ point) { return new ProjectPosition(Angle); }
    }

    public class ProjectPosition
    {
        internal ProjectPosition(double angle) { Angle = angle; }
        public double Angle { get; private set; }
    }

    public class ElementSet { }

    public class CopyPasteOptions { }

    public class Transform { }

    /// <summary>
    /// Start, Commit and Dispose do nothing here: changes apply at once, nothing is rolled back,
    /// and edits outside a transaction do not throw as they do in Revit.
    /// </summary>
    public class Transaction : IDisposable
    {
        private string name;
        public Transaction(Document document) { }
        public Transaction(Document document, string name) { this.name = name; }
        public TransactionStatus Start() { return TransactionStatus.Started; }
        public TransactionStatus Start(string transactionName) { name = transactionName; return TransactionStatus.Started; }
        public TransactionStatus Commit() { return TransactionStatus.Committed; }
        public void Dispose() { }
    }

    public enum TransactionStatus { Started, Committed }

    public static class ElementTransformUtils
    {
        /// <summary>
        /// Only tag heads and point locations move here, and other elements keep their geometry
        /// even though the journal reports a move; Revit moves any movable element.
        /// </summary>
        public static void MoveElement(Document document, ElementId elementId, XYZ translation)
        {
            Element e = document.GetElement(elementId);
            IndependentTag tag = e as IndependentTag;
            MultiReferenceAnnotation annotation = e as MultiReferenceAnnotation;
            if (annotation != null) tag = document.GetElement(annotation.TagId) as IndependentTag;
            if (tag != null) tag.head = tag.head + translation;
            LocationPoint point = e.Location as LocationPoint;
            if (point != null) point.Point = point.Point + translation;
            Journal.Write(e.GetType().Name + " " + elementId + ": moved by " + Journal.Text(translation) + (tag != null ? ", tag head at " + Journal.Text(tag.head) : ""));
        }

        /// <summary>
        /// The transform and options are ignored here, and lines and location are not copied,
        /// whereas Revit applies the transform to the copies.
        /// </summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            List<ElementId> copies = new List<ElementId>();
            foreach (ElementId id in elementsToCopy)
            {
                Element source = sourceDocument.GetElement(id);
                Element copy = (Element)Activator.CreateInstance(source.GetType(), true);
                copy.category = source.category;
                copy.name = source.name;
                copy.typeId = source.typeId;
                copy.views = new List<ElementId>(source.views);
                View view = source as View;
                if (view != null) view.CopyTo((View)copy);
                foreach (Parameter p in source.parameters)
                {
                    copy.AddParameter(p.Definition.Name, p.StorageType).value = p.value;
                }
                destinationDocument.Create(copy, "as a copy of " + id + " '" + source.name + "'");
                copies.Add(copy.Id);
            }
            return copies;
        }
    }
}
