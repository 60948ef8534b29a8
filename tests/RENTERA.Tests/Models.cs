using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RENTERA.Tests
{
    // Opens models of the stand-in's XML format, and runs RENTERA.dll from bin/ as Revit does.
    static class Models
    {
        static Models()
        {
            Environment.SetEnvironmentVariable("RENTERA_SERVER", "127.0.0.1");
        }

        public static string Bin
        {
            get
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "RENTERA.slnx"))) folder = Path.GetDirectoryName(folder.TrimEnd('/'));
                return Path.Combine(folder, "bin");
            }
        }

        public static Document Open(string elements, int activeView = 10, string version = "2024")
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Model version='" + version + "' user='tester' activeView='" + activeView + "'>" + elements + "</Model>");
            Document document = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
            File.Delete(path);
            return document;
        }

        public static UIDocument UI(Document document)
        {
            return new UIDocument(document);
        }

        public static Result Invoke(string command, Document document)
        {
            Assembly addin = Assembly.LoadFrom(Path.Combine(Bin, "RENTERA.dll"));
            IExternalCommand c = (IExternalCommand)Activator.CreateInstance(addin.GetType(command, true));
            string message = "";
            return c.Execute(new ExternalCommandData(new UIApplication(document)), ref message, new ElementSet());
        }

        public static string Rebar(int id, string cls, int quantity, string extra = "", string views = "10")
        {
            return "<Element id='" + id + "' class='" + cls + "' category='OST_Rebar' views='" + views + "' " + extra + "><Param name='Quantity' int='" + quantity + "'/></Element>";
        }
    }
}
