/*
 * xUnit tests for the scale drivers that send through a vendor library. Each test sets up a fresh
 * program folder with TestSupport and builds the driver for a type code. It then calls
 * Balance_Trans or Balance_Exp. Results are checked in three places: the return value, the Err
 * messages, the per-scale BalanceResults, and the files the scale received under dir\scales\<ip>.
 */
using km_balance_c;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace BalanceTool.Tests
{
    /// <summary>
    /// The drivers that send through a vendor library (stand-ins built from stubs/native/)
    /// </summary>
    public class DriverLibraryTests
    {
        /// <summary>
        /// Set by Driver or by the test itself. Every file check reads under this folder.
        /// </summary>
        private string dir;

        /// <summary>
        /// The driver of the type with the scale at 127.0.0.1, in a fresh program folder
        /// </summary>
        private Km_Balance_Class Driver(string code)
        {
            // A new folder for each test, so the files written by one send cannot satisfy another
            // test's checks.
            dir = TestSupport.NewProgramDir();
            return TestSupport.Driver(code, "127.0.0.1");
        }

        /// <summary>
        /// The chosen items, as page 1 hands them to the driver (西红柿, 鲈鱼, 香蕉; 黄瓜 is not chosen)
        /// </summary>
        private static DataTable Chosen()
        {
            DataTable dt = TestSupport.Items(3);
            // Select returns an array, so removing rows inside this loop does not disturb the
            // loop.
            foreach (DataRow dr in dt.Select("auto_flag <> '1'"))
            {
                dt.Rows.Remove(dr);
            }
            return dt;
        }

        [Theory]
        [InlineData("0101", "plu.txt", "传称完成！", "1,00101,0,3.98,0,0,0,5,0,0.000,0,0,0,西红柿,西红柿,", "3,00106,0,2.99,0,0,0,3,0,0.000,1,")]
        [InlineData("0102", "plu.txt", "传称完成！", "1,00101,0,3.98,0,1,0,5,0,0.000,0,0,0,西红柿,西红柿,", "3,00106,0,2.99,0,3,0,3,")]
        [InlineData("0103", "plu.txt", "0103托利多Acs-JJ(bCom):IP[127.0.0.1]传秤结果：success", "1,00101,0,3.980,0,1,0,5,0,0,0,0,0,西红柿,", "3,00106,0,2.990,")]
        [InlineData("0104", "plu.txt", "传称完成！", "1,00101,0,3.98,0,1,,5,0,0.000,0,0,0,西红柿,西红柿,7,", "3,00106,0,2.99,0,3,,3,")]
        [InlineData("0105", "Item.xml", "IP:[127.0.0.1]传称结果:OK", "<PLU>00101</PLU>", "ValueTypeCode=\"BasePrice\">2.99</ItemPrice>")]
        [InlineData("0205", "plu.txt", "[IP: 127.0.0.1]传称完成！", "1\t00101\t22\t0\t西红柿\t\t\t3.98\t3.68\t1\t", "3\t00106\t22\t0\t香蕉\t\t\t2.99\t2.80\t4\t")]
        [InlineData("0902", "plu.txt", "[IP:127.0.0.1]传秤成功！", "1,西红柿,00101,3.98,", "3,香蕉,00106,2.99,")]
        [InlineData("1301", "plu.txt", "容大条码秤(RLS1000)127.0.0.1 传输完成", "Lfcode=1 Code=00101 PluName=西红柿 BarCode=40 UnitPrice=398 WeightUnit=1", "PluName=香蕉 BarCode=40 UnitPrice=299 WeightUnit=2")]
        [InlineData("1302", "plu.txt", "容大条码秤(LS015)127.0.0.1 传输完成", "\"PluName\":\"西红柿\",\"LFCode\":1,\"Code\":\"00101\",\"BarCode\":40,\"UnitPrice\":398", "\"PluName\":\"香蕉\",\"LFCode\":3")]
        [InlineData("2002", "plu.txt", "IP127.0.0.1传秤成功！", "LFCode=101 Code=00101 Name=西红柿 BarCode=0 UnitPrice=398 WeightUnit=0", "LFCode=106 Code=00106 Name=香蕉 BarCode=0 UnitPrice=299 WeightUnit=1")]
        public void Trans_SendsTheChosenItemsToTheScale(string code, string file, string done, string first, string third)
        {
            Km_Balance_Class balance = Driver(code);
            // Balance_Trans returns 1 for a finished send. Err gathers the messages, and a
            // BalanceResults entry with Status -1 marks a scale that failed.
            Assert.Equal(1, balance.Balance_Trans(Chosen()));
            Assert.Contains(done, balance.Err);
            Assert.DoesNotContain(balance.Err, e => e.Contains("失败"));
            Assert.DoesNotContain(balance.BalanceResults, r => r.Status == -1);
            string text = File.ReadAllText(Path.Combine(dir, "scales", "127.0.0.1", file));
            Assert.Contains(first, text);
            Assert.Contains(third, text);
            // The second chosen item is checked only by name, since its record layout differs for
            // each type.
            Assert.Contains("鲈鱼", text);
        }

        [Fact]
        public void Trans_2002ClosesTheConnectionWhenNoItemMatchesTheScale()
        {
            Km_Balance_Class balance = Driver("2002");
            // With supplier S009 no chosen item belongs to the scale. The sixteen sends below go
            // through that no-match path.
            Km_BalanceParm.ListIPAddress[0].SupNo = "S009";
            for (int i = 0; i < 16; i++)   // the stand-in has 16 connections
            {
                balance.Balance_Trans(Chosen());
            }
            Km_BalanceParm.ListIPAddress[0].SupNo = "";
            // This send succeeds only if the earlier no-match sends released their connections.
            balance.Balance_Trans(Chosen());
            Assert.Contains("IP127.0.0.1传秤成功！", balance.Err);
        }

        [Fact]
        public void Trans_0205BatchFailureIsReported()
        {
            Km_Balance_Class balance = Driver("0205");
            // With LSM3Mode "1" the items go as one batch. A single failed result is then
            // expected, not one per item.
            Km_BalanceParm.LSM3Mode = "1";
            // A folder with the file's name makes the write to the scale fail.
            Directory.CreateDirectory(Path.Combine(dir, "scales", "127.0.0.1", "plu.txt"));   // the scale cannot take the file
            balance.Balance_Trans(Chosen());
            Assert.Equal(-1, Assert.Single(balance.BalanceResults).Status);
        }

        [Fact]
        public void Trans_Rls1000SendsEachScaleItsItemsMessagesAndHotKeys()
        {
            dir = TestSupport.NewProgramDir();
            // Two scales: with supplier S002 the second scale gets one line, while the first gets
            // every chosen row.
            Km_Balance_Class balance = TestSupport.Driver("1301", "127.0.0.1", "127.0.0.2");
            Km_BalanceParm.ListIPAddress[1].SupNo = "S002";   // the second scale takes 鲈鱼 alone
            Km_BalanceParm.HotKey = "YES";
            DataTable dt = Chosen();
            // Only this row has other2, so exactly one plu.txt line carries Message1=1.
            dt.Rows[0]["other2"] = "产地:山东";
            dt.Rows[1]["flow_id"] = "";   // the hot key is then the item code 00104
            // Copies of the third row with flow_id 4 to 99 bring the table to 99 rows, far more
            // than fit on the hot-key pages.
            for (int i = 4; i < 100; i++)
            {
                dt.ImportRow(dt.Rows[2]);
                dt.Rows[dt.Rows.Count - 1]["flow_id"] = i.ToString();
            }
            Assert.Equal(1, balance.Balance_Trans(dt));
            string first = Path.Combine(dir, "scales", "127.0.0.1");
            Assert.Single(File.ReadAllLines(Path.Combine(first, "plu.txt")), l => l.Contains(" Message1=1 "));
            string hotkeys = File.ReadAllText(Path.Combine(first, "hotkey.txt"));
            Assert.Contains(": PLU 104\n", hotkeys);
            // Keys run up to page 1 key 15 and stop before key 16.
            Assert.Contains("page 1 key 15: PLU ", hotkeys);
            Assert.DoesNotContain("page 1 key 16: ", hotkeys);
            Assert.Single(File.ReadAllLines(Path.Combine(dir, "scales", "127.0.0.2", "plu.txt")));
        }

        /// <summary>
        /// n chosen rows for 1302's hotkeys: 西红柿 first, with no flow_id (as the store service sends
        /// it), then rows with flow_id 201, 202, ... (copies of 鲈鱼 past the third)
        /// </summary>
        private static DataTable HotkeyRows(int n)
        {
            Km_BalanceParm.HotKey = "YES";
            DataTable dt = Chosen();
            for (int i = 0; i < n; i++)
            {
                if (i >= 3)
                {
                    // Rows past the third are copies of row 1 (鲈鱼). The row count then reaches n,
                    // and each row gets its own flow_id.
                    dt.Rows.Add(dt.Rows[1].ItemArray);
                }
                // Row i gets flow_id 200+i, so for n = 88 the last row has 287. Row 0 keeps an
                // empty flow_id, so its hot key falls back to the item code.
                dt.Rows[i]["flow_id"] = i == 0 ? "" : (200 + i).ToString();
            }
            return dt;
        }

        [Fact]
        public void Trans_1302SendsTheHotkeysOnPagesOf84()
        {
            Km_Balance_Class balance = Driver("1302");
            Assert.Equal(1, balance.Balance_Trans(HotkeyRows(88)));   // 22 batches of four
            Assert.Contains("容大条码秤(LS015)127.0.0.1 传输完成", balance.Err);
            string text = File.ReadAllText(Path.Combine(dir, "scales", "127.0.0.1", "hotkey.txt"));
            Assert.Contains("page 0 key 1: PLU 101\n", text);   // item_subno 00101
            // There are 88 hot keys: page 0 holds rows 0 to 83, and page 1 holds rows 84 to 87.
            // Its key 4 is row 87, flow_id 287.
            Assert.Contains("page 1 key 4: PLU 287\n", text);
            Assert.DoesNotContain("page 1 key 5:", text);
        }

        [Fact]
        public void Trans_1302ReportsAFailedHotkeyPage()
        {
            Km_Balance_Class balance = Driver("1302");
            Directory.CreateDirectory(Path.Combine(dir, "scales", "127.0.0.1", "hotkey.txt"));   // the scale takes no hotkeys
            // The send still returns 1: a failed hot-key page is only reported in Err.
            Assert.Equal(1, balance.Balance_Trans(HotkeyRows(84)));
            // With 84 rows everything fits on page 0. The message names 283, the flow_id of the
            // last row on that page (200+83).
            Assert.Contains("283热键第0页传输失败!", balance.Err);
        }

        [Fact]
        public void Trans_0902SetsEachScalesOwnResult()
        {
            dir = TestSupport.NewProgramDir();
            // The failing scale is listed first. The second scale's success then shows that one
            // scale's failure does not carry over to the next.
            Km_Balance_Class balance = TestSupport.Driver("0902", "127.0.0.3", "127.0.0.1");
            Directory.CreateDirectory(Path.Combine(dir, "scales", "127.0.0.3", "plu.txt"));   // the scale 127.0.0.3 takes nothing
            Assert.Equal(1, balance.Balance_Trans(Chosen()));
            Assert.Equal(-1, balance.BalanceResults.Single(r => r.Ip == "127.0.0.3").Status);
            Assert.Equal(1, balance.BalanceResults.Single(r => r.Ip == "127.0.0.1").Status);
        }

        [Theory]
        [InlineData("0101", "output.txt", "1,00101,0,3.98,0,0,0,5,0,0.000,0,0,0,西红柿,西红柿,", "3,00106,0,2.99,")]
        [InlineData("0102", "output.txt", "1,00101,0,3.98,0,1,0,5,", "3,00106,0,2.99,")]
        [InlineData("0103", "output.txt", "1,00101,0,3.980,0,1,0,5,", "3,00106,0,2.990,")]
        [InlineData("0104", "output.txt", "1,00101,0,3.98,0,1,,5,", "3,00106,0,2.99,")]
        [InlineData("0205", "output.txt", "1\t00101\t22\t0\t西红柿\t\t\t3.98\t", "3\t00106\t22\t0\t香蕉\t\t\t2.99\t")]
        [InlineData("0902", "output.txt", "1,西红柿,00101,3.98,", "3,香蕉,00106,2.99,")]
        [InlineData("1301", "plu.txt", "Lfcode=1 Code=00101 PluName=西红柿 BarCode=40 UnitPrice=398", "PluName=香蕉 BarCode=40 UnitPrice=299 WeightUnit=4 Deptment=1 Tare=0 ShlefTime=3 PackageType=0 PackageWeight=0 Tolerance=0 Message1=0 ")]
        public void Exp_AfterASendWritesThePluFile(string code, string file, string first, string third)
        {
            Km_Balance_Class balance = Driver(code);
            // A send runs first, so the drivers that write their files while sending have done so.
            // The export is read back from dir as GB2312.
            Km_BalanceParm.AutoTrans = "1";   // 1301 shows no message box after the export
            balance.Balance_Trans(Chosen());   // 0103 and 0902 write a file per scale while sending
            Assert.True(balance.Balance_Exp(Chosen()));
            string text = File.ReadAllText(Path.Combine(dir, file), Encoding.GetEncoding("GB2312"));
            Assert.Contains(first, text);
            Assert.Contains(third, text);
            Assert.Contains("鲈鱼", text);
        }

        [Theory]
        [InlineData("0102", "0")]
        [InlineData("0102", "1")]
        [InlineData("0104", "0")]
        [InlineData("0104", "1")]
        public void Trans_ToTwoScalesListsThemUnderOneConfigAndSendsEachItsItems(string code, string byClass)
        {
            dir = TestSupport.NewProgramDir();
            Km_Balance_Class balance = TestSupport.Driver(code, "127.0.0.1", "127.0.0.2");
            // tld_balancebyitemcls decides whether items are split by item class. With "0" the
            // second scale still gets 西红柿 even though its supplier is S002; with "1" it does not.
            new Km_IniFile(Km_BalanceParm.IniFileName).WriteString("app_env", "tld_balancebyitemcls", byClass);
            Km_BalanceParm.ListIPAddress[1].SupNo = "S002";
            Km_BalanceParm.FileBySup = "1";
            TestSupport.AnswerDialogs();   // 不强制分文件
            Assert.Equal(1, balance.Balance_Trans(Chosen()));
            // Both scales must appear under a single [CONFIG] block with THREADNUM=2, not as two
            // configs.
            Assert.Single(Regex.Matches(File.ReadAllText(Path.Combine(dir, "address_all.ini")), @"\[CONFIG\]\r\nTHREADNUM=2\r\n"));
            Assert.Contains("西红柿", File.ReadAllText(Path.Combine(dir, "scales", "127.0.0.1", "plu.txt")));
            Assert.Equal(byClass == "0", File.ReadAllText(Path.Combine(dir, "scales", "127.0.0.2", "plu.txt")).Contains("西红柿"));
            // The PLU file is deleted so that its presence afterwards can only come from the
            // export.
            File.Delete(Km_BalanceParm.PLUFileName);
            Assert.True(balance.Balance_Exp(Chosen()));
            Assert.True(File.Exists(Km_BalanceParm.PLUFileName));
        }

        [Theory]
        [InlineData("0101")]
        [InlineData("0102")]
        [InlineData("0103")]
        [InlineData("0104")]
        [InlineData("0801")]
        public void Exp_SplitBySupplierWritesAFilePerSupplier(string code)
        {
            Km_Balance_Class balance = Driver(code);
            Km_BalanceParm.FileBySup = "1";
            // The predicate closes a MessageBoxForm with OK. The assignment inside it sets the
            // result and makes the check true.
            TestSupport.AnswerDialogs(dialog => dialog.GetType().Name == "MessageBoxForm" && (dialog.DialogResult = DialogResult.OK) == DialogResult.OK);   // 强制分文件
            Assert.True(balance.Balance_Exp(Chosen()));
            TestSupport.AnswerDialogs();
            // The message names output[2个供应商].txt, while the files actually written are
            // outputS001.txt and outputS002.txt, one per supplier.
            Assert.Contains("已经成功导出商品文件到" + dir + "\\output[2个供应商].txt文件", balance.Err);
            Assert.Contains("香蕉", File.ReadAllText(Path.Combine(dir, "outputS001.txt"), Encoding.GetEncoding("GB2312")));
            Assert.Contains("鲈鱼", File.ReadAllText(Path.Combine(dir, "outputS002.txt"), Encoding.GetEncoding("GB2312")));
        }

        [Fact]
        public void Bplusnew0105_SendsWellFormedItemsToEachChosenScale()
        {
            dir = TestSupport.NewProgramDir();
            Km_Balance_Class balance = TestSupport.Driver("0105", "127.0.0.1", "127.0.0.2");
            DataTable dt = Chosen();
            // The & must come out escaped, or Item.xml would not load. An empty vip_price makes
            // the member price fall back to the sale price.
            dt.Rows[0]["item_name"] = dt.Rows[0]["item_subname"] = "西红柿&番茄";
            dt.Rows[0]["vip_price"] = "";
            Assert.Equal(1, balance.Balance_Trans(dt));
            XmlDocument item = new XmlDocument();
            item.Load(Path.Combine(dir, "scales", "127.0.0.2", "Item.xml"));
            Assert.Equal("西红柿&番茄", item.SelectSingleNode("//Description").InnerText);
            Assert.Equal("3.98", item.SelectSingleNode("//ItemPrice[@index='1']").InnerText);   // no member price: the sale price
            // With no scale chosen the send returns -1.
            Km_BalanceParm.ListIPAddress.ForEach(ip => ip.IsChoose = "0");
            Assert.Equal(-1, balance.Balance_Trans(dt));
        }

        [Theory]
        [InlineData("0104", "Transfereth.dll", "[0104:托利多bPlus]缺少动态库文件{0}\\Transfereth.dll")]
        [InlineData("0205", "AclasSDK.dll", "{0}\\AclasSDK.dll不存在系统请检查!")]
        [InlineData("0205", "AclasSDKConsole.exe", "{0}\\AclasSDKConsole.exe不存在系统请检查!")]
        [InlineData("0902", "DB3API.dll", "[0902:数衡DB3API电子秤] 根目录下 DB3API.dll 不存在！")]
        [InlineData("1301", "RTSCALEDRV.DLL", "{0}\\RTSCALEDRV.DLL不存在系统请检查!")]
        [InlineData("1302", "rtslabelscale.dll", "{0}\\rtslabelscale.dll不存在系统请检查!")]
        [InlineData("2002", "MBLSDRV.dll", "缺失传秤关键文件 {0}\\MBLSDRV.dll")]
        [InlineData("0309", "digicon.exe", "digicon.exe不存在系统请检查!")]
        [InlineData("0702", "DibalCOM/dibalcom.exe", "0702:迪宝L系列电子秤dibalcom路径不正确,dibalcom.exe不存在!!")]
        [InlineData("0703", "Dibalscop.dll", "缺失传秤关键文件 {0}\\Dibalscop.dll")]
        [InlineData("0801", "SxCOM/Fce32.dll", "动态库文件 Fce32.dll不存在!")]
        public void Trans_WithoutTheLibraryFails(string code, string file, string message)
        {
            Km_Balance_Class balance = Driver(code);
            // Only the named library is removed. The send must then stop with -1 before any scale
            // folder is created.
            File.Delete(Path.Combine(dir, file));
            Assert.Equal(-1, balance.Balance_Trans(Chosen()));
            Assert.Contains(string.Format(message, Km_BalanceParm.FileDir), balance.Err);
            Assert.False(Directory.Exists(Path.Combine(dir, "scales")));
        }
    }
}
