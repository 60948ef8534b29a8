// Stand-in for the Revit API: the application, shared parameter files, categories and parameter bindings.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    public class Application
    {
        public Application() { Create = new Autodesk.Revit.Creation.Application(); }

        public string VersionNumber { get; internal set; }
        public string Username { get; internal set; }
        public string LoginUserId { get; internal set; }
        public string SharedParametersFilename { get; set; }
        public Autodesk.Revit.Creation.Application Create { get; private set; }

        /// <summary>Opens a model file of the stand-in's XML format (README).</summary>
        public Document OpenDocumentFile(string fileName) { return Document.Load(this, fileName); }

        public DefinitionFile OpenSharedParameterFile()
        {
            return File.Exists(SharedParametersFilename) ? new DefinitionFile(File.ReadAllLines(SharedParametersFilename)) : null;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Application
    {
        public CategorySet NewCategorySet() { return new CategorySet(); }
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) { return new InstanceBinding(categorySet); }
    }
}

namespace Autodesk.Revit.DB
{
    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class Categories
    {
        public Category get_Item(BuiltInCategory category) { return new Category(category); }
    }

    public class CategorySet : IEnumerable<Category>
    {
        private readonly List<Category> categories = new List<Category>();
        /// <summary>
        /// Each insert here adds another copy and returns true, whereas Revit's CategorySet keeps a
        /// category once and returns false for a repeat.
        /// </summary>
        public bool Insert(Category category) { categories.Add(category); return true; }
        public IEnumerator<Category> GetEnumerator() { return categories.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class Binding { }

    public class InstanceBinding : Binding
    {
        public InstanceBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; private set; }
    }

    public class BindingMap
    {
        private readonly Document document;
        internal BindingMap(Document document) { this.document = document; }

        /// <summary>Binds the parameter: every instance of the categories gets it, empty.</summary>
        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            InstanceBinding binding = (InstanceBinding)item;
            List<ElementId> categories = binding.Categories.Select(c => c.Id).ToList();
            foreach (Element e in document.elements.Where(e => !(e is ElementType) && e.Category != null && categories.Contains(e.Category.Id)))
            {
                if (e.LookupParameter(key.Name) == null) e.AddParameter(key.Name, StorageType.Double).value = 0.0;
            }
            Journal.Write("parameter '" + key.Name + "' bound to instances of [" + string.Join(", ", binding.Categories.Select(c => c.Name)) + "] in " + parameterGroup);
            return true;
        }
    }

    public abstract class Definition
    {
        public string Name { get; protected set; }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name) { Name = name; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name) { Name = name; }
    }

    /// <summary>A shared parameter file of Revit's text format: tab-separated GROUP and PARAM lines.</summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string[] lines)
        {
            List<string[]> rows = lines.Select(l => l.Split('\t')).ToList();
            Groups = rows.Where(r => r[0] == "GROUP").Select(g => new DefinitionGroup(g[2],
                rows.Where(r => r[0] == "PARAM" && r[5] == g[1]).Select(r => new ExternalDefinition(r[2])))).ToList();
        }

        public List<DefinitionGroup> Groups { get; private set; }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name, IEnumerable<ExternalDefinition> definitions)
        {
            Name = name;
            Definitions = new Definitions(definitions.ToList());
        }

        public string Name { get; private set; }
        public Definitions Definitions { get; private set; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        private readonly List<ExternalDefinition> definitions;
        internal Definitions(List<ExternalDefinition> definitions) { this.definitions = definitions; }
        public Definition get_Item(string name) { return definitions.FirstOrDefault(d => d.Name == name); }
        public IEnumerator<Definition> GetEnumerator() { return definitions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
