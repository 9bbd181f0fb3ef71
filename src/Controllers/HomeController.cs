/*
 * Runs the member screen of a store point system. The constructor copies store, point and
 * messaging settings from VarString into static fields, makes a data protector whose purpose
 * string is the encryption key, and builds two Excel paths under the web root. GET Index reads the
 * USE_LOGIN_KEY session value, then picks a view mode from xGubun: a member search list, a member
 * with sales and memos, an empty search screen, or sales alone. CustList loads every member of
 * store _GConr and unprotects the encrypted columns before filtering in memory. POST Index gives a
 * new member the next ID and calls Save_Cust.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Point.BLL;
using Point.Model;
using Point.MVC6.Variable;
using Point.DataContext;

namespace Point.MVC6.Controllers
{
    public partial class HomeController : Controller
    {
        //데이타보호 
        private readonly IDataProtector _IDataProtection;

        //업로드
        [Obsolete]
        public readonly IHostingEnvironment _hostingEnvironment;

        //암호화키
        static private string _GEnc;

        //DB연결
        private readonly PointBLL _pointBLL;

        //전역변수 가맹점,포인트관련
        static private int _GConr;
        /// <summary>
        /// These statics are shared by every HomeController instance and are rewritten from the
        /// same VarString options each time a controller is constructed for a request.
        /// </summary>
        static private string _GConrName;
        static private double _GAmt;
        static private double _GcAmt;
        static private double _GPoint;
        static private double _GcPoint;
        static private string _AutoSend;
        static private string _SendName;
        static private string _GKakaoKey;
        static private string _GTemplate;
        static private string _GKakaoPhone;
        static private string _KakaoApi;

        //엑셀관련
        public string _fileName;
        /// <summary>
        /// Instance fields set only in the constructor, each holding the web root path joined with
        /// a fixed workbook name.
        /// </summary>
        public string _filePath;
        public string _fileName2;
        public string _filePath2;

        [Obsolete]
        public HomeController(VarString opt, IDataProtectionProvider provider
        , IHostingEnvironment hostingEnvironment, PointBLL pointBLL)
        {
            // When opt.GENC is null a fixed string is used, so CreateProtector below always gets a
            // non-null purpose.
            _GEnc = opt.GENC;
            if (_GEnc == null) _GEnc = "ENC_KEY_PLACEHOLDER";
            _GConr = opt.GConr;
            _GConrName = opt.GConrName;
            _GAmt = opt.GAmt;
            _GcAmt = opt.GcAmt;
            _GPoint = opt.GPoint;
            _GcPoint = opt.GcPoint;
            _AutoSend = opt.AutoSend;
            _SendName = opt.SendName;
            _GKakaoKey = opt.GKakaoKey;
            _GTemplate = opt.GTemplate;
            _GKakaoPhone = opt.GKakaoPhone;
            _KakaoApi = opt.KakaoApi;
            // Data protected under one purpose string cannot be unprotected under another, so
            // changing GENC leaves the stored names, birth dates, phones and addresses unreadable
            // to CustList.
            _IDataProtection = provider.CreateProtector(_GEnc);

            //파일
            _hostingEnvironment = hostingEnvironment;
            _pointBLL = pointBLL;

            //엑셀 
            _fileName = "회원리스트.xlsx";
            // Paths are built from WebRootPath, and each export and download adds its session's ID,
            // so the Excel files sit under the web root, for example "{WebRootPath}/회원리스트.xlsx.{session ID}".
            _filePath = string.Format("{0}/{1}", _hostingEnvironment.WebRootPath, _fileName);
            _fileName2 = "매출리스트.xlsx";
            // Joined with "/", giving "{WebRootPath}/매출리스트.xlsx".
            _filePath2 = string.Format("{0}/{1}", _hostingEnvironment.WebRootPath, _fileName2);
        }
        
        /// <summary>
        /// The logged-in store's members whose decrypted name ("0"), phone ("1") or address ("2")
        /// contains FindStr, newest first; a missing FindStr lists them all.
        /// </summary>
        private System.Collections.Generic.List<Temp_Customer> CustList(string FindStr, string Gubun)
        {
            // The using declaration disposes the context when the method returns, after ToList has
            // read every row.
            using var db = new MainDbContext();
            // The store filter and ordering run in the database; AsEnumerable moves the rest into
            // memory so Unprotect can run on each row, and empty columns stay "" instead of being
            // passed to Unprotect.
            return db.Customer.Where(m => m.Cust_Conr == _GConr).OrderByDescending(m => m.Cust_ID).AsEnumerable()
                .Select(m => new Temp_Customer
                {
                    Cust_ID = m.Cust_ID,
                    Cust_Name = m.Cust_Name == "" ? "" : _IDataProtection.Unprotect(m.Cust_Name),
                    Cust_Sex = m.Cust_Sex,
                    Cust_Bir = m.Cust_Bir == "" ? "" : _IDataProtection.Unprotect(m.Cust_Bir),
                    Cust_HTel = m.Cust_HTel == "" ? "" : _IDataProtection.Unprotect(m.Cust_HTel),
                    Cust_Addr = m.Cust_Addr,
                    Cust_Addr1 = m.Cust_Addr1 == "" ? "" : _IDataProtection.Unprotect(m.Cust_Addr1),
                    Cust_InDate = m.Cust_InDate,
                    Cust_VisDate = m.Cust_VisDate,
                    Cust_Cnt = m.Cust_Cnt,
                    Cust_Amt = m.Cust_Amt,
                    Cust_cAmt = m.Cust_cAmt,
                    Cust_Point = m.Cust_Point,
                    Cust_Misu = m.Cust_Misu,
                    Cust_Call = m.Cust_Call,
                    Cust_ConrCode = m.Cust_Conr
                })
                .Where(c => (Gubun == "1" ? c.Cust_HTel : Gubun == "2" ? c.Cust_Addr + " " + c.Cust_Addr1 : c.Cust_Name).Contains(FindStr ?? ""))
                .ToList();
        }

        /// <summary>
        /// Returns its view with no session check.
        /// </summary>
        public IActionResult Index1()
        {
            return View();
        }
        /// <summary>
        /// xGubun picks the mode; Gubun comes in as a label (회원명, 전화번호, 주소) and is mapped to the
        /// "0"/"1"/"2" codes CustList expects.
        /// </summary>
        public IActionResult Index(string xGubun, string FindStr, string Gubun, int CustID, string CustName)
        {
            if (!HttpContext.Session.GetInt32("USE_LOGIN_KEY").HasValue)
            {
                // With no login, the user-agent decides between the mobile login (Login1) and the
                // desktop one.
                bool browser = IsMobile(HttpContext.Request.Headers["user-agent"].ToString());

                if (browser)
                {
                    return RedirectToAction("Login1", "Account");
                }
                else
                {
                    return RedirectToAction("Login", "Account");
                }
            }
            else
            {

                // Every logged-in mode gets the store name and the point rates and amounts from
                // the static settings.
                ViewData["ConrName"] = " - " + _GConrName;
                ViewBag.sPoint = _GPoint;
                ViewBag.sPointAmt = _GAmt;
                ViewBag.cPoint = _GcPoint;
                ViewBag.cPointAmt = _GcAmt;

                // Mode "1": search list only, with no member selected.
                if (xGubun == "1")
                {
                    ViewBag.FindStr = FindStr;
                    ViewBag.Gubun = Gubun;
                    ViewBag.CustID = 0;

                    // A null label means search by name; a value matching no case, such as a raw
                    // "1", passes through unchanged and CustList still honours it.
                    if (Gubun == null) Gubun = "회원명";

                    switch (Gubun)
                    {
                        case "회원명":
                            Gubun = "0";
                            break;
                        case "전화번호":
                            Gubun = "1";
                            break;
                        case "주소":
                            Gubun = "2";
                            break;
                    }

                    var model = new ViewModel
                    {
                        SaleTran = null,
                        CustMemo = null,
                        TempCust = CustList(FindStr, Gubun)
                    };
                    return View(model);
                }
                else if (xGubun == "2")
                {
                    // Mode "2": the same list plus the chosen member's sales and memos;
                    // ViewBag.Gubun keeps the label from before mapping.
                    ViewBag.FindStr = FindStr;
                    ViewBag.Gubun = Gubun;

                    if (Gubun == null) Gubun = "회원명";

                    switch (Gubun)
                    {
                        case "회원명":
                            Gubun = "0";
                            break;
                        case "전화번호":
                            Gubun = "1";
                            break;
                        case "주소":
                            Gubun = "2";
                            break;
                    }

                    CustView(CustID);

                    using var mm = new MainDbContext();

                    // Sales are ordered newest date first, then newest time; memos newest date
                    // first, then highest Memo_No.
                    var sales = mm.Sale_Tran.Where(s => s.Tran_Cust.Equals(CustID)).OrderByDescending(s => s.Tran_Date).ThenByDescending(s => s.Tran_Time);
                    var memos= mm.Cust_Memo.Where(m=>m.Memo_Cust.Equals(CustID)).OrderByDescending(m => m.Memo_Date).ThenByDescending(m=>m.Memo_No);

                    // Both queries run at ToList while mm is still open.
                    var model = new ViewModel
                    {
                        SaleTran = sales.ToList(),
                        TempCust = CustList(FindStr, Gubun),
                        CustMemo = memos.ToList()
                    };
                    return View(model);
                }
                else if (xGubun == "3")
                {
                    // Mode "3" maps Gubun before setting ViewBag.Gubun, so this view gets the code
                    // "0", "1" or "2" rather than the label that modes 1 and 2 show.
                    if (Gubun == null) Gubun = "회원명";

                    switch (Gubun)
                    {
                        case "회원명":
                            Gubun = "0";
                            break;
                        case "전화번호":
                            Gubun = "1";
                            break;
                        case "주소":
                            Gubun = "2";
                            break;
                    }
                    ViewBag.FindStr = FindStr;
                    ViewBag.Gubun = Gubun;
                    ViewBag.CustID = 0;
                    // CustName reaches the view only when one was passed.
                    if (CustName!=null) ViewBag.CustName = CustName;

                    var model = new ViewModel
                    {
                        SaleTran = null,
                        TempCust = null,
                        CustMemo = null,
                    };

                    return View(model);
                }
                else if (xGubun == "4")
                {
                    // Mode "4": the member's sales only; Gubun is not mapped and no list is
                    // loaded.
                    ViewBag.FindStr = FindStr;
                    ViewBag.Gubun = Gubun;

                    CustView(CustID);

                    using (var mm = new MainDbContext())
                    {

                        var sales = mm.Sale_Tran.Where(s => s.Tran_Cust.Equals(CustID)).OrderByDescending(s => s.Tran_Date).ThenByDescending(s => s.Tran_Time);

                        var model = new ViewModel
                        {
                            SaleTran = sales.ToList(),
                            TempCust = null,
                            CustMemo = null,
                        };
                        return View(model);
                    };
                }
                else
                {
                    // Any other xGubun, null included, renders the page with an empty model.
                    var model = new ViewModel
                    {
                        SaleTran = null,
                        TempCust = null,
                        CustMemo = null,
                    };
                    return View(model);
                }
            }
        }

        // 회원 regsave
        [HttpPost]
        public IActionResult Index(string sGubun, ViewModel MCustomer)
        {
            // Unlike GET Index, this always sends a visitor without a login to the desktop login.
            if (!HttpContext.Session.GetInt32("USE_LOGIN_KEY").HasValue)
            {
                return RedirectToAction("Login", "Account");
            }
            else
            {
                // Only sGubun "1" with a member name and an ID of zero or less is saved; every
                // other post falls through to View().
                if (sGubun == "1")
                {
                    if (MCustomer.CustSave.Cust_Name != null)
                    {
                        if (MCustomer.CustSave.Cust_ID <= 0)
                        {
                            using(var db =new MainDbContext())
                            {
                                // Finds the row holding the highest ID. Example: IDs 1, 2 and 7
                                // give newId 8; an empty table gives 1.
                                var Max = db.Customer.Where(a => a.Cust_ID == db.Customer.Max(b => b.Cust_ID));

                                int newId = 0;
                                if (Max.Count() > 0)
                                {
                                    newId = Max.First().Cust_ID;
                                    newId = newId + 1;
                                }
                                else
                                {
                                    newId = 1;
                                }

                                // The new ID is assigned to the posted model, and Save_Cust, which
                                // works out the same next ID, stores the member before the redirect.
                                MCustomer.CustSave.Cust_ID = newId;
                                var c = MCustomer.CustSave;
                                Save_Cust(0, c.Cust_Name, c.Cust_Bir, c.Cust_Sorl, c.Cust_HTel, c.Cust_Addr, c.Cust_Memo, c.Cust_Sex, c.Cust_Email, c.Cust_Call, c.Cust_Addr1);
                                // Redirecting to GET Index with no xGubun shows the empty model,
                                // and a browser refresh will not post the form again.
                                return RedirectToAction("Index", "Home");
                            };
                        }
                    }
                }

                // Renders the default view with no model.
                return View();
            }
        }
    }
}
