/*
 * Builds and assigns per-sheet view templates for the active Revit view so that reinforcement and
 * section lines belonging to other sheets are hidden, while rebars of the chosen sheets are drawn
 * grey. Execute checks the licence and a cancel flag, then hands the active document to dll. dll
 * reads the filter parameter name from a settings file and decides from the active view's assigned
 * template and sheet number what to do. It then reuses a template whose name matches the generated
 * name, or duplicates the current template inside one transaction. The filter helpers then attach
 * parameter filters to that new template, reusing a filter element with the same name when one
 * exists. Static fields carry the user name, the parameter name and the list of other sheet
 * numbers between steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace myModule
{
    /// <summary>
    /// Manual transaction mode is required because the helpers open their own Transaction objects;
    /// the class serves both as a macro entry point and as an external command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public sealed class ThisApplication : Autodesk.Revit.UI.Macros.ApplicationEntryPoint, Autodesk.Revit.UI.IExternalCommand
    {
        /// <summary>
        /// Overwritten with the Revit user name both in Execute and in dll before any other work
        /// runs.
        /// </summary>
        public static string LogName = "xx";
        /// <summary>
        /// Collects the other sheet numbers found on rebars in dll's multi-sheet branch; entries
        /// are appended there and nothing in this file removes them.
        /// </summary>
        public static List<string> CheckBoxItem = new List<string>();
        /// <summary>
        /// Default filter parameter name, replaced in dll by the fourth line of the settings file
        /// before any filter is built.
        /// </summary>
        public static string FilterParameterPublic = "SOFiSTiK_Assignment";
        /// <summary>
        /// Checks the licence first and the form's Cancel flag second, so an unlicensed run fails
        /// even when the user cancelled; only when both checks pass does dll run, and Succeeded is
        /// returned whatever dll decided internally.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            ThisApplication.LogName = commandData.Application.ActiveUIDocument.Document.Application.Username;
            if (!DLL.Verify.TestLicense())
            {
                return Result.Failed;
            }

            if (DLL.Form1.Cancel == true)
            {
                return Result.Cancelled;
            }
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
        /// <summary>
        /// Subscribes the empty startup and shutdown handlers; FinishInitialization calls this
        /// before raising Startup, so the handler is attached in time.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(Module_Startup);
            this.Shutdown += new System.EventHandler(Module_Shutdown);
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        private void OnStartup()
        {
        }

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
        /// Shows the given text in a Windows Forms message box; a null text throws on ToString.
        /// </summary>
        public void M(string text)
        {
            System.Windows.Forms.MessageBox.Show(text.ToString());
        }

        /// <summary>
        /// Returns true only when the view has a template assigned: an invalid ViewTemplateId gives
        /// a null element, reading its Name throws, and the catch turns that into false.
        /// </summary>
        public bool IsTemplate(View view) // view je aktualny active view
        {
            try
            {
                Element element = view.Document.GetElement(view.ViewTemplateId);
                string NazovTemplate = element.Name.ToString();
                return true;
            }
            catch { return false; }
        }// overenie ci ide o template


        /// <summary>
        /// Compares the localized display value of the Category parameter with "Sheets"; a missing
        /// parameter or a null value throws and yields false, so only sheet views with that exact
        /// text return true.
        /// </summary>
        public bool IsSheet(View view)
        {
            try
            {
                String cathegory = view.LookupParameter("Category").AsValueString().ToString();
                if (cathegory == "Sheets")
                {
                    return true;
                }
                else { return false; }
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Returns false when the view has an "Associated Level" parameter and true when
        /// LookupParameter returns null and AsString throws; NazovTemplate relies on this to pick
        /// the "Rez " prefix for views without a level.
        /// </summary>
        public bool IsSectionOrPlan(View view)
        {
            try
            {
                String associatedlevel = view.LookupParameter("Associated Level").AsString();
                return false;

            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Template name for a single sheet: for sheet number "A1" a view without Associated Level
        /// gives "Rez A1", a view with it gives "Pôdorys A1".
        /// </summary>
        public string NazovTemplate(View view)
        {
            string sheet = view.LookupParameter("Sheet Number").AsString();
            if (IsSectionOrPlan(view))
            {
                string nazov = "Rez " + sheet;
                return nazov;
            }
            else
            {
                string nazov = "Pôdorys " + sheet;
                return nazov;
            }
        }

        /// <summary>
        /// Template name for a sheet plus other sheets: sheet "A1" with DalsieSheets ["A2","A3"] on
        /// a levelled view gives "Pôdorys A1(A2,A3)"; an empty list gives "Pôdorys A1()".
        /// </summary>
        public string NazovTemplateMulti(View view, List<string> DalsieSheets)
        {
            string sheet = view.LookupParameter("Sheet Number").AsString();

            string add = "xx";
            if (IsSectionOrPlan(view))
            {
                add = "Rez " + sheet + "(";
            }
            else
            {
                add = "Pôdorys " + sheet + "(";
            }

            foreach (var str in DalsieSheets)
            {

                // The first entry goes in without a comma; any later entry equal to the first one
                // is also appended without a comma, which cannot happen with the distinct list
                // from RebarAssignment.
                if (str == DalsieSheets[0])
                {
                    add += str;
                }
                else
                {
                    add = add + "," + str;
                }
            }

            return add + ")";
        }

        /// <summary>
        /// Treats any view that has a "Projection Mode" parameter as 3D; a missing parameter makes
        /// AsValueString throw and the method returns false.
        /// </summary>
        public bool Is3D(View view)
        {
            try
            {
                String projectionMode = view.LookupParameter("Projection Mode").AsValueString();
                return true;
            }
            catch
            {
                return false;
            }

        }


        #region Funkcie
        /// <summary>
        /// Assigns every template whose name equals NazovTemplate of the active view, each in its
        /// own transaction, so it must be called while no other transaction is open; when several
        /// templates match, the last one assigned stays, and the return tells whether any matched.
        /// </summary>
        private bool SetExistingTemplate(List<Element> Templates, Document doc)
        {
            Autodesk.Revit.DB.View ActiveView = doc.ActiveView;
            int cnt = 0;
            foreach (var templ in Templates)
            {
                if (templ.Name.ToString() == NazovTemplate(ActiveView))
                {
                    cnt++;
                    using (Transaction t = new Transaction(doc))
                    {
                        t.Start("Set Template");
                        ActiveView.ViewTemplateId = templ.Id;
                        t.Commit();
                    }
                }
            }

            if (cnt > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as SetExistingTemplate but matches against the multi-sheet name built from
        /// DalsieSheets; dll calls it before duplicating so a template with that name is reused
        /// instead of copied again.
        /// </summary>
        private bool SetExistingTemplateMulti(List<Element> Templates, Document doc, List<string> DalsieSheets)
        {
            Autodesk.Revit.DB.View ActiveView = doc.ActiveView;
            int cnt = 0;
            foreach (var templ in Templates)
            {
                if (templ.Name.ToString() == NazovTemplateMulti(ActiveView, DalsieSheets))
                {
                    cnt++;
                    using (Transaction t = new Transaction(doc))
                    {
                        t.Start("Set Template");
                        ActiveView.ViewTemplateId = templ.Id;
                        t.Commit();
                    }
                }
            }

            if (cnt > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hides all reinforcement whose Parameter value is not equal to the active view's sheet
        /// number, using a filter named "&lt;sheet&gt; Hide Rebars (does not equal)
        /// &lt;Parameter&gt;"; it changes the document, so dll calls it inside its open
        /// transaction.
        /// </summary>
        public void HideRebarFilter(Document doc, Autodesk.Revit.DB.View AktualyTemplate, string Parameter)
        {
            Autodesk.Revit.DB.View ActiveView = doc.ActiveView;
            string sheetnum = ActiveView.LookupParameter("Sheet Number").AsString();
            string filter = sheetnum;
            string NameFiltra = sheetnum + " Hide Rebars (does not equal) " + Parameter;


            List<ElementId> categories = new List<ElementId>();
            // Five reinforcement categories are listed so fabric, area reinforcement, rebars and
            // couplers of other sheets are all hidden by the one filter.
            categories.Add(new ElementId(BuiltInCategory.OST_FabricReinforcement));
            categories.Add(new ElementId(BuiltInCategory.OST_AreaRein));
            categories.Add(new ElementId(BuiltInCategory.OST_FabricAreas));
            categories.Add(new ElementId(BuiltInCategory.OST_Rebar));
            categories.Add(new ElementId(BuiltInCategory.OST_Coupler));


            List<FilterRule> frulescon = new List<FilterRule>();

            List<FilterRule> frules = new List<FilterRule>(); // prvý Filter
                                                              // filtre, ktore vyradia armovanie z pozadia + hodnota z oboch pre prvy aj druhy filter

            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                collector.OfCategory(BuiltInCategory.OST_Rebar).WhereElementIsNotElementType().ToElements();
                // The parameter id is taken from the first rebar found; with no rebars First
                // throws, the empty catch swallows it and no filter is added to the template.
                Element rebar = collector.First();
                ElementId sheetNumberParameter = rebar.LookupParameter(Parameter).Id;

                // Picks the rule overload that the running Revit version accepts; both produce a
                // not-equals rule against the sheet number.
                if (Version2023(doc))
                {
                    frules.Add(Frule2023(sheetNumberParameter, filter));
                }
                else
                {
                    frules.Add(Frule2022(sheetNumberParameter, filter));
                }


                ElementParameterFilter paramFilter = new ElementParameterFilter(frules);

                List<ElementFilter> filterlist = new List<ElementFilter>();

                filterlist.Add(paramFilter);


                LogicalOrFilter orFilter = new LogicalOrFilter(filterlist);
                LogicalAndFilter andFilter = new LogicalAndFilter(filterlist);


                FilteredElementCollector fec = new FilteredElementCollector(doc);
                fec.OfClass(typeof(Autodesk.Revit.DB.FilterElement)).ToElements();
                bool Exist = false;

                // A filter element whose name already matches is reused and attached hidden
                // instead of creating a second one with the same name.
                foreach (Element parameterFilterElement in fec)
                {
                    if (parameterFilterElement.Name == NameFiltra)
                    {
                        Exist = true;
                        AktualyTemplate.AddFilter(parameterFilterElement.Id);
                        AktualyTemplate.SetFilterVisibility(parameterFilterElement.Id, false);
                    }
                }

                // Only when no filter with this name exists is a new one created over the
                // reinforcement categories with the single not-equals rule.
                if (!Exist)
                {
                    ParameterFilterElement filterElement = ParameterFilterElement.Create(doc, NameFiltra, categories, andFilter);
                    AktualyTemplate.AddFilter(filterElement.Id);
                    AktualyTemplate.SetFilterVisibility(filterElement.Id, false);
                }
            }

            catch
            {
            }
        }

        /// <summary>
        /// Multi-sheet variant of HideRebarFilter: the second filter hides reinforcement whose
        /// Parameter value differs from the current sheet and from every sheet in DalsieSheets.
        /// </summary>
        public void HideRebarFilterMulti(Document doc, Autodesk.Revit.DB.View AktualyTemplate, string Parameter, List<string> DalsieSheets)
        {
            Autodesk.Revit.DB.View ActiveView = doc.ActiveView;
            string sheetnum = ActiveView.LookupParameter("Sheet Number").AsString();
            string filter = sheetnum;
            string NameFiltra = sheetnum + " Hide Rebars (does not equal) " + Parameter;

            // For sheet "A1" and DalsieSheets ["A2","A3"] this builds "A1,A2,A3 Hide Rebars (does
            // not equal) <Parameter>".
            string NameFiltra2 = sheetnum;
            foreach (var s in DalsieSheets)
            {
                NameFiltra2 = NameFiltra2 + "," + s;
            }


            NameFiltra2 = NameFiltra2 + " Hide Rebars (does not equal) " + Parameter;


            List<ElementId> categories = new List<ElementId>();
            categories.Add(new ElementId(BuiltInCategory.OST_FabricReinforcement));
            categories.Add(new ElementId(BuiltInCategory.OST_AreaRein));
            categories.Add(new ElementId(BuiltInCategory.OST_FabricAreas));
            categories.Add(new ElementId(BuiltInCategory.OST_Rebar));
            categories.Add(new ElementId(BuiltInCategory.OST_Coupler));


            List<FilterRule> frules = new List<FilterRule>(); // prvý Filter
            List<FilterRule> frules2 = new List<FilterRule>(); // prvý Filter
                                                               // filtre, ktore vyradia armovanie z pozadia + hodnota z oboch pre prvy aj druhy filter

            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                collector.OfCategory(BuiltInCategory.OST_Rebar).WhereElementIsNotElementType().ToElements();
                Element rebar = collector.First();
                ElementId sheetNumberParameter = rebar.LookupParameter(Parameter).Id;

                if (Version2023(doc))
                {
                    frules.Add(Frule2023(sheetNumberParameter, filter));
                }
                else
                {
                    frules.Add(Frule2022(sheetNumberParameter, filter));
                }

                // One not-equals rule per extra sheet; an ElementParameterFilter built from
                // several rules matches only when all rules hold, so an element is caught only
                // when its value equals none of these sheets.
                foreach (var ss in DalsieSheets)
                {
                    if (Version2023(doc))
                    {
                        frules2.Add(Frule2023(sheetNumberParameter, ss));
                    }
                    else
                    {
                        frules2.Add(Frule2022(sheetNumberParameter, ss));
                    }
                }


                ElementParameterFilter paramFilter = new ElementParameterFilter(frules);
                ElementParameterFilter paramFilter2 = new ElementParameterFilter(frules2);


                // Both parameter filters go into the AND filter, so the created filters match
                // elements whose value differs from the current sheet and from all extra sheets.
                List<ElementFilter> filterlist = new List<ElementFilter>();

                filterlist.Add(paramFilter);
                filterlist.Add(paramFilter2);


                LogicalOrFilter orFilter = new LogicalOrFilter(filterlist);
                LogicalAndFilter andFilter = new LogicalAndFilter(filterlist);


                FilteredElementCollector fec = new FilteredElementCollector(doc);
                fec.OfClass(typeof(Autodesk.Revit.DB.FilterElement)).ToElements();
                bool Exist = false;

                // Matching filter elements under the single-sheet name are removed from the
                // template here rather than attached.
                foreach (Element parameterFilterElement in fec)
                {
                    if (parameterFilterElement.Name == NameFiltra)
                    {
                        Exist = true;
                        AktualyTemplate.RemoveFilter(parameterFilterElement.Id);
                    }
                }

                if (!Exist)
                {
                    ParameterFilterElement filterElement = ParameterFilterElement.Create(doc, NameFiltra, categories, andFilter);
                    AktualyTemplate.AddFilter(filterElement.Id);
                    AktualyTemplate.SetFilterVisibility(filterElement.Id, false);
                }

                bool Exist2 = false;

                // The same collector is enumerated again to look up the multi-sheet name; a match
                // is attached hidden, otherwise a new filter is created below.
                foreach (Element parameterFilterElement in fec)
                {
                    if (parameterFilterElement.Name == NameFiltra2)
                    {
                        Exist2 = true;
                        AktualyTemplate.AddFilter(parameterFilterElement.Id);
                        AktualyTemplate.SetFilterVisibility(parameterFilterElement.Id, false);
                    }
                }

                if (!Exist2)
                {
                    ParameterFilterElement filterElement = ParameterFilterElement.Create(doc, NameFiltra2, categories, andFilter);
                    AktualyTemplate.AddFilter(filterElement.Id);
                    AktualyTemplate.SetFilterVisibility(filterElement.Id, false);
                }
            }

            catch
            {
            }
        }

        /// <summary>
        /// Makes rebars whose Parameter value equals the active sheet number visible with a grey
        /// solid fill and black lines, through a filter named "&lt;sheet&gt; Color Rebars (does
        /// equal) &lt;Parameter&gt;" on the Rebar category only.
        /// </summary>
        public void ColorRebarFilter(Document doc, Autodesk.Revit.DB.View AktualyTemplate, string Parameter)
        {
            Autodesk.Revit.DB.View ActiveView = doc.ActiveView;
            string sheetnum = ActiveView.LookupParameter("Sheet Number").AsString();
            string filter = sheetnum;
            string NameFiltra = sheetnum + " Color Rebars (does equal) " + Parameter;

            List<ElementId> categories = new List<ElementId>();
            categories.Add(new ElementId(BuiltInCategory.OST_Rebar));

            List<FilterRule> frulescon = new List<FilterRule>();
            
            List<FilterRule> frules = new List<FilterRule>(); // prvý Filter


            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                collector.OfCategory(BuiltInCategory.OST_Rebar).WhereElementIsNotElementType().ToElements();
                Element rebar = collector.First();
                ElementId sheetNumberParameter = rebar.LookupParameter(Parameter).Id;

                if (Version2023(doc))
                {
                    // Equals rule against the sheet number, so this filter selects exactly the
                    // rebars that HideRebarFilter leaves visible.
                    frules.Add(Frule2023equal(sheetNumberParameter, filter));
                }
                else
                {
                    frules.Add(Frule2022equal(sheetNumberParameter, filter));
                }


                
                ElementParameterFilter paramFilter = new ElementParameterFilter(frules);


                List<ElementFilter> filterlist = new List<ElementFilter>();

                filterlist.Add(paramFilter);
              

                LogicalOrFilter orFilter = new LogicalOrFilter(filterlist);
                LogicalAndFilter andFilter = new LogicalAndFilter(filterlist);


                // The override uses black (0,0,0) lines and mid-grey (128,128,128) solid fill for
                // both projection and cut surfaces.
                OverrideGraphicSettings m_overrideChange = new OverrideGraphicSettings();

                //pattern
                Autodesk.Revit.DB.Color line = new Autodesk.Revit.DB.Color(0, 0, 0);
                Autodesk.Revit.DB.Color color = new Autodesk.Revit.DB.Color(128, 128, 128);
                // Looks up the drafting fill pattern by name; if no pattern has that name the
                // returned null makes reading Id throw, and the catch skips the whole filter.
                FillPatternElement FillPatternElem2 = FillPatternElement.GetFillPatternElementByName(doc, FillPatternTarget.Drafting, "<Solid fill>");
                Autodesk.Revit.DB.Color cColor = color;
                Autodesk.Revit.DB.ElementId fillpatId = FillPatternElem2.Id;

                m_overrideChange.SetProjectionLineColor(line);
                m_overrideChange.SetSurfaceForegroundPatternColor(cColor);
                m_overrideChange.SetSurfaceForegroundPatternId(fillpatId);
                m_overrideChange.SetCutLineColor(line);
                m_overrideChange.SetCutForegroundPatternColor(cColor);
                m_overrideChange.SetCutForegroundPatternId(fillpatId);

                FilteredElementCollector fec = new FilteredElementCollector(doc);
                fec.OfClass(typeof(Autodesk.Revit.DB.FilterElement)).ToElements();
                bool Exist = false;


                // A filter with this name is reused and attached visible with the override;
                // otherwise one is created below.
                foreach (Element parameterFilterElement in fec)
                {
                    if (parameterFilterElement.Name == NameFiltra)
                    {
                        Exist = true;
                        AktualyTemplate.AddFilter(parameterFilterElement.Id);
                        AktualyTemplate.SetFilterVisibility(parameterFilterElement.Id, true);
                        AktualyTemplate.SetFilterOverrides(parameterFilterElement.Id, m_overrideChange);
                    }
                }

                if (!Exist)
                {
                    ParameterFilterElement filterElement = ParameterFilterElement.Create(doc, NameFiltra, categories, andFilter);
                    
                    AktualyTemplate.AddFilter(filterElement.Id);
                    AktualyTemplate.SetFilterVisibility(filterElement.Id, true);
                    AktualyTemplate.SetFilterOverrides(filterElement.Id, m_overrideChange);
                }
            }

            catch
            {
            }
        }

        /// <summary>
        /// Builds a single-rule equals filter for one value; it reads the parameter id from the
        /// first rebar and, unlike the other helpers, has no catch, so an empty rebar set or a
        /// missing parameter throws to the caller.
        /// </summary>
        public ElementParameterFilter PomocnaPreColorMulti(Document doc, string Parameter, string str)
        {
            List<FilterRule> frules = new List<FilterRule>(); // prvý Filter
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfCategory(BuiltInCategory.OST_Rebar).WhereElementIsNotElementType().ToElements();
            Element rebar = collector.First();
            ElementId sheetNumberParameter = rebar.LookupParameter(Parameter).Id;

            if (Version2023(doc))
            {
                frules.Add(Frule2023equal(sheetNumberParameter, str));
            }
            else
            {
                frules.Add(Frule2022equal(sheetNumberParameter, str));
            }

            ElementParameterFilter paramFilter = new ElementParameterFilter(frules);


            return paramFilter;
        }
        /// <summary>
        /// Colours rebars assigned to any of the extra sheets, combining one equals filter per
        /// sheet with OR, and also sets full surface transparency and halftone on top of the grey
        /// overrides.
        /// </summary>
        public void ColorRebarFilterMulti(Document doc, Autodesk.Revit.DB.View AktualyTemplate, string Parameter, List<string> DalsieSheets)
        {
            Autodesk.Revit.DB.View ActiveView = doc.ActiveView;
            string sheetnum = ActiveView.LookupParameter("Sheet Number").AsString();
            string filter = sheetnum;
            string NameFiltra = sheetnum + " Color Rebars (does equal) " + Parameter;
            string NameFiltra2 = "";
            // For DalsieSheets ["A2","A3"] the loop gives ",A2,A3" and Remove(0,1) strips the
            // leading comma, giving "A2,A3 Color Rebars (does equal) <Parameter>".
            foreach (var str in DalsieSheets)
            {
                NameFiltra2 = NameFiltra2 + "," + str;
            }
            NameFiltra2 = (NameFiltra2 + " Color Rebars (does equal) " + Parameter).Remove(0, 1);


            List<ElementId> categories = new List<ElementId>();
            categories.Add(new ElementId(BuiltInCategory.OST_Rebar));

            List<FilterRule> frules = new List<FilterRule>(); // prvý Filter


            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                collector.OfCategory(BuiltInCategory.OST_Rebar).WhereElementIsNotElementType().ToElements();
                Element rebar = collector.First();
                ElementId sheetNumberParameter = rebar.LookupParameter(Parameter).Id;

                if (Version2023(doc))
                {
                    // An empty DalsieSheets makes this index throw; the catch then leaves the
                    // template without a colour filter.
                    frules.Add(Frule2023equal(sheetNumberParameter, DalsieSheets[0]));
                }
                else
                {
                    frules.Add(Frule2022equal(sheetNumberParameter, DalsieSheets[0]));
                }



                ElementParameterFilter paramFilter = new ElementParameterFilter(frules);


                List<ElementFilter> filterlist = new List<ElementFilter>();


                // PomocnaPreColorMulti can throw per sheet; any such throw ends the whole method
                // through the outer catch.
                foreach (var str in DalsieSheets)
                {
                    filterlist.Add(PomocnaPreColorMulti(doc, Parameter, str));
                }

                LogicalOrFilter orFilter = new LogicalOrFilter(filterlist);
                OverrideGraphicSettings m_overrideChange = new OverrideGraphicSettings();

                //pattern
                Autodesk.Revit.DB.Color line = new Autodesk.Revit.DB.Color(0, 0, 0);
                Autodesk.Revit.DB.Color color = new Autodesk.Revit.DB.Color(128, 128, 128);
                FillPatternElement FillPatternElem2 = FillPatternElement.GetFillPatternElementByName(doc, FillPatternTarget.Drafting, "<Solid fill>");
                Autodesk.Revit.DB.Color cColor = color;
                Autodesk.Revit.DB.ElementId fillpatId = FillPatternElem2.Id;


                m_overrideChange.SetProjectionLineColor(line);
                m_overrideChange.SetSurfaceForegroundPatternColor(cColor);
                m_overrideChange.SetSurfaceForegroundPatternId(fillpatId);
                m_overrideChange.SetSurfaceTransparency(100);
                m_overrideChange.SetHalftone(true);

                m_overrideChange.SetCutLineColor(line);
                m_overrideChange.SetCutForegroundPatternColor(cColor);
                m_overrideChange.SetCutForegroundPatternId(fillpatId);

                FilteredElementCollector fec = new FilteredElementCollector(doc);
                fec.OfClass(typeof(Autodesk.Revit.DB.FilterElement)).ToElements();
                bool Exist = false;


                // The search uses the multi-sheet name, so a filter from an earlier run with the
                // same sheet list is reused.
                foreach (Element parameterFilterElement in fec)
                {
                    if (parameterFilterElement.Name == NameFiltra2)
                    {
                        Exist = true;
                        AktualyTemplate.AddFilter(parameterFilterElement.Id);
                        AktualyTemplate.SetFilterVisibility(parameterFilterElement.Id, true);
                        AktualyTemplate.SetFilterOverrides(parameterFilterElement.Id, m_overrideChange);
                    }
                }

                if (!Exist)
                {
                    // The new filter is created from the OR combination, so a rebar matches when
                    // its value equals any one of the selected sheets.
                    ParameterFilterElement filterElement = ParameterFilterElement.Create(doc, NameFiltra2, categories, orFilter);
                    AktualyTemplate.AddFilter(filterElement.Id);
                    AktualyTemplate.SetFilterVisibility(filterElement.Id, true);
                    AktualyTemplate.SetFilterOverrides(filterElement.Id, m_overrideChange);
                }
            }

            catch
            {
            }
        }

        /// <summary>
        /// Hides section marks and the second listed category whose "Sheet Number" differs from the
        /// active view's sheet, using a filter named "&lt;sheet&gt; Sections Lines (does not
        /// equal)".
        /// </summary>
        public void SectionsFilter(Document doc, Autodesk.Revit.DB.View AktualyTemplate)
        {
            Autodesk.Revit.DB.View ActiveView = doc.ActiveView;
            string sheetnum = ActiveView.LookupParameter("Sheet Number").AsString();
            string filter = sheetnum;
            string NameFiltra = sheetnum + " Sections Lines (does not equal)";


            List<ElementId> categories = new List<ElementId>();
            categories.Add(new ElementId(BuiltInCategory.OST_Sections)); // Section Lines
            categories.Add(new ElementId((BuiltInCategory)(-2000537)));


            List<FilterRule> frulescon = new List<FilterRule>();

            List<FilterRule> frules = new List<FilterRule>(); // prvý Filter

            try
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                collector.OfCategory(BuiltInCategory.OST_Viewports).WhereElementIsNotElementType().ToElements();
                // The parameter id comes from the first viewport in the document; with no
                // viewports First throws and the catch leaves the template unchanged.
                Element viewport = collector.First();
                ElementId sheetNumberParameter = viewport.LookupParameter("Sheet Number").Id;

                if (Version2023(doc))
                {
                    frules.Add(Frule2023(sheetNumberParameter, filter));
                }
                else
                {
                    frules.Add(Frule2022(sheetNumberParameter, filter));
                }


                ElementParameterFilter paramFilter = new ElementParameterFilter(frules);

                List<ElementFilter> filterlist = new List<ElementFilter>();

                filterlist.Add(paramFilter);


                LogicalOrFilter orFilter = new LogicalOrFilter(filterlist);
                LogicalAndFilter andFilter = new LogicalAndFilter(filterlist);


                FilteredElementCollector fec = new FilteredElementCollector(doc);
                fec.OfClass(typeof(Autodesk.Revit.DB.FilterElement)).ToElements();
                bool Exist = false;

                // A filter with this name is reused and attached hidden; otherwise a new one is
                // created over the two categories.
                foreach (Element parameterFilterElement in fec)
                {
                    if (parameterFilterElement.Name == NameFiltra)
                    {
                        Exist = true;
                        AktualyTemplate.AddFilter(parameterFilterElement.Id);
                        AktualyTemplate.SetFilterVisibility(parameterFilterElement.Id, false);
                    }
                }

                if (!Exist)
                {
                    ParameterFilterElement filterElement = ParameterFilterElement.Create(doc, NameFiltra, categories, andFilter);
                    AktualyTemplate.AddFilter(filterElement.Id);
                    AktualyTemplate.SetFilterVisibility(filterElement.Id, false);
                }

            }

            catch
            {
            }
        }
        /// <summary>
        /// Lists the other sheet numbers present on rebars: values "NA", empty and the current
        /// sheet are skipped, and rebars lacking the parameter or holding a null value throw inside
        /// the try and are skipped too.
        /// </summary>
        public List<string> RebarAssignment(Document doc, string Parameter)
        {
            FilteredElementCollector allRevittel = new FilteredElementCollector(doc);
            allRevittel.OfCategory(BuiltInCategory.OST_Rebar).WhereElementIsNotElementType().ToElements();

            List<string> sheetlist = new List<string>();

            Autodesk.Revit.DB.View ActiveView = doc.ActiveView;

            string sheetnum = ActiveView.LookupParameter("Sheet Number").AsString();

            foreach (Element iel in allRevittel)
            {
                try
                {
                    String k = iel.LookupParameter(Parameter).AsString().ToString();

                    if (k != "NA" && k != sheetnum && k != "")
                    {
                        sheetlist.Add(k);
                    }
                }
                catch
                {

                }
            }

            // Sorting before Distinct yields an ordered list without repeats: values
            // ["B2","NA","A1","B2",""] on sheet "A1" give ["B2"].
            sheetlist.Sort();

            List<string> distinct = sheetlist.Distinct().ToList();

            return distinct;
        }

        /// <summary>
        /// Returns true when at least one rebar carries the active view's sheet number in
        /// Parameter; "NA" and empty values are collected away first, and unreadable values are
        /// skipped.
        /// </summary>
        public bool ObsahujeVystuz(Document doc, string Parameter)
        {
            FilteredElementCollector allRevittel = new FilteredElementCollector(doc);
            allRevittel.OfCategory(BuiltInCategory.OST_Rebar).WhereElementIsNotElementType().ToElements();

            List<string> sheetlist = new List<string>();

            Autodesk.Revit.DB.View ActiveView = doc.ActiveView;

            string sheetnum = ActiveView.LookupParameter("Sheet Number").AsString();

            foreach (Element iel in allRevittel)
            {
                try
                {
                    String k = iel.LookupParameter(Parameter).AsString().ToString();

                    if (k != "NA" && k != "")
                    {
                        sheetlist.Add(k);
                    }
                }
                catch
                {

                }
            }

            sheetlist.Sort();

            List<string> distinct = sheetlist.Distinct().ToList();


            if (sheetlist.Contains(sheetnum))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Not-equals string rule using the overload with an explicit case-sensitivity flag, called
        /// by the helpers when Version2023 returns false.
        /// </summary>
        public FilterRule Frule2022(ElementId parameterId, string RuleHodnota)
        {

            return ParameterFilterRuleFactory.CreateNotEqualsRule(parameterId, RuleHodnota, true);
        }

        /// <summary>
        /// Not-equals string rule without the case-sensitivity flag, called by the helpers from
        /// Revit 2023 on.
        /// </summary>
        public FilterRule Frule2023(ElementId parameterId, string RuleHodnota)
        {
            return ParameterFilterRuleFactory.CreateNotEqualsRule(parameterId, RuleHodnota);
        }

        /// <summary>
        /// Combines Frule2022 and Frule2023 into one call by checking the version itself.
        /// </summary>
        public FilterRule Frule(ElementId parameterId, string RuleHodnota, Document doc)
        {
            if (Version2023(doc))
            {
                return ParameterFilterRuleFactory.CreateNotEqualsRule(parameterId, RuleHodnota);
            }
            else
            {
                return ParameterFilterRuleFactory.CreateNotEqualsRule(parameterId, RuleHodnota, true);
            }
        }

        /// <summary>
        /// Equals counterpart of Frule2022, used before 2023.
        /// </summary>
        public FilterRule Frule2022equal(ElementId parameterId, string RuleHodnota)
        {

            return ParameterFilterRuleFactory.CreateEqualsRule(parameterId, RuleHodnota, true);
        }

        /// <summary>
        /// Equals counterpart of Frule2023, used from 2023 on.
        /// </summary>
        public FilterRule Frule2023equal(ElementId parameterId, string RuleHodnota)
        {
            return ParameterFilterRuleFactory.CreateEqualsRule(parameterId, RuleHodnota);
        }

        /// <summary>
        /// Parses VersionNumber as an integer: "2022" gives false and "2023" or any later number
        /// gives true.
        /// </summary>
        public bool Version2023(Document doc)
        {
            if (Convert.ToInt32(doc.Application.VersionNumber) < 2023)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion

        /// <summary>
        /// Main workflow for the active view: load the filter parameter, collect all view
        /// templates, then either reuse, report or duplicate a template depending on whether the
        /// view has a template and whether it is already this sheet's template.
        /// </summary>
        public void dll(UIDocument uidoc)
        {
            //OVERENIE LICENCIE 
            Document doc = uidoc.Document; //vstupuje aktualny uidoc (active view specific zatial)
            View AktualyView = doc.ActiveView;
            Autodesk.Revit.ApplicationServices.Application app = doc.Application;

            // The currently assigned template; null when the view has none, in which case
            // IsTemplate below returns false and this element is not used.
            Element element = AktualyView.Document.GetElement(AktualyView.ViewTemplateId);
            FilteredElementCollector viewCollector = new FilteredElementCollector(doc);
            List<Element> satafilterov = new List<Element>();
            viewCollector.OfClass(typeof(Autodesk.Revit.DB.FilterElement)).ToElements();

            FilteredElementCollector viewCollector2 = new FilteredElementCollector(doc);
            List<Element> Templates = new List<Element>();
            viewCollector2.OfClass(typeof(Autodesk.Revit.DB.View)).ToElements();

            string LicenceNameuser = app.LoginUserId;
            string myRevitName = app.Username;
            ThisApplication.LogName = myRevitName;

            // Two candidate settings locations: roaming application data, or a Resources folder
            // beside the executing assembly.
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\SetupRENTERA.txt";

            string Cesta = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            string resourcesPath = Path.GetDirectoryName(Cesta) + "\\Resources\\SetupRENTERA.txt";
            string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string settingsPath = "none";


            // When the assembly lives under Program Files the settings are read from application
            // data; anywhere else they are read next to the assembly.
            if (resourcesPath.Contains(programFilesPath))
            {
                settingsPath = appDataPath;
            }
            else
            {
                settingsPath = resourcesPath;
            }

            List<string> SetupFile = new List<string>();

            try
            {
                // The fourth line of the settings file holds the parameter name; a missing file or
                // fewer than four lines throws and ends in the same message as the placeholder
                // check.
                SetupFile = File.ReadAllLines(settingsPath).ToList();
                FilterParameterPublic = SetupFile[3];

                if (FilterParameterPublic == "Please Select parameter !!!")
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

            string Parameter = FilterParameterPublic;
            // Sheet number of the active view; it is compared with "---" below and used by every
            // filter name.
            string sheetnum = AktualyView.LookupParameter("Sheet Number").AsString();

            // Only views flagged as templates are kept; SetExistingTemplate and
            // SetExistingTemplateMulti search this list by name.
            foreach (View template in viewCollector2)
            {
                if (template.IsTemplate == true)
                {
                    Templates.Add(template);
                }
            }



            // No template assigned: 3D views are rejected, sheets are rejected, and other views
            // only get an existing template whose name matches, never a new one.
            if (!IsTemplate(AktualyView)) //ak nie sme v template    
            {
                if (Is3D(AktualyView))
                {
                    System.Windows.Forms.MessageBox.Show("You have to be in the Floor plan or in the Section !!!");
                }
                else if (!IsSheet(AktualyView))
                {
                    if (SetExistingTemplate(Templates, doc))
                    {
                        return;
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("It is necessary to enter some Template !!!");
                    }

                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("You are in a Sheet, you need to go to a Floor plan or a Section !!!");
                }
            }
            else
            {
                // The assigned template is the source element for any duplication in the branches
                // below.
                List<ElementId> idDuplikat = new List<ElementId>();
                idDuplikat.Add(element.Id);
                
                // The view already uses its own sheet's template, so the only remaining step is
                // adding other sheets' rebars to a multi-sheet copy.
                if (element.Name.ToString() == NazovTemplate(AktualyView))
                {
                    // Without any rebar on this sheet there is nothing to extend, and the method
                    // stops with a message.
                    if (!ObsahujeVystuz(doc, Parameter))
                    {
                        System.Windows.Forms.MessageBox.Show("The Template is already set !!!");
                        return;
                    }
                    foreach (var str in RebarAssignment(doc, Parameter))
                    {                        
                        CheckBoxItem.Add(str);
                    }
                    // No other sheet numbers were found on rebars, so there is nothing to offer in
                    // the selection dialog.
                    if (CheckBoxItem.Count() == 0)
                    {
                        System.Windows.Forms.MessageBox.Show("The Template is already set !!!");
                        return;
                    }

                    // The dialog is modal; its static Cancel flag and CeknuteItems list are read
                    // only after it closes.
                    DLL.Form2 CBform = new DLL.Form2();
                    CBform.ShowDialog();

                    if (DLL.Form2.Cancel)
                    {
                        return;
                    }

                    List<string> DalsieSheets = new List<string>();

                    foreach(var str in DLL.Form2.CeknuteItems)
                    {
                        DalsieSheets.Add(str);
                    }

                    // An existing template with the multi-sheet name is assigned and the method
                    // stops, so no second copy with that name is made.
                    if (SetExistingTemplateMulti(Templates, doc, DalsieSheets))
                    {
                        return;
                    }

                    // Guards against duplicating when the assigned template already carries the
                    // multi-sheet name.
                    if (element.Name.ToString() != NazovTemplateMulti(AktualyView, DalsieSheets))
                    {

                        // Copying, renaming, assigning and adding both filters run in one
                        // transaction, so the filter helpers rely on it being open.
                        using (Transaction t = new Transaction(doc))
                        {
                            t.Start("Duplicate Template");

                            // Copies the assigned template within the same document; the copy
                            // receives a new id taken from the returned collection.
                            ICollection<ElementId> ic = ElementTransformUtils.CopyElements(doc, idDuplikat, doc, null, new CopyPasteOptions());

                            // Regenerate runs before the copy is looked up, renamed and assigned.
                            doc.Regenerate();
                            //Name view and assign it to a view
                            ElementId id = ic.FirstOrDefault();
                            Element newelement = doc.GetElement(id);


                            newelement.Name = NazovTemplateMulti(AktualyView, DalsieSheets);
                            AktualyView.ViewTemplateId = id;

                            View AktualyTemplate = newelement as View;


                            // The colour filter is attached before the hide filters, so it comes
                            // first in the template's filter list.
                            ColorRebarFilterMulti(doc, AktualyTemplate, Parameter, DalsieSheets); // zafarbuje rebare viditelne
                            HideRebarFilterMulti(doc, AktualyTemplate, Parameter, DalsieSheets); // skrije rebare 


                            t.Commit();
                        }

                    }
                }
                else if (sheetnum == "---")
                {
                    System.Windows.Forms.MessageBox.Show("You must have a Floor plan or a Section on the Sheet !!!");
                }
                else
                {
                    // An existing template already named for this sheet is assigned instead of
                    // making a copy.
                    if (SetExistingTemplate(Templates, doc))
                    {
                        return;
                    }

                    // Duplicates the assigned template, names it with NazovTemplate, assigns it
                    // and adds the filters, all in one transaction.
                    using (Transaction t = new Transaction(doc))
                    {
                        t.Start("Duplicate Template");

                        ICollection<ElementId> ic = ElementTransformUtils.CopyElements(doc, idDuplikat, doc, null, new CopyPasteOptions());

                        doc.Regenerate();
                        //Name view and assign it to a view
                        ElementId id = ic.FirstOrDefault();
                        Element newelement = doc.GetElement(id);


                        newelement.Name = NazovTemplate(AktualyView);
                        AktualyView.ViewTemplateId = id;

                        View AktualyTemplate = newelement as View;

                        // Section lines are filtered in every case; the rebar filters below are
                        // added only when this sheet has rebars.
                        SectionsFilter(doc, AktualyTemplate);

                        // Hide comes before colour here, the reverse of the multi-sheet branch, so
                        // the filters appear in the template in that order.
                        if (ObsahujeVystuz(doc, Parameter))
                        {
                            HideRebarFilter(doc, AktualyTemplate, Parameter); // skryje vystuze
                            ColorRebarFilter(doc, AktualyTemplate, Parameter); // zafarbi vidielne vystuze
                        }




                        t.Commit();
                    }
                }

            }           
        }
    }
}
