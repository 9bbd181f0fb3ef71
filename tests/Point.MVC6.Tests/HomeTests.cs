/*
 * Drives the member, sale and memo actions of the Home pages with logged-in clients. Results are
 * checked in the rendered page and in the PointShop tables through Db. The admin login and the
 * second store's login from App show how data is kept to a store. The database is not reset
 * between tests, so each test uses its own names and phone numbers, and its searches find only its
 * own rows. NewMember and Sale are also called from KakaoTests and ReportTests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Point.MVC6.Tests
{
    [Collection("app")]
    public class HomeTests
    {
        private readonly App _app;
        public HomeTests(App app) => _app = app;

        // Saves a new member through Save_Cust and answers its id.
        internal static async Task<int> NewMember(HttpClient client, string name, string tel, params (string, string)[] more)
        {
            var fields = new Dictionary<string, string> { ["CustID"] = "0", ["CustName"] = name, ["CustHTel"] = tel, ["CustSorl"] = "0", ["CustSex"] = "0", ["CustCall"] = "0", ["CustAddr"] = "서울" };
            foreach (var (key, value) in more) fields[key] = value;
            var answer = await client.Json("/Home/Save_Cust", fields.Select(f => (f.Key, f.Value)).ToArray());
            Assert.Equal("success", (string)answer["message"]);
            return (int)answer["code"];
        }

        /// <summary>
        /// cash goes to SaleAmt, card to SalecAmt, misu to SaleMisu, earned to sPoint and used to
        /// pPoint. The answer is not checked.
        /// </summary>
        internal static Task Sale(HttpClient client, int cust, string date, int cash, int card, int misu = 0, int earned = 0, int used = 0, string memo = "") =>
            client.Json("/Home/Save_Sale", ("CustID", cust.ToString()), ("SaleDate", date), ("SaleAmt", cash.ToString()), ("SalecAmt", card.ToString()),
                ("SaleMisu", misu.ToString()), ("sPoint", earned.ToString()), ("pPoint", used.ToString()), ("SaleMemo", memo));

        /// <summary>
        /// The column name is written into the SQL as text, and only the id is a parameter. No
        /// matching row gives null.
        /// </summary>
        private static object Field(int id, string column) => Db.Scalar($"SELECT {column} FROM PointShop.Customer WHERE Cust_ID = @p0", id);

        [Fact]
        public async Task Search_by_name_and_phone_finds_this_stores_members_only()
        {
            var admin = await _app.Login();
            // The two members share the searched name prefix but belong to different stores, so
            // the name search must tell them apart by store.
            await NewMember(admin, "검색회원가", "010-2222-1111");
            await NewMember(await _app.Login("kim", "kim"), "검색회원나", "010-2222-3333");
            admin = await _app.Login();
            var byName = await admin.Page("/Home/Index?xGubun=1&Gubun=회원명&FindStr=검색회원");
            Assert.Contains("검색회원가", byName);
            Assert.DoesNotContain("검색회원나", byName);
            // Part of a phone number is enough to find a member. An address search for a city the
            // member lacks finds nothing, since the default address is 서울.
            var byPhone = await admin.Page("/Home/Index?xGubun=1&Gubun=전화번호&FindStr=2222-1111");
            Assert.Contains("검색회원가", byPhone);
            Assert.DoesNotContain("검색회원가", await admin.Page("/Home/Index?xGubun=1&Gubun=주소&FindStr=부산"));
        }

        [Fact]
        public async Task Save_Cust_stores_personal_fields_encrypted_and_opening_shows_them()
        {
            var client = await _app.Login();
            int id = await NewMember(client, "암호회원", "010-7777-8888", ("CustBir", "1990-05-06"), ("CustAddr1", "101호"));
            // Each column must start with CfDJ8, the prefix that ASP.NET Core data protection
            // output carries, so none of them is stored as plain text.
            foreach (var column in new[] { "Cust_Name", "Cust_HTel", "Cust_Bir", "Cust_Addr1", "Cust_TelNum" })
                Assert.StartsWith("CfDJ8", (string)Field(id, column));
            // Taken from the test host's services, so it uses the program's keys. Unprotecting
            // needs the same purpose string. Cust_TelNum holds the phone's last four digits, 8888
            // here.
            var protector = _app.Factory.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector("PointShop.Customer");
            Assert.Equal("8888", protector.Unprotect((string)Field(id, "Cust_TelNum")));
            var page = await client.Page($"/Home/Index?xGubun=2&CustID={id}");
            foreach (var shown in new[] { "암호회원", "010-7777-8888", "1990-05-06", "101호" })
                Assert.Contains(shown, page);

            // Saving with the existing id changes that member, so the answer's code is the same
            // id.
            var changed = await client.Json("/Home/Save_Cust", ("CustID", id.ToString()), ("CustName", "암호회원변경"), ("CustHTel", "010-7777-9999"), ("CustSorl", "0"));
            Assert.Equal(id, (int)changed["code"]);
            Assert.Contains("암호회원변경", await client.Page($"/Home/Index?xGubun=2&CustID={id}"));
        }

        [Fact]
        public async Task Index_post_in_save_mode_saves_the_new_member()
        {
            var client = await _app.Login();
            // Fields bound under the CustSave prefix, together with sGubun 1, make the Index post
            // save a member. The phone search then shows that the row exists.
            await client.Form("/Home/Index", ("sGubun", "1"), ("CustSave.Cust_Name", "폼회원"), ("CustSave.Cust_HTel", "010-2020-3030"), ("CustSave.Cust_Sorl", "0"));
            Assert.Contains("폼회원", await client.Page("/Home/Index?xGubun=1&Gubun=전화번호&FindStr=2020-3030"));
        }

        [Fact]
        public async Task Lunar_birthday_gives_the_solar_date()
        {
            var client = await _app.Login();
            // CustSorl 1 marks the birthday as lunar. Cust_NewBir must hold the solar date as a
            // yyyy-MM-dd string, because it is compared with a string.
            int chuseok = await NewMember(client, "음력회원", "010-1111-0000", ("CustBir", "2023-08-15"), ("CustSorl", "1"));
            Assert.Equal("2023-09-29", Field(chuseok, "Cust_NewBir"));
            int beforeLeap = await NewMember(client, "음력회원2", "010-1111-0001", ("CustBir", "2023-02-01"), ("CustSorl", "1"));
            Assert.Equal("2023-02-20", Field(beforeLeap, "Cust_NewBir"));
        }

        [Fact]
        public async Task Save_Sale_raises_the_members_totals_and_Del_Sale_takes_them_back()
        {
            var client = await _app.Login();
            int id = await NewMember(client, "매출회원", "010-3333-4444");
            await Sale(client, id, "2026-12-01", 10000, 5000, 2000, 150, 50, "첫매출");
            // Cash 10000, card 5000, owed 2000, 150 points earned and 50 used. Amounts come back
            // as doubles, points net to 150 - 50 = 100, the visit count becomes 1 and the visit
            // date is the sale date. The boxed types must match, since elements are compared with
            // Equals.
            Assert.Equal(new object[] { 10000.0, 5000.0, 2000.0, 100.0, 1, "2026-12-01" },
                new[] { "Cust_Amt", "Cust_cAmt", "Cust_Misu", "Cust_Point", "Cust_Cnt", "Cust_VisDate" }.Select(c => Field(id, c)));
            var opened = await client.Page($"/Home/Index?xGubun=4&CustID={id}");
            Assert.Contains("첫매출", opened);
            // One visit, and a purchase of 10000 + 5000 = 15,000 won.
            Assert.Contains("방문 1회 · 구매 15,000원", opened);

            var tran = Db.Scalar("SELECT Tran_No FROM PointShop.Sale_Tran WHERE Tran_Cust = @p0", id);
            await client.Json("/Home/Del_Sale", ("TranNo", tran.ToString()));
            // Deleting the sale returns every total to zero and removes the transaction row.
            Assert.Equal(new object[] { 0.0, 0.0, 0.0, 0.0, 0 },
                new[] { "Cust_Amt", "Cust_cAmt", "Cust_Misu", "Cust_Point", "Cust_Cnt" }.Select(c => Field(id, c)));
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM PointShop.Sale_Tran WHERE Tran_No = @p0", tran));
        }

        [Fact]
        public async Task Del_Cust_detaches_the_sales_and_removes_the_memos()
        {
            var client = await _app.Login();
            int id = await NewMember(client, "삭제회원", "010-5555-6666");
            await Sale(client, id, "2026-12-02", 1000, 0);
            await client.Json("/Home/Save_Memo", ("MemoID", id.ToString()), ("MemoNo", "0"), ("MemoDate", "2026-12-02"), ("MemoText", "삭제될 메모"));
            var tran = Db.Scalar("SELECT Tran_No FROM PointShop.Sale_Tran WHERE Tran_Cust = @p0", id);

            await client.Json("/Home/Del_Cust", ("CustID", id.ToString()));
            Assert.Null(Field(id, "Cust_ID"));
            // The sale stays but is detached: Tran_Cust and Tran_Gubun both become 0.
            Assert.Equal("0/0", Db.Scalar("SELECT CONCAT(Tran_Cust, '/', Tran_Gubun) FROM PointShop.Sale_Tran WHERE Tran_No = @p0", tran));
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM PointShop.Cust_Memo WHERE Memo_Cust = @p0", id));
        }

        [Fact]
        public async Task Memos_are_added_changed_and_deleted()
        {
            var client = await _app.Login();
            int id = await NewMember(client, "메모회원", "010-6666-7777");
            // MemoNo 0 adds a memo. Posting again with its Memo_No changes that memo in place.
            await client.Json("/Home/Save_Memo", ("MemoID", id.ToString()), ("MemoNo", "0"), ("MemoDate", "2026-12-03"), ("MemoText", "첫 메모"));
            Assert.Contains("첫 메모", await client.Page($"/Home/Index?xGubun=2&CustID={id}"));
            var memo = Db.Scalar("SELECT Memo_No FROM PointShop.Cust_Memo WHERE Memo_Cust = @p0", id).ToString();
            await client.Json("/Home/Save_Memo", ("MemoID", id.ToString()), ("MemoNo", memo), ("MemoDate", "2026-12-04"), ("MemoText", "고친 메모"));
            Assert.Equal("고친 메모", Db.Scalar("SELECT Memo_Text FROM PointShop.Cust_Memo WHERE Memo_No = @p0", memo));
            await client.Json("/Home/Del_Memo", ("MemoNo", memo));
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM PointShop.Cust_Memo WHERE Memo_Cust = @p0", id));

            // The second store's login tries to add a memo to the admin's member, and nothing is
            // saved. Form is used instead of Json, so the answer is not parsed.
            await (await _app.Login("kim", "kim")).Form("/Home/Save_Memo", ("MemoID", id.ToString()), ("MemoNo", "0"), ("MemoDate", "2026-12-05"), ("MemoText", "남의 메모"));
            Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM PointShop.Cust_Memo WHERE Memo_Cust = @p0", id));
        }

        [Fact]
        public async Task QryCust_filters_and_sorts()
        {
            var client = await _app.Login();
            await NewMember(client, "정렬가", "010-8000-0001", ("CustAddr", "부산 해운대"));
            await NewMember(client, "정렬나", "010-8000-0002", ("CustCall", "1"));
            string Query(string more) => "/Home/QryCust?Gubun=1&CustName=정렬" + more;
            // CustOrderby1=0 with CustOrderby2=0 sorts ascending, and CustOrderby2=1 reverses the
            // order. The positions of the two names in the page show which order was used.
            var up = await client.Page(Query("&CustOrderby1=0&CustOrderby2=0"));
            Assert.True(up.IndexOf("정렬가") < up.IndexOf("정렬나"));
            var down = await client.Page(Query("&CustOrderby1=0&CustOrderby2=1"));
            Assert.True(down.IndexOf("정렬나") < down.IndexOf("정렬가"));
            var byTel = await client.Page(Query("&CustTel=8000-0002"));
            Assert.DoesNotContain("정렬가", byTel);
            Assert.Contains("정렬나", byTel);
            // CustCall=2 keeps the member saved with CustCall 1 and drops the one saved with 0.
            var byCall = await client.Page(Query("&CustCall=2"));
            Assert.DoesNotContain("정렬가", byCall);
            Assert.Contains("정렬나", byCall);
            Assert.DoesNotContain("정렬나", await client.Page(Query("&CustAddr=해운대")));
            // CustConr=2 keeps to the second store, where neither member was saved.
            Assert.DoesNotContain("정렬가", await client.Page(Query("&CustConr=2")));
            // CustConr=0 does not widen the second store's login to the admin's members.
            Assert.DoesNotContain("정렬가", await (await _app.Login("kim", "kim")).Page(Query("&CustConr=0")));
        }

        [Fact]
        public async Task QrySale_filters_sorts_and_keeps_other_stores_to_their_own_sales()
        {
            var admin = await _app.Login();
            int a = await NewMember(admin, "매출가", "010-9000-0001");
            await Sale(admin, a, "2026-11-01", 1000, 0);
            await Sale(admin, a, "2026-11-05", 3000, 0);
            var kim = await _app.Login("kim", "kim");
            int b = await NewMember(kim, "매출나", "010-9000-0002");
            await Sale(kim, b, "2026-11-03", 2000, 0);
            const string november = "/Home/QrySale?Gubun=1&CustInDate1=2026-11-01&CustInDate2=2026-11-30";

            // With SaleConr=1 the second store's login sees its own sale and not the admin's.
            var own = await kim.Page(november + "&SaleConr=1");
            Assert.Contains("매출나", own);
            Assert.DoesNotContain("매출가", own);

            admin = await _app.Login();
            var all = await admin.Page(november + "&SaleConr=0&CustOrderby1=0&CustOrderby2=0");
            // SaleConr=0 from the admin brings all three sales, and ascending date order puts the
            // second store's sale between the admin's two.
            Assert.True(all.IndexOf("2026-11-01") < all.IndexOf("2026-11-03") && all.IndexOf("2026-11-03") < all.IndexOf("2026-11-05"));
            var byName = await admin.Page(november + "&SaleConr=0&CustOrderby1=1&CustOrderby2=1");
            // CustOrderby1=1 sorts by member name, here descending, so 매출나 comes first.
            Assert.True(byName.IndexOf("매출나") < byName.IndexOf("매출가"));
            var named = await admin.Page(november + "&SaleConr=0&CustName=매출가");
            Assert.DoesNotContain("매출나", named);
            Assert.Contains("2026-11-05", named);
        }

        [Fact]
        public async Task Excel_exports_give_files_whose_rows_read_back()
        {
            var client = await _app.Login();
            int id = await NewMember(client, "엑셀회원", "010-4444-5555");
            await Sale(client, id, "2026-12-05", 7000, 3000);
            // ExportExcel answers the file name in fn. The file itself is fetched afterwards
            // through Download, from the same session.
            var members = await client.Json("/Home/ExportExcel", ("CustName", "엑셀회원"), ("CustConr", "0"));
            Assert.Equal("회원리스트.xlsx", (string)members["fn"]);
            // Another session's export and a download without a login leave this session's file alone.
            var other = await _app.Login();
            await other.Json("/Home/ExportExcel", ("CustName", "없는회원"), ("CustConr", "0"));
            foreach (var download in new[] { "/Home/Download", "/Home/Download2" })
                Assert.Equal(HttpStatusCode.Redirect, (await _app.Client().GetAsync(download)).StatusCode);
            var rows = await client.Sheet("/Home/Download");
            Assert.Equal(new[] { "가입매장", "회원명" }, rows[0].Take(2));
            // The header comes first. Single also proves the member fills exactly one row, naming
            // the admin's store as 본사.
            Assert.Equal(new[] { "본사", "엑셀회원" }, rows.Single(r => r[1] == "엑셀회원").Take(2));

            await client.Json("/Home/ExportExcel2", ("CustName", "엑셀회원"), ("SaleConr", "0"));
            await other.Json("/Home/ExportExcel2", ("CustName", "없는회원"), ("SaleConr", "0"));
            var sales = await client.Sheet("/Home/Download2");
            // The sales export starts each row with the sale date and the member's name.
            Assert.Equal(new[] { "2026-12-05", "엑셀회원" }, sales.Single(r => r[1] == "엑셀회원").Take(2));
        }

        [Fact]
        public async Task Json_actions_answer_logout_without_a_session()
        {
            var client = _app.Client();
            // Even with no fields posted, each action must answer JSON whose message is 로그아웃 when
            // there is no session.
            foreach (var action in new[] { "Save_Cust", "Del_Cust", "Save_Memo", "Del_Memo", "Save_Sale", "Del_Sale" })
                Assert.Equal("로그아웃", (string)(await client.Json("/Home/" + action))["message"]);
        }
    }
}
