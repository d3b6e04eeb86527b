/*
 * xUnit tests for drivers that hand items to an external tool or library, plus the ZipHelper
 * archive routines. Each driver test builds a fresh program folder and sends items to one or more
 * scales. It then reads what the scale received, waiting for the tool's log first when the driver
 * returns before the tool has finished. The zip tests build small folders and check the unpacked
 * or replaced files.
 */
using km_balance_c;
using km_balance_c.Comm_Frm;
using km_balance_c.Km_Balance_All;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BalanceTool.Tests
{
    /// <summary>
    /// The drivers that hand their items to a vendor tool or library (stand-ins under stubs/), and ZipHelper
    /// </summary>
    public class DriverToolTests
    {
        private string dir;

        /// <summary>
        /// Sends the three chosen items (of four) to the scale at 127.0.0.1; returns what the driver returned
        /// </summary>
        private int Trans(Km_Balance_Class balance)
        {
            // Items(3) is passed unfiltered, so the driver itself must skip the unchosen row.
            // Scale checks that it did.
            return balance.Balance_Trans(TestSupport.Items(3));
        }

        /// <summary>
        /// What the scale at 127.0.0.1 received; waits for the tool's log first where the driver does not wait for its tool
        /// </summary>
        private string Scale(string file, string toolLog = null)
        {
            // Waits up to 100 × 100 ms, ten seconds, for the tool's log. It then reads the scale
            // file regardless.
            for (int i = 0; i < 100 && toolLog != null && !File.Exists(Path.Combine(dir, toolLog)); i++) Thread.Sleep(100);
            string text = File.ReadAllText(Path.Combine(dir, "scales", "127.0.0.1", file));
            Assert.DoesNotContain("黄瓜", text);   // the item not chosen
            return text;
        }

        [Fact]
        public void Sm120_0309_DigiconSendsCsv()
        {
            dir = TestSupport.NewProgramDir();
            Km_Balance_Class balance = TestSupport.Driver("0309", "127.0.0.1");
            Assert.Equal(1, Trans(balance));
            Assert.Contains("[127.0.0.1:3001]传秤成功!", balance.Err);
            string text = Scale("plu_import.csv");
            Assert.Contains("00101,00101,西红柿", text);
            Assert.Contains("00106,00106,香蕉", text);
        }

        [Fact]
        public void Dibao0702_DibalcomSendsRecords()
        {
            dir = TestSupport.NewProgramDir();
            Km_Balance_Class balance = TestSupport.Driver("0702", "127.0.0.1", "127.0.0.2");
            // Prefixing "0" makes the scale numbers two digits. Each record then begins with 01 or
            // 02.
            Km_BalanceParm.ListIPAddress.ForEach(s => s.BalanceName = "0" + s.BalanceName);   // 秤号 01, 02
            DataTable dt = TestSupport.Items();
            dt.Rows[2]["item_subno"] = "100106";
            Assert.Equal(1, balance.Balance_Trans(dt));
            string text = Scale("dibalcom.txt");
            Assert.Contains("01L200A000101001", text);   // scale, group, PLU 000101, label 001
            Assert.Contains("01L300000104", text);
            // A six-digit item_subno is used as the PLU as it is, not padded.
            Assert.Contains("01L200A100106003", text);   // a six-digit PLU whole
            // No record may carry PLU 000102.
            Assert.DoesNotContain("000102", text);
            Assert.Contains("02L200A000101001", File.ReadAllText(Path.Combine(dir, "scales", "127.0.0.2", "dibalcom.txt")));
        }

        [Fact]
        public void Dibao0703_DibalscopSendsItems()
        {
            dir = TestSupport.NewProgramDir();
            Km_Balance_Class balance = TestSupport.Driver("0703", "127.0.0.1");
            Assert.Equal(1, Trans(balance));
            Assert.Contains("传输完成！", balance.Err);
            string text = Scale("dibalscopItems.txt");
            Assert.Contains("000101,101,", text);
            Assert.Contains(",西红柿,0,01,", text);
            Assert.Contains("000106,106,2.99,香蕉,1,01,", text);
        }

        [Fact]
        public void Bcscii0801_SxcomConvertsAndSends()
        {
            dir = TestSupport.NewProgramDir();
            TestSupport.Driver("0801", "127.0.0.1");
            // Choosing the type on page 2 sets Km_Balance_Factory.balance. That driver is used
            // below in place of the one from TestSupport.
            using (Km_BalanceForm_Page2 page2 = new Km_BalanceForm_Page2())
            {
                // picked on page2: its PLU file (SxCOM\output.txt, which RemoveBOM.bat reads) replaces bs_filename
                TestSupport.Find<ComboBox>(page2, "cmb_type").SelectedItem = Km_Balance_Factory.BalanceTypes.First(t => t.StartsWith("0801"));
            }
            Km_Balance_Class balance = Km_Balance_Factory.balance;
            Assert.Equal(1, Trans(balance));
            Assert.Empty(balance.BalanceResults);   // the driver lists only failed scales
            string text = Scale("PLST.txt");
            Assert.Contains("port=1025", text);
            Assert.Contains("PLST pcode=1 weighing=0 price=398.00 bartype=00 plu=6000101 valid_days=5 name=西红柿", text);
            Assert.Contains("plu=6000106 valid_days=3 name=香蕉", text);
        }

        [Fact]
        public void Bcscii0801_EachScaleWhoseFileFailsToConvertIsListed()
        {
            dir = TestSupport.NewProgramDir();
            Km_Balance_Class balance = TestSupport.Driver("0801", "127.0.0.1", "127.0.0.2");
            // With no row chosen there is no file to convert, so each scale shows up in
            // BalanceResults. The call still returns 1.
            Assert.Equal(1, balance.Balance_Trans(TestSupport.Items(0)));   // no item chosen: nothing to convert
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, balance.BalanceResults.Select(r => r.Ip));
        }

        [Fact]
        public void Bcscii0802_TransmitBatSendsToEachFolderScale()
        {
            dir = TestSupport.NewProgramDir();
            Km_Balance_Class balance = TestSupport.Driver("0802");   // the scales are SxCOMII\1, \2, ... (IP_Address.txt)
            Assert.Equal(1, Trans(balance));
            // The driver does not wait for Transmit.bat, so the read waits for the first folder's
            // Transmit.log.
            string text = Scale("PLU_ASC.csv", "SxCOMII/1/Transmit.log");
            Assert.Contains("0,398.00,00,6000101,5,西红柿,", text);
            Assert.Contains("1,299.00,00,6000106,3,香蕉,", text);
        }

        [Fact]
        public void Niks1401_SdlSyncSendsPluXml()
        {
            dir = TestSupport.NewProgramDir();
            // static paths, taken from FileDir when the type was first used: as at a fresh start
            Km_Niks.DefaultIpFile_ipxml = dir + @"\nicks\Ip.xml";
            Km_Niks.DefaultIpFile_ipini = dir + @"\nicks\ip.ini";
            Km_Niks.DefaultIpFile_ini = dir + @"\nks.ini";
            Km_Balance_Class balance = TestSupport.Driver("1401", "127.0.0.2", "127.0.0.1");
            Km_BalanceParm.ListIPAddress[0].IsChoose = "0";   // not chosen
            // Writes the list to the ini files and reads it back. The chosen flags must survive
            // the round trip in scale order.
            balance.SetIpToIniFile(Km_BalanceParm.ListIPAddress);
            Km_BalanceParm.ListIPAddress = balance.GetIpByIniFile();
            Assert.Equal(new[] { "0", "1" }, Km_BalanceParm.ListIPAddress.Select(s => s.IsChoose));
            DataTable dt = TestSupport.Items();
            dt.Rows[2]["item_name"] = "香蕉&苹果";
            Assert.Equal(1, balance.Balance_Trans(dt));
            Assert.Equal(1, balance.BalanceResults.Last().Status);
            string text = Scale("Plu.xml", "nicks/SDLSyncT.log");
            Assert.Contains("<PLUID>1</PLUID>\r\n <Name>西红柿</Name>", text);
            // The & arrives escaped in Plu.xml.
            Assert.Contains("<Name>香蕉&amp;苹果</Name>", text);
            File.Delete(Path.Combine(dir, "nicks", "SDLSyncT.exe"));   // the tool cannot start
            // Once the tool cannot start, both the return value and the last result become -1.
            Assert.Equal(-1, balance.Balance_Trans(dt));
            Assert.Equal(-1, balance.BalanceResults.Last().Status);
        }

        [Fact]
        public void Zip_CompressThenDecompress()
        {
            dir = TestSupport.NewProgramDir();
            Directory.CreateDirectory(dir + "/pkg/sub");
            File.WriteAllText(dir + "/pkg/a.txt", "A");
            File.WriteAllText(dir + "/pkg/sub/b.txt", "B");
            // Compressing the folder keeps its name, so the files unpack under out\pkg.
            Assert.True(ZipHelper.CompressFile(new[] { dir + "\\pkg" }, dir + "\\pkg.zip"));
            Assert.True(ZipHelper.DecomparessFile(dir + "\\pkg.zip", dir + "\\out"));
            Assert.Equal("A", File.ReadAllText(dir + "/out/pkg/a.txt"));
            Assert.Equal("B", File.ReadAllText(dir + "/out/pkg/sub/b.txt"));
        }

        [Fact]
        public void Zip_UnRarOrZipRunsWinrar()
        {
            dir = TestSupport.NewProgramDir();
            Directory.CreateDirectory(dir + "/pkg");
            File.WriteAllText(dir + "/pkg/a.txt", "A");
            ZipHelper.CompressFile(new[] { dir + "\\pkg" }, dir + "\\pkg.zip");
            Directory.CreateDirectory(dir + "/out/pkg");
            File.WriteAllText(dir + "/out/pkg/a.txt", "old");   // overwritten
            Assert.True(ZipHelper.UnRarOrZip(dir + "\\out", dir + "\\pkg.zip", true, ""));
            Assert.Equal("A", File.ReadAllText(dir + "/out/pkg/a.txt"));
            // A missing archive gives false.
            Assert.False(ZipHelper.UnRarOrZip(dir + "\\out", dir + "\\missing.rar", true, ""));
        }

        [Fact]
        public void Zip_UpFileApiReplacesFilesAndKeepsOldOnesInBak()
        {
            dir = TestSupport.NewProgramDir();
            Directory.CreateDirectory(dir + "/app");
            File.WriteAllText(dir + "/app/a.txt", "old");
            Directory.CreateDirectory(dir + "/pkg");
            File.WriteAllText(dir + "/pkg/a.txt", "new");
            File.WriteAllText(dir + "/pkg/c.txt", "C");
            // FastZip is called with recurse false, so only a.txt and c.txt go into the archive.
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(dir + "/update.zip", dir + "/pkg", false, "");   // a.txt, c.txt
            Assert.True(ZipHelper.UpFileApi(dir + "\\update.zip", dir + "\\unpack", dir + "\\app"));
            Assert.Equal("new", File.ReadAllText(dir + "/app/a.txt"));
            Assert.Equal("C", File.ReadAllText(dir + "/app/c.txt"));
            // Replaced files are kept in a folder named after the unpack path with "bak" appended.
            // Afterwards both the archive and the unpack folder are gone.
            Assert.Equal("old", File.ReadAllText(dir + "/unpackbak/a.txt"));
            Assert.False(File.Exists(dir + "/update.zip"));
            Assert.False(Directory.Exists(dir + "/unpack"));
        }
    }
}
