/*
 * Acts as the Revit entry point that gates a rebar display change behind the license check.
 * Execute first copies the Revit user name into the static LogName, which Activation appends to
 * the machine key, then runs Verify.TestLicense and honours Form1's Cancel flag before calling dll
 * on the active document. dll collects the rebar visible in the active view and, inside one
 * transaction, switches each set with more than two bars to the Middle presentation. The
 * macro-generated region wires the Startup and Shutdown handlers through FinishInitialization and
 * OnShutdown.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB.Structure;



#region Namespaces
#endregion

namespace myModule
{
   [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public sealed class ThisApplication : Autodesk.Revit.UI.Macros.ApplicationEntryPoint , IExternalCommand
    {
        /// <summary>
        /// Holds the static user name shared with Activation, which appends it to the machine key.
        /// It keeps "xx" until Execute or dll assigns the real name.
        /// </summary>
        public static string LogName = "xx";

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        //odkial sa vlastne startuje program
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        { 
            // Must be set before TestLicense runs, so that license lookups compute the key for the
            // real user rather than the default.
            LogName = commandData.Application.ActiveUIDocument.Document.Application.Username;
            if(DLL.Verify.TestLicense() == false)  { return Result.Failed; }
            // A Cancel flag set on Form1 ends the command as Cancelled even after the license test
            // has passed.
            if(DLL.Form1.Cancel == true) { return Result.Cancelled; }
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

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void OnStartup()
        {
        }

        /// <summary>
        /// Calls the base first, then OnStartup, then InternalStartup, and only then raises
        /// Startup. The handlers must be wired by InternalStartup before the null check, or Startup
        /// would have no subscribers.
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
        /// Raises Shutdown before the base shutdown runs, so handlers still see the initialized
        /// entry point.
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

        /// <summary>
        /// Collects the Rebar-category elements owned by the active view and changes their
        /// presentation inside one manual transaction, which the class attribute requires.
        /// </summary>
        public void dll(UIDocument uidoc)
        {
            Document doc = uidoc.Document;
            View currentview = doc.ActiveView;
            XYZ viewDirection = currentview.ViewDirection;
            Autodesk.Revit.ApplicationServices.Application application = doc.Application;
            string userName = (application.LoginUserId);
            string logName = application.Username;
            LogName = logName;
           
            ElementCategoryFilter filterRebarStructural = new ElementCategoryFilter(BuiltInCategory.OST_Rebar);
            List<Element> reb = new FilteredElementCollector(doc, doc.ActiveView.Id).WherePasses(filterRebarStructural).ToElements() as List<Element>;

           
            using (Transaction transaction = new Transaction(doc))
            {
                transaction.Start("Show Middle");

                // Each element is first treated as Rebar. For a RebarInSystem the cast gives null,
                // and the resulting exception routes it to the inner catch. Failures there are
                // swallowed, so one bad element does not stop the transaction. Example: a Quantity
                // of 3 switches to Middle, while a Quantity of 2 is left unchanged.
                foreach (Element i in reb)
                {
                    try
                    {
                        try
                        {
                            Rebar rebar = i as Rebar;

                            if (2 < rebar.LookupParameter("Quantity").AsInteger())
                            {
                                rebar.SetPresentationMode(currentview, RebarPresentationMode.Middle);
                            }
                        }
                        catch
                        {
                            RebarInSystem rebarInSystem = i as RebarInSystem;

                            if (2 < rebarInSystem.LookupParameter("Quantity").AsInteger())
                            {
                                rebarInSystem.SetPresentationMode(currentview, RebarPresentationMode.Middle);
                            }


                        }
                    }
                    catch
                    {
                    }

                    
                }


                // The commit applies every presentation change together. An exception outside the
                // per-element handlers leaves the transaction uncommitted when the using block
                // disposes it.
                transaction.Commit();
            }
           

          
        }


    }

}
