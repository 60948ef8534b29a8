/*
 * Registers a ShowMiddle button on the shared Rebar Presentation panel of the RENTERA tab. Its
 * command runs ShowMiddle.dll, which sits in the Resources folder beside this add-in.
 * InvokeShowMiddle loads that DLL from bytes and looks for a class named ThisApplication in any
 * namespace. It creates an instance of the first one found and invokes Execute on it reflectively.
 * The ribbon setup in OnStartup and the command class are linked only by the class name string in
 * the button data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Events;

namespace RENTERA
{
    class AppShowMiddle : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication a)
        {

            RibbonPanel panel = ribbonPanel(a);
            string thisAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Button2 is the internal item name, ShowMiddle is the caption, and the last argument
            // is the command class Revit creates on click.
            PushButton pb = panel.AddItem(new PushButtonData("Button2", "ShowMiddle", thisAssemblyPath,
                "RENTERA.InvokeShowMiddle")) as PushButton;
            pb.ToolTip = "In active view set all rebars to Show Middle option";
            ContextualHelp ch = new ContextualHelp(ContextualHelpType.Url, "https://help.example/#ShowMiddle");
            pb.SetContextualHelp(ch);
            string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string assemblyFolder = System.IO.Path.GetDirectoryName(assemblyLocation);
            String path = assemblyFolder + "\\Resources" + "\\ShowMiddle.png";
            Uri uriImage = new Uri(path);
            System.Windows.Media.Imaging.BitmapImage largeImage = new System.Windows.Media.Imaging.BitmapImage(uriImage);
            pb.LargeImage = largeImage;

            // The subscription attaches an empty handler, and no other event is subscribed here.
            a.ApplicationClosing += new EventHandler<ApplicationClosingEventArgs>(a_ApplicationClosing);

            return Result.Succeeded;

        }

        private void a_Idling(object sender, IdlingEventArgs e) { }

        private void a_ApplicationClosing(object sender, ApplicationClosingEventArgs e)
        {
        }

        public RibbonPanel ribbonPanel(UIControlledApplication a)
        {
            string tab = "RENTERA";
            RibbonPanel ribbonPanel = null;
            try
            {
                // Whether this call or another RENTERA application creates the tab, the catch
                // leaves exactly one tab named RENTERA in use.
                a.CreateRibbonTab(tab);
            }
            catch { };
            try
            {
                // The panel name here must match the name compared in the loop below; otherwise
                // the newly created panel would not be returned.
                a.CreateRibbonPanel(tab, "Rebar Presentation");
            }
            catch { };
            List<RibbonPanel> Panels = a.GetRibbonPanels(tab);
            foreach (RibbonPanel p in Panels)
            {
                if (p.Name == "Rebar Presentation")
                {
                    ribbonPanel = p;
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
    /// With manual transaction mode, the code inside ShowMiddle.dll is responsible for opening and
    /// committing any transaction it needs.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class InvokeShowMiddle : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            string thisAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string assemblyFolder = System.IO.Path.GetDirectoryName(thisAssemblyPath);
            String path = assemblyFolder + "\\Resources" + "\\ShowMiddle.dll";
            String external_app_path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            String main_class = "ThisApplication";

            // The whole DLL is read into memory. A missing file raises an exception here, before
            // any type search.
            var raw = System.IO.File.ReadAllBytes(path);
            System.Reflection.Assembly assemb = System.Reflection.Assembly.Load(raw);
            var types = GetTypesSafely(assemb);

            foreach (var type in types)
            {
                if (type.IsClass)
                {
                    // For example, a type named thisapplication or THISAPPLICATION also matches,
                    // because both sides are lower-cased before comparing.
                    if (type.Name.ToLower() == main_class.ToLower())
                    {
                        object o = Activator.CreateInstance(type);
                        // The order is commandData, add-in DLL path, elements. The ref message
                        // parameter of this method is not passed on.
                        object[] parameters = new object[] { commandData, external_app_path, elements };
                        type.InvokeMember("Execute",
                                    System.Reflection.BindingFlags.InvokeMethod, null,
                                    o,
                                    parameters);
                        // Only the first matching class runs, even if several namespaces define
                        // ThisApplication.
                        break;
                    }
                }
            }
            return Result.Succeeded;
        }
        static IEnumerable<Type> GetTypesSafely(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                // The Where filter is needed because ReflectionTypeLoadException.Types places null
                // where a type failed to load.
                return e.Types.Where(x => x != null);
            }
        }
    }
}
