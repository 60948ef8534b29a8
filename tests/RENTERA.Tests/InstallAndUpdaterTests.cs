using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace RENTERA.Tests
{
    // The installer class, and RENTERA's door/window elevation updater.
    public class InstallAndUpdaterTests
    {
        /// <summary>
        /// Loads RENTERA.dll from bin by path. GetType is called with throwOnError true, so a wrong
        /// type name throws instead of returning null.
        /// </summary>
        static Type Rentera(string name)
        {
            return Assembly.LoadFrom(Path.Combine(Models.Bin, "RENTERA.dll")).GetType(name, true);
        }

        [Fact]
        public void InstallWritesTheManifestOfEveryApplicationAndUninstallRemovesIt()
        {
            // The 2099 version folder is created here and deleted in finally even when an
            // assertion fails. The test expects the installer to write RENTERA.addin into it.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", "Revit", "Addins", "2099");
            Directory.CreateDirectory(folder);
            try
            {
                ClassLibrary1.Installer1 installer = new ClassLibrary1.Installer1 { Context = new InstallContext() };
                // targetdir ends in a slash, and every Assembly entry of the manifest is expected
                // to read bin followed by /RENTERA.dll.
                installer.Context.Parameters["targetdir"] = Models.Bin + "/";
                installer.Install(new Hashtable());
                XDocument manifest = XDocument.Load(Path.Combine(folder, "RENTERA.addin"));
                string[] applications = Rentera("RENTERA.AppSetup").Assembly.GetTypes().Where(t => typeof(IExternalApplication).IsAssignableFrom(t)).Select(t => t.FullName).OrderBy(n => n).ToArray();
                // Nine application types are expected, and the manifest must name exactly the same
                // set; both lists are sorted before they are compared.
                Assert.Equal(9, applications.Length);
                Assert.Equal(applications, manifest.Descendants("FullClassName").Select(e => e.Value).OrderBy(n => n));
                Assert.All(manifest.Descendants("Assembly"), a => Assert.Equal(Models.Bin + "/RENTERA.dll", a.Value));
                installer.Uninstall(null);
                Assert.False(File.Exists(Path.Combine(folder, "RENTERA.addin")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void StartupRegistersTheUpdaterWithItsTriggersAndShutdownRemovesIt()
        {
            UIControlledApplication revit = new UIControlledApplication(new AddInId(Guid.NewGuid()));
            IExternalApplication application = (IExternalApplication)Activator.CreateInstance(Rentera("RENTERA.OpeningElevation"));
            // The id is rebuilt from the add-in id handed to startup plus a fixed Guid, so the
            // registration check passes only if the updater uses that same Guid.
            UpdaterId id = new UpdaterId(revit.ActiveAddInId, new Guid("71c5daaa-b578-448c-9022-9cef2893d8f9"));
            string journal = Models.Journal(() => application.OnStartup(revit));
            Assert.True(UpdaterRegistry.IsUpdaterRegistered(id));
            // Each AddTrigger call writes one journal line containing 'trigger:', so five such
            // lines mean five triggers were added.
            Assert.Equal(5, journal.Split('\n').Count(l => l.Contains("trigger:")));
            application.OnShutdown(revit);
            Assert.False(UpdaterRegistry.IsUpdaterRegistered(id));
        }

        [Fact]
        public void SetParametersBindsTheFourSharedParametersOnlyWhenDoorsLackThem()
        {
            string[] names = { "Head project elevation", "Head shared elevation", "Sill project elevation", "Sill shared elevation" };
            // WallUpdater is built with an AddInId constructor argument. SetParameters is reached
            // by reflection and given empty added and modified lists.
            object updater = Activator.CreateInstance(Rentera("RENTERA.WallUpdater"), new AddInId(Guid.NewGuid()));
            Action<Document> setParameters = doc => updater.GetType().GetMethod("SetParameters").Invoke(updater, new object[] { new UpdaterData(doc, new ElementId[0], new ElementId[0]) });
            Document bare = Models.Open("<Element id='10' class='ViewSection'/><Element id='21' class='FamilyInstance' category='OST_Doors'/>"
                + "<Element id='22' class='FamilyInstance' category='OST_Windows'/><Element id='23' class='FamilyInstance' category='OST_GenericModel'/><Element id='24' class='Level' category='OST_Levels'/>");
            setParameters(bare);
            // Elements 21 to 23 (door, window and generic model) must each get all four
            // parameters, while the level 24 gets none.
            foreach (int id in new[] { 21, 22, 23 }) Assert.All(names, n => Assert.NotNull(bare.GetElement(new ElementId(id)).LookupParameter(n)));
            Assert.Null(bare.GetElement(new ElementId(24)).LookupParameter(names[0]));
            Document bound = Models.Open("<Element id='10' class='ViewSection'/><Element id='21' class='FamilyInstance' category='OST_Doors'><Param name='Head project elevation' double='0'/></Element>");
            // The door already has one of the four parameters, so the test expects no journal
            // output at all, which it reads as nothing being bound.
            Assert.Equal("", Models.Journal(() => setParameters(bound)));
        }
    }
}
