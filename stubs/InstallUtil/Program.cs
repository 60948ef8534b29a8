// Stand-in for Windows' InstallUtil.exe: Mono's installutil calls Install without a Context,
// so /targetdir never reaches the installer. This one runs each [RunInstaller(true)] Installer
// of the assembly with an InstallContext holding the /key=value arguments, as InstallUtil does
// (Mono's InstallContext does not parse them either).
// Usage: mono InstallUtil.exe [/u] /targetdir=DIR ASSEMBLY
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool uninstall = args.Contains("/u") || args.Contains("/uninstall");
            string[] options = args.Where(a => a.StartsWith("/") && a.Contains("=")).ToArray();
            Assembly assembly = Assembly.LoadFrom(args.Last());
            foreach (Type type in assembly.GetTypes().Where(t => typeof(Installer).IsAssignableFrom(t)))
            {
                RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (run == null || !run.RunInstaller) continue;
                Installer installer = (Installer)Activator.CreateInstance(type);
                installer.Context = new InstallContext();
                foreach (string option in options)
                {
                    installer.Context.Parameters[option.Substring(1, option.IndexOf('=') - 1)] = option.Substring(option.IndexOf('=') + 1);
                }
                if (uninstall) installer.Uninstall(null); else installer.Install(new Hashtable());
                Console.WriteLine(type.FullName + (uninstall ? ": uninstalled" : ": installed"));
            }
            return 0;
        }
    }
}
