/*
 * Toggles the view-specific display of rebar elements in Revit's active view, as an external
 * command that also carries the standard macro startup and shutdown hooks. Execute stores the user
 * name in the static LogName, stops if DLL.Verify.TestLicense returns false or DLL.Form1.Cancel is
 * set, and then calls dll. In a view that is not 3D, dll makes every rebar unobscured. In a 3D
 * view it counts the rebars that are obscured, and on Revit versions before 2023 also those not
 * drawn solid. It then flips the whole set: if any rebar is off, all are turned on; if none is,
 * all are turned off.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Macros;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace myModule
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command, so dll must start and commit
    /// its own before changing anything.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]

    public sealed class ThisApplication : ApplicationEntryPoint, IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // LogName is assigned before the license and cancel checks, so it holds the user name
            // even when the command returns Failed or Cancelled.
            LogName = commandData.Application.ActiveUIDocument.Document.Application.Username;
            // Both early returns happen before dll runs, so the model is left unchanged.
            if (!DLL.Verify.TestLicense()) { return Result.Failed; }

            if (DLL.Form1.Cancel) { return Result.Cancelled; }
        dll(commandData.Application.ActiveUIDocument);
            return Result.Succeeded;
        }

        //Other Stuff
        private void Module_Startup(object sender, EventArgs e)
        {

        }
        private void Module_Shutdown(object sender, EventArgs e)
        {
        }
        #region Revit Macros generated code
        /// <summary>
        /// Subscribes the two empty handlers, so raising Startup or Shutdown currently does nothing
        /// visible.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(Module_Startup);
            this.Shutdown += new System.EventHandler(Module_Shutdown);

        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void OnStartup()
        {
        }

        /// <summary>
        /// InternalStartup must run before Startup is raised; otherwise the event would fire with
        /// no handlers attached.
        /// </summary>
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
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
        /// Subscribers are notified before the base shutdown logic runs.
        /// </summary>
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            if (this.Shutdown != null)
            {
                this.Shutdown(this, EventArgs.Empty);
            }
            base.OnShutdown();
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override string PrimaryCookie
        {
            get
            {
                return "ThisApplication";
            }
        }
        #endregion

        //Actual Program
        static public string LogName = "xx";
        /// <summary>
        /// Both the toggle decision and the version check read the active view and the running
        /// Revit version on every call, so results depend on which view is open.
        /// </summary>
        public void dll( UIDocument uidoc)
        {
            Document doc = uidoc.Document;
            View av = doc.ActiveView;
            Autodesk.Revit.ApplicationServices.Application app = doc.Application;
            var revitUserName = app.Username;
            LogName = revitUserName;

 

            ElementCategoryFilter rebarFilter =
                new ElementCategoryFilter(BuiltInCategory.OST_Rebar);

            // The collector is limited to the active view's id, so only rebar-category elements in
            // that view are touched. The category can hold both Rebar and RebarInSystem elements,
            // which is why each step below handles both types.
            List<Element> rebars =
                new FilteredElementCollector(doc, doc.ActiveView.Id)
                .WherePasses(rebarFilter).ToElements() as List<Element>;

            // All changes go into one transaction named "Visibility", so a run is undone as a
            // single step.
            using (Transaction t = new Transaction(doc))
            {
              

                t.Start("Visibility");
                // These counters are filled only when the view is 3D; the counting loop reads
                // state and sets nothing in 3D.
                int obscuredRebarCount = 0;
                int obscuredRebarInSystemCount = 0;
                int notSolidRebarCount = 0;
                int notSolidRebarInSystemCount = 0;
                foreach (Element ele in rebars)
                {
                    // Outside 3D, each rebar is made unobscured and nothing more happens, because
                    // every later branch requires a 3D view.
                    if (doc.ActiveView.ViewType!= ViewType.ThreeD)
                    {
                        
                        // An element that is not a Rebar makes re null, so the call throws and the
                        // catch repeats the call as RebarInSystem. Every try/catch pair below
                        // follows the same pattern.
                        try
                        {
                            Rebar re = ele as Rebar;
                            re.SetUnobscuredInView(av, true);
                        }
                        catch
                        {
                            RebarInSystem rit = ele as RebarInSystem;
                            rit.SetUnobscuredInView(av, true);
                        }
                    }
                    
                    if (doc.ActiveView.ViewType == ViewType.ThreeD)
                    {
                        try
                        {
                            Rebar re = ele as Rebar;
                            if (!re.IsUnobscuredInView(av as View3D))
                            {
                                obscuredRebarCount = obscuredRebarCount + 1;
                            }
                        }
                        catch
                        {
                            RebarInSystem rit = ele as RebarInSystem;
                            if (!rit.IsUnobscuredInView(av as View3D))
                            {
                                obscuredRebarInSystemCount = obscuredRebarInSystemCount + 1;
                            }
                        }
                    }

                    // VersionNumber is parsed as an integer, for example "2022" becomes 2022,
                    // which is below 2023. From 2023 on, the solid counters stay 0.
                    if (Convert.ToInt32(doc.Application.VersionNumber) < 2023)
                    {
                        if (doc.ActiveView.ViewType == ViewType.ThreeD)
                        {
                            try
                            {
                                Rebar re = ele as Rebar;
                                if (!re.IsSolidInView(av as View3D))
                                {
                                    notSolidRebarCount = notSolidRebarCount + 1;
                                }
                            }
                            catch
                            {
                                RebarInSystem rit = ele as RebarInSystem;
                                if (!rit.IsSolidInView(av as View3D))
                                {
                                    notSolidRebarInSystemCount = notSolidRebarInSystemCount + 1;
                                }
                            }
                        }
                    }
                  
                }

                // Only the totals matter below, so the Rebar and RebarInSystem counts are merged.
                int notSolidCount = notSolidRebarInSystemCount + notSolidRebarCount;
                int obscuredCount = obscuredRebarCount+obscuredRebarInSystemCount;

                if (Convert.ToInt32(doc.Application.VersionNumber) < 2023)
                {
                    // REVIT Version 2022 or older
                    if (notSolidCount > 0 && doc.ActiveView.ViewType == ViewType.ThreeD)
                    {
                        // Any rebar that is not solid makes every rebar solid. Example: 4 rebars
                        // with 1 not solid gives notSolidCount 1, so all 4 are set solid.
                        foreach (Element ele in rebars)
                        {
                            try
                            {
                                Rebar re = ele as Rebar;
                                re.SetSolidInView(av as View3D, true);
                            }
                            catch
                            {
                                RebarInSystem rit = ele as RebarInSystem;
                                rit.SetSolidInView(av as View3D, true);
                            }
                        }
                    }
                    else if (notSolidCount == 0 && doc.ActiveView.ViewType == ViewType.ThreeD)
                    {
                        // When all rebars are already solid, all are switched back to non-solid,
                        // so repeated runs alternate between the two states.
                        foreach (Element ele in rebars)
                        {
                            try
                            {
                                Rebar re = ele as Rebar;
                                re.SetSolidInView(av as View3D, false);
                            }
                            catch
                            {
                                RebarInSystem rit = ele as RebarInSystem;
                                rit.SetSolidInView(av as View3D, false);
                            }
                        }
                    }

                    if (obscuredCount > 0 && doc.ActiveView.ViewType == ViewType.ThreeD)
                    {
                        // Example: 5 rebars with 2 obscured gives obscuredCount 2, so all 5 are
                        // set unobscured. On the next run the count is 0, so the branch below sets
                        // all 5 back to obscured.
                        foreach (Element ele in rebars)
                        {
                            try
                            {
                                Rebar re = ele as Rebar;
                                re.SetUnobscuredInView(av, true);
                            }
                            catch
                            {
                                RebarInSystem rit = ele as RebarInSystem;
                                rit.SetUnobscuredInView(av, true);
                            }
                        }
                    }
                    else if (obscuredCount == 0 && doc.ActiveView.ViewType == ViewType.ThreeD)
                    {
                        foreach (Element ele in rebars)
                        {
                            try
                            {
                                Rebar re = ele as Rebar;
                                re.SetUnobscuredInView(av, false);
                            }
                            catch
                            {
                                RebarInSystem rit = ele as RebarInSystem;
                                rit.SetUnobscuredInView(av, false);
                            }
                        }
                    }
                }
                else
                {
                    // REVIT Version 2023 or newer
                    if (obscuredCount > 0 && doc.ActiveView.ViewType == ViewType.ThreeD)
                    {
                        // From 2023 on, only the obscured toggle runs; the solid state is never
                        // read or set in this branch.
                        foreach (Element ele in rebars)
                        {
                            try
                            {
                                Rebar re = ele as Rebar;
                                re.SetUnobscuredInView(av, true);
                            }
                            catch
                            {
                                RebarInSystem rit = ele as RebarInSystem;
                                rit.SetUnobscuredInView(av, true);
                            }
                        }
                    }
                    else if (obscuredCount == 0 && doc.ActiveView.ViewType == ViewType.ThreeD)
                    {
                        foreach (Element ele in rebars)
                        {
                            try
                            {
                                Rebar re = ele as Rebar;
                                re.SetUnobscuredInView(av, false);
                            }
                            catch
                            {
                                RebarInSystem rit = ele as RebarInSystem;
                                rit.SetUnobscuredInView(av, false);
                            }
                        }
                    }
                }

                // Every visibility change is committed together here. An exception that escapes
                // the loops skips this line, and the transaction is disposed without being
                // committed.
                t.Commit();
            }
        }
    }
}
