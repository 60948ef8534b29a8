/*
 * Runs as a Revit external command, and Execute hands the active document to dll. dll stores the
 * Revit user name in LogName, which Activation.GetPCid appends to the machine id, so it must run
 * before any license check. It then fills the static lists with multi-reference annotation type
 * names and rebar tag family/type names, and loads four settings lines from SetupRENTERA.txt.
 * After that it records the internet status and shows Form2 modally. The remaining members are the
 * macro framework's startup and shutdown plumbing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.IO;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Macros;
using DLL;

namespace myModule
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public sealed class ThisApplication : Autodesk.Revit.UI.Macros.ApplicationEntryPoint, IExternalCommand
    {
        /// <summary>
        /// Static, so the values from the last dll run can be read without an instance of this
        /// class. Each dll run overwrites them.
        /// </summary>
        public static string Internet, Days, Server, txt1, txt2, txt3, txt4;
        /// <summary>
        /// These lists are never cleared, so every dll call in the same session appends its names
        /// again after the earlier ones.
        /// </summary>
        public static List<string> ITEMSmulti = new List<string>();
        public static List<string> ITEMSsingle = new List<string>();
        public static List<string> ITEMSParameterAssign = new List<string>();
        /// <summary>
        /// Default machine-id suffix until dll replaces it with the Revit user name.
        /// </summary>
        public static string LogName = "xx";
        public static string SetupPath;
        /// <summary>
        /// Always reports success to Revit, whatever happened in the forms.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            dll(commandData.Application.ActiveUIDocument);
            return Result.Succeeded;

        }
        private void Module_Startup(object sender, EventArgs e)
        {
        }

        private void Module_Shutdown(object sender, EventArgs e)
        {
        }
        #region Revit Macros generated code
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(Module_Startup);
            this.Shutdown += new System.EventHandler(Module_Shutdown);
        }

        public event System.EventHandler Startup;
        public event System.EventHandler Shutdown;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void OnStartup()
        {
        }

        /// <summary>
        /// Order matters here: OnStartup first, then InternalStartup attaches the handlers, and
        /// only after that is Startup raised, so Module_Startup receives it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            base.FinishInitialization();
            this.OnStartup();
            this.InternalStartup();
            if (this.Startup != null)
            {
                this.Startup(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shutdown is raised before the base class finishes its own shutdown.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            if (this.Shutdown != null)
            {
                this.Shutdown(this, System.EventArgs.Empty);
            }
            base.OnShutdown();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override string PrimaryCookie
        {
            get
            {
                return "ThisApplication";
            }
        }
        #endregion
        public void dll(UIDocument uidoc)
        {


            Document doc = uidoc.Document;
            View activeView = doc.ActiveView;
            XYZ viewDirection = activeView.ViewDirection;
            Autodesk.Revit.ApplicationServices.Application acadApp = doc.Application;
            String login = acadApp.LoginUserId;
            String username = acadApp.Username;
            LogName = username;


            ElementCategoryFilter multiReferenceFilter = new ElementCategoryFilter(BuiltInCategory.OST_MultiReferenceAnnotations);
            List<Element> multiReferenceTypes = new FilteredElementCollector(doc).WherePasses(multiReferenceFilter).WhereElementIsElementType().ToElements() as List<Element>;

            ElementCategoryFilter rebarTagFilter = new ElementCategoryFilter(BuiltInCategory.OST_RebarTags);
            List<Element> rebarTagTypes = new FilteredElementCollector(doc).WherePasses(rebarTagFilter).WhereElementIsElementType().ToElements() as List<Element>;

            String txtpath = "none";
            // The settings file lives in AppData when the assembly is under Program Files, and
            // otherwise in the Resources folder beside the assembly. The Contains test is
            // case-sensitive.
            String appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\SetupRENTERA.txt";
            string codeBasePath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            String resourcesPath = Path.GetDirectoryName(codeBasePath) + @"\Resources\SetupRENTERA.txt";

            String programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (resourcesPath.Contains(programFilesPath))
            {
                txtpath = appDataPath;
            }
            else
            {
                txtpath = resourcesPath;
            }
            SetupPath = txtpath;
            List<string> settings = new List<string>();
            // Any failure, from a missing file to one with fewer than four lines, lands in the
            // catch. There the three default lines are appended (append mode), and the fields get
            // in-memory defaults, including a fourth value that is not written to the file.
            try
            {
                settings = File.ReadAllLines(txtpath).ToList();
                txt1 = settings[0];
                txt2 = settings[1];
                txt3 = settings[2];
                txt4 = settings[3];
            }

            catch
            {
                TextWriter tw = new StreamWriter(txtpath, true);
                tw.WriteLine("Multi-Rebar Annotations - Default");
                tw.WriteLine("Multi-Rebar Annotations - Default");
                tw.WriteLine("Single Rebar Annotations - Default");
                tw.Close();

                txt1 = "Multi-Rebar Annotations - Default";
                txt2 = "Multi-Rebar Annotations - Default";
                txt3 = "Single Rebar Annotations - Default";
                txt4 = "Please Select parameter !!!";

            }
            foreach (Element el in multiReferenceTypes)
            {
                ITEMSmulti.Add(el.Name.ToString());
            }
            foreach (Element elS in rebarTagTypes)
            {
                // A tag type without a "Family Name" or "Type Name" parameter throws here and is
                // listed as "0", so the list keeps one entry per tag type.
                try
                {
                    string family = elS.LookupParameter("Family Name").AsString().ToString();
                    string type = elS.LookupParameter("Type Name").AsString().ToString();
                    ITEMSsingle.Add(family + " : " + type);
                }
                catch
                {
                    ITEMSsingle.Add("0");
                }
            }
            ITEMSParameterAssign.Add("SOFiSTiK_Assignment");
            ITEMSParameterAssign.Add("Partition");



            // Only sets the label shown elsewhere; InternetCon already catches its own errors, so
            // this catch is a second guard.
            try
            {
                if (Activation.InternetCon() == true)
                {
                    Internet = "Connected";
                }
                else
                {
                    Internet = "Disconnected";
                }

            }
            catch
            {
                Internet = "Disconnected";
            }



            // Form2 reports its result through static members, which are read only when Cancel is
            // false.
            Form2 form2 = new Form2();
            form2.ShowDialog();
            if (Form2.Cancel)
            {

            }
            else
            {
                String SheetForm2 = Form2.SheetForm2;
                String ViewForm2 = Form2.ViewForm2;
            }
        }
    }
}
