/*
 * Checks rules the drivers rely on: ini lookups, lenient number conversion, and the choice of item
 * rows for each scale.
 */
using km_balance_c;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BalanceTool.Tests
{
    /// <summary>
    /// 驱动依赖的规则: ini文件, 数值转换, 每台秤的商品
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void IniNamesIgnoreCaseAndSpacesAndWritingCreatesTheFile()
        {
            string file = Path.Combine(TestSupport.NewProgramDir(), "rule.ini");
            // Upper-case names with spaces around "=" must be found by lower-case lookups. Writing
            // into an existing section under another case must reuse that section.
            File.WriteAllText(file, "[CONFIG]\nTHREADNUM = 3\n\n[1]\nNAME=a\n");
            Km_IniFile ini = new Km_IniFile(file);
            Assert.Equal("3", ini.ReadString("config", "threadnum", "0"));
            ini.WriteString("Config", "Ip", "127.0.0.1");
            ini.WriteString("1", "name", "b");
            Assert.Equal("127.0.0.1", ini.ReadStringByFile(file, "CONFIG", "IP", ""));
            Assert.Equal("b", ini.ReadString("1", "NAME", ""));
            Assert.Equal("x", ini.ReadString("2", "NAME", "x"));
            // DeleteSection removes only the named section, section 1 survives, and
            // WriteStringByFile creates a missing file.
            ini.DeleteSection("config");
            Assert.Equal("0", ini.ReadString("CONFIG", "THREADNUM", "0"));
            Assert.Equal("b", ini.ReadString("1", "NAME", ""));
            string created = file + "2";
            new Km_IniFile().WriteStringByFile(created, "1", "IP", "127.0.0.2");
            Assert.Equal("127.0.0.2", new Km_IniFile(created).ReadString("1", "ip", ""));
        }

        [Fact]
        public void NumbersFromNullOrTextAreZero()
        {
            // Null, DBNull and non-numeric text all become zero. ToInt truncates, so " 12.9 "
            // gives 12, not 13.
            Assert.Equal(0, Km_ConverHelper.ToInt32(null));
            Assert.Equal(0, Km_ConverHelper.ToInt64(DBNull.Value));
            Assert.Equal(0m, Km_ConverHelper.ToDecimal("abc"));
            Assert.Equal(12, Km_ConverHelper.ToInt(" 12.9 "));
            Assert.Equal(3.98, Km_ConverHelper.ToDouble("3.98"));
        }

        [Fact]
        public void AScaleGetsItsSupplierClassAndDepartmentRows()
        {
            TestSupport.NewProgramDir();
            Km_Balance_Class balance = TestSupport.Driver("0703", "127.0.0.1");
            IPModle scale = new IPModle { SupNo = "S001", ClassNo = "01", DeptNo = "" };
            // Supplier S001 and class 01 match rows 0, 2 and 3 in table order, whatever their
            // auto_flag. "S00" matches nothing, so the supplier is not matched by prefix, and a
            // null scale keeps all four rows.
            Assert.Equal(new[] { "6000101", "6000106", "6000102" }, balance.GetFilterRows(TestSupport.Items(), scale).Select(r => r["item_no"].ToString()));
            scale.SupNo = "S00";
            Assert.Empty(balance.GetFilterRows(TestSupport.Items(), scale));
            Assert.Equal(4, balance.GetFilterRows(TestSupport.Items(), null).Length);
        }
    }
}
