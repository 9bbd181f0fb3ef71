/*
 * Signs a user in with two credential checks and signs them out again. A partner account is
 * matched first in the point database, then an employee account in the main database, and only
 * when both match does the user reach Home (Login) or Mobile (Login1). A partner match copies the
 * partner's settings into the injected VarString and runs Chk_User, which charges unit rates for
 * message log rows from the previous and current month that have not been counted yet, marks those
 * rows, and adds the total to the stored CS_AmtQty. Employee and company values then go into
 * session keys and VarString, and Logout and Logout1 remove two of those keys.
 */
using System;
using System.Dynamic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Point.Model;
using Point.DAL.DataContext;
using Point.DataContext;
using Point.MVC6.Variable;
using SMS_Vellaria.Models;


namespace Point.MVC6.Controllers
{
    public class AccountController : Controller
    {
        /// <summary>
        /// Settings object handed in through the constructor; every value the partner and company
        /// lookups find is copied into it rather than kept in this controller.
        /// </summary>
        private readonly VarString _varString;

        public AccountController(VarString opt)
        {
            _varString = opt;
        }

        [HttpGet]
        public IActionResult Login()
        {
            ViewData["BodyTitle"] = "로그인";
            return View();
        }


        /// <summary>
        /// Same view setup as Login; only the POST counterpart differs, by sending the user to
        /// Mobile instead of Home.
        /// </summary>
        [HttpGet]
        public IActionResult Login1()
        {
            ViewData["BodyTitle"] = "로그인";
            return View();
        }


        /// <summary>
        /// Stores the partner's database name in the static DbManager.DbName and wraps it in a JSON
        /// object with a DbName property; NonAction keeps it unrouted, and Login calls it only for
        /// that side effect and discards the returned content.
        /// </summary>
        [NonAction]
        public IActionResult DbSelect(string dbName)
        {
            DbManager.DbName = dbName;
            dynamic sendData = new ExpandoObject();
            sendData.DbName = dbName;
            var jsonData = JsonConvert.SerializeObject(sendData);                               
            return Content(jsonData, "application/json");
        }


        [HttpPost]
        public IActionResult Login(LoginViewModel model)
        {
            if (ModelState.IsValid)
            {
                using (PointDbContext context = new PointDbContext())
                {
                    // ID and password must both match; FirstOrDefault yields null when no row
                    // matches, which is this step's only failure path.
                    RenvoLorSMS user = context.RenvoLorSMS.FirstOrDefault(u => u.CS_ID.Equals(model.CS_ID) && u.CS_Pass.Equals(model.CS_Pass));

                    if (user != null)
                    {
                        string dbName = user.CS_DB;
                        _varString.GENC = user.CS_Enc;
                        // Chk_User opens its own context and saves the increased CS_AmtQty there,
                        // so user here still holds the value read before that call.
                        var usedQty = Chk_User(user.CS_ID, user.CS_Unit1, user.CS_Unit2);

                        // Adding usedQty to the earlier value gives the new total, e.g. 1000
                        // stored plus 140 charged gives 1140, which "#,##0" formats as a whole
                        // number with culture group separators, "1,140".
                        var strQty = (user.CS_AmtQty + usedQty).ToString("#,##0");
                        HttpContext.Session.SetString("USE_QTY_KEY", strQty);

                        _varString.Re_Phone = user.CS_STel;
                        _varString.User_Id = user.CS_ID;
                        _varString.User_Name = user.CS_Name;

                        _varString.User_Unit1 = user.CS_Unit1;
                        _varString.User_Unit2 = user.CS_Unit2;

                        _varString.GPhone1 = user.CS_Tel1;
                        _varString.GPhone2 = user.CS_Tel2;
                        _varString.GPhone3 = user.CS_Tel3;
                        _varString.GPhone4 = user.CS_Tel4;
                        _varString.GPhone5 = user.CS_Tel5;
                        _varString.GPhone6 = user.CS_Tel6;
                        _varString.GPhone7 = user.CS_Tel7;
                        _varString.GPhone8 = user.CS_Tel8;
                        _varString.GPhone9 = user.CS_Tel9;
                        _varString.GPhone10 = user.CS_Tel10;
                        _varString.GKakaoKey = user.CS_KakaoKey;
                        _varString.GTemplate = user.CS_Template;
                        // DbSelect runs before MainDbContext is created below, so DbManager.DbName
                        // already holds this partner's database when the employee lookup starts.
                        DbSelect(dbName);
                    }
                    else
                    {
                        ModelState.AddModelError(string.Empty,
                            "협력사 ID 혹은 비밀번호가 올바르지 않습니다.");
                        // Returns without the posted model, unlike the employee failure further
                        // down, which passes the model back.
                        return View();
                    }


                }
                // Reached only after a partner match, so partner values are already in _varString
                // and any charge from Chk_User is already saved, even if this employee check
                // fails.
                using (MainDbContext context = new MainDbContext())                                                             
                {

                    Code_Sawon user = context.Code_Sawon.FirstOrDefault(u => u.Sawon_ID.Equals(model.Sawon_ID) && u.Sawon_Pass.Equals(model.Sawon_Pass));

                    if (user != null)
                    {
                        // These session keys are what Logout and Logout1 remove, except
                        // USE_LOGIN_ID and USE_LOGIN_CONR.
                        HttpContext.Session.SetInt32("USE_LOGIN_KEY", user.Sawon_No);
                        HttpContext.Session.SetString("USE_LOGIN_LEVEL", user.Sawon_Level);
                        HttpContext.Session.SetString("USE_LOGIN_ID", user.Sawon_ID);


                        _varString.GConr = user.Sawon_Conr;
                        HttpContext.Session.SetInt32("USE_LOGIN_CONR", user.Sawon_Conr);
                        // Company lookup keyed by the employee's Sawon_Conr; when no Code_Conr row
                        // matches, the company fields in _varString keep their previous values and
                        // login still succeeds.
                        Code_Conr so = context.Code_Conr.FirstOrDefault(u => u.Conr_Code == _varString.GConr);
                        if (so != null)
                        {
                            _varString.GConrName = so.Conr_Name;
                            _varString.GAmt = so.Conr_aAmt;
                            _varString.GcAmt = so.Conr_cAmt;
                            _varString.GPoint = so.Conr_aPoint;
                            _varString.GcPoint = so.Conr_cPoint;
                            _varString.LocalKakaoKey = so.Conr_Kid;
                            _varString.AutoSend = so.Conr_Send;
                            _varString.SendName = so.Conr_PrintName;
                            _varString.GKakaoPhone = so.Conr_Tel;

                        }
                        return RedirectToAction("Index", "Home");
                    }
                }

                // Reached when the employee lookup finds no match; the model goes back to the view
                // with the error.
                ModelState.AddModelError(string.Empty,
                    "사용자 ID 혹은 비밀번호가 올바르지 않습니다.");
            }

            return View(model);
        }


        /// <summary>
        /// Same steps as the POST Login apart from the final redirect to Mobile/Index, so changes
        /// to the login steps have to be made in both.
        /// </summary>
        [HttpPost]
        public IActionResult Login1(LoginViewModel model)
        {
            if (ModelState.IsValid)
            {
                using (PointDbContext context = new PointDbContext())
                {
                    RenvoLorSMS user = context.RenvoLorSMS.FirstOrDefault(u => u.CS_ID.Equals(model.CS_ID) && u.CS_Pass.Equals(model.CS_Pass));

                    if (user != null)
                    {
                        string dbName = user.CS_DB;
                        _varString.GENC = user.CS_Enc;
                        var usedQty = Chk_User(user.CS_ID, user.CS_Unit1, user.CS_Unit2);

                        var strQty = (user.CS_AmtQty + usedQty).ToString("#,##0");
                        HttpContext.Session.SetString("USE_QTY_KEY", strQty);

                        _varString.Re_Phone = user.CS_STel;
                        _varString.User_Id = user.CS_ID;
                        _varString.User_Name = user.CS_Name;

                        _varString.User_Unit1 = user.CS_Unit1;
                        _varString.User_Unit2 = user.CS_Unit2;

                        _varString.GPhone1 = user.CS_Tel1;
                        _varString.GPhone2 = user.CS_Tel2;
                        _varString.GPhone3 = user.CS_Tel3;
                        _varString.GPhone4 = user.CS_Tel4;
                        _varString.GPhone5 = user.CS_Tel5;
                        _varString.GPhone6 = user.CS_Tel6;
                        _varString.GPhone7 = user.CS_Tel7;
                        _varString.GPhone8 = user.CS_Tel8;
                        _varString.GPhone9 = user.CS_Tel9;
                        _varString.GPhone10 = user.CS_Tel10;
                        _varString.GKakaoKey = user.CS_KakaoKey;
                        _varString.GTemplate = user.CS_Template;
                        DbSelect(dbName);
                    }
                    else
                    {
                        ModelState.AddModelError(string.Empty,
                            "협력사 ID 혹은 비밀번호가 올바르지 않습니다.");
                        return View();
                    }


                }
                using (MainDbContext context = new MainDbContext())
                {

                    Code_Sawon user = context.Code_Sawon.FirstOrDefault(u => u.Sawon_ID.Equals(model.Sawon_ID) && u.Sawon_Pass.Equals(model.Sawon_Pass));

                    if (user != null)
                    {
                        HttpContext.Session.SetInt32("USE_LOGIN_KEY", user.Sawon_No);
                        HttpContext.Session.SetString("USE_LOGIN_LEVEL", user.Sawon_Level);
                        HttpContext.Session.SetString("USE_LOGIN_ID", user.Sawon_ID);


                        _varString.GConr = user.Sawon_Conr;
                        HttpContext.Session.SetInt32("USE_LOGIN_CONR", user.Sawon_Conr);
                        Code_Conr so = context.Code_Conr.FirstOrDefault(u => u.Conr_Code == _varString.GConr);
                        if (so != null)
                        {
                            _varString.GConrName = so.Conr_Name;
                            _varString.GAmt = so.Conr_aAmt;
                            _varString.GcAmt = so.Conr_cAmt;
                            _varString.GPoint = so.Conr_aPoint;
                            _varString.GcPoint = so.Conr_cPoint;
                            _varString.LocalKakaoKey = so.Conr_Kid;
                            _varString.AutoSend = so.Conr_Send;
                            _varString.SendName = so.Conr_PrintName;
                            _varString.GKakaoPhone = so.Conr_Tel;

                        }
                        return RedirectToAction("Index", "Mobile");
                    }
                }

                ModelState.AddModelError(string.Empty,
                    "사용자 ID 혹은 비밀번호가 올바르지 않습니다.");
            }

            return View(model);
        }


        /// <summary>
        /// Totals the charge for message log rows of user s_ID not yet counted, in four tables: SMS
        /// and MMS for the previous and current month. SMS rows cost sUnit1 and MMS rows cost
        /// sUnit2. Every fetched row is marked as counted. A positive total is added to the user's
        /// CS_AmtQty and saved, and the total is returned.
        /// </summary>
        private double Chk_User(string s_ID, double sUnit1, double sUnit2)
        {
            //사용금액처리
            string sLastMonth, sMonth;
            DateTime nowTime;

            nowTime = DateTime.Now;
            // AddMonths(-1) rolls back across the year, so January yields December of the year
            // before; the two yyyyMM strings become the suffixes of the monthly table names.
            nowTime = nowTime.AddMonths(-1);
            sLastMonth = nowTime.ToString("yyyyMM");


            nowTime = DateTime.Now;
            sMonth = nowTime.ToString("yyyyMM");
            double sm = 0;

            // Doubles backslashes and single quotes before the ID goes into quoted SQL text, e.g.
            // O'Neil becomes O''Neil; a null ID becomes an empty string.
            string safeId = (s_ID ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");

            var context = new PointDbContext();
            using (context)
            {
                // Only column 0 (MSG_ID, cast to uint) and column 12 (RESULT) are read; the MMS
                // queries take RESULT from column 17 instead.
                var sms_array_old = SqlQueryExtensions.RawSqlQuery<VELLARIA_SMS_LOG>("Select * from VELLARIA_SMS_LOG_" + sLastMonth + " where SMS_CHK is null and USER_ID = '" + safeId + "'", x => new VELLARIA_SMS_LOG
                {
                    MSG_ID = (uint)x[0],
                    RESULT = (string)x[12],
                });
                foreach (var ps in sms_array_old)
                {
                    // A RESULT of "6" adds nothing, while any other value, null included, adds the
                    // unit rate.
                    if (ps.RESULT != "6")
                    {
                        sm += sUnit1;
                    }
                    // Each fetched row is marked with SMS_Chk = '1' whether charged or not, and
                    // the select takes only rows where SMS_CHK is null, so a row is counted at
                    // most once across logins.
                    SqlQueryExtensions.RawSqlQuery<VELLARIA_SMS_LOG>("Update VELLARIA_SMS_LOG_" + sLastMonth + " set SMS_Chk = '1' where MSG_ID = " + ps.MSG_ID.ToString(), x => new VELLARIA_SMS_LOG());
                }
                // Same pass over the MMS table, charging sUnit2 per row.
                var mms_array_old = SqlQueryExtensions.RawSqlQuery<VELLARIA_SMS_LOG>("Select * from VELLARIA_MMS_LOG_" + sLastMonth + " where SMS_CHK is null and USER_ID = '" + safeId + "'", x => new VELLARIA_SMS_LOG
                {
                    MSG_ID = (uint)x[0],
                    RESULT = (string)x[17],
                });
                foreach (var ps in mms_array_old)
                {
                    if (ps.RESULT != "6")
                    {
                        sm += sUnit2;
                    }
                    SqlQueryExtensions.RawSqlQuery<VELLARIA_SMS_LOG>("Update VELLARIA_MMS_LOG_" + sLastMonth + " set SMS_Chk = '1' where MSG_ID = " + ps.MSG_ID.ToString(), x => new VELLARIA_SMS_LOG());
                }



                // The current month is processed the same way, after the previous month.
                var sms_array = SqlQueryExtensions.RawSqlQuery<VELLARIA_SMS_LOG>("Select * from VELLARIA_SMS_LOG_" + sMonth + " where SMS_CHK is null and USER_ID = '" + safeId + "'", x => new VELLARIA_SMS_LOG
                {
                    MSG_ID = (uint)x[0],
                    RESULT = (string)x[12],
                });
                foreach (var ps in sms_array)
                {
                    if (ps.RESULT != "6")
                    {
                        sm += sUnit1;
                    }
                    SqlQueryExtensions.RawSqlQuery<VELLARIA_SMS_LOG>("Update VELLARIA_SMS_LOG_" + sMonth + " set SMS_Chk = '1' where MSG_ID = " + ps.MSG_ID.ToString(), x => new VELLARIA_SMS_LOG());
                }
                var mms_array = SqlQueryExtensions.RawSqlQuery<VELLARIA_SMS_LOG>("Select * from VELLARIA_MMS_LOG_" + sMonth + " where SMS_CHK is null and USER_ID = '" + safeId + "'", x => new VELLARIA_SMS_LOG
                {
                    MSG_ID = (uint)x[0],
                    RESULT = (string)x[17],
                });
                foreach (var ps in mms_array)
                {
                    if (ps.RESULT != "6")
                    {
                        sm += sUnit2;
                    }
                    SqlQueryExtensions.RawSqlQuery<VELLARIA_SMS_LOG>("Update VELLARIA_MMS_LOG_" + sMonth + " set SMS_Chk = '1' where MSG_ID = " + ps.MSG_ID.ToString(), x => new VELLARIA_SMS_LOG());
                }


                // Example: three SMS rows, one with RESULT "6", and two MMS rows, with sUnit1 = 20
                // and sUnit2 = 50, give 2×20 + 2×50 = 140; a total of 0 skips the update.
                if (sm > 0)
                {
                    var ts = context.RenvoLorSMS.FirstOrDefault(s => s.CS_ID == s_ID);
                    if (ts != null)
                    {
                        ts.CS_AmtQty += sm;
                        context.Update(ts);
                        context.SaveChanges();
                    }
                }
                // sm is returned even when no RenvoLorSMS row matched and nothing was saved.
                return sm;
            }
        }

        /// <summary>
        /// Removes only the login key and level; USE_LOGIN_ID, USE_LOGIN_CONR and USE_QTY_KEY stay
        /// in the session, and _varString is not reset.
        /// </summary>
        public IActionResult Logout()
        {
            HttpContext.Session.Remove("USE_LOGIN_KEY");
            HttpContext.Session.Remove("USE_LOGIN_LEVEL");

            return RedirectToAction("Index", "Home");
        }
        /// <summary>
        /// Same removal as Logout, redirecting to Mobile/Index instead.
        /// </summary>
        public IActionResult Logout1()
        {
            HttpContext.Session.Remove("USE_LOGIN_KEY");
            HttpContext.Session.Remove("USE_LOGIN_LEVEL");

            return RedirectToAction("Index", "Mobile");
        }
    }
}
