/*
 * Serves the staff-record and store pages behind a session login, and each action first sends a
 * request without "USE_LOGIN_KEY" in session to Account/Login. Staff listing, saving and deleting
 * go through the injected PointBLL, while store reads and writes open a fresh MainDbContext for
 * each call. The session value "USE_LOGIN_LEVEL" sets the scope. Level "0" may touch any staff
 * record and change stores, and other levels reach only their own staff record. After a store is
 * saved, its key and phone are also written into the shared VarString options object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Point.BLL;
using Point.MVC6.Variable;
using Point.DataContext;
using Point.IDAL;
using Point.Model;

namespace Jump.MVC6.Controllers
{
    public class SawonController : Controller
    {
        /// <summary>
        /// Static, so it is shared by every controller instance; each construction overwrites it
        /// from the options, and the page actions show it after " - " in the title.
        /// </summary>
        [Obsolete]
        private static string _GConrName;

        /// <summary>
        /// Held so Save_Conr can write a saved store's key and phone back into the same options
        /// instance the constructor received.
        /// </summary>
        private readonly VarString _varString;
        private readonly PointBLL _pointBLL;

        [Obsolete]
        public SawonController(VarString opt, PointBLL pointBLL)
        {
            _pointBLL = pointBLL;
            _GConrName = opt.GConrName;
            _varString = opt;
        }

        // Level "0" reaches every staff record, other levels only the login's own, as SawonView lists them.
        private bool MayReach(int sawonNo) =>
            HttpContext.Session.GetString("USE_LOGIN_LEVEL") == "0" || sawonNo == HttpContext.Session.GetInt32("USE_LOGIN_KEY");

        /// <summary>
        /// The level "0" and other-level branches differ only in the ViewBag.SawonLevel value and
        /// the flag passed to Sawon_List: true here, false below. A null gubun gives a model with
        /// the store list but a null staff list, so the page opens with no rows. Any other gubun
        /// value, even an empty string, includes the search results. Sawon_List is called in both
        /// cases.
        /// </summary>
        [Obsolete]
        public IActionResult SawonView(string SawonName, string SawonLevel, int SawonConr, string gubun)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");

            ViewData["BodyTitle"] = "사원코드관리";
            ViewData["ConrName"] = " - " + _GConrName;

            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");

            // Reading .Value cannot fail here, because a null key has already redirected above.
            int _SKey = HttpContext.Session.GetInt32("USE_LOGIN_KEY").Value;

            if (HttpContext.Session.GetString("USE_LOGIN_LEVEL") == "0")
            {
                ViewBag.SawonLevel = 0;
                ViewBag.SawonConr = HttpContext.Session.GetInt32("USE_LOGIN_CONR");

                int? tconr = HttpContext.Session.GetInt32("USE_LOGIN_CONR");

                List<Code_Sawon> CodeSawon = _pointBLL.Sawon_List(SawonName, SawonLevel, true, _SKey, SawonConr);

                using (MainDbContext db = new MainDbContext())
                {
                    // The store filter depends on the login's store: store 1 yields every store
                    // with a positive code, ordered by code, while a login at store 3 yields only
                    // store 3.
                    var conrList = from m in db.Code_Conr
                                   where (tconr == 1 ? m.Conr_Code > 0 : m.Conr_Code.Equals(tconr))
                                   orderby m.Conr_Code
                                   select m;

                    Temp_Sawon model;

                    if (gubun == null)
                    {

                        model = new Temp_Sawon
                        {
                            Code_Conr = conrList.ToList(),
                            Code_Sawon = null
                        };

                        return View(model);
                    }

                    model = new Temp_Sawon
                    {
                        Code_Conr = conrList.ToList(),
                        Code_Sawon = CodeSawon
                    };

                    return View(model);
                }

            }
            else
            {
                ViewBag.SawonLevel = 1;
                ViewBag.SawonConr = HttpContext.Session.GetInt32("USE_LOGIN_CONR");

                int? tconr = HttpContext.Session.GetInt32("USE_LOGIN_CONR");

                List<Code_Sawon> CodeSawon = _pointBLL.Sawon_List(SawonName, SawonLevel, false, _SKey, SawonConr);

                using (MainDbContext db = new MainDbContext())
                {
                    // Same store filter as the level "0" branch; only the staff query flag
                    // differs.
                    var conrList = from m in db.Code_Conr
                                   where (tconr == 1 ? m.Conr_Code > 0 : m.Conr_Code.Equals(tconr))
                                   orderby m.Conr_Code
                                   select m;

                    Temp_Sawon model;

                    if (gubun == null)
                    {
                        model = new Temp_Sawon
                        {
                            Code_Conr = conrList.ToList(),
                            Code_Sawon = null
                        };

                        return View(model);
                    }


                    model = new Temp_Sawon
                    {
                        Code_Conr = conrList.ToList(),
                        Code_Sawon = CodeSawon
                    };

                    return View(model);
                }

            }

        }

        /// <summary>
        /// Fills ViewBag.ConrCode with "code--name" strings for the store choice, for example
        /// "5--Main" for code 5. It then loads the staff record to edit into separate ViewBag
        /// fields. Only a level "0" login asking for SawonConr 1 gets every store ordered by code;
        /// every other case gets just the store whose code equals SawonConr.
        /// </summary>
        [Obsolete]
        public IActionResult SawonAdd(int SawonID, int SawonConr)
        {

            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");

            ViewData["ConrName"] = " - " + _GConrName;

            ViewBag.SawonLevel = HttpContext.Session.GetString("USE_LOGIN_LEVEL");
            ViewBag.SawonConr = SawonConr;

            using (MainDbContext db = new MainDbContext())
            {
                if (SawonConr != 1 ||
                    HttpContext.Session.GetString("USE_LOGIN_LEVEL") != "0")
                {
                    IQueryable<Code_Conr> Conr_List = from m in db.Code_Conr
                                                      where m.Conr_Code.Equals(SawonConr)
                                                      select m;

                    // Count() runs its own query before the rows are enumerated, and the array is
                    // sized from that count.
                    string[] conr_string = new string[Conr_List.Count()];
                    int jcount = 0;
                    foreach (Code_Conr item in Conr_List)
                    {
                        conr_string[jcount] = item.Conr_Code + "--" + item.Conr_Name;
                        jcount++;
                    }

                    ViewBag.ConrCode = conr_string;
                }
                else
                {
                    IOrderedQueryable<Code_Conr> Conr_List =
                        from m in db.Code_Conr
                        orderby m.Conr_Code
                        select m;

                    string[] conr_string = new string[Conr_List.Count()];
                    int jcount = 0;
                    foreach (Code_Conr item in Conr_List)
                    {
                        conr_string[jcount] = item.Conr_Code + "--" + item.Conr_Name;
                        jcount++;
                    }

                    ViewBag.ConrCode = conr_string;
                }


                // The record is read only when MayReach allows it. SingleOrDefault throws if more
                // than one row shares the number. With no allowed or matching row, s is null and
                // the view renders without any staff fields.
                Code_Sawon s = MayReach(SawonID) ? db.Code_Sawon.SingleOrDefault(s => s.Sawon_No == SawonID) : null;

                if (s == null) return View();
                ViewBag.Sawon_ID = s.Sawon_ID;
                ViewBag.Sawon_Name = s.Sawon_Name;
                ViewBag.Sawon_Tel = s.Sawon_Tel;
                ViewBag.Sawon_Pass = s.Sawon_Pass;
                ViewBag.Sawon_Level = s.Sawon_Level;
                ViewBag.Sawon_No = s.Sawon_No;
                ViewBag.Sawon_Conr = s.Sawon_Conr;
                ViewBag.Sawon_ConrName = s.Sawon_ConrName;

                return View();
            }
        }

        /// <summary>
        /// Saves only when login ID, name and password are all present and MayReach allows the
        /// posted number. A positive Sawon_No modifies that record, and zero or less adds a new
        /// one. For a new record, Sawon_No 0 fails MayReach for a non-"0" login whose key is, say,
        /// 7, so in practice only level "0" adds. Any failed check or a false save result falls
        /// through to the model error. That view gets no model and no rebuilt store list.
        /// </summary>
        [HttpPost]
        public IActionResult SawonAdd(Code_Sawon code_sawon)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");

            if (code_sawon.Sawon_ID != null && code_sawon.Sawon_Name != null && code_sawon.Sawon_Pass != null && MayReach(code_sawon.Sawon_No))
            {

                if (code_sawon.Sawon_No > 0)
                {
                    bool isSaved = _pointBLL.Modify_Sawon(code_sawon);

                    if (isSaved) return RedirectToAction("SawonView", "Sawon");
                }
                else
                {
                    bool isSaved = _pointBLL.Add_Sawon(code_sawon);
                    if (isSaved) return RedirectToAction("SawonView", "Sawon");
                }
            }

            ModelState.AddModelError(string.Empty, "로그인ID, 사용자명, 비밀번호를 확인하여 주십시오.");

            return View();

        }

        /// <summary>
        /// Numbers of zero or less, or outside MayReach, are skipped without a message. The result
        /// of Delete_Sawon is not checked, and the action redirects to the list either way.
        /// </summary>
        public IActionResult SawonDel(int sawonNo)
        {

            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");

            if (sawonNo > 0 && MayReach(sawonNo))
            {
                _pointBLL.Delete_Sawon(sawonNo);
            }

            return RedirectToAction("SawonView", "Sawon");
        }

        /// <summary>
        /// Lists every store with no level check and no ordering.
        /// </summary>
        [Obsolete]
        public IActionResult ConrView()
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");

            ViewData["ConrName"] = " - " + _GConrName;

            using (MainDbContext db = new MainDbContext())
            {

                List<Code_Conr> CodeMain = db.Code_Conr.ToList();
                return View(CodeMain);
            }
        }

        /// <summary>
        /// Answers in JSON. A retnVal of 0 means failure, with the reason in telNo; otherwise
        /// retnVal is the store code and telNo is "success". A missing login or a non-"0" level is
        /// refused before any database access. ConrCode 0 creates a store, and any other code
        /// updates the existing one.
        /// </summary>
        public JsonResult Save_Conr(int ConrCode, string ConrName, double ConrAmt
            , double ConrPoint, double ConrcAmt, double ConrcPoint, string ConrTel, string K_ID
            , string ConrPName, string ConrSend)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                var o = new
                {
                    retnVal = 0,
                    telNo = "로그아웃"
                };
                return Json(o);
            }
            if (HttpContext.Session.GetString("USE_LOGIN_LEVEL") != "0")
                return Json(new { retnVal = 0, telNo = "권한이 없습니다." });

            using (MainDbContext db = new MainDbContext())
            {
                //신규추가 부분
                if (ConrCode == 0)
                {
                    int newcode = 1;

                    // The new code is the highest existing code plus one, so codes 1, 2 and 5 give
                    // 6. An empty table leaves the default of 1.
                    IOrderedQueryable<Code_Conr> conrDesc =
                        from m in db.Code_Conr
                        orderby m.Conr_Code descending
                        select m;

                    if (conrDesc == null)
                        newcode = 1;
                    else
                    {
                        foreach (Code_Conr conr in conrDesc)
                        {
                            // The loop stops after the first row of the descending query, so only
                            // the top code is used.
                            newcode = conr.Conr_Code + 1;
                            break;
                        }
                    }

                    Code_Conr s = new Code_Conr
                    {
                        Conr_Code = newcode,
                        Conr_aAmt = ConrAmt,
                        Conr_aPoint = ConrPoint,
                        Conr_cAmt = ConrcAmt,
                        Conr_cPoint = ConrcPoint,
                        Conr_Name = ConrName,
                        Conr_Tel = ConrTel,
                        Conr_Kid = K_ID,
                        Conr_PrintName = ConrPName,
                        Conr_Send = ConrSend
                    };

                    db.Add(s);

                    db.SaveChanges();

                    // Set for whichever store was just saved, not only the login's store, so later
                    // readers of the shared options see the most recent save.
                    _varString.LocalKakaoKey = K_ID;
                    _varString.GKakaoPhone = ConrTel;

                    var added = new
                    {
                        retnVal = newcode,
                        telNo = "success"
                    };

                    return Json(added);
                }

                // 수정 부분의 코드
                Code_Conr code_conr = db.Code_Conr.FirstOrDefault(m => m.Conr_Code.Equals(ConrCode));
                // An unknown code returns the error JSON before anything is written.
                if (code_conr != null)
                {
                    code_conr.Conr_aAmt = ConrAmt;
                    code_conr.Conr_aPoint = ConrPoint;
                    code_conr.Conr_cAmt = ConrcAmt;
                    code_conr.Conr_cPoint = ConrcPoint;
                    code_conr.Conr_Name = ConrName;
                    code_conr.Conr_Tel = ConrTel;
                    code_conr.Conr_Kid = K_ID;
                    code_conr.Conr_PrintName = ConrPName;
                    code_conr.Conr_Send = ConrSend;

                }
                else
                    return Json(new { retnVal = 0, telNo = "매장 저장중 오류가 발생하였습니다." });
                // Update marks the whole entity as modified, so SaveChanges writes every column,
                // not only the changed ones.
                db.Update(code_conr);

                db.SaveChanges();

                _varString.LocalKakaoKey = K_ID;
                _varString.GKakaoPhone = ConrTel;

                var saved = new
                {
                    retnVal = ConrCode,
                    telNo = "success"
                };

                return Json(saved);
            }

        }

        /// <summary>
        /// Only level "0" may delete, and codes 0 and 1 are always refused. The staff rows and
        /// Sale_Tran rows whose store column matches are removed along with the store itself. The
        /// JSON shape matches Save_Conr: retnVal is the deleted code on success and 0 on failure.
        /// </summary>
        public JsonResult Del_Conr(int ConrCode)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                var o = new
                {
                    retnVal = 0,
                    telNo = "로그아웃"
                };
                return Json(o);
            }
            if (HttpContext.Session.GetString("USE_LOGIN_LEVEL") != "0")
                return Json(new { retnVal = 0, telNo = "권한이 없습니다." });

            if (ConrCode == 0 || ConrCode == 1)
            {

                var d = new
                {
                    retnVal = 0,
                    telNo = "매장 삭제중 오류가 발생하였습니다."
                };

                return Json(d);

            }

            using (MainDbContext db = new MainDbContext())
            {
                Code_Conr code_conr = db.Code_Conr.FirstOrDefault(m => m.Conr_Code.Equals(ConrCode));

                if (code_conr != null)
                {

                    IQueryable<Code_Sawon> conrSawon = from m in db.Code_Sawon
                                                       where m.Sawon_Conr.Equals(ConrCode)
                                                       select m;


                    if (conrSawon.Count() > 0)
                    {
                        // The removals are only queued here; nothing is deleted until the single
                        // SaveChanges call below writes all of them together.
                        db.RemoveRange(conrSawon);
                    }

                    IQueryable<Sale_Tran> conrTran = from s in db.Sale_Tran
                                                     where s.Tran_Conr.Equals(ConrCode)
                                                     select s;

                    if (conrTran.Count() > 0)
                    {
                        db.RemoveRange(conrTran);
                    }

                    db.Remove(code_conr);

                    // SaveChanges returns the number of rows written. The store row itself is
                    // always queued, so a normal delete gives a count above 0.
                    if (db.SaveChanges() > 0)
                    {
                        var s = new
                        {
                            retnVal = ConrCode,
                            telNo = "success"
                        };

                        return Json(s);
                    }

                    var d = new
                    {
                        retnVal = 0,
                        telNo = "매장 삭제중 오류가 발생하였습니다."
                    };

                    return Json(d);

                }

                // A code that matches no store returns the same error text as a failed delete.
                var k = new
                {
                    retnVal = 0,
                    telNo = "매장 삭제중 오류가 발생하였습니다."
                };

                return Json(k);

            }
        }

    }
}
