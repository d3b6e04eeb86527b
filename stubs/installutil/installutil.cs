// Stand-in for the install host (installutil). Mono 6.8's installutil.exe never hands the installer an
// InstallContext and runs Install for /u as well, so it cannot drive BalanceSetupInstaller.dll.
// This host does what a setup's installutil call does: for each public [RunInstaller(true)] type
// of the assembly it sets Context with "assemblypath", then runs Install and Commit, or Uninstall
// with /u.   Usage: mono installutil.exe [/u] Assembly.dll
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;

static class InstallUtil
{
    static int Main(string[] args)
    {
        bool uninstall = args.Any(a => a.Equals("/u", StringComparison.OrdinalIgnoreCase) || a.Equals("/uninstall", StringComparison.OrdinalIgnoreCase));
        string path = Path.GetFullPath(args.Last());
        foreach (Type type in Assembly.LoadFrom(path).GetExportedTypes())
        {
            RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if (run == null || !run.RunInstaller || !typeof(Installer).IsAssignableFrom(type)) continue;
            Installer installer = (Installer)Activator.CreateInstance(type);
            installer.Context = new InstallContext();
            installer.Context.Parameters["assemblypath"] = path;
            IDictionary state = new Hashtable();
            if (uninstall)
            {
                installer.Uninstall(state);
            }
            else
            {
                installer.Install(state);
                installer.Commit(state);
            }
            Console.WriteLine((uninstall ? "Uninstalled: " : "Installed: ") + type.FullName);
        }
        return 0;
    }
}
