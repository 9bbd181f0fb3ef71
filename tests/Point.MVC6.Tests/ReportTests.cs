/*
 * Checks the PDF reports, read back as text through pdftotext. The member and sale lists follow
 * their filters and store limits. A logged-out client is sent to the login, and a list without
 * Gubun goes back to its query page. The SMS log prints a sent message, while a bad or missing
 * month gives the form page instead.
 */
using System;
using System.Threading.Tasks;
using SmsRelay;
using Xunit;

namespace Point.MVC6.Tests
{
    [Collection("app")]
    public class ReportTests
    {
        private readonly App _app;
        public ReportTests(App app) => _app = app;

        [Fact]
        public async Task Member_and_sales_pdfs_hold_the_filtered_rows_only()
        {
            var client = await _app.Login();
            int a = await HomeTests.NewMember(client, "보고서가", "010-1212-0001");
            int b = await HomeTests.NewMember(client, "보고서나", "010-1212-0002");
            // Each sale carries its own memo, so the filtered sale list can be checked by memo
            // text.
            await HomeTests.Sale(client, a, "2026-10-01", 1000, 0, memo: "가매출");
            await HomeTests.Sale(client, b, "2026-10-02", 2000, 0, memo: "나매출");

            var members = await client.PdfText("/Report/CustList?Gubun=1&CustName=보고서가&CustOrderby1=0&CustOrderby2=0");
            Assert.Contains("보고서가", members);
            // Phones are stored encrypted, so finding the full number shows that the report
            // decrypts it.
            Assert.Contains("010-1212-0001", members);
            Assert.DoesNotContain("보고서나", members);

            var sales = await client.PdfText("/Report/SaleList?Gubun=1&CustName=보고서나&CustInDate1=2026-10-01&CustInDate2=2026-10-31&CustOrderby1=0&CustOrderby2=0");
            Assert.Contains("보고서나", sales);
            Assert.Contains("나매출", sales);
            Assert.DoesNotContain("가매출", sales);

            // A member stored with an empty name is listed without one.
            Db.Exec(@"INSERT INTO PointShop.Customer (Cust_ID, Cust_Name, Cust_Bir, Cust_HTel, Cust_TelNum, Cust_Addr, Cust_Addr1, Cust_Conr) VALUES (9001, '', '', '', '', '', '', 1);
                INSERT INTO PointShop.Sale_Tran (Tran_Date, Tran_Conr, Tran_Cust, Tran_Sawon, Tran_Memo) VALUES ('2026-10-03', 1, 9001, 1, '무명매출');");
            // These raw rows bypass Save_Cust, so the fields are plain empty strings. The
            // unfiltered October sale list must still print the sale.
            Assert.Contains("무명매출", await client.PdfText("/Report/SaleList?Gubun=1&CustInDate1=2026-10-01&CustInDate2=2026-10-31"));
            // The rows are removed at once, since every test in the collection shares this
            // database.
            Db.Exec("DELETE FROM PointShop.Sale_Tran WHERE Tran_Cust = 9001; DELETE FROM PointShop.Customer WHERE Cust_ID = 9001;");

            // CustConr=0 still keeps the second store's login from the admin's members.
            Assert.DoesNotContain("보고서가", await (await _app.Login("kim", "kim")).PdfText("/Report/CustList?Gubun=1&CustConr=0&CustName=보고서"));
        }

        [Fact]
        public async Task Reports_without_a_login_go_to_the_login()
        {
            var client = _app.Client();
            foreach (var report in new[] { "CustList?Gubun=1", "SaleList?Gubun=1", "SMSList?gubun=1" })
                Assert.Equal("/Account/Login", (await client.GetAsync("/Report/" + report)).Headers.Location.OriginalString);
        }

        [Fact]
        public async Task Member_and_sales_reports_without_Gubun_go_back_to_the_query()
        {
            var client = await _app.Login();
            Assert.Equal("/Home/QryCust", (await client.GetAsync("/Report/CustList")).Headers.Location.OriginalString);
            Assert.Equal("/Home/QrySale", (await client.GetAsync("/Report/SaleList")).Headers.Location.OriginalString);
        }

        [Fact]
        public async Task Sms_log_pdf_holds_a_delivered_message_and_a_malformed_month_gives_the_form()
        {
            var client = await _app.Login();
            await client.Json("/SMS/Send_Msg", ("sTel", "01077770001"), ("sMsg", "출력확인"), ("ReTel", "0212345678"), ("sGubun", "0"));
            Relay.Pass(Relay.ConnectionString);
            // sDate is the current month as yyyy-MM, the month the message was just logged in.
            var log = await client.PdfText("/Report/SMSList?gubun=1&sGubun=1&sDate=" + DateTime.Now.ToString("yyyy-MM"));
            Assert.Contains("출력확인", log);
            Assert.Contains("01077770001", log);
            // A month that does not parse, or no month at all, gives the HTML page with the sDate
            // field instead of a PDF.
            Assert.Contains("name=\"sDate\"", await client.Page("/Report/SMSList?gubun=1&sGubun=1&sDate=20x612"));
            Assert.Contains("name=\"sDate\"", await client.Page("/Report/SMSList?gubun=1&sGubun=1"));
        }
    }
}
