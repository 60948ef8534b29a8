// Stand-in for the Revit API: external commands and applications, the ribbon, task dialogs,
// macros' entry point, attributes, and the dynamic model updaters.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; private set; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.DB.Architecture { class NamespaceOnly { } }
namespace Autodesk.Revit.DB.Events { class NamespaceOnly { } }
namespace Autodesk.Revit.DB.ExtensibleStorage { class NamespaceOnly { } }
namespace Autodesk.Revit.UI.Selection { class NamespaceOnly { } }

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; private set; }
    }

    public class UIApplication
    {
        public UIApplication(Document document) { ActiveUIDocument = new UIDocument(document); }
        public UIDocument ActiveUIDocument { get; private set; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; private set; }
    }

    public enum TaskDialogResult { None, Ok, Cancel }

    public static class TaskDialog
    {
        /// <summary>
        /// This only prints to the console and returns Ok at once, whereas Revit shows a modal
        /// dialog and returns the button the user chose.
        /// </summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine("TaskDialog: " + title + " " + mainInstruction);
            return TaskDialogResult.Ok;
        }
    }

    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> tabs = new Dictionary<string, List<RibbonPanel>>();

        public UIControlledApplication(AddInId activeAddInId) { ActiveAddInId = activeAddInId; }

        public AddInId ActiveAddInId { get; private set; }
        /// <summary>
        /// This stub never raises either event, whereas Revit raises them when the application is
        /// closing and when it is idle.
        /// </summary>
        public event EventHandler<Autodesk.Revit.UI.Events.ApplicationClosingEventArgs> ApplicationClosing;
        public event EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs> Idling;

        public void CreateRibbonTab(string tabName)
        {
            if (tabs.ContainsKey(tabName)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("Tab " + tabName + " exists.");
            tabs[tabName] = new List<RibbonPanel>();
            Journal.Write("ribbon tab '" + tabName + "' created");
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (tabs[tabName].Any(p => p.Name == panelName)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("Panel " + panelName + " exists.");
            RibbonPanel panel = new RibbonPanel(panelName);
            tabs[tabName].Add(panel);
            Journal.Write("ribbon panel '" + panelName + "' created on tab '" + tabName + "'");
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) { return tabs[tabName].ToList(); }
    }

    public class RibbonPanel
    {
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; private set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Any item data other than PushButtonData fails this cast with an
            // InvalidCastException, whereas Revit also accepts other kinds, such as pulldown
            // button data.
            PushButtonData data = (PushButtonData)itemData;
            Journal.Write("button '" + data.Text + "' added to panel '" + Name + "' for " + data.ClassName);
            return new PushButton(data.Name);
        }
    }

    public abstract class RibbonItemData
    {
        public string Name { get; protected set; }
        public string Text { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; private set; }
        public string ClassName { get; private set; }
    }

    public abstract class RibbonItem
    {
        public string Name { get; protected set; }
        public string ToolTip { get; set; }
    }

    public class PushButton : RibbonItem
    {
        private object largeImage;
        internal PushButton(string name) { Name = name; }

        public System.Windows.Media.ImageSource LargeImage
        {
            get { return (System.Windows.Media.ImageSource)largeImage; }
            set { largeImage = value; }
        }

        public void SetContextualHelp(ContextualHelp contextualHelp)
        {
            Journal.Write("button '" + Name + "' help " + contextualHelp.HelpPath);
        }
    }

    public enum ContextualHelpType { Url, ChmFile, ContextId }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; HelpPath = helpPath; }
        public ContextualHelpType HelpType { get; private set; }
        public string HelpPath { get; private set; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ApplicationClosingEventArgs : EventArgs { }
    public class IdlingEventArgs : EventArgs { }
}

namespace Autodesk.Revit.UI.Macros
{
    /// <summary>Base of Revit macro modules; here it only gives the hooks that the modules override.</summary>
    public abstract class ApplicationEntryPoint
    {
        protected virtual void FinishInitialization() { }
        protected virtual void OnShutdown() { }
        protected abstract string PrimaryCookie { get; }
    }
}

namespace Autodesk.Revit.DB
{
    public class AddInId
    {
        public AddInId(Guid value) { Value = value; }
        public Guid Value { get; private set; }
    }

    public class UpdaterId
    {
        public UpdaterId(AddInId addInId, Guid updaterGuid) { AddInId = addInId; UpdaterGuid = updaterGuid; }
        public AddInId AddInId { get; private set; }
        public Guid UpdaterGuid { get; private set; }
        public override string ToString() { return UpdaterGuid.ToString(); }
    }

    public class ChangeType
    {
        internal ChangeType(string name) { Name = name; }
        internal string Name { get; private set; }
    }

    public enum ChangePriority { Annotations, DoorsOpeningsWindows, FloorsRoofsStructuralWalls }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    public class UpdaterData
    {
        private readonly ICollection<ElementId> added, modified;

        public UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> modified)
        {
            this.document = document;
            this.added = added;
            this.modified = modified;
        }

        private readonly Document document;
        public Document GetDocument() { return document; }
        public ICollection<ElementId> GetAddedElementIds() { return added; }
        public ICollection<ElementId> GetModifiedElementIds() { return modified; }
    }

    public static class UpdaterRegistry
    {
        internal static readonly Dictionary<Guid, IUpdater> updaters = new Dictionary<Guid, IUpdater>();

        public static bool IsUpdaterRegistered(UpdaterId id) { return updaters.ContainsKey(id.UpdaterGuid); }

        public static void RegisterUpdater(IUpdater updater)
        {
            // Registering a second updater with the same Guid silently replaces the first here,
            // whereas Revit throws for an updater id that is already registered.
            updaters[updater.GetUpdaterId().UpdaterGuid] = updater;
            Journal.Write("updater '" + updater.GetUpdaterName() + "' " + updater.GetUpdaterId() + " registered, priority " + updater.GetChangePriority());
        }

        /// <summary>
        /// The trigger is only written to the journal and no updater's Execute is ever called from
        /// it, whereas Revit runs the updater when matching elements change.
        /// </summary>
        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            Journal.Write("updater " + id + " trigger: " + change.Name + " on " + filter.Describe(null));
        }

        public static void UnregisterUpdater(UpdaterId id)
        {
            updaters.Remove(id.UpdaterGuid);
            Journal.Write("updater " + id + " unregistered");
        }
    }
}
