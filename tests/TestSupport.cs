/*
 * Gives every test a clean start: a new temp program directory copied from standins,
 * Km_BalanceParm reset to its first values, and helpers for building items and drivers. It also
 * starts the store service and answers modal dialogs from a WinForms timer. Handlers and controls
 * are reached through reflection by name. The pages keep their settings in statics, so tests run
 * one at a time.
 */
using km_balance_c;
using km_balance_c.Comm_Frm;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// 程序的设置是静态的, 测试依次执行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BalanceTool.Tests
{
    /// <summary>
    /// 测试的程序目录、商品、驱动, 以及店铺服务的替身
    /// </summary>
    static class TestSupport
    {
        public static readonly string OutDir = Path.GetDirectoryName(typeof(TestSupport).Assembly.Location);
        /// <summary>
        /// Snapshot of every public static of Km_BalanceParm, taken when TestSupport is first used,
        /// before any test has changed them.
        /// </summary>
        private static readonly FieldInfo[] ParmFields = typeof(Km_BalanceParm).GetFields(BindingFlags.Public | BindingFlags.Static);
        private static readonly object[] ParmDefaults = ParmFields.Select(f => f.GetValue(null)).ToArray();

        /// <summary>
        /// 新的程序目录(含替身), Km_BalanceParm恢复为启动时的值并按程序的方式设置
        /// </summary>
        public static string NewProgramDir()
        {
            for (int i = 0; i < ParmFields.Length; i++)
            {
                ParmFields[i].SetValue(null, ParmDefaults[i]);
            }
            // Restoring a snapshot gives back the same list object, which an earlier test may have
            // filled. A new list is therefore assigned, and the cached driver is dropped as well.
            Km_BalanceParm.ListIPAddress = new List<IPModle>();
            Km_Balance_Factory.balance = null;
            string dir = Path.Combine(Path.GetTempPath(), "kmtest_" + Guid.NewGuid().ToString("N"));
            // cp -a copies the whole standins tree into a GUID-named directory, so no two tests
            // share files.
            Run("cp", "-a \"" + Path.Combine(OutDir, "standins") + "\" \"" + dir + "\"");
            // Drive C: under Mono: c:\output1.txt (0103) is the file c:/output1.txt below the current directory
            Directory.CreateDirectory(Path.Combine(dir, "c:"));
            Km_BalanceParm.FileDir = dir;
            Km_BalanceParm.IniFileName = dir + "\\balance.ini";
            Km_BalanceParm.PLUFileName = dir + "\\output.txt";
            // Relative paths must resolve inside the new directory, and FileDir must be set,
            // before IniDefaultData writes the default option files.
            Directory.SetCurrentDirectory(dir);
            new Km_BalanceForm_Page3().IniDefaultData();
            return dir;
        }

        /// <summary>
        /// Page1的商品表, 前n个商品选中
        /// </summary>
        public static DataTable Items(int n = 3)
        {
            DataTable dt = Km_BalanceForm_Page1.NewItemTable();
            string[][] items =
            {
                new[] { "1", "6000101", "00101", "西红柿", "3.98", "3.50", "3.68", "5", "1", "1", "S001", "01", "0101", "斤" },
                new[] { "2", "6000104", "00104", "鲈鱼", "39.60", "36.00", "38.00", "1", "1", "2", "S002", "02", "0201", "公斤" },
                new[] { "3", "6000106", "00106", "香蕉", "2.99", "0", "2.80", "3", "0", "", "S001", "01", "0101", "个" },
                new[] { "4", "6000102", "00102", "黄瓜", "4.50", "0", "4.20", "4", "1", "1", "S001", "01", "0101", "斤" }
            };
            for (int i = 0; i < items.Length; i++)
            {
                DataRow dr = dt.NewRow();
                foreach (DataColumn column in dt.Columns)
                {
                    // Every column starts as "" so the columns not listed below hold text instead
                    // of DBNull.
                    dr[column] = "";
                }
                string[] item = items[i];
                dr["id"] = item[0]; dr["flow_id"] = item[0]; dr["item_no"] = item[1]; dr["item_subno"] = item[2];
                dr["item_name"] = item[3]; dr["item_subname"] = item[3]; dr["sale_price"] = item[4]; dr["spec_price"] = item[5];
                dr["vip_price"] = item[6]; dr["valid_days"] = item[7]; dr["weighing"] = item[8]; dr["unit"] = item[9];
                dr["sup_no"] = item[10]; dr["partno"] = item[11]; dr["item_clsno"] = item[12]; dr["unit_no"] = item[13];
                dr["tare"] = "0"; dr["packtype"] = "0"; dr["packweight"] = "0"; dr["packerror"] = "0";
                // With the default n = 3, 西红柿, 鲈鱼 and 香蕉 are chosen and 黄瓜 is not.
                dr["auto_flag"] = i < n ? "1" : "0";
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// 工厂建立的驱动; 秤(选中)经驱动保存再读回, 如同传秤设置页
        /// </summary>
        public static Km_Balance_Class Driver(string code, params string[] ips)
        {
            // Matching code plus ":" picks exactly that type code. First throws if no type has it.
            Km_Balance_Class balance = Km_Balance_Factory.CreateBalance(Km_Balance_Factory.BalanceTypes.First(t => t.StartsWith(code + ":")));
            // One chosen scale per address, numbered 1, 2 and so on, with empty supplier, class
            // and department filters. With no addresses the list is empty.
            List<IPModle> list = ips.Select((ip, i) => new IPModle
            {
                IsChoose = "1", IPAddress = ip, BalanceName = (i + 1).ToString(), Port = "3001", Memo = "",
                SupNo = "", ClassNo = "", DeptNo = "", BalanceType = balance.TypeName
            }).ToList();
            balance.SetIpToIniFile(list);
            if (code == "1301")
            {
                // The LBMNC path that the first read of a missing RLS1000.ini writes
                new Km_IniFile(balance.DefaultIpFile).WriteString("CONFIG", "容大RSL1000条码标签秤软件LBMNC安装路径", Km_BalanceParm.FileDir + "\\");
            }
            // The scales are reread from the driver's file, so the tests see what a saved
            // configuration yields.
            Km_BalanceParm.ListIPAddress = balance.GetIpByIniFile();
            return balance;
        }

        /// <summary>
        /// 启动店铺服务替身, 返回地址; 测试进程结束(标准输入关闭)时服务随之结束
        /// </summary>
        private static readonly List<Process> Services = new List<Process>();

        public static string StartStoreService(string data = null)
        {
            string script = Path.GetFullPath(Path.Combine(OutDir, "..", "..", "stubs", "store_service", "store_service.py"));
            // Port 0 lets the OS pick a free port, and the optional data argument is passed
            // through quoted.
            Process process = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" --stdin --port 0" + (data == null ? "" : " --data \"" + data + "\""))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Blocks until the service prints its first line, which must be "listening on "
            // followed by the address returned.
            string listening = process.StandardOutput.ReadLine();
            Assert.StartsWith("listening on ", listening);
            // Kept here so the process stays referenced with its stdin open for the rest of the
            // run.
            Services.Add(process);
            return listening.Substring("listening on ".Length);
        }

        /// <summary>
        /// 自动回答对话框: 每隔100毫秒把打开的窗体交给answer(返回true表示已处理), 消息框的文字记入Messages并关闭
        /// </summary>
        public static readonly List<string> Messages = new List<string>();
        private static Timer dialogTimer;

        public static void AnswerDialogs(Func<Form, bool> answer = null)
        {
            Messages.Clear();
            dialogTimer?.Dispose();
            // Only one timer runs, since the previous one is disposed. A WinForms timer ticks only
            // while a message loop runs, which a modal dialog or message box supplies even inside
            // a synchronous test.
            dialogTimer = new Timer { Interval = 100 };
            HashSet<Form> answered = new HashSet<Form>();
            dialogTimer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // A form handled once is skipped on every later tick, because answered.Add
                    // returns true the first time. Forms the answer function declines fall through
                    // to the message box check.
                    if (answered.Contains(form) || (answer != null && answer(form) && answered.Add(form)))
                    {
                        continue;
                    }
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        // The box text is read from the form's private msgbox_text field before
                        // the box is closed.
                        Messages.Add(form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form).ToString());
                        form.Close();
                    }
                }
            };
            dialogTimer.Start();
        }

        /// <summary>
        /// 窗体的所有控件
        /// </summary>
        public static IEnumerable<Control> All(Control parent)
        {
            // Depth-first: each control comes before its own children.
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c))
                {
                    yield return child;
                }
            }
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Matches on both type and Name. First throws if nothing matches.
            return All(parent).OfType<T>().First(c => c.Name == name);
        }

        /// <summary>
        /// 调用窗体的事件处理(如按钮的Click)
        /// </summary>
        public static void Click(object form, string handler)
        {
            // Calls a private (sender, EventArgs) handler with the form as sender and
            // EventArgs.Empty, including timer handlers.
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        /// <summary>
        /// 对话框中稍后调用(对话框可能再弹出消息框)
        /// </summary>
        public static void ClickLater(Form form, string handler)
        {
            // Posting the click lets the timer tick return first. A message box the handler opens
            // can then be answered by a later tick instead of blocking this one.
            form.BeginInvoke((Action)(() => Click(form, handler)));
        }

        public static void Run(string file, string args)
        {
            using (Process process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }
    }
}
