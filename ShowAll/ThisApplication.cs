/*
 * Revit command that, once the licence check passes, makes every rebar element in the active view
 * show all its bars. It collects the rebar-category elements of the view and, in one transaction,
 * sets each one's presentation mode to All, first as Rebar and then as RebarInSystem.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;

namespace myModule
{
   [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public sealed class ThisApplication : IExternalCommand
    {
        public static string LogName = "xx";

        //odkial sa vlastne startuje program
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        { 
            LogName = commandData.Application.ActiveUIDocument.Document.Application.Username;
            if(DLL.Verify.TestLicense() == false)  { return Result.Failed; }
            // Form1.Cancel is static and not reset here, so it tells whether the last activation
            // dialog in this process closed without a successful call.
            if(DLL.Form1.Cancel == true) { return Result.Cancelled; }
        dll(commandData.Application.ActiveUIDocument);

        return Result.Succeeded;
        }

        public void dll(UIDocument uidoc)
        {
            Document doc = uidoc.Document;
            View currentview = doc.ActiveView;
            ElementCategoryFilter filterRebarStructural = new ElementCategoryFilter(BuiltInCategory.OST_Rebar);
            List<Element> reb = new FilteredElementCollector(doc, doc.ActiveView.Id).WherePasses(filterRebarStructural).ToElements() as List<Element>;

            using (Transaction transaction = new Transaction(doc))
            {
                transaction.Start("Show All");

                foreach (Element i in reb)
                {
                    try
                    {
                        try
                        {
                            // For a RebarInSystem, i as Rebar gives null and the call throws
                            // NullReferenceException, which sends the element to the inner catch.
                            Rebar rebar = i as Rebar;
                            rebar.SetPresentationMode(currentview, RebarPresentationMode.All);
                        }
                        catch
                        {
                            // Elements of neither type, and calls that throw, fall to the empty
                            // outer catch and are skipped, so one failure still leaves the others
                            // changed.
                            RebarInSystem rebarInSystem = i as RebarInSystem;
                            rebarInSystem.SetPresentationMode(currentview, RebarPresentationMode.All);
                        }
                    }
                    catch
                    {
                    }
                }

                transaction.Commit();
            }
        }
    }

}
