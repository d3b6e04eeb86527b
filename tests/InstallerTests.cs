/*
 * Runs the setup installer's Install, Commit and Uninstall against the current user's Run key. The
 * test checks that a start-up value pointing to BalanceTool\km_balance_c.exe is written and then
 * removed. It also checks that both steps are logged in installer.log beside assemblypath.
 */
using System.Collections;
using System.Configuration.Install;
using System.IO;
using BalanceSetupInstaller;
using Microsoft.Win32;
using Xunit;

namespace BalanceTool.Tests
{
    public class InstallerTests
    {
        private const string RunPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

        [Fact]
        public void InstallWritesRunValue_UninstallRemovesIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "InstallerTests_" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // Windows always has the Run key; a fresh Mono registry does not.
            Registry.CurrentUser.CreateSubKey(RunPath).Dispose();
            try
            {
                // What installutil does: Context carries "assemblypath", then Install + Commit, later Uninstall.
                var installer = new MainInstaller { Context = new InstallContext() };
                // The installer derives the program path and the log path from this path's folder.
                installer.Context.Parameters["assemblypath"] = Path.Combine(dir, "BalanceSetupInstaller.dll");
                IDictionary state = new Hashtable();

                installer.Install(state);
                installer.Commit(state);
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RunPath))
                    Assert.Equal(Path.Combine(dir, "BalanceTool", "km_balance_c.exe"), rk.GetValue("QuanerelBalanceTool"));

                installer.Uninstall(state);
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RunPath))
                    Assert.Null(rk.GetValue("QuanerelBalanceTool"));

                string log = File.ReadAllText(Path.Combine(dir, "installer.log"));
                Assert.Contains("注册表设置成功", log);
                Assert.Contains("注册表删除成功", log);
            }
            finally
            {
                // Only the temporary folder is removed here.
                Directory.Delete(dir, true);
            }
        }
    }
}
