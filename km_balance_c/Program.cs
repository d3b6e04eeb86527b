/*
 * Entry point: the command-line words are joined with spaces into MainParm before the main balance
 * form is created and run.
 */
using System;
using System.Windows.Forms;

namespace km_balance_c
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点; 命令行(以空格分隔的各段)为传秤参数
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Km_BalanceParm.MainParm = string.Join(" ", args);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Km_BalanceForm());
        }
    }
}
