/*
 * Starts the LAN service by opening the transfer-settings page with ApiBalance on, a random port
 * and type 0802. It posts items over HTTP and checks that they reach SxCOMII\PLU_ASC.csv. The test
 * also covers the sync-result lookup, the origin check, the reply to bad JSON, and that
 * CloseMessage stops the listener. DisPlayMsgFather tracks the service state: the message is kept
 * while the flag is true and cleared when it is false.
 */
using km_balance_c;
using km_balance_c.Comm_Frm;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace BalanceTool.Tests
{
    /// <summary>
    /// 局域网服务: 传秤设置页开启, POS发来的商品传到秤
    /// </summary>
    public class LanServiceTests
    {
        [Fact]
        public void PostedItemsReachTheScalesAndTheResultsComeBack()
        {
            string dir = TestSupport.NewProgramDir();
            Km_BalanceParm.ApiBalance = "1";
            // Gives a port from 18100 to 18998, so repeated runs are less likely to clash.
            Km_BalanceParm.ApiPort = "18" + new System.Random().Next(100, 999);
            string url = "http://127.0.0.1:" + Km_BalanceParm.ApiPort + "/api/balance/";
            // The type must be in the ini before the page is built, because the service starts
            // with the page.
            new Km_IniFile(Km_BalanceParm.IniFileName).WriteString("app_env", "balancetype", Km_Balance_Factory.BalanceTypes.First(t => t.StartsWith("0802")));
            using (Km_BalanceForm_Page2 page2 = new Km_BalanceForm_Page2())
            using (HttpClient client = new HttpClient())
            {
                string shown = null;
                page2.DisPlayMsgFather += (info, flag) => shown = flag ? info : null;
                Assert.EndsWith(":" + Km_BalanceParm.ApiPort + "]服务已开启", shown);

                string items = "[{\"itemCode\":\"A1\",\"itemName\":\"西瓜\",\"sequence\":11,\"retailPrice\":2.5,\"pricingMode\":\"1\"},"
                    + "{\"itemCode\":\"A2\",\"itemName\":\"葡萄\",\"sequence\":12,\"retailPrice\":9.9,\"pricingMode\":\"1\"},"
                    + "{\"itemCode\":\"A3\",\"itemName\":\"橙子\",\"sequence\":13,\"retailPrice\":5,\"pricingMode\":\"0\"}]";
                HttpRequestMessage post = new HttpRequestMessage(HttpMethod.Post, url + "items") { Content = new StringContent(items, Encoding.UTF8, "application/json") };
                post.Headers.Add("Origin", "http://localhost:" + Km_BalanceParm.ApiPort);
                HttpResponseMessage response = client.SendAsync(post).Result;
                // An allowed origin is echoed back, while the foreign origin below gets 403.
                Assert.Equal("http://localhost:" + Km_BalanceParm.ApiPort, response.Headers.GetValues("Access-Control-Allow-Origin").Single());
                dynamic answer = Newtonsoft.Json.JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                Assert.Equal(0, (int)answer.Code);
                // Column 5 of each CSV line is the item name, in the posted order.
                Assert.Equal(new[] { "西瓜", "葡萄", "橙子" }, File.ReadAllLines(dir + "/SxCOMII/PLU_ASC.csv", Encoding.GetEncoding("GB2312")).Select(l => l.Split(',')[5]));

                dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject(client.GetStringAsync(url + "result/" + (string)answer.Data.SyncId).Result);
                Assert.Equal(0, (int)result.Code);
                dynamic unknown = Newtonsoft.Json.JsonConvert.DeserializeObject(client.GetStringAsync(url + "result/none").Result);
                Assert.Equal(-1, (int)unknown.Code);
                HttpRequestMessage otherPage = new HttpRequestMessage(HttpMethod.Get, url + "result/none");
                otherPage.Headers.Add("Origin", "http://shop.example");
                Assert.Equal(System.Net.HttpStatusCode.Forbidden, client.SendAsync(otherPage).Result.StatusCode);
                // "{x" is not valid JSON, so the reply carries the empty-or-malformed message.
                dynamic empty = Newtonsoft.Json.JsonConvert.DeserializeObject(client.PostAsync(url + "items", new StringContent("{x", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);
                Assert.Equal("商品数据为空或格式错误", (string)empty.Message);

                page2.CloseMessage();
                Assert.Null(shown);
                // The connection is refused once the listener has stopped.
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", int.Parse(Km_BalanceParm.ApiPort)));
            }
        }
    }
}
