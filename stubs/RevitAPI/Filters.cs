// Stand-in for the Revit API: element collectors, element filters, filter rules and filter elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        public FilteredElementCollector(Document document)
        {
            elements = document.elements.ToList();
        }

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            elements = document.elements.Where(e => e.IsVisibleIn(viewId)).ToList();
        }

        private FilteredElementCollector Where(Func<Element, bool> passes)
        {
            elements = elements.Where(passes).ToList();
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter) { return Where(filter.Passes); }
        public FilteredElementCollector OfCategory(BuiltInCategory category) { return Where(new ElementCategoryFilter(category).Passes); }
        public FilteredElementCollector OfClass(Type type) { return Where(type.IsInstanceOfType); }
        public FilteredElementCollector WhereElementIsElementType() { return Where(e => e is ElementType); }
        public FilteredElementCollector WhereElementIsNotElementType() { return Where(e => !(e is ElementType)); }
        /// <summary>
        /// FirstElement, ToElements and enumeration all work here with no filter applied, whereas
        /// Revit throws an InvalidOperationException from them when no filter has been applied to
        /// the collector.
        /// </summary>
        public Element FirstElement() { return elements.FirstOrDefault(); }
        public IList<Element> ToElements() { return elements.ToList(); }
        public IEnumerator<Element> GetEnumerator() { return elements.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
        internal abstract string Describe(Document document);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly BuiltInCategory category;
        public ElementCategoryFilter(BuiltInCategory category) { this.category = category; }
        internal override bool Passes(Element element) { return element.category == category; }
        internal override string Describe(Document document) { return "category " + category; }
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly List<FilterRule> rules;
        public ElementParameterFilter(IList<FilterRule> rules) { this.rules = rules.ToList(); }
        internal override bool Passes(Element element) { return rules.All(r => r.Passes(element)); }
        internal override string Describe(Document document) { return string.Join(" and ", rules.Select(r => r.Describe(document))); }
    }

    public class LogicalAndFilter : ElementFilter
    {
        private readonly List<ElementFilter> filters;
        public LogicalAndFilter(IList<ElementFilter> filters) { this.filters = filters.ToList(); }
        internal override bool Passes(Element element) { return filters.All(f => f.Passes(element)); }
        internal override string Describe(Document document) { return "(" + string.Join(") AND (", filters.Select(f => f.Describe(document))) + ")"; }
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> filters;
        public LogicalOrFilter(IList<ElementFilter> filters) { this.filters = filters.ToList(); }
        internal override bool Passes(Element element) { return filters.Any(f => f.Passes(element)); }
        internal override string Describe(Document document) { return "(" + string.Join(") OR (", filters.Select(f => f.Describe(document))) + ")"; }
    }

    public class FilterRule
    {
        private readonly ElementId parameterId;
        private readonly string value;
        private readonly bool equals;
        private readonly bool caseSensitive;

        internal FilterRule(ElementId parameterId, string value, bool equals, bool caseSensitive)
        {
            this.parameterId = parameterId;
            this.value = value;
            this.equals = equals;
            this.caseSensitive = caseSensitive;
        }

        internal bool Passes(Element element)
        {
            Parameter p = element.LookupParameter(element.Document.ParameterName(parameterId) ?? "");
            bool same = p != null && string.Equals(p.AsString(), value, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            return same == equals;
        }

        internal string Describe(Document document)
        {
            return document.ParameterName(parameterId) + (equals ? " equals " : " does not equal ") + value;
        }
    }

    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameter, string value) { return new FilterRule(parameter, value, true, true); }
        public static FilterRule CreateEqualsRule(ElementId parameter, string value, bool caseSensitive) { return new FilterRule(parameter, value, true, caseSensitive); }
        public static FilterRule CreateNotEqualsRule(ElementId parameter, string value) { return new FilterRule(parameter, value, false, true); }
        public static FilterRule CreateNotEqualsRule(ElementId parameter, string value, bool caseSensitive) { return new FilterRule(parameter, value, false, caseSensitive); }
    }

    public class FilterElement : Element { }

    public class ParameterFilterElement : FilterElement
    {
        public ElementFilter ElementFilter { get; private set; }

        /// <summary>
        /// Nothing here checks that the filter's rules suit the given categories, whereas Revit
        /// throws an ArgumentException for an element filter that is not valid for those
        /// categories.
        /// </summary>
        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories, ElementFilter elementFilter)
        {
            ParameterFilterElement filter = new ParameterFilterElement();
            filter.name = name;
            filter.ElementFilter = elementFilter;
            string categoryNames = string.Join(", ", categories.Select(c => Enum.IsDefined(typeof(BuiltInCategory), c.IntegerValue) ? ((BuiltInCategory)c.IntegerValue).ToString() : c.ToString()));
            return document.Create(filter, "'" + name + "' for [" + categoryNames + "] where " + elementFilter.Describe(document));
        }
    }
}
