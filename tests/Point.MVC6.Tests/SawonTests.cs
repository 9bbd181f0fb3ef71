/*
 * Drives the staff and store screens over HTTP with clients from the shared App fixture, then
 * checks the outcome straight from the PointShop tables with Db instead of trusting the page
 * alone. A test first logs in, either with the default Login() account, which acts as level 0, or
 * as kim/kim below level 0, and every later request carries that session. The asserts lean on
 * seeded rows: Sawon_No 1 with login admin, name 관리자 and password admin, the kim account, and
 * stores 1 and 2 named 본사 and 강남점.
 */
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Point.MVC6.Variable;
using Xunit;

namespace Point.MVC6.Tests
{
    /// <summary>
    /// Every class in the "app" collection shares one App fixture, and xUnit runs the tests of a
    /// collection one after another, which matters because they all write to one database.
    /// </summary>
    [Collection("app")]
    public class SawonTests
    {
        private readonly App _app;
        public SawonTests(App app) => _app = app;

        [Fact]
        public async Task SawonView_shows_level_0_everyone_and_others_only_themselves()
        {
            var admin = await _app.Login();
            var all = await admin.Page("/Sawon/SawonView?gubun=1");
            Assert.Contains("<td>admin</td>", all);
            Assert.Contains("<td>kim</td><td>김사원</td>", all);
            Assert.Contains("강남점", all);
            // At level 0 the listing holds every row, the store name, and the new-staff link that
            // carries SawonConr=1.
            Assert.Contains("/Sawon/SawonAdd?SawonConr=1\">신규", all);
            // Filtering by the name 김 and store 2 drops admin but keeps kim, whose name 김사원
            // contains 김.
            var named = await admin.Page("/Sawon/SawonView?gubun=1&SawonName=김&SawonConr=2");
            Assert.DoesNotContain("<td>admin</td>", named);
            Assert.Contains("<td>kim</td>", named);

            // The same listing for kim shows only kim's own row and no new-staff link.
            var own = await (await _app.Login("kim", "kim")).Page("/Sawon/SawonView?gubun=1");
            Assert.Contains("<td>kim</td>", own);
            Assert.DoesNotContain("<td>admin</td>", own);
            Assert.DoesNotContain("신규", own);
        }

        [Fact]
        public async Task Below_level_0_a_login_reaches_only_its_own_staff_record_and_no_store()
        {
            var kim = await _app.Login("kim", "kim");
            // kim's number is read from the table, since the test only knows the login ID.
            var kimNo = Db.Scalar("SELECT Sawon_No FROM PointShop.Code_Sawon WHERE Sawon_ID = 'kim'");
            Assert.Contains("value=\"김사원\"", await kim.Page($"/Sawon/SawonAdd?SawonID={kimNo}&SawonConr=2"));
            // Asking for record 1 as kim must not put admin's values into the form.
            Assert.DoesNotContain("value=\"admin\"", await kim.Page("/Sawon/SawonAdd?SawonID=1&SawonConr=1"));
            // kim tries to overwrite record 1 and then delete it; admin's name and password must
            // come back unchanged, joined as 관리자/admin.
            await kim.Form("/Sawon/SawonAdd", ("Sawon_No", "1"), ("Sawon_ID", "admin"), ("Sawon_Name", "탈취"), ("Sawon_Pass", "x"), ("Sawon_Level", "0"), ("Sawon_Conr", "1"));
            await kim.GetAsync("/Sawon/SawonDel?sawonNo=1");
            Assert.Equal("관리자/admin", Db.Scalar("SELECT CONCAT(Sawon_Name, '/', Sawon_Pass) FROM PointShop.Code_Sawon WHERE Sawon_No = 1"));

            // Store actions answer in the telNo field, and for kim both save and delete give the
            // refusal message. The next check confirms that stores 1 and 2 keep their names.
            Assert.Equal("권한이 없습니다.", (string)(await kim.Json("/Sawon/Save_Conr", ("ConrCode", "1"), ("ConrName", "바뀐본사")))["telNo"]);
            Assert.Equal("권한이 없습니다.", (string)(await kim.Json("/Sawon/Del_Conr", ("ConrCode", "2")))["telNo"]);
            Assert.Equal("본사/강남점", Db.Scalar("SELECT GROUP_CONCAT(Conr_Name ORDER BY Conr_Code SEPARATOR '/') FROM PointShop.Code_Conr WHERE Conr_Code <= 2"));
        }

        [Fact]
        public async Task Staff_are_added_changed_and_deleted_through_the_forms()
        {
            var client = await _app.Login();
            // Sawon_No 0 makes the form insert a row, and success answers with a redirect to the
            // listing.
            var added = await client.Form("/Sawon/SawonAdd", ("Sawon_No", "0"), ("Sawon_ID", "lee"), ("Sawon_Name", "이사원"), ("Sawon_Pass", "lee"), ("Sawon_Level", "1"), ("Sawon_Conr", "1"));
            Assert.Equal("/Sawon/SawonView", added.Headers.Location.OriginalString);
            var no = Db.Scalar("SELECT Sawon_No FROM PointShop.Code_Sawon WHERE Sawon_ID = 'lee'").ToString();
            Assert.Contains("value=\"이사원\"", await client.Page($"/Sawon/SawonAdd?SawonID={no}&SawonConr=1"));

            // The same form with the real number updates that row, changing the name and moving it
            // from store 1 to store 2.
            await client.Form("/Sawon/SawonAdd", ("Sawon_No", no), ("Sawon_ID", "lee"), ("Sawon_Name", "이사원변경"), ("Sawon_Pass", "lee"), ("Sawon_Level", "1"), ("Sawon_Conr", "2"));
            Assert.Equal("이사원변경/2", Db.Scalar("SELECT CONCAT(Sawon_Name, '/', Sawon_Conr) FROM PointShop.Code_Sawon WHERE Sawon_No = @p0", no));

            await client.GetAsync($"/Sawon/SawonDel?sawonNo={no}");
            // COUNT(*) comes back as a long, so the expected value is 0L.
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM PointShop.Code_Sawon WHERE Sawon_No = @p0", no));
        }

        [Fact]
        public async Task SawonAdd_with_a_missing_field_gives_its_message()
        {
            var client = await _app.Login();
            // Sawon_Pass and Sawon_Level are left out, so the form returns status 200 with its
            // message instead of a redirect, and no row is written.
            var answer = await client.Form("/Sawon/SawonAdd", ("Sawon_No", "0"), ("Sawon_ID", "nopass"), ("Sawon_Name", "비번없음"), ("Sawon_Conr", "1"));
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            Assert.Contains("로그인ID, 사용자명, 비밀번호를 확인하여 주십시오.", await answer.Content.ReadAsStringAsync());
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM PointShop.Code_Sawon WHERE Sawon_ID = 'nopass'"));
        }

        [Fact]
        public async Task Save_Conr_adds_and_changes_a_store_and_the_change_reaches_the_settings()
        {
            var client = await _app.Login();
            // ConrCode 0 adds a store, and success answers telNo "success".
            var added = await client.Json("/Sawon/Save_Conr", ("ConrCode", "0"), ("ConrName", "신규점"), ("ConrAmt", "1000"), ("ConrPoint", "10"),
                ("ConrcAmt", "1000"), ("ConrcPoint", "5"), ("ConrTel", "0211112222"), ("K_ID", "new-key"), ("ConrPName", "신규점"), ("ConrSend", "0"));
            Assert.Equal("success", (string)added["telNo"]);
            var code = Db.Scalar("SELECT Conr_Code FROM PointShop.Code_Conr WHERE Conr_Name = '신규점'").ToString();
            Assert.Contains("신규점", await client.Page("/Sawon/ConrView"));

            // Saving with the real code updates the store; K_ID and ConrTel are checked again in
            // the app's settings below.
            await client.Json("/Sawon/Save_Conr", ("ConrCode", code), ("ConrName", "신규점2"), ("ConrAmt", "2000"), ("ConrPoint", "20"),
                ("ConrcAmt", "1000"), ("ConrcPoint", "5"), ("ConrTel", "0255556666"), ("K_ID", "changed-key"), ("ConrPName", "신규점2"), ("ConrSend", "1"));
            Assert.Equal("신규점2/2000/1", Db.Scalar("SELECT CONCAT(Conr_Name, '/', Conr_aAmt, '/', Conr_Send) FROM PointShop.Code_Conr WHERE Conr_Code = @p0", code));
            // The VarString taken from the app's services shows the last saved K_ID as
            // LocalKakaoKey and ConrTel as GKakaoPhone.
            var settings = _app.Factory.Services.GetRequiredService<VarString>();
            Assert.Equal("changed-key", settings.LocalKakaoKey);
            Assert.Equal("0255556666", settings.GKakaoPhone);
        }

        [Fact]
        public async Task Del_Conr_refuses_stores_0_and_1_and_removes_another_with_its_staff_and_sales()
        {
            var client = await _app.Login();
            // Stores 0 and 1 are refused with the delete-error message, and store 1 must still
            // exist afterwards.
            foreach (var kept in new[] { "0", "1" })
                Assert.Equal("매장 삭제중 오류가 발생하였습니다.", (string)(await client.Json("/Sawon/Del_Conr", ("ConrCode", kept)))["telNo"]);
            Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM PointShop.Code_Conr WHERE Conr_Code = 1"));

            // Store 9 is seeded with one staff row and one sale. The three counts are summed, so
            // the total is 0 only when the store, its staff and its sales are all gone.
            Db.Exec(@"INSERT INTO PointShop.Code_Conr (Conr_Code, Conr_Name) VALUES (9, '폐점');
                INSERT INTO PointShop.Code_Sawon (Sawon_ID, Sawon_Pass, Sawon_Name, Sawon_Conr) VALUES ('gone', 'gone', '폐점사원', 9);
                INSERT INTO PointShop.Sale_Tran (Tran_Date, Tran_Conr) VALUES ('2026-12-01', 9);");
            Assert.Equal("success", (string)(await client.Json("/Sawon/Del_Conr", ("ConrCode", "9")))["telNo"]);
            Assert.Equal(0L, Db.Scalar(@"SELECT (SELECT COUNT(*) FROM PointShop.Code_Conr WHERE Conr_Code = 9)
                + (SELECT COUNT(*) FROM PointShop.Code_Sawon WHERE Sawon_Conr = 9) + (SELECT COUNT(*) FROM PointShop.Sale_Tran WHERE Tran_Conr = 9)"));
        }
    }
}
