/*
 * Registers a tool to start at user logon, and unregisters it on uninstall. Install writes the
 * executable's path as a value under the current user's Run registry key, and Uninstall deletes
 * that value. Both take their directory from the installer's "assemblypath" parameter and append
 * timestamped lines to installer.log there. Registry errors are caught and only logged, so the
 * setup carries on.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using System.Configuration.Install;
using System.Collections.Generic;

namespace BalanceSetupInstaller
{
    [RunInstaller(true)]
    public class MainInstaller : Installer
    {
        /// <summary>
        /// This is the Run key relative to HKEY_CURRENT_USER, and each value under it names a
        /// program Windows starts at logon.
        /// </summary>
        private static string REGISTRY_PATH = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";
        /// <summary>
        /// Install and Uninstall share this value name, so Uninstall deletes exactly the value
        /// Install wrote.
        /// </summary>
        private static string REGISTRY_KEY_APPLICATION_NAME = "QuanerelBalanceTool";

        private IContainer components = null;

        public MainInstaller()
        {
            InitializeComponent();
        }

        private void Log(string directory, string content)
        {
            string filePath = Path.Combine(directory, "installer.log");
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string logContent = timestamp + " " + content;
            // AppendAllLines creates the log file if it is absent, then adds the line.
            File.AppendAllLines(filePath, new List<string>() { logContent });
        }

        private string getUserInstallDirectory()
        {
            // "assemblypath" holds the installer assembly's full path, so C:\App\Setup.dll yields
            // C:\App.
            string setupFileFullPath = Context.Parameters["assemblypath"];
            return Path.GetDirectoryName(setupFileFullPath);
        }

        /// <summary>
        ///     自定义安装逻辑
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            string directory = getUserInstallDirectory();
            // For C:\App this gives C:\App\BalanceTool\km_balance_c.exe, and the file's existence
            // is not checked.
            string exeFilePath = Path.Combine(directory, "BalanceTool", "km_balance_c.exe");
            Log(directory, "Install:exeFilePath=" + exeFilePath);

            try
            {
                // If the key is absent, OpenSubKey returns null and SetValue throws, which the
                // catch below logs.
                using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true))
                {
                    rk.SetValue(REGISTRY_KEY_APPLICATION_NAME, exeFilePath);
                }

                Log(directory, "注册表设置成功");
            }
            catch (Exception)
            {
                Log(directory, "注册表设置失败");
            }
        }

        /// <summary>
        ///     自定义卸载逻辑
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            string directory = getUserInstallDirectory();
            Log(directory, "Uninstall");

            try
            {
                using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true))
                {
                    // DeleteValue throws if the value is already gone, so that case is logged as a
                    // failure.
                    rk.DeleteValue(REGISTRY_KEY_APPLICATION_NAME);
                }

                Log(directory, "注册表删除成功");
            }
            catch (Exception)
            {
                Log(directory, "注册表删除失败");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    };
}
