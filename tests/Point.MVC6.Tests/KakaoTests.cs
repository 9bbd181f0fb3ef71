using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using OfficeOpenXml;
using Xunit;

namespace Point.MVC6.Tests
{
    [Collection("app")]
    public class KakaoTests
    {
        private readonly App _app;
        public KakaoTests(App app) => _app = app;

        /// <summary>
        /// Taken once, when the class is first used, and used for both ends of the history period.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyyy-MM-dd");

        private static Task<string> History(HttpClient client, string account) =>
            client.Page($"/Kakao/Index?gubun=1&StDate={Today}&FiDate={Today}&SGubun={account}&SPage=1&sCount=100");

        [Fact]
        public async Task Send_lists_the_templates()
        {
            var page = await (await _app.Login()).Page("/Kakao/Send");
            Assert.Contains("<td>SALE01</td><td>매출 안내</td>", page);
            Assert.Contains("<td>EVENT01</td><td>행사 안내</td>", page);
        }

        [Fact]
        public async Task Uploaded_rows_are_sent_and_show_in_the_history_with_their_filled_text()
        {
            var client = await _app.Login();
            using var sheet = new ExcelPackage();
            var cells = sheet.Workbook.Worksheets.Add("list").Cells;
            cells["A1"].Value = "전화번호"; cells["B1"].Value = "이름"; cells["C1"].Value = "행사";
            cells["A2"].Value = "010-1234-0001"; cells["B2"].Value = "김철수"; cells["C2"].Value = "송년회";
            // A row with a malformed number, which the preview must drop.
            cells["A3"].Value = "12345"; cells["B3"].Value = "잘못된번호"; cells["C3"].Value = "-";
            var upload = new MultipartFormDataContent
            {
                { new ByteArrayContent(sheet.GetAsByteArray()), "file", "list.xlsx" },
                { new StringContent("3"), "xCols" },
                { new StringContent("EVENT01"), "tempCode" }
            };
            var page = await (await client.PostAsync("/Kakao/Send", upload)).Content.ReadAsStringAsync();
            // The preview shows the valid number with its dashes removed, followed by the other
            // columns.
            Assert.Contains("<td>01012340001</td><td>김철수</td><td>송년회</td>", page);
            Assert.DoesNotContain("잘못된번호", page);

            // The preview carries the rows to send in a hidden slist input. Its HTML-decoded value
            // is posted back unchanged to Send_Kakao.
            var slist = WebUtility.HtmlDecode(Regex.Match(page, "name=\"slist\" value=\"([^\"]*)\"").Groups[1].Value);
            var sent = await client.Json("/Kakao/Send_Kakao", ("templateCode", "EVENT01"), ("reserve", "N"), ("sendDate", ""), ("resendCallback", "0212345678"), ("slist", slist));
            Assert.Equal("1", (string)sent["success"]);
            var history = await History(client, "0");
            // The history shows the template with the row's values filled in.
            Assert.Contains("<td>01012340001</td><td>0212345678</td><td>행사 안내</td><td>김철수님, 송년회에 초대합니다.</td>", history);
        }

        [Fact]
        public async Task Sending_and_cancelling_answer_logout_without_a_session()
        {
            var client = _app.Client();
            foreach (var action in new[] { "Send_Kakao", "Del_Send" })
                Assert.Equal("로그아웃", (string)(await client.Json("/Kakao/" + action, ("slist", "[]"), ("seqNo", "1")))["msg"]);
        }

        [Fact]
        public async Task Del_Send_cancels_a_reserved_message()
        {
            var client = await _app.Login();
            const string slist = "[{ZPOI1phoneZPOI1:ZPOI101055550001ZPOI1,ZPOI1templateParamZPOI1:[ZPOI1예약자ZPOI1,ZPOI1신년회ZPOI1]}]";
            // reserve Y with a 14-digit sendDate far ahead keeps the message waiting, so it shows
            // under account 1.
            await client.Json("/Kakao/Send_Kakao", ("templateCode", "EVENT01"), ("reserve", "Y"), ("sendDate", "20990101120000"), ("resendCallback", "0212345678"), ("slist", slist));
            var reserved = await History(client, "1");
            // The sequence number is the cell just before the phone number.
            var seqNo = Regex.Match(reserved, @"<td>(\d+)</td><td>01055550001</td>").Groups[1].Value;
            Assert.NotEmpty(seqNo);

            // The first cancel answers 200 and removes the reservation. A second cancel of the
            // same number answers 404.
            Assert.Equal("200", (string)(await client.Json("/Kakao/Del_Send", ("seqNo", seqNo)))["msg"]);
            Assert.DoesNotContain("01055550001", await History(client, "1"));
            Assert.Equal("404", (string)(await client.Json("/Kakao/Del_Send", ("seqNo", seqNo)))["msg"]);
        }

        [Fact]
        public async Task A_sale_in_an_auto_send_store_sends_the_sale_message_under_the_head_office_key()
        {
            // The finally resets Conr_Send to 0, so later sales in the shared database do not send
            // messages.
            Db.Exec("UPDATE PointShop.Code_Conr SET Conr_Send = '1' WHERE Conr_Code = 1");
            try
            {
                var client = await _app.Login();
                int id = await HomeTests.NewMember(client, "알림회원", "010-6060-7070");
                await HomeTests.Sale(client, id, Today, 12000, 3000, earned: 150);
                var history = await History(client, "2");
                // 12000 cash and 3000 card total 15,000, written with thousands separators. Lines
                // are joined by \n, and the page is HTML-decoded before matching.
                Assert.Contains($"알림회원님, 포인트샵 본점을 이용해 주셔서 감사합니다.\n일자: {Today}\n현금: 12,000원, 카드: 3,000원, 합계: 15,000원", WebUtility.HtmlDecode(history));
                Assert.DoesNotContain("알림회원님", await History(client, "0"));
            }
            finally
            {
                Db.Exec("UPDATE PointShop.Code_Conr SET Conr_Send = '0' WHERE Conr_Code = 1");
            }
        }

        [Fact]
        public async Task A_period_over_30_days_gives_its_message()
        {
            // January 1 to March 1 is 31 + 28 = 59 days, past the 30-day limit.
            var page = await (await _app.Login()).Page("/Kakao/Index?gubun=1&StDate=2026-01-01&FiDate=2026-03-01&SGubun=0&SPage=1&sCount=10");
            Assert.Contains("조회기간은 30일을 넘을 수 없습니다.", page);
        }
    }
}
