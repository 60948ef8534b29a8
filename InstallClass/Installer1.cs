/*
 * Registers a Windows installer component that, on install, records two libraries' assembly
 * identities in the registry and writes one identical XML add-in manifest into every subfolder of
 * a shared add-in directory under CommonApplicationData. On uninstall it removes that registry key
 * and the manifests. The manifest lists eight AddIn entries. All of them point at the same DLL in
 * the setup's target directory, but each names a different entry class and ClientId. Install reads
 * Context.Parameters["targetdir"], so the setup must pass that parameter.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;
using System.Xml.Linq;
using InstallClass.Properties;
using Ookii.Dialogs.Wpf;

namespace ClassLibrary1
{
    public class EmptyPlaceholder
    {
        public EmptyPlaceholder()
        {

        }
    }
    /// <summary>
    /// RunInstaller(true) makes installer tooling that scans this assembly create this class and
    /// call Install or Uninstall on it.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        /// <summary>
        /// Created in InitializeComponent and released in Dispose; nothing is added to it in this
        /// file.
        /// </summary>
        private IContainer components = null;

        #region Constructors

        public Installer1()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Removes the registry key tree first and the manifests second. Manifest removal happens
        /// only when the add-in root folder exists, so a missing folder still leaves the registry
        /// cleaned.
        /// </summary>
        public override void Uninstall(IDictionary stateSaver)
        {
            // The root is built by plain string concatenation, so it has no trailing separator.
            // Subfolder names are appended after an explicit backslash below.
            string addinFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Autodesk\Revit\Addins";
            bool exists = Directory.Exists(addinFolder);
            // The base key is HKLM opened through the 64-bit registry view. DeleteSubKeyTree is
            // called with throwOnMissingSubKey false, so uninstalling when the key was never
            // written does not throw.
            RegistryKey RegKey = null;

            //Nájdeme cestu do registra
            RegKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);

            //Vymažeme k nemu sub
            RegKey.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\RENTERA\Revit API RENTERA addin 2024", false);



            if (exists)
            {
                try
                {
                    // Each immediate subfolder is treated as one version folder, mirroring how
                    // Install saved one manifest per subfolder.
                    foreach (string versionFolder in Directory.GetDirectories(addinFolder))
                    {
                        // The file name is built the same way as in Install, so it matches what
                        // was saved. File.Delete does not throw for a missing file in an existing
                        // folder. Any other error ends the loop early, leaving the remaining
                        // folders untouched.
                        File.Delete(versionFolder + @"\" + myAddinDLL + ".addin");
                    }
                        
                }
                catch (Exception ex)
                {
                    // The exception is shown to the user and swallowed, so the uninstall is
                    // reported as finished even if some manifests remain.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// One base name feeds three values: the manifest file name, the DLL file name and the
        /// namespace prefix of every entry class. For a base name X these are X.addin, X.dll and
        /// X.AppSetup.
        /// </summary>
        private string myAddinDLL = "RENTERA";

        /// <Summary>
        /// Used to interpret any code needed when files are installed.
        /// </Summary>
        public override void Install(IDictionary stateSaver)
        {
            // Opens HKLM through the 64-bit view, as Uninstall does, so both methods address the
            // same key.
            RegistryKey RegKey = null;

            //Nájdeme cestu do registra
            RegKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);


            // Save info about Xceed Dll used for Properties
            String XceedDll = typeof(Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid).Assembly.FullName;
            // CreateSubKey opens the key or creates it if absent. The stored string is the
            // assembly's full display name (name, version, culture and public key token), taken
            // from whichever copy of the Xceed toolkit this installer loaded.
            RegKey.CreateSubKey(@"SOFTWARE\Wow6432Node\RENTERA\Revit API RENTERA addin 2024", RegistryKeyPermissionCheck.ReadWriteSubTree).SetValue("XceedVersion", XceedDll);

          
            // Same pattern for the Ookii dialogs assembly, written under a second value name in
            // the same key.
            String OokiiDll = typeof(CredentialDialog).Assembly.FullName;
            RegKey.CreateSubKey(@"SOFTWARE\Wow6432Node\RENTERA\Revit API RENTERA addin 2024", RegistryKeyPermissionCheck.ReadWriteSubTree).SetValue("OokiiVersion", OokiiDll);

          

            string addinFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Autodesk\Revit\Addins";
            // This check is used only to decide whether to create the folder. Saving later depends
            // solely on the subfolders the folder contains.
            bool exists = Directory.Exists(addinFolder);

            // all Addin has entry in Startup Management list.
            String AppVendorId = "www.rentera.example";
            // Both vendor values are copied unchanged into every AddIn entry below.
            String VendorDescription = "John Sample, info@rentera.example, www.rentera.example";

            // A folder created here has no subfolders, so the save loop at the end writes no
            // manifest in that case.
            if (!exists)
                Directory.CreateDirectory(addinFolder);

            #region setAddinAppSetup
            // Each AddIn element carries the attribute Type="Application" and six children in a
            // fixed order: Name, Assembly, FullClassName, ClientId, VendorId and
            // VendorDescription. The seven blocks that follow repeat this shape.
            XElement root = new XElement("AddIn",
                                         new XAttribute("Type", "Application"));

            XElement addApp = new XElement("Name", "Application " + myAddinDLL);
            root.Add(addApp);
            // Trim removes only surrounding whitespace, and the base name is appended without a
            // separator. The targetdir value must therefore end with a backslash: "C:\Tools\"
            // gives "C:\Tools\X.dll". A missing targetdir parameter makes the indexer return null,
            // and Trim then throws.
            XElement assembly = new XElement("Assembly", Context.Parameters["targetdir"].Trim() + myAddinDLL + ".dll");
            root.Add(assembly);
            XElement className = new XElement("FullClassName", myAddinDLL + ".AppSetup");
            root.Add(className);
            // Every entry gets its own ClientId, and all eight values in this method differ. Keep
            // a new entry's ID unique.
            XElement appid = new XElement("ClientId", "28f2fd2b-b428-4457-9b5d-b80420027918");
            root.Add(appid);
            XElement AppVendorElm = new XElement("VendorId", AppVendorId);
            root.Add(AppVendorElm);
            XElement VendorDescriptionElm = new XElement("VendorDescription", VendorDescription);
            root.Add(VendorDescriptionElm);
            // This root element collects all eight AddIn entries and is the element every saved
            // manifest contains.
            XElement xmlTree = new XElement("RevitAddIns");
            xmlTree.Add(root);

            #endregion
            #region setAddinAppVisibility
            // Same DLL and vendor data as the first entry; only FullClassName and ClientId change.
            XElement root1 = new XElement("AddIn",
             new XAttribute("Type", "Application"));

            XElement addApp1 = new XElement("Name", "Application " + myAddinDLL);
            root1.Add(addApp1);
            XElement assembly1 = new XElement("Assembly", Context.Parameters["targetdir"].Trim() + myAddinDLL + ".dll");
            root1.Add(assembly1);
            XElement className1 = new XElement("FullClassName", myAddinDLL + ".AppVisibility");
            root1.Add(className1);
            XElement appid1 = new XElement("ClientId", "f028b278-c0e6-4d11-b45b-384351cce226");
            root1.Add(appid1);
            XElement AppVendorElm1 = new XElement("VendorId", AppVendorId);
            root1.Add(AppVendorElm1);
            XElement VendorDescriptionElm1 = new XElement("VendorDescription", VendorDescription);
            root1.Add(VendorDescriptionElm1);
            xmlTree.Add(root1);
            #endregion
            #region setAddinAppShowMiddle
            XElement root12 = new XElement("AddIn",
                new XAttribute("Type", "Application"));

            XElement addApp12 = new XElement("Name", "Application " + myAddinDLL);
            root12.Add(addApp12);
            XElement assembly12 = new XElement("Assembly", Context.Parameters["targetdir"].Trim() + myAddinDLL + ".dll");
            root12.Add(assembly12);
            XElement className12 = new XElement("FullClassName", myAddinDLL + ".AppShowMiddle");
            root12.Add(className12);
            XElement appid12 = new XElement("ClientId", "fdffbbd7-3c4d-4c69-a033-111c090d86a0");
            root12.Add(appid12);
            XElement AppVendorElm12 = new XElement("VendorId", AppVendorId);
            root12.Add(AppVendorElm12);
            XElement VendorDescriptionElm12 = new XElement("VendorDescription", VendorDescription);
            root12.Add(VendorDescriptionElm12);
            xmlTree.Add(root12);
            #endregion
            #region setAddinAppShowAll
            XElement root13 = new XElement("AddIn",
    new XAttribute("Type", "Application"));

            XElement addApp13 = new XElement("Name", "Application " + myAddinDLL);
            root13.Add(addApp13);
            XElement assembly13 = new XElement("Assembly", Context.Parameters["targetdir"].Trim() + myAddinDLL + ".dll");
            root13.Add(assembly13);
            XElement className13 = new XElement("FullClassName", myAddinDLL + ".AppShowAll");
            root13.Add(className13);
            XElement appid13 = new XElement("ClientId", "27d210e1-3b5e-4fa8-be97-516b23be437e");
            root13.Add(appid13);
            XElement AppVendorElm13 = new XElement("VendorId", AppVendorId);
            root13.Add(AppVendorElm13);
            XElement VendorDescriptionElm13 = new XElement("VendorDescription", VendorDescription);
            root13.Add(VendorDescriptionElm13);
            xmlTree.Add(root13);
            #endregion
            #region setAddinTemplateFilters
            XElement root2 = new XElement("AddIn",
                new XAttribute("Type", "Application"));

            XElement addApp2 = new XElement("Name", "Application " + myAddinDLL);
            root2.Add(addApp2);
            XElement assembly2 = new XElement("Assembly", Context.Parameters["targetdir"].Trim() + myAddinDLL + ".dll");
            root2.Add(assembly2);
            XElement className2 = new XElement("FullClassName", myAddinDLL + ".AppTemplateFilters");
            root2.Add(className2);
            XElement appid2 = new XElement("ClientId", "f69bb635-9f88-428d-a5f6-bcbedbb7950a");
            root2.Add(appid2);
            XElement AppVendorElm2 = new XElement("VendorId", AppVendorId);
            root2.Add(AppVendorElm2);
            XElement VendorDescriptionElm2 = new XElement("VendorDescription", VendorDescription);
            root2.Add(VendorDescriptionElm2);
            xmlTree.Add(root2);
            #endregion
            #region setAddinAppRebarTag
            XElement root3 = new XElement("AddIn",
                new XAttribute("Type", "Application"));

            XElement addApp3 = new XElement("Name", "Application " + myAddinDLL);
            root3.Add(addApp3);
            XElement assembly3 = new XElement("Assembly", Context.Parameters["targetdir"].Trim() + myAddinDLL + ".dll");
            root3.Add(assembly3);
            XElement className3 = new XElement("FullClassName", myAddinDLL + ".AppRebarTag");
            root3.Add(className3);
            XElement appid3 = new XElement("ClientId", "475c88b6-15c4-4410-b3c7-ef321c6d1197");
            root3.Add(appid3);
            XElement AppVendorElm3 = new XElement("VendorId", AppVendorId);
            root3.Add(AppVendorElm3);
            XElement VendorDescriptionElm3 = new XElement("VendorDescription", VendorDescription);
            root3.Add(VendorDescriptionElm3);
            xmlTree.Add(root3);
            #endregion
            #region setAddinAppTagsAll
            XElement root4 = new XElement("AddIn",
                new XAttribute("Type", "Application"));

            XElement addApp4 = new XElement("Name", "Application " + myAddinDLL);
            root4.Add(addApp4);
            XElement assembly4 = new XElement("Assembly", Context.Parameters["targetdir"].Trim() + myAddinDLL + ".dll");
            root4.Add(assembly4);
            XElement className4 = new XElement("FullClassName", myAddinDLL + ".AppTagAll");
            root4.Add(className4);
            XElement appid4 = new XElement("ClientId", "04884852-e7cc-4cd2-af1d-ff9252cd906a");
            root4.Add(appid4);
            XElement AppVendorElm4 = new XElement("VendorId", AppVendorId);
            root4.Add(AppVendorElm4);
            XElement VendorDescriptionElm4 = new XElement("VendorDescription", VendorDescription);
            root4.Add(VendorDescriptionElm4);
            xmlTree.Add(root4);
            #endregion
            #region setAddinAppSectionToSheet
            XElement root5 = new XElement("AddIn",
                new XAttribute("Type", "Application"));

            XElement addApp5 = new XElement("Name", "Application " + myAddinDLL);
            root5.Add(addApp5);
            XElement assembly5 = new XElement("Assembly", Context.Parameters["targetdir"].Trim() + myAddinDLL + ".dll");
            root5.Add(assembly5);
            XElement className5 = new XElement("FullClassName", myAddinDLL + ".AppSectionsToSheet");
            root5.Add(className5);
            XElement appid5 = new XElement("ClientId", "96c54490-dcb0-4aba-8767-159e70db65a0");
            root5.Add(appid5);
            XElement AppVendorElm5 = new XElement("VendorId", AppVendorId);
            root5.Add(AppVendorElm5);
            XElement VendorDescriptionElm5 = new XElement("VendorDescription", VendorDescription);
            root5.Add(VendorDescriptionElm5);
            xmlTree.Add(root5);
            #endregion
            #region setAddinAppOpenElevation
            XElement root6 = new XElement("AddIn",
              new XAttribute("Type", "Application"));

            // Unlike the seven other entries, this one's Name is not built from the base name. It
            // still loads from the same DLL.
            XElement addApp6 = new XElement("Name", "Application Updater");
            root6.Add(addApp6);
            XElement assembly6 = new XElement("Assembly", Context.Parameters["targetdir"].Trim() + myAddinDLL + ".dll");
            root6.Add(assembly6);
            XElement className6 = new XElement("FullClassName", myAddinDLL + ".OpeningElevation");
            root6.Add(className6);
            XElement appid6 = new XElement("ClientId", "e37e1681-93df-4e19-9fdb-a8876dc51a60");
            root6.Add(appid6);
            XElement AppVendorElm6 = new XElement("VendorId", AppVendorId);
            root6.Add(AppVendorElm6);
            XElement VendorDescriptionElm6 = new XElement("VendorDescription", VendorDescription);
            root6.Add(VendorDescriptionElm6);
            xmlTree.Add(root6);
            #endregion

            try
            {
                // The identical tree is written once per immediate subfolder. Existing files with
                // that name are overwritten. The first exception stops the loop, so later folders
                // get no manifest.
                foreach (var s in Directory.GetDirectories(addinFolder))
                {
                    // On the first pass the parentless tree is attached to the new document. On
                    // later passes it already has a parent, so the XDocument constructor adds a
                    // copy, and each document still receives the full content.
                    new XDocument(xmlTree).Save(s + @"\" + myAddinDLL + ".addin");
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and swallowed, so the install completes without
                // rolling back even when no manifest was saved.
                MessageBox.Show(ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only an explicit Dispose call releases the container; the finalizer path passes
            // false and skips it.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called from the constructor, so components is non-null for every instance that finished
        /// construction.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }

        #endregion

    }
}
