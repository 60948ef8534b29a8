// Host example: plays Revit's part for the RENTERA add-in and no more (Revit itself is not rebuilt).
// Usage: mono Revit.exe MODEL.xml COMMAND   (COMMAND: an IExternalCommand's full class name, e.g. RENTERA.InvokeShowMiddle,
// or an IExternalApplication's, e.g. RENTERA.OpeningElevation, which is started and shut down as Revit does)
using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Revit
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono Revit.exe MODEL.xml COMMAND");
                return 2;
            }
            Document document = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(args[0]);
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Assembly addin = Assembly.LoadFrom(Path.Combine(folder, "RENTERA.dll"));
            object instance = Activator.CreateInstance(addin.GetType(args[1], true));
            string message = "";
            try
            {
                IExternalApplication application = instance as IExternalApplication;
                if (application != null)
                {
                    // Unlike Revit, which takes the add-in id from the add-in's manifest and runs
                    // commands between startup and shutdown, this host passes a fresh random id
                    // and shuts the application down right after OnStartup.
                    UIControlledApplication controlled = new UIControlledApplication(new AddInId(Guid.NewGuid()));
                    Console.WriteLine("OnStartup: " + application.OnStartup(controlled));
                    Console.WriteLine("OnShutdown: " + application.OnShutdown(controlled));
                    return 0;
                }
                Result result = ((IExternalCommand)instance).Execute(new ExternalCommandData(new UIApplication(document)), ref message, new ElementSet());
                Console.WriteLine("Result: " + result + (message == "" ? "" : " " + message));
                return 0;
            }
            catch (Exception e)
            {
                for (Exception inner = e; inner != null; inner = inner.InnerException)
                {
                    Console.WriteLine((inner == e ? "Exception: " : "Caused by: ") + inner.GetType().FullName + ": " + inner.Message);
                    if (inner.InnerException == null)
                    {
                        foreach (string frame in inner.StackTrace.Split('\n'))
                        {
                            if (frame.Contains(" DLL.") || frame.Contains(" myModule.")) Console.WriteLine("  " + frame.Trim());
                        }
                    }
                }
                Console.WriteLine("Result: Failed");
                return 1;
            }
        }
    }
}
