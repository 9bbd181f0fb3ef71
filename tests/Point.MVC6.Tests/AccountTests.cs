/*
 * Checks the account pages through the shared App fixture: the partner-and-staff login form, its
 * two failure messages, the mobile login, logout, a configuration override, and the SMS refund
 * done at login. Each test takes its own client from App, so cookies and session are its own.
 * Redirects are not followed, so each test reads them from the status code and Location header.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;
using SmsRelay;
using Xunit;

namespace Point.MVC6.Tests
{
    [Collection("app")]
    public class AccountTests
    {
        private readonly App _app;
        public AccountTests(App app) => _app = app;

        [Fact]
        public async Task Login_form_reaches_home_with_the_session_set()
        {
            var client = _app.Client();
            // A successful login answers 302 to the site root, and the client keeps the session
            // cookie, so the next request reaches the home page logged in.
            var answer = await client.Form("/Account/Login", ("CS_ID", "partner"), ("CS_Pass", "partner"), ("Sawon_ID", "admin"), ("Sawon_Pass", "admin"));
            Assert.Equal(HttpStatusCode.Redirect, answer.StatusCode);
            Assert.Equal("/", answer.Headers.Location.OriginalString);
            var home = await client.Page("/Home/Index");
            Assert.Contains("회원관리", home);
            Assert.Contains("포인트샵 - 본사", home);
        }

        [Fact]
        public async Task A_configured_connection_string_leaves_the_settings_buildable()
        {
            // WithWebHostBuilder makes a separate factory whose in-memory setting overrides
            // ConnectionStrings:mduConnection. The using disposes only that factory and leaves the
            // shared one untouched. The test asserts nothing beyond a 200 from the login page.
            using var factory = _app.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) =>
                c.AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:mduConnection"] = "Server=127.0.0.1;Database=PointShop" })));
            Assert.Equal(HttpStatusCode.OK, (await factory.CreateClient().GetAsync("/Account/Login")).StatusCode);
        }

        [Fact]
        public async Task Wrong_partner_or_staff_password_gives_its_message()
        {
            var client = _app.Client();
            var partner = await client.Form("/Account/Login", ("CS_ID", "partner"), ("CS_Pass", "x"), ("Sawon_ID", "admin"), ("Sawon_Pass", "admin"));
            Assert.Contains("협력사 ID 혹은 비밀번호가 올바르지 않습니다.", await partner.Content.ReadAsStringAsync());
            var staff = await client.Form("/Account/Login", ("CS_ID", "partner"), ("CS_Pass", "partner"), ("Sawon_ID", "admin"), ("Sawon_Pass", "x"));
            Assert.Contains("사용자 ID 혹은 비밀번호가 올바르지 않습니다.", await staff.Content.ReadAsStringAsync());
            // Neither failed attempt set a session, so the home page still redirects.
            Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/Home/Index")).StatusCode);
        }

        [Fact]
        public async Task Login_refunds_a_failed_message_and_not_a_delivered_one()
        {
            var client = await _app.Login();
            // One message goes to two numbers, separated by a comma.
            await client.Json("/SMS/Send_Msg", ("sTel", "0212345678,01012345678"), ("sMsg", "환불 확인"), ("ReTel", "0212345678"), ("sGubun", "0"));
            Relay.Pass(Relay.ConnectionString);
            var before = Db.Balance();
            // The test expects this second login to add 20 back to the partner's balance.
            // Afterwards no row of this message in the log is left unmarked, and both rows are
            // marked '1'.
            await _app.Login();
            Assert.Equal(before + 20, Db.Balance());
            // The log table name ends in the current year and month as six digits.
            var log = "PointSMS.VELLARIA_SMS_LOG_" + DateTime.Now.ToString("yyyyMM");
            Assert.Equal(0L, Db.Scalar($"SELECT COUNT(*) FROM {log} WHERE CONTENTS = '환불 확인' AND SMS_CHK IS NULL"));
            Assert.Equal(2L, Db.Scalar($"SELECT COUNT(*) FROM {log} WHERE CONTENTS = '환불 확인' AND SMS_CHK = '1'"));
        }

        [Fact]
        public async Task Mobile_login_lands_on_the_mobile_page()
        {
            var client = _app.Client();
            var answer = await client.Form("/Account/Login1", ("CS_ID", "partner"), ("CS_Pass", "partner"), ("Sawon_ID", "admin"), ("Sawon_Pass", "admin"));
            Assert.Equal("/Mobile", answer.Headers.Location.OriginalString);
            Assert.Contains("/Account/Logout1", await client.Page("/Mobile"));
        }

        [Fact]
        public async Task Logout_ends_the_session()
        {
            var client = await _app.Login();
            await client.GetAsync("/Account/Logout");
            var home = await client.GetAsync("/Home/Index");
            Assert.Equal("/Account/Login", home.Headers.Location.OriginalString);
            // With an iPhone user agent, the same logged-out request is sent to the mobile login
            // instead.
            client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0) Mobile");
            Assert.Equal("/Account/Login1", (await client.GetAsync("/Home/Index")).Headers.Location.OriginalString);
        }
    }
}
