using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RENTERA.Tests
{
    // Opens models of the stand-in's XML format, and runs RENTERA.dll from bin/ as Revit does.
    static class Models
    {
        /// <summary>
        /// The static constructor runs before any member of Models is first used, so RENTERA_SERVER
        /// points at the local address for every test that goes through these helpers.
        /// </summary>
        static Models()
        {
            Environment.SetEnvironmentVariable("RENTERA_SERVER", "127.0.0.1");
        }

        public static string Bin
        {
            get
            {
                // Climbs from the test's base directory until a folder holds RENTERA.slnx.
                // Trimming '/' first makes GetDirectoryName go up a level instead of only dropping
                // the trailing slash. If no ancestor holds the file, GetDirectoryName finally
                // gives null and Path.Combine throws.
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

        /// <summary>
        /// Loads RENTERA.dll by path and creates the command by name. It then calls Execute
        /// directly with a fresh UIApplication, an empty message and an empty element set.
        /// </summary>
        public static Result Invoke(string command, Document document)
        {
            Assembly addin = Assembly.LoadFrom(Path.Combine(Bin, "RENTERA.dll"));
            IExternalCommand c = (IExternalCommand)Activator.CreateInstance(addin.GetType(command, true));
            string message = "";
            return c.Execute(new ExternalCommandData(new UIApplication(document)), ref message, new ElementSet());
        }

        /// <summary>Answers the next dialog of that class from the test, as a person at the screen would.</summary>
        public static void Answer(string formClass, Action<Form> answer)
        {
            // A WinForms timer polls every 100 ms for a visible form with that type name, stops at
            // the first match and hands the form to the callback. It only ticks while a message
            // loop runs, such as the one a modal dialog starts.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == formClass && f.Visible);
                if (form == null) return;
                timer.Stop();
                answer(form);
            };
            timer.Start();
        }

        /// <summary>A fresh folder for SetupRENTERA.txt: under Mono the modules keep it in ApplicationData.</summary>
        public static string SettingsFile(params string[] lines)
        {
            string folder = Path.Combine(Path.GetTempPath(), "rentera-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // XDG_CONFIG_HOME is set for the whole process, so modules run afterwards look for
            // their settings in this folder. With no lines the file is not created and only its
            // path is returned.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            string file = Path.Combine(folder, "SetupRENTERA.txt");
            if (lines.Length > 0) File.WriteAllLines(file, lines);
            return file;
        }

        /// <summary>What the stand-in's journal and task dialogs print while the action runs.</summary>
        public static string Journal(Action action)
        {
            // Console output goes to a StringWriter and is restored in finally. If the action
            // throws, the exception propagates and nothing is returned.
            TextWriter console = Console.Out;
            StringWriter journal = new StringWriter();
            Console.SetOut(journal);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return journal.ToString();
        }

        public static string Rebar(int id, string cls, int quantity, string extra = "", string views = "10")
        {
            // extra is inserted raw as further attributes, and views defaults to 10, the id of the
            // tests' section. For example Rebar(21, "Rebar", 4) gives id 21, class Rebar, views 10
            // and a Quantity parameter of 4.
            return "<Element id='" + id + "' class='" + cls + "' category='OST_Rebar' views='" + views + "' " + extra + "><Param name='Quantity' int='" + quantity + "'/></Element>";
        }
    }
}
