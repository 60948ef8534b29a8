// Stand-in for the Revit API: points and vectors with real arithmetic, lines, geometry of an element.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Rebar = -2009000, OST_RebarTags = -2009001, OST_MultiReferenceAnnotations = -2009002,
        OST_FabricReinforcement = -2009003, OST_AreaRein = -2009004, OST_FabricAreas = -2009005, OST_Coupler = -2009006,
        OST_Views = -2000100, OST_Sheets = -2000101, OST_Viewports = -2000102, OST_Sections = -2000103,
        OST_Dimensions = -2000104, OST_ProjectInformation = -2000105, OST_Levels = -2000106, OST_ProjectBasePoint = -2000107,
        OST_Doors = -2000200, OST_Windows = -2000201, OST_GenericModel = -2000202
    }

    public enum BuiltInParameter { INVALID = -1, REBAR_ELEM_TOTAL_LENGTH = -1001000, FAMILY_HEIGHT_PARAM = -1001001 }

    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA = -5000000 }

    public class XYZ
    {
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);
        public static readonly XYZ Zero = new XYZ(0, 0, 0);

        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public double GetLength() { return Math.Sqrt(DotProduct(this)); }

        internal static XYZ Parse(string text)
        {
            double[] v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new XYZ(v[0], v[1], v[2]);
        }

        public double DotProduct(XYZ o) { return X * o.X + Y * o.Y + Z * o.Z; }
        public XYZ CrossProduct(XYZ o) { return new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X); }
        public XYZ Normalize() { double l = GetLength(); return new XYZ(X / l, Y / l, Z / l); }
        public XYZ Negate() { return new XYZ(-X, -Y, -Z); }
        public double DistanceTo(XYZ o) { return (this - o).GetLength(); }
        public bool IsAlmostEqualTo(XYZ o) { return DistanceTo(o) < 1e-9; }

        public double AngleTo(XYZ o)
        {
            double c = DotProduct(o) / (GetLength() * o.GetLength());
            return Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }

        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static XYZ operator -(XYZ a) { return a.Negate(); }
        public static XYZ operator *(XYZ a, double d) { return new XYZ(a.X * d, a.Y * d, a.Z * d); }
        public static XYZ operator *(double d, XYZ a) { return a * d; }
        public override string ToString() { return Journal.Text(this); }
    }

    public class GeometryObject { }

    public abstract class Curve : GeometryObject
    {
        protected XYZ start, end;
        public double Length { get { return start.DistanceTo(end); } }
        /// <summary>
        /// Any index other than 0 gives the end point here, whereas Revit throws for an index other
        /// than 0 or 1.
        /// </summary>
        public XYZ GetEndPoint(int index) { return index == 0 ? start : end; }

        public XYZ Evaluate(double parameter, bool normalized)
        {
            double t = normalized ? parameter : parameter / Length;
            return start + (end - start) * t;
        }
    }

    public class Line : Curve
    {
        /// <summary>
        /// The endpoints are not checked here, whereas Revit throws when the two points are closer
        /// than its short curve tolerance. So a zero-length line can exist in this stub, and
        /// Evaluate with an unnormalized parameter then divides by a zero Length.
        /// </summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            return new Line { start = endpoint1, end = endpoint2 };
        }
    }

    public class Options
    {
        public View View { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;
        internal GeometryElement(List<GeometryObject> objects) { this.objects = objects; }
        public IEnumerator<GeometryObject> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
