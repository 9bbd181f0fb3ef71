/*
 * Exercises the SMS and MMS pages through logged-in clients from the shared App fixture, checking
 * the PointSMS queue tables and the balance read by Db.Balance. Sending queues one row per
 * receiver and charges the balance. After Relay.Pass, the queued rows are gone from the queue and
 * show in the month's log, which pages and exports to a sheet downloaded per session. Reservations
 * appear in their own listing, and cancelling them pays the charge back.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SmsRelay;
using Xunit;

namespace Point.MVC6.Tests
{
    [Collection("app")]
    public class SmsTests
    {
        private readonly App _app;
        public SmsTests(App app) => _app = app;

        /// <summary>
        /// Month is taken once from the local clock as yyyyMM, so the log queries look at the same
        /// month in which the messages were sent.
        /// </summary>
        private static readonly string Month = DateTime.Now.ToString("yyyyMM");

        /// <summary>
        /// sGubun 0 sends now and RevDate stays null; sGubun 1 reserves for RevDate at the fixed
        /// time 10:30. Receivers are one comma-separated string.
        /// </summary>
        private static Task Sms(HttpClient client, string tels, string text, string revDate = null) =>
            client.Json("/SMS/Send_Msg", ("sTel", tels), ("sMsg", text), ("ReTel", "0212345678"), ("sGubun", revDate == null ? "0" : "1"), ("RevDate", revDate), ("RevTime", "10:30"));

        private static Task Mms(HttpClient client, string tels, string text, string revDate = null) =>
            client.Json("/SMS/Send_MMS", ("sTel", tels), ("sMsg", text), ("sSub", "제목"), ("ReTel", "0212345678"), ("sGubun", revDate == null ? "0" : "1"), ("RevDate", revDate), ("RevTime", "10:30"));

        /// <summary>
        /// Counts queued rows in the named PointSMS table whose contents match the text; COUNT(*)
        /// comes back as a long.
        /// </summary>
        private static long Queued(string table, string text) => (long)Db.Scalar($"SELECT COUNT(*) FROM PointSMS.{table} WHERE contents = @p0", text);

        [Fact]
        public async Task Sending_queues_a_row_per_receiver_and_charges_the_balance()
        {
            var client = await _app.Login();
            var before = Db.Balance();
            // The trailing comma still yields two receivers, so the balance drops by 2×20 = 40,
            // and rs holds the new balance with thousands separators.
            var answer = await client.Json("/SMS/Send_Msg", ("sTel", "01011110001,01011110002,"), ("sMsg", "요금 확인"), ("ReTel", "0212345678"), ("sGubun", "0"));
            Assert.Equal((before - 2 * 20).ToString("#,##0"), (string)answer["rs"]);
            Assert.Equal(2, Queued("VELLARIA_SMS", "요금 확인"));
            // An MMS costs 50, so the total drop is 40 + 50 = 90, and the index page shows that
            // balance.
            await Mms(client, "01011110003", "장문 요금 확인");
            Assert.Equal(before - 2 * 20 - 50, Db.Balance());
            Assert.Equal(1, Queued("VELLARIA_MMS", "장문 요금 확인"));
            Assert.Contains((before - 90).ToString("#,##0"), await client.Page("/SMS/Index"));
        }

        [Fact]
        public async Task Delivered_messages_show_in_the_months_log_page_by_page()
        {
            var client = await _app.Login();
            await Sms(client, "01022220001,01022220002,01022220003", "로그 확인");
            await Mms(client, "01022220004", "장문 로그 확인");
            Relay.Pass(Relay.ConnectionString);
            Assert.Equal(0, Queued("VELLARIA_SMS", "로그 확인"));

            // sCount=1000 fits everything on one page; the total is read from the "전체 N건" text.
            var all = await client.Page($"/SMS/QryList?gubun=1&sDate={Month}&sGubun=1&SPage=1&sCount=1000");
            Assert.Equal(3, Regex.Matches(all, "로그 확인").Count);
            int total = int.Parse(Regex.Match(all, @"전체 (\d+)건").Groups[1].Value);
            // The month is also accepted in yyyy-MM form. With 2 rows per page the last page is
            // (total+1)/2 and holds 2 - total%2 rows; for total 5 that is page 3 with 1 row, for
            // total 4 page 2 with 2 rows.
            var last = await client.Page($"/SMS/QryList?gubun=1&sDate={Month.Insert(4, "-")}&sGubun=1&SPage={(total + 1) / 2}&sCount=2");
            Assert.Equal(2 - total % 2, Regex.Matches(last, "<tr><td>").Count);
            Assert.Contains("장문 로그 확인", await client.Page($"/SMS/QryList?gubun=1&sDate={Month}&sGubun=2&SPage=1&sCount=1000"));
        }

        [Fact]
        public async Task Reservations_show_and_their_cancels_give_the_balance_back()
        {
            var client = await _app.Login();
            await Sms(client, "01033330001,01033330002", "예약 확인", "2099-01-05");
            var rev = await client.Page("/SMS/QryRev?gubun=1&sGubun=1");
            // The listing shows the reserved time with :01 seconds, the sender number, the text
            // and the receiver count.
            Assert.Contains("<td>2099-01-05 10:30:01</td><td>0212345678</td><td>예약 확인</td><td>2</td>", rev);
            var before = Db.Balance();
            // DelRev is keyed by that same time string, the type and the count, removes both rows
            // and refunds 2×20 = 40.
            await client.Json("/SMS/DelRev", ("TDate", "2099-01-05 10:30:01"), ("gubun", "단문"), ("tCount", "2"));
            Assert.Equal(0, Queued("VELLARIA_SMS", "예약 확인"));
            Assert.Equal(before + 40, Db.Balance());

            await Sms(client, "01033330003", "예약 취소 SMS", "2099-02-01");
            await Mms(client, "01033330004", "예약 취소 MMS", "2099-02-01");
            Assert.Contains("예약 취소 MMS", await client.Page("/SMS/QryRev?gubun=1&sGubun=2"));
            before = Db.Balance();
            // Without any fields, these two calls cancel the pending reservations of each type,
            // refunding 20 + 50.
            await client.Json("/SMS/Del_ReSMS");
            await client.Json("/SMS/Del_ReMMS");
            Assert.Equal(0, Queued("VELLARIA_SMS", "예약 취소 SMS") + Queued("VELLARIA_MMS", "예약 취소 MMS"));
            Assert.Equal(before + 20 + 50, Db.Balance());
        }

        [Fact]
        public async Task Log_export_gives_a_file_whose_rows_read_back()
        {
            var client = await _app.Login();
            await Sms(client, "01044440001", "엑셀 확인");
            Relay.Pass(Relay.ConnectionString);
            await client.Json("/SMS/ExportExcel", ("sDate", Month), ("sGubun", "1"));
            // Another session's export and a download without a login leave this session's file alone.
            await (await _app.Login()).Json("/SMS/ExportExcel", ("sDate", Month), ("sGubun", "2"));
            Assert.Equal(System.Net.HttpStatusCode.Redirect, (await _app.Client().GetAsync("/SMS/Download")).StatusCode);
            // Sheet reads the downloaded file as rows; Skip(1).Take(2) picks the phone and result
            // columns.
            var rows = await client.Sheet("/SMS/Download");
            Assert.Equal(new[] { "발송일시", "전화번호", "결과", "처리완료일시", "발송내역" }, rows[0]);
            Assert.Equal(new[] { "01044440001", "성공" }, rows.Single(r => r[4] == "엑셀 확인").Skip(1).Take(2));
        }

        [Fact]
        public async Task A_future_or_malformed_month_gives_the_form_again()
        {
            var client = await _app.Login();
            // A future month, a bad digit, a year alone and an empty value each make both the log
            // page and the export return the month prompt, with no total shown.
            foreach (var month in new[] { "209901", "2026-1x", "2026", "" })
            {
                var page = await client.Page($"/SMS/QryList?gubun=1&sDate={month}&sGubun=1&SPage=1&sCount=10");
                Assert.Contains("조회할 월을", page);
                Assert.DoesNotContain("전체", page);
                var export = await client.Form("/SMS/ExportExcel", ("sDate", month), ("sGubun", "1"));
                Assert.Contains("조회할 월을", await export.Content.ReadAsStringAsync());
            }
        }

        [Fact]
        public async Task Json_actions_answer_logout_without_a_session()
        {
            // Client() has no session, so each JSON action must answer with the 로그아웃 message.
            var client = _app.Client();
            foreach (var action in new[] { "Send_Msg", "Send_MMS", "Del_ReSMS", "Del_ReMMS", "DelRev", "ExportExcel" })
                Assert.Equal("로그아웃", (string)(await client.Json("/SMS/" + action))["message"]);
        }
    }
}
