/*
 * Revit command that places views onto a sheet the user picks. Execute stores the Revit user name
 * in LogName, which the licence code folds into the machine id. It then runs the licence test,
 * stops on failure or on a cancelled licence dialog, and calls dll. dll derives the short code VVN
 * from the active sheet's number and name, shows Form2 to choose a target sheet number and a
 * view-name fragment, and creates a viewport on that sheet for each matching view not yet placed.
 * SHN and VVN are public statics set before Form2 opens.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
#endregion

// ReSharper disable CheckNamespace
namespace myModule
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Manual mode lets dll open its own Transaction for each viewport.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public sealed class ThisApplication : Autodesk.Revit.UI.Macros.ApplicationEntryPoint, Autodesk.Revit.UI.IExternalCommand
    {
        public static string LogName = "xx";
        public static string SHN;
        public static string VVN;
        /// <summary>
        /// LogName must be set before TestLicense runs, because the machine id includes it. The
        /// static Form1.Cancel flag is checked after the licence test and ends the command as
        /// Cancelled.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref String message, Autodesk.Revit.DB.ElementSet elements)
        {
            LogName = commandData.Application.ActiveUIDocument.Document.Application.Username;
            if (DLL.Verify.TestLicense() == false) { return Autodesk.Revit.UI.Result.Failed; }

            if (DLL.Form1.Cancel) { return Autodesk.Revit.UI.Result.Cancelled; }
            dll(commandData.Application.ActiveUIDocument);

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        #region Revit Macros generated code
        private void Module_Startup(object sender, EventArgs e)
        {

        }

        private void Module_Shutdown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called from FinishInitialization, so both empty handlers are attached before the Startup
        /// event is raised.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(Module_Startup);
            this.Shutdown += new System.EventHandler(Module_Shutdown);
        }
        #endregion

        public void dll(Autodesk.Revit.UI.UIDocument uidoc)

        {
            Document doc = uidoc.Document;
            Autodesk.Revit.DB.View v = doc.ActiveView;
            XYZ vd = v.ViewDirection;
            Autodesk.Revit.ApplicationServices.Application app = doc.Application;
            String logname = app.LoginUserId;
            LogName = app.Username;


            ElementCategoryFilter viewportFilter = new ElementCategoryFilter(BuiltInCategory.OST_Viewports);
            var viewports = new FilteredElementCollector(doc, doc.ActiveView.Id).
                WherePasses(viewportFilter).ToElements() as List<Element>;
            ElementCategoryFilter viewFilter = new ElementCategoryFilter(BuiltInCategory.OST_Views);
            // views spans the whole document, and sheets collects every sheet for the number
            // lookup below.
            var views = new FilteredElementCollector(doc).
            WherePasses(viewFilter).ToElements() as List<Element>;
            ElementCategoryFilter sheetFilter = new ElementCategoryFilter(BuiltInCategory.OST_Sheets);
            var sheets = new FilteredElementCollector(doc).
            WherePasses(sheetFilter).ToElements() as List<Element>;



            // The active view must expose a Sheet Number parameter, as a sheet does; otherwise
            // LookupParameter returns null and this line throws outside any try.
            SHN = v.LookupParameter("Sheet Number").AsString();

            System.String dwgsheetnumber = v.LookupParameter("Sheet Number").AsString();
            // Keeps the text after ".0" if present, otherwise after the first "." — "A.05" gives
            // "5" and "A.12" gives "12". A number with no dot is kept whole.
            if (dwgsheetnumber.Contains(".0"))
            {
                dwgsheetnumber = v.LookupParameter("Sheet Number").AsString().Split(new string[] { ".0" }, StringSplitOptions.None)[1];
            }
            else if (dwgsheetnumber.Contains("."))
            {
                dwgsheetnumber = v.LookupParameter("Sheet Number").AsString().Split(new char[] { '.' })[1];
            }


            try
            {
                // "tvaru" in the sheet name gives prefix VT and "výstuže" gives VV, so number
                // "A.05" under the first becomes "VT5". A missing Sheet Name parameter throws, and
                // the catch leaves VVN empty.
                if (v.LookupParameter("Sheet Name").AsString().Contains("tvaru"))
                {
                    VVN = "VT" + dwgsheetnumber;
                }
                else if (v.LookupParameter("Sheet Name").AsString().Contains("výstuže"))
                {
                    VVN = "VV" + dwgsheetnumber;
                }
                else
                {
                    VVN = "";
                }
            }
            catch
            {
                VVN = "";
            }

            // Form2 is modal; its static Cancel, SheetForm2 and ViewForm2 carry the user's choices
            // back once ShowDialog returns.
            DLL.Form2 f2 = new DLL.Form2();
            f2.ShowDialog();
            if (DLL.Form2.Cancel) { return; }
            String sheetNumber = DLL.Form2.SheetForm2;
            String viewName = DLL.Form2.ViewForm2;
            ElementId sheetId = null;
            // When several sheets share the number, the last one wins. When none match, sheetId
            // stays null and the first Viewport.Create below throws into the empty catch.
            foreach (Element sheet in sheets)
            {
                if (sheet.LookupParameter("Sheet Number").AsString() == sheetNumber)
                {
                    sheetId = sheet.Id;
                }
            }

            try
            {
                // Views qualify when their name contains the chosen fragment and their Sheet
                // Number reads "---", which Revit shows for views not yet placed. Each placed view
                // sits one unit further left: x runs 4, 3, 2, … at y = −2 in sheet coordinates.
                int i = 5;
                foreach (Element view in views)
                {

                    if (view.Name.ToString().Contains(viewName) && view.LookupParameter("Sheet Number").AsString() == "---")
                    {
                        i--;
                        XYZ p = new XYZ(i, -2, 0);
                        // Each viewport gets its own transaction, so views placed before an error
                        // stay committed; the empty catch ends the loop at the first failure.
                        using (Transaction transNew = new Transaction(doc))
                        {
                            transNew.Start("Show Middle");
                            Viewport.Create(doc, sheetId, view.Id,
                                p);
                            transNew.Commit();
                        }
                    }
                }
            }
            catch { }

    }

        #region Revit Macro generated code
        public event System.EventHandler Startup;
        public event System.EventHandler Shutdown;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void OnStartup()
        {
        }

        /// <summary>
        /// Runs base initialization, then OnStartup, then the handler wiring in InternalStartup,
        /// and only then raises Startup, so Module_Startup is attached before the event fires.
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
                this.Startup(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises Shutdown before base.OnShutdown, so handlers run while the entry point is still
        /// initialized.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            if (this.Shutdown != null)
            {
                this.Shutdown(this, EventArgs.Empty);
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
    }
}
