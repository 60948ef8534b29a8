/*
 * Finds the rebar in Revit's active view that has no rebar tag and hides everything that should
 * not be checked, so the untagged bars stand out. Execute runs a license test and a cancel flag
 * check before handing the active document to dll. dll reads the filter parameter name from a
 * settings text file and sorts the view's rebars into usable and non-usable ids. It then gathers
 * the ids referenced by the view's rebar tags and subtracts them from the usable set. If nothing
 * is left it shows a message; otherwise it temporarily hides the tagged and non-usable elements.
 * LogName and FilterParameterPublic are static fields that dll overwrites on every run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Collections;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI.Macros;

namespace myModule
{
    [Transaction(TransactionMode.Manual)]
    public sealed class ThisApplication : ApplicationEntryPoint, IExternalCommand
    {
        /// <summary>
        /// Holds "xx" only until Execute or dll replaces it with the current Revit user name.
        /// </summary>
        public static string LogName = "xx";
        /// <summary>
        /// Name of the rebar parameter whose string value is compared with the view's sheet number;
        /// dll replaces this default with the fourth line of the settings file.
        /// </summary>
        public static string FilterParameterPublic = "SOFiSTiK_Assignment";

        /// <summary>
        /// Returns Failed when Verify.TestLicense is false and Cancelled when Form1.Cancel is true;
        /// only when both checks pass does dll run and the command report Succeeded.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            LogName = commandData.Application.ActiveUIDocument.Document.Application.Username;
            if (!DLL .Verify.TestLicense())
            {
                return Result.Failed;
            }

            if (DLL.Form1.Cancel == true) { return Result.Cancelled; }
            dll(commandData.Application.ActiveUIDocument);
            return Result.Succeeded;
        }

        #region Revit Macros generated code
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private void OnStartup()
        {
        }

        /// <summary>
        /// Raised on start-up.
        /// </summary>
        public event System.EventHandler Startup;

        /// <summary>
        /// Raises the shut-down event.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            // Subscribers hear about shutdown before the base class finishes shutting down.
            if (Shutdown != null) Shutdown(this, EventArgs.Empty);
            base.OnShutdown();
        }

        /// <summary>
        /// Raised on shut-down.
        /// </summary>
        public event System.EventHandler Shutdown;

        /// <summary>
        /// Perform generated initialization.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            // The order matters: InternalStartup subscribes Module_Startup before the Startup
            // event is raised, so that handler runs during initialization.
            base.FinishInitialization();
            OnStartup();
            InternalStartup();
            if (this.Startup != null) Startup(this, EventArgs.Empty);
        }

        /// <summary>
        /// Internal access to prime application cookie.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        protected override string PrimaryCookie
        {
            get { return "ThisApplication"; }
        }

        /// <summary>
        /// Start-up logic.
        /// </summary>
        private void Module_Startup(object sender, EventArgs e) 
        {
        }

        /// <summary>
        /// Shut-down logic.
        /// </summary>
        private void Module_Shutdown(object sender, EventArgs e) 
        {
        }

        /// <summary>
        /// Hook up logic.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(Module_Startup);
            this.Shutdown += new System.EventHandler(Module_Shutdown);
        }
        #endregion

        /// <summary>
        /// Works in one pass over the active view and changes only temporary visibility, in its own
        /// transaction; it returns early with a message box when the settings are unusable.
        /// </summary>
        public void dll(UIDocument uidoc)
        {
            Document doc1 = uidoc.Document;
            View view1 = doc1.ActiveView;
            Autodesk.Revit.ApplicationServices.Application app = doc1.Application;
            string userNameStr = app.Username;
            LogName = userNameStr;

            ElementCategoryFilter FilterRebar = new ElementCategoryFilter(BuiltInCategory.OST_Rebar);
            // Both collectors are scoped to the active view, so only rebars and tags in that view
            // are compared.
            List<Element> rebars = new FilteredElementCollector(doc1, doc1.ActiveView.Id).WherePasses(FilterRebar).ToElements() as List<Element>;

            ElementCategoryFilter FilterRebarTag = new ElementCategoryFilter(BuiltInCategory.OST_RebarTags);
            List<Element> rebarTags = new FilteredElementCollector(doc1, doc1.ActiveView.Id).WherePasses(FilterRebarTag).ToElements() as List<Element>;

            List<Element> usableRebars = new List<Element>();
            List<ElementId> usableRebarIds = new List<ElementId>();
            List<ElementId> NonUsableRebarIds = new List<ElementId>();
            String settingsPath = "none";
            string pathAll = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + "SetupRENTERA.txt";

            String path = (new Uri(Assembly.GetExecutingAssembly().CodeBase)).LocalPath;
            string pathFolderInstalled = System.IO.Path.GetDirectoryName(path) + @"\Resources\" + "SetupRENTERA.txt";
            string pathFolderFirst = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            // When the assembly is installed under Program Files, the settings come from the copy
            // in the user's roaming AppData; otherwise they come from the Resources folder beside
            // the assembly.
            if (pathFolderInstalled.Contains(pathFolderFirst))
            {
                settingsPath = pathAll;
            }
            else
            {
                settingsPath = pathFolderInstalled;
            }

            List<string> settings = new List<string>();

            try
            {
                // A missing file or one with fewer than four lines throws here, and the catch
                // below shows the same message as the placeholder case.
                settings = File.ReadAllLines(settingsPath).ToList();          

                FilterParameterPublic = settings[3];
                // This placeholder text means the parameter was never chosen, so no filtering can
                // be done.
                if (FilterParameterPublic == @"Please Select parameter !!!")
                {
                    System.Windows.Forms.MessageBox.Show("First you need to set the FILTER RULE PARAMETER in SETTINGS!!! (Partition or SOFiSTiK_Assignment or enter some reinforcement parameter)");
                    return;
                }
                   
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("First you need to set the FILTER RULE PARAMETER in SETTINGS!!! (Partition or SOFiSTiK_Assignment or enter some reinforcement parameter)");
                return;
            }



            string SheetNumber = view1.LookupParameter("Sheet Number").AsString();

            // A sheet number of "---" skips the parameter match, and rebars are sorted on halftone
            // alone.
            if (SheetNumber == "---")
            {
                foreach (Element rebo in rebars)
                {
                    // Rebars drawn halftone in this view are treated as not to be checked and end
                    // up hidden with the tagged ones.
                    if (doc1.ActiveView.GetElementOverrides(rebo.Id).Halftone == false) 
                    {
                        usableRebars.Add(rebo);
                        usableRebarIds.Add(rebo.Id); 
                    }
                    else
                    {
                        NonUsableRebarIds.Add(rebo.Id);
                    }
                }
                    
            }
            else
            {
                foreach (Element rebo in rebars)
                    {
                    if (doc1.ActiveView.GetElementOverrides(rebo.Id).Halftone == false)
                    {
                        try
                        {
                            // A rebar counts only when its parameter text equals the sheet number:
                            // on sheet "S-101", a bar whose value is "S-101" is usable and one
                            // with "S-102" is not.
                            if (rebo.LookupParameter(FilterParameterPublic).AsString() == SheetNumber)
                            {
                                usableRebars.Add(rebo);
                                usableRebarIds.Add(rebo.Id);

                            }
                            else
                            {
                                NonUsableRebarIds.Add(rebo.Id);
                            }
                        }
                        catch
                        {
                            // If the rebar lacks the parameter, LookupParameter gives null and
                            // AsString throws, so bars without the parameter are kept as usable
                            // rather than dropped.
                            usableRebars.Add(rebo);
                            usableRebarIds.Add(rebo.Id);
                        }
                    }
                    else
                    {
                        NonUsableRebarIds.Add(rebo.Id);
                    }

                }
                           
            }
               
            List<ElementId> taggedIds = new List<ElementId>();

            foreach (Element tag in rebarTags)
            {
                IndependentTag Itag = tag as IndependentTag;

                // VersionNumber is parsed as an integer, e.g. "2023" gives 2023; versions above
                // 2022 read the tag's targets through the collection API, and older ones through
                // the single-id property.
                if (Convert.ToInt32(doc1.Application.VersionNumber) > 2022)
                {
                    ElementId taggedId = GetTaggedLocalElementId(Itag);

                    Element tagged = doc1.GetElement(taggedId);
                    
                    // A tag whose target cannot be resolved, such as one with InvalidElementId,
                    // adds nothing.
                    if (tagged == null) { continue; }
                    // When the tag is hosted on a dimension, every element the dimension
                    // references counts as tagged, not the dimension itself.
                    if(tagged.GetType().ToString() == "Autodesk.Revit.DB.Dimension")
                    {
                        Autodesk.Revit.DB.Dimension dimension = (Autodesk.Revit.DB.Dimension)tagged;                       
                        foreach(Reference current in dimension.References)
                        {
                            taggedIds.Add(current.ElementId);
                        }
                    }
                    else
                    {
                        taggedIds.Add(taggedId);
                    }
                    
                }
                else
                {

                    ElementId taggedId = GetTaggedLocalElementId_2022(Itag);

                    Element tagged = doc1.GetElement(taggedId);

                    if (tagged == null) { continue; }
                    if (tagged.GetType().ToString() == "Autodesk.Revit.DB.Dimension")
                    {
                        Autodesk.Revit.DB.Dimension dimension = (Autodesk.Revit.DB.Dimension)tagged;
                        foreach (Reference current in dimension.References)
                        {
                            taggedIds.Add(current.ElementId);
                        }
                    }
                    else
                    {
                        taggedIds.Add(taggedId);
                    }
                }

            }

            // Removes repeats when several tags point at the same bar.
            List<ElementId> distinctTaggedIds = taggedIds.Distinct().ToList();

            // Only usable rebars can be reported, e.g. usable {1, 2, 3} minus tagged {2, 2, 5}
            // leaves {1, 3}.
            List<ElementId> untaggedIds = usableRebarIds.Except(distinctTaggedIds).ToList();

            List<Element> untaggedRebars = new List<Element>(); 
            foreach (ElementId idElement in untaggedIds)
            {
                untaggedRebars.Add(doc1.GetElement(idElement));
            }
               // With nothing untagged the transaction only wraps the dialog, and no element is
               // changed.
               if (untaggedRebars.Count() == 0)
            {
                using (Transaction t = new Transaction(doc1))
                {
                    t.Start("task dialog1");

                    // The exact runtime type name is compared, so only plan and section views
                    // report success; other view types get the prompt to switch views.
                    if (view1.GetType().ToString() == "Autodesk.Revit.DB.ViewPlan" || view1.GetType().ToString() == "Autodesk.Revit.DB.ViewSection")
                    {
                        TaskDialog.Show("Rebars Tag Checker:", "All rebars are tagged");
                    }
                    else
                    {
                        TaskDialog.Show("Rebars Tag Checker:", "Go to ViewPlan or ViewSection");
                    }


                    t.Commit();
                }

            }
            else
            {
                using (Transaction t = new Transaction(doc1))
                {
                    t.Start("temp hidde");
                    // Tagged ids, including non-rebar elements referenced by dimensions, and
                    // non-usable rebars are hidden temporarily, so the untagged usable rebars stay
                    // visible together with every element of other categories.
                    view1.HideElementsTemporary(distinctTaggedIds);
                    view1.HideElementsTemporary(NonUsableRebarIds);
                    t.Commit();
                }
            }

        }


         /// <summary>
         /// Takes only the first element a tag refers to, so a tag on several elements marks just
         /// one of them as tagged; a tag with no targets yields InvalidElementId.
         /// </summary>
         internal static ElementId GetTaggedLocalElementId(IndependentTag Itag)
        {
            ICollection<Element> taggedElements =Itag.GetTaggedLocalElements();
            Element firstTaggedElement = taggedElements.FirstOrDefault();
            return firstTaggedElement == null ? ElementId.InvalidElementId : firstTaggedElement.Id;
        }

        /// <summary>
        /// Used for versions up to 2022, where a tag exposes one local element id directly.
        /// </summary>
        internal static ElementId GetTaggedLocalElementId_2022(IndependentTag Itag)
        {
            return Itag.TaggedLocalElementId;
        }
    }
}
