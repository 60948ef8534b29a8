/*
 * Adds push buttons to a shared ribbon tab and runs a dynamic updater that keeps elevation
 * parameters on doors and windows current. Two application classes each find or create their own
 * panel on the same tab and add one button. Each button's command reads a companion assembly from
 * the Resources folder, loads it from bytes and calls Execute on its class named ThisApplication
 * through reflection. A third application registers the updater and its triggers at startup, and
 * at shutdown it unregisters the updater by rebuilding the same updater id. The updater converts
 * each affected element's location and height from feet to millimetres, rounds them, offsets them
 * by the project base point elevation and writes them back in feet, binding shared parameters from
 * a text file when a parameter lookup fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System.Windows;
using Autodesk.Revit.UI.Events;

namespace RENTERA
{
    //第一步 设置 Ribbon面板
    class AppSetup : IExternalApplication
    {
        /// <summary>
        /// Builds the Settings button. The class name string "RENTERA.InvokeSetup" must match the
        /// namespace-qualified name of InvokeSetup, because Revit resolves the command by that name
        /// inside the assembly at thisAssemblyPath.
        /// </summary>
        public Result OnStartup(UIControlledApplication a)
        {
            // The result is null if no panel named Settings exists after the create calls, and the
            // AddItem call below then dereferences null.
            RibbonPanel ribbonPanel = this.ribbonPanel(a);

            // The button points at this same assembly file, so the command class has to ship in
            // the DLL that holds this application.
            string thisAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            //按钮一：Setup

            PushButton pushButton = ribbonPanel.AddItem(new PushButtonData
            ("Button6", "Settings", thisAssemblyPath, "RENTERA.InvokeSetup")) as PushButton;
            pushButton.ToolTip = "Settings for TagALL , License expiration";
            ContextualHelp contextHelp = new
            ContextualHelp(ContextualHelpType.Url, "https://addin-help.example/#Settings");
            pushButton.SetContextualHelp(contextHelp);
            string aPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The icon path is an absolute file path built from the assembly's folder, so
            // Setup.png must sit in a Resources folder next to the DLL.
            String str01 = Path.GetDirectoryName(aPath) + "\\Resources\\Setup.png";
            Uri imgURI = new Uri(str01);
            BitmapImage img = new BitmapImage(imgURI);
            pushButton.LargeImage = img;

            // The subscribed handler has an empty body, so closing the application triggers no
            // work from this class.
            a.ApplicationClosing += new EventHandler<ApplicationClosingEventArgs>(a_ApplicationClosing);

            return Result.Succeeded;
        }

        private void a_Idling(object sender, IdlingEventArgs e)
        {
        }


        void a_ApplicationClosing(object sender, ApplicationClosingEventArgs e)
        {
        }

        /// <summary>
        /// CreateRibbonTab and CreateRibbonPanel throw when the name already exists, and the empty
        /// catch blocks turn that into a no-op. The method therefore works whether it is the first
        /// or a later caller, and it then looks the panel up by name among the tab's panels.
        /// </summary>
        public RibbonPanel ribbonPanel(UIControlledApplication a)
        {
            string tabName = "RENTERA";

            RibbonPanel ribbonPanel = null;
            try
            {
                // AppTemplateFilters creates the same tab name, so whichever application starts
                // second lands in this catch.
                a.CreateRibbonTab(tabName);
            }
            catch { };

            try
            {
                a.CreateRibbonPanel(tabName, "Settings");
            }
            catch
            {

            }
            List<RibbonPanel> Panels = a.GetRibbonPanels(tabName);

            // The loop keeps the last panel whose name is exactly Settings; if none matches, null
            // is returned.
            foreach (RibbonPanel tmpRibbonPanel in Panels)
            {
                if (tmpRibbonPanel.Name == "Settings")
                {
                    ribbonPanel = tmpRibbonPanel;
                }
            }

            return ribbonPanel;
        }

        public Result OnShutdown(UIControlledApplication a)
        {



            return Result.Succeeded;
        }
    }


    /// <summary>
    /// Manual mode means Revit opens no transaction for this command, so any model change made by
    /// the loaded assembly's Execute has to start its own Transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class InvokeSetup : IExternalCommand
    {
        /// <summary>
        /// Acts as a launcher for Resources\Setup.dll. Assembly.Load(byte[]) leaves the file on
        /// disk unlocked, and each click loads a new copy into the current domain. The message
        /// out-parameter is never filled and the loaded method's return value is discarded, so the
        /// command reports Succeeded whenever no exception escapes.
        /// </summary>
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {

            string thisAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string path = Path.GetDirectoryName(thisAssemblyPath);

            string dllPath = path + "\\Resources\\Setup.dll";
            // Same value as thisAssemblyPath; it is handed to the loaded Execute as its second
            // argument.
            string thisPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            string ME = "ThisApplication";

            // ReadAllBytes throws if Setup.dll is missing, and nothing here catches that
            // exception.
            byte[] fileData = File.ReadAllBytes(dllPath);
            Assembly ass = Assembly.Load(fileData);

            var validTypes = GetTypesSafely(ass);

            // Matching uses the simple type name, ignoring case, so a class named ThisApplication
            // in any namespace qualifies. Only the first match runs; if none matches, nothing is
            // invoked and Succeeded is still returned.
            foreach (Type tx in validTypes)
            {
                if (tx.IsClass)
                {
                    if (tx.Name.ToLower() == ME.ToLower())
                    {
                        // Activator.CreateInstance needs a public parameterless constructor;
                        // otherwise it throws MissingMethodException.
                        object instance = Activator.CreateInstance(tx);

                        var parametr = new object[] { commandData, thisPath, elements };

                        // InvokeMember binds by name and by the runtime types of the three
                        // arguments. The target Execute must therefore accept
                        // (ExternalCommandData, string, ElementSet) or compatible parameter types.
                        // This command's ref message parameter is not part of the call.
                        tx.InvokeMember("Execute", BindingFlags.InvokeMethod, null, instance, parametr);

                        break;
                    }
                }
            }


            return Result.Succeeded;
        }
        /// <summary>
        /// GetTypes throws ReflectionTypeLoadException when some types cannot be loaded, for
        /// example because a referenced assembly is absent. The exception's Types array holds the
        /// loadable types, with null in place of the others, and filtering out the nulls lets the
        /// search run over whatever did load.
        /// </summary>
        private static IEnumerable<Type> GetTypesSafely(Assembly assembly)
        {
            IEnumerable<Type> availableTypes;

            try
            {
                availableTypes = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                availableTypes = e.Types.Where(x => x != null);
            }

            return availableTypes;
        }
    }



    /// <summary>
    /// Same startup pattern as AppSetup, but for the Rebar Presentation panel on the shared RENTERA
    /// tab; its button runs InvokeTemplateFilters.
    /// </summary>
    class AppTemplateFilters : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication a)
        {
            RibbonPanel ribbonPanel = this.ribbonPanel(a);

            string thisAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            PushButton pushButton = ribbonPanel.AddItem(new PushButtonData

            ("Button7", "TemplateFilters", thisAssemblyPath, "RENTERA.InvokeTemplateFilters")) as PushButton;
            pushButton.ToolTip = "In actual View (must be on Sheet),this button creates a Template and sets Filters and Colors into it (for Section lines and Rebars).";
            ContextualHelp contextHelp = new ContextualHelp(ContextualHelpType.Url, "https://addin-help.example/#TemplateFilters");
            pushButton.SetContextualHelp(contextHelp);
            string aPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            String str01 = Path.GetDirectoryName(aPath) + "\\Resources\\TemplateFilters.png";
            Uri imgURI = new Uri(str01);
            BitmapImage img = new BitmapImage(imgURI);
            pushButton.LargeImage = img;

            a.ApplicationClosing += new EventHandler<ApplicationClosingEventArgs>(a_ApplicationClosing);

            return Result.Succeeded;
        }


        private void a_Idling(object sender, IdlingEventArgs e)
        {
        }


        void a_ApplicationClosing(object sender, ApplicationClosingEventArgs e)
        {
        }

        /// <summary>
        /// Identical to AppSetup.ribbonPanel except for the panel name. Both copies must use the
        /// same tab name so that both panels end up on one tab.
        /// </summary>
        public RibbonPanel ribbonPanel(UIControlledApplication a)
        {
            string tabName = "RENTERA";

            RibbonPanel ribbonPanel = null;
            try
            {
                a.CreateRibbonTab(tabName);
            }
            catch { };

            try
            {
                a.CreateRibbonPanel(tabName, "Rebar Presentation");
            }
            catch
            {

            }
            List<RibbonPanel> Panels = a.GetRibbonPanels(tabName);

            foreach (RibbonPanel tmpRibbonPanel in Panels)
            {
                if (tmpRibbonPanel.Name == "Rebar Presentation")
                {
                    ribbonPanel = tmpRibbonPanel;
                }
            }

            return ribbonPanel;
        }

        public Result OnShutdown(UIControlledApplication a)
        {



            return Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class InvokeTemplateFilters : IExternalCommand
    {
        /// <summary>
        /// Same launcher as InvokeSetup, pointed at Resources\TemplateFilters.dll. It uses the same
        /// entry class name and the same three-argument Execute call, so both companion assemblies
        /// must expose an identically shaped ThisApplication class.
        /// </summary>
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          ElementSet elements)
        {

            string thisAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string path = Path.GetDirectoryName(thisAssemblyPath);

            string dllPath = path + "\\Resources\\TemplateFilters.dll";
            string thisPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

            string ME = "ThisApplication";

            byte[] fileData = File.ReadAllBytes(dllPath);
            Assembly ass = Assembly.Load(fileData);

            var validTypes = GetTypesSafely(ass);

            foreach( Type tx in validTypes)
            {
                if( tx.IsClass)
                {
                    if (tx.Name.ToLower() == ME.ToLower())
                    {
                      object instance = Activator.CreateInstance(tx);

                        var parametr = new object[] { commandData, thisPath, elements };

                        tx.InvokeMember("Execute", BindingFlags.InvokeMethod, null, instance, parametr);

                        break;
                    }
                }
            }


            return Result.Succeeded;
        }

        /// <summary>
        /// Separate copy of InvokeSetup.GetTypesSafely; a change to one does not reach the other.
        /// </summary>
        private static IEnumerable<Type> GetTypesSafely(Assembly assembly)
        {
            IEnumerable<Type> availableTypes;

            try
            {
                availableTypes = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                availableTypes = e.Types.Where(x => x != null);
            }

            return availableTypes;
        }
    }








    /// <summary>
    /// The updater must be registered before AddTrigger accepts its id, so RegisterUpdater comes
    /// first.
    /// </summary>
    class OpeningElevation : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {

            WallUpdater updater = new WallUpdater(application.ActiveAddInId);

            UpdaterRegistry.RegisterUpdater(updater);

            ElementFilter doors = new ElementCategoryFilter(BuiltInCategory.OST_Doors);
            ElementFilter windows = new ElementCategoryFilter(BuiltInCategory.OST_Windows);
            // The project base point is watched because its Elev value enters every shared
            // elevation the updater writes.
            ElementFilter platform = new ElementCategoryFilter(BuiltInCategory.OST_ProjectBasePoint);

            //Na sve promene...
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), doors, Autodesk.Revit.DB.Element.GetChangeTypeAny());
            // Each of the three categories gets an any-change trigger. Doors and windows also get
            // an addition trigger, which delivers new elements through GetAddedElementIds in
            // Execute.
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), windows, Autodesk.Revit.DB.Element.GetChangeTypeAny());
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), platform, Autodesk.Revit.DB.Element.GetChangeTypeAny());

            //... i na dodavanje novih elemenata.
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), doors, Autodesk.Revit.DB.Element.GetChangeTypeElementAddition());
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), windows, Autodesk.Revit.DB.Element.GetChangeTypeElementAddition());

            return Result.Succeeded;
        }

        /// <summary>
        /// A new WallUpdater is built only to read the id. The GUID is fixed and the AddInId is the
        /// same, so this id equals the one registered at startup; constructing it also rewrites the
        /// static fields with identical values.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            WallUpdater updater = new WallUpdater(application.ActiveAddInId);
            UpdaterRegistry.UnregisterUpdater(updater.GetUpdaterId());
            return Result.Succeeded;
        }
    }







    /// <summary>
    /// Execute runs inside the transaction of the change that fired it, so its parameter Set calls
    /// open no transaction of their own. Lengths are handled in millimetres: Revit's internal feet
    /// are multiplied by 304.8, rounded to whole millimetres and divided by 304.8 again before
    /// writing.
    /// </summary>
    public class WallUpdater : IUpdater
    {
        /// <summary>
        /// Static, so every instance shares one AddInId and one UpdaterId; the last constructor
        /// call sets them for all instances.
        /// </summary>
        static AddInId m_appId;
        static UpdaterId m_updaterId;

        public WallUpdater(AddInId id)
        {
            m_appId = id;
            // The fixed GUID makes every construction yield an equal UpdaterId, which
            // registration, triggers and unregistration all rely on.
            m_updaterId = new UpdaterId(m_appId, new Guid("71c5daaa-b578-448c-9022-9cef2893d8f9"));
        }

        /// <summary>
        /// Modified ids are split three ways by element name. A name without Prestup writes the
        /// four plain elevation parameters. An empty name rewrites the prefixed parameters on every
        /// door and window in the document. A name containing Prestup writes the plain parameters
        /// plus DHZ and HHZ from the surrounding levels. Added elements then get the prefixed
        /// parameters, and each failure is caught per element.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            Document document = data.GetDocument();

            FilteredElementCollector doorCollector = new FilteredElementCollector(document);
            doorCollector.OfCategory(BuiltInCategory.OST_Doors).WhereElementIsNotElementType();

            FilteredElementCollector windowCollector = new FilteredElementCollector(document);
            windowCollector.OfCategory(BuiltInCategory.OST_Windows).WhereElementIsNotElementType();

            FilteredElementCollector levelCollector = new FilteredElementCollector(document);
            levelCollector.OfCategory(BuiltInCategory.OST_Levels).WhereElementIsNotElementType();

            FilteredElementCollector basePointCollector = new FilteredElementCollector(document);
            // The first project base point's Elev, converted to millimetres but not rounded, is
            // the offset between project and shared values; Elev 3.28084 ft gives 1000 mm. An
            // empty collector makes the indexer throw before any element is processed.
            double platform = basePointCollector.OfCategory(BuiltInCategory.OST_ProjectBasePoint).ToElements()[0].LookupParameter("Elev").AsDouble() * 304.8;

            List<double> Grede = new List<double>();

            // Each level elevation is rounded to whole millimetres and shifted by platform. The
            // list must be sorted ascending because the loop further down pairs each level with
            // the next one. For example, levels at 0 and 9.84252 ft with platform 1000 give [1000,
            // 4000].
            foreach (Element e in levelCollector)
            {
                double grede = Math.Round(e.LookupParameter("Elevation").AsDouble() * 304.8);
                Grede.Add(grede + platform);
            }
            Grede.Sort();

            foreach (ElementId id in data.GetModifiedElementIds())
            {
                Element c = document.GetElement(id);

                // The Contains test is case-sensitive, and found selects which of the branches
                // below runs.
                bool found = c.Name.ToString().Contains("Prestup");

                if (c != null && c.Name.ToString() != "" && !(found))
                {
                    try
                    {
                        // Only point-based families have a LocationPoint. For other elements the
                        // cast yields null, and reading Point throws NullReferenceException, which
                        // the catch below routes to SetParameters.
                        LocationPoint blok = c.Location as LocationPoint;
                        XYZ k = blok.Point;

                        double head = 0.0;
                        // The instance Height parameter is tried first. When it is missing,
                        // LookupParameter returns null and AsDouble throws, so the type's family
                        // height is used instead.
                        try
                        {
                            head = c.LookupParameter("Height").AsDouble() * 304.8;
                        }
                        catch
                        {
                            ElementType tpe = document.GetElement(c.GetTypeId()) as ElementType;
                            Parameter parameter = tpe.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);
                            head = parameter.AsDouble() * 304.8;
                        }

                        // For example, a Z of 3.0 ft gives sill = round(914.4) = 914 mm. With head
                        // 2100 and platform 1000, headproj is 3014, sillshar is -86 and headshar
                        // is 2014, and 3014 is written back as about 9.888 ft. The project values
                        // are taken from location Z without the platform shift; only the shared
                        // values subtract platform.
                        double sill = Math.Round(k.Z * 304.8);

                        double headproj = Math.Round(sill + head);
                        double sillshar = Math.Round(sill - platform);
                        double headshar = Math.Round(headproj - platform);

                        // LookupParameter returns null when the parameter is not bound, and Set
                        // then throws NullReferenceException, which is the case the catch hands to
                        // SetParameters. Values set before the failing call stay set.
                        c.LookupParameter("Head project elevation").Set(headproj / 304.8);
                        c.LookupParameter("Head shared elevation").Set(headshar / 304.8);
                        c.LookupParameter("Sill project elevation").Set(sill / 304.8);
                        c.LookupParameter("Sill shared elevation").Set(sillshar / 304.8);
                    }
                    catch (Exception ex)
                    {
                        // The exception is matched by its message text rather than its type. Any
                        // other failure is shown in a message box, and the loop goes on with the
                        // next id.
                        if (ex.Message == "Object reference not set to an instance of an object.")
                        {
                            SetParameters(data);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    }
                }
                else if (c != null && c.Name.ToString() == "")
                {
                    // This branch ignores c itself and recomputes every door instance in the
                    // document, writing the prefixed parameter names instead of the plain ones.
                    foreach (Element p in doorCollector)
                    {
                        if (doorCollector != null)
                        {
                            try
                            {
                                LocationPoint blok = p.Location as LocationPoint;
                                XYZ k = blok.Point;

                                double head = 0.0;
                                try
                                {
                                    head = p.LookupParameter("Height").AsDouble() * 304.8;
                                }
                                catch
                                {
                                    ElementType tpe = document.GetElement(p.GetTypeId()) as ElementType;
                                    Parameter parameter = tpe.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);
                                    head = parameter.AsDouble() * 304.8;
                                }

                                double sill = Math.Round(k.Z * 304.8);

                                double headproj = Math.Round(sill + head);
                                double sillshar = Math.Round(sill - platform);
                                double headshar = Math.Round(headproj - platform);

                                p.LookupParameter("SOFiSTiK_HeadProject").Set(headproj / 304.8);
                                p.LookupParameter("SOFiSTiK_HeadShared").Set(headshar / 304.8);
                                p.LookupParameter("SOFiSTiK_SillProject").Set(sill / 304.8);
                                p.LookupParameter("SOFiSTiK_SillShared").Set(sillshar / 304.8);
                            }
                            catch (Exception ex)
                            {
                                if (ex.Message == "Object reference not set to an instance of an object.")
                                {
                                    SetParameters(data);
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show(ex.Message);
                                }
                            }
                        }
                    }

                    // Windows get the same treatment as doors, with one try block per element.
                    foreach (Element p in windowCollector)
                    {
                        if (windowCollector != null)
                        {
                            try
                            {
                                LocationPoint blok = p.Location as LocationPoint;
                                XYZ k = blok.Point;

                                double head = 0.0;
                                try
                                {
                                    head = p.LookupParameter("Height").AsDouble() * 304.8;
                                }
                                catch
                                {
                                    ElementType tpe = document.GetElement(p.GetTypeId()) as ElementType;
                                    Parameter parameter = tpe.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);
                                    head = parameter.AsDouble() * 304.8;
                                }

                                double sill = Math.Round(k.Z * 304.8);

                                double headproj = Math.Round(sill + head);
                                double sillshar = Math.Round(sill - platform);
                                double headshar = Math.Round(headproj - platform);

                                p.LookupParameter("SOFiSTiK_HeadProject").Set(headproj / 304.8);
                                p.LookupParameter("SOFiSTiK_HeadShared").Set(headshar / 304.8);
                                p.LookupParameter("SOFiSTiK_SillProject").Set(sill / 304.8);
                                p.LookupParameter("SOFiSTiK_SillShared").Set(sillshar / 304.8);
                            }
                            catch (Exception ex)
                            {
                                if (ex.Message == "Object reference not set to an instance of an object.")
                                {
                                    SetParameters(data);
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show(ex.Message);
                                }
                            }
                        }
                    }
                }
                else if (c != null && c.Name.ToString() != "" && found)
                {
                    try
                    {
                        LocationPoint blok = c.Location as LocationPoint;
                        XYZ k = blok.Point;

                        double head = 0.0;

                        try
                        {
                            head = c.LookupParameter("Height").AsDouble() * 304.8;
                        }
                        catch
                        {
                            ElementType tpe = document.GetElement(c.GetTypeId()) as ElementType;
                            Parameter parameter = tpe.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);
                            head = parameter.AsDouble() * 304.8;
                        }

                        double sill = Math.Round(k.Z * 304.8);

                        double headproj = Math.Round(sill + head);
                        double sillshar = Math.Round(sill - platform);
                        double headshar = Math.Round(headproj - platform);

                        c.LookupParameter("Head project elevation").Set(headproj / 304.8);
                        c.LookupParameter("Head shared elevation").Set(headshar / 304.8);
                        c.LookupParameter("Sill project elevation").Set(sill / 304.8);
                        c.LookupParameter("Sill shared elevation").Set(sillshar / 304.8);

                        // G is the index of the highest level. sled runs one ahead of x, so each
                        // level x is paired with the next higher level Grede[sled], and sled is
                        // clamped at G on the last pass.
                        int G = Grede.Count - 1;
                        int sled = 0;
                        double GH = 0;
                        double Razlika = 10;
                        foreach (double x in Grede)
                        {
                            sled++;
                            if (sled > G)
                            {
                                sled = G;
                            }
                            // This branch matches when sill lies in the range from x up to, but
                            // not including, the next level. GH is the height above x minus 1000
                            // mm, floored at 0, and Razlika is the gap up to the next level. With
                            // levels [0, 3000, 6000] and sill 3500, the match is at x = 3000,
                            // giving GH = max(0, -500) = 0 and Razlika = 2500 mm.
                            if (x <= sill && (sill < Grede[sled]))
                            {
                                GH = (sill - x - 1000);
                                if (GH < 0)
                                {
                                    GH = 0;
                                }
                                Razlika = Grede[sled] - sill;
                                // Razlika falls back to 10 mm whenever the difference is not
                                // positive.
                                if (Razlika <= 0)
                                { Razlika = 10; }
                                c.LookupParameter("DHZ").Set(GH / 304.8);
                                c.LookupParameter("HHZ").Set(Razlika / 304.8);
                            }
                            else
                            {
                                // This branch handles a sill at or above the highest level: once
                                // sled has reached G, GH is measured from the top level and
                                // Razlika is fixed at 10 mm. With levels [0, 3000, 6000] and sill
                                // 7500, GH = 500, and the branch fires on the last two passes with
                                // the same values. A sill below the lowest level writes nothing.
                                if (Grede[G] <= sill && (Grede[G] == Grede[sled]))
                                {
                                    GH = (sill - Grede[G] - 1000);
                                    if (GH < 0)
                                    {
                                        GH = 0;
                                    }
                                    Razlika = 10;
                                    c.LookupParameter("DHZ").Set(GH / 304.8);
                                    c.LookupParameter("HHZ").Set(Razlika / 304.8);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message == "Object reference not set to an instance of an object.")
                        {
                            SetParameters(data);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    }
                }
            }

            // Added elements get the prefixed parameter names, with no name test, and DHZ and HHZ
            // are not set on this path.
            foreach (ElementId id in data.GetAddedElementIds())
            {
                Element c = document.GetElement(id);


                if (c != null)
                {
                    try
                    {
                        LocationPoint blok = c.Location as LocationPoint;
                        XYZ k = blok.Point;

                        double head = 0.0;
                        try
                        {
                            head = c.LookupParameter("Height").AsDouble() * 304.8;
                        }
                        catch
                        {
                            ElementType tpe = document.GetElement(c.GetTypeId()) as ElementType;
                            Parameter parameter = tpe.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);
                            head = parameter.AsDouble() * 304.8;
                        }


                        double sill = Math.Round(k.Z * 304.8);

                        double headproj = Math.Round(sill + head);
                        double sillshar = Math.Round(sill - platform);
                        double headshar = Math.Round(headproj - platform);

                        c.LookupParameter("SOFiSTiK_HeadProject").Set(headproj / 304.8);
                        c.LookupParameter("SOFiSTiK_HeadShared").Set(headshar / 304.8);
                        c.LookupParameter("SOFiSTiK_SillProject").Set(sill / 304.8);
                        c.LookupParameter("SOFiSTiK_SillShared").Set(sillshar / 304.8);
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message == "Object reference not set to an instance of an object.")
                        {
                            SetParameters(data);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Descriptive text that Revit shows for this updater.
        /// </summary>
        public String GetAdditionalInformation()
        {
            return "Doors and Windows updater: updates all newly created or modifiert doors and windows";
        }

        /// <summary>
        /// Revit uses the priority to order this updater against others that respond to the same
        /// change.
        /// </summary>
        public ChangePriority GetChangePriority()
        {
            return ChangePriority.DoorsOpeningsWindows;
        }

        public UpdaterId GetUpdaterId()
        {
            return m_updaterId;
        }
        public string GetUpdaterName()
        {
            return "Doors and Windows Absolute Heigth Updater";
        }

        /// <summary>
        /// Binds the four plain shared parameters to the Doors, Windows and Generic Models
        /// categories when the first door found lacks Head project elevation. The shared parameter
        /// file is switched to RENTERA Parameters.txt beside the assembly and restored in finally,
        /// even when reading or binding fails. Those failures are swallowed by the empty catch, and
        /// the prefixed names, DHZ and HHZ are not bound here.
        /// </summary>
        public void SetParameters(UpdaterData data)
        {
            Document doc = data.GetDocument();
            Autodesk.Revit.ApplicationServices.Application app = doc.Application;

            FilteredElementCollector coll = new FilteredElementCollector(doc);

            // Only the first element found is checked, and the result stands for the whole
            // category binding.
            Element element = coll.OfCategory(BuiltInCategory.OST_Doors).FirstElement();

            if (element.LookupParameter("Head project elevation") == null)
            {
                Autodesk.Revit.DB.Category CategoryDoors = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Doors);
                Autodesk.Revit.DB.Category CategoryWindows = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Windows);
                Autodesk.Revit.DB.Category CategorySection = doc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel);

                CategorySet categorySet = app.Create.NewCategorySet();
                categorySet.Insert(CategoryDoors);
                categorySet.Insert(CategoryWindows);
                categorySet.Insert(CategorySection);

                string originalFile = app.SharedParametersFilename;

                string dllPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                string path = Path.GetDirectoryName(dllPath) + "\\RENTERA Parameters.txt";

                try
                {
                    // SharedParametersFilename is an application-wide setting, which is why the
                    // original value is saved before this line and put back in finally.
                    app.SharedParametersFilename = path;
                    DefinitionFile myDefinitionFile = app.OpenSharedParameterFile();

                    foreach (DefinitionGroup myDefinitionGroup in myDefinitionFile.Groups)
                    {
                        // Definitions are looked up by exact name, and only inside the group named
                        // Windows and Doors.
                        if (myDefinitionGroup.Name == "Windows and Doors")
                        {
                            ExternalDefinition HeadProject = myDefinitionGroup.Definitions.get_Item("Head project elevation") as ExternalDefinition;
                            ExternalDefinition HeadShared = myDefinitionGroup.Definitions.get_Item("Head shared elevation") as ExternalDefinition;
                            ExternalDefinition SillProject = myDefinitionGroup.Definitions.get_Item("Sill project elevation") as ExternalDefinition;
                            ExternalDefinition SillShared = myDefinitionGroup.Definitions.get_Item("Sill shared elevation") as ExternalDefinition;


                            // One instance binding covers all three categories, and each parameter
                            // is placed in the Data group.
                            InstanceBinding instanceBinding = app.Create.NewInstanceBinding(categorySet);
                            doc.ParameterBindings.Insert(HeadProject, instanceBinding, BuiltInParameterGroup.PG_DATA);
                            doc.ParameterBindings.Insert(HeadShared, instanceBinding, BuiltInParameterGroup.PG_DATA);
                            doc.ParameterBindings.Insert(SillProject, instanceBinding, BuiltInParameterGroup.PG_DATA);
                            doc.ParameterBindings.Insert(SillShared, instanceBinding, BuiltInParameterGroup.PG_DATA);
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    app.SharedParametersFilename = originalFile;
                }
            }
        }
    }
}
