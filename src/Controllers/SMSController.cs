/*
 * Serves the pages and JSON endpoints for sending short and long text messages, listing sent and
 * scheduled messages, cancelling scheduled ones and exporting a month's send log to Excel. The
 * constructor copies the sender settings from VarString into static fields, and every action reads
 * them. Each action first checks for the USE_LOGIN_KEY session entry. Sending adds one queued row
 * per recipient to VELLARIA_SMS or VELLARIA_MMS, then subtracts the message count times a unit
 * amount from the user's RenvoLorSMS.CS_AmtQty. Cancelling deletes queued rows and adds the same
 * amount back. Excel export writes a file whose name carries the session id, and a following
 * Download call reads that file, deletes it and returns it.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Point.DAL.DataContext;
using Point.Model;
using Point.MVC6.Variable;
using SMS_Vellaria.Models;
using X.PagedList;
using System.Collections.Generic;
using Microsoft.AspNetCore.Hosting;
using System.IO;
using OfficeOpenXml;

namespace Point.MVC6.Controllers
{
    public class SMSController : Controller
    {
        /// <summary>
        /// The compiler does not warn about the obsolete IHostingEnvironment type inside a member
        /// that is itself marked [Obsolete]. The constructor carries the same attribute for the
        /// same reason.
        /// </summary>
        [Obsolete]
        public readonly IHostingEnvironment _hostingEnvironment;
        /// <summary>
        /// These fields are static, so every instance and every request shares them, and each
        /// constructor call overwrites them with the current VarString values. The actions only
        /// read them.
        /// </summary>
        private static string _GConrName;
        private static string _RePhone;
        private static string _user_id;
        private static string _user_name;
        /// <summary>
        /// _unit1 is the amount per short message and _unit2 the amount per long message. Send_Msg,
        /// Del_ReSMS and the short branch of DelRev multiply their row counts by _unit1. Send_MMS,
        /// Del_ReMMS and the long branch multiply by _unit2.
        /// </summary>
        private static double _unit1;
        private static double _unit2;
        /// <summary>
        /// Ten sender numbers. Index and MMS pass them unchanged to their views as GPhone1 to
        /// GPhone10, and nothing else here reads them.
        /// </summary>
        private static string _GPhone1;
        private static string _GPhone2;
        private static string _GPhone3;
        private static string _GPhone4;
        private static string _GPhone5;
        private static string _GPhone6;
        private static string _GPhone7;
        private static string _GPhone8;
        private static string _GPhone9;
        private static string _GPhone10;
        /// <summary>
        /// These are instance fields, set by the constructor. ExportExcel and Download both add "."
        /// plus the session id to _filePath, so both reach the same per-session file.
        /// </summary>
        public string _fileName;
        public string _filePath;

        [Obsolete]
        public SMSController(VarString opt, IHostingEnvironment hostingEnvironment)
        {
            _hostingEnvironment = hostingEnvironment;
            _GConrName = opt.GConrName;

            _RePhone = opt.Re_Phone;
            _user_id = opt.User_Id;
            _user_name = opt.User_Name;
            _unit1 = opt.User_Unit1;
            _unit2 = opt.User_Unit2;
            _GPhone1 = opt.GPhone1;
            _GPhone2 = opt.GPhone2;
            _GPhone3 = opt.GPhone3;
            _GPhone4 = opt.GPhone4;
            _GPhone5 = opt.GPhone5;
            _GPhone6 = opt.GPhone6;
            _GPhone7 = opt.GPhone7;
            _GPhone8 = opt.GPhone8;
            _GPhone9 = opt.GPhone9;
            _GPhone10 = opt.GPhone10;

            _fileName = "문자전송내역.xlsx";
            // The export file is placed directly under the web root. Because ExportExcel adds the
            // session id to the name, different sessions write different files.
            _filePath = string.Format("{0}/{1}", _hostingEnvironment.WebRootPath, _fileName);
        }

        //입력
        public IActionResult Index(string hTel)
        {
            // A missing USE_LOGIN_KEY integer in the session means the caller is not logged in.
            // Page actions redirect to Account/Login, while the JSON actions return rs 0 with a
            // logout message.
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                return RedirectToAction("Login", "Account");
            }
            ViewData["ConrName"] = " - " + _GConrName;
            ViewBag.RePhone = _RePhone;
            ViewBag.Unit1 = _unit1;
            ViewBag.Unit2 = _unit2;
            ViewBag.GPhone1 = _GPhone1;
            ViewBag.GPhone2 = _GPhone2;
            ViewBag.GPhone3 = _GPhone3;
            ViewBag.GPhone4 = _GPhone4;
            ViewBag.GPhone5 = _GPhone5;
            ViewBag.GPhone6 = _GPhone6;
            ViewBag.GPhone7 = _GPhone7;
            ViewBag.GPhone8 = _GPhone8;
            ViewBag.GPhone9 = _GPhone9;
            ViewBag.GPhone10 = _GPhone10;
            // hTel is passed through unchanged, so the view can start with a recipient number
            // already filled in.
            ViewBag.HTel = hTel;
            return View();
        }
        // GET
        public IActionResult MMS(string hTel)
        {
            // Fills the same view data as Index but renders the long-message view.
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                return RedirectToAction("Login", "Account");
            }
            ViewData["ConrName"] = " - " + _GConrName;
            ViewBag.RePhone = _RePhone;
            ViewBag.Unit1 = _unit1;
            ViewBag.Unit2 = _unit2;
            ViewBag.GPhone1 = _GPhone1;
            ViewBag.GPhone2 = _GPhone2;
            ViewBag.GPhone3 = _GPhone3;
            ViewBag.GPhone4 = _GPhone4;
            ViewBag.GPhone5 = _GPhone5;
            ViewBag.GPhone6 = _GPhone6;
            ViewBag.GPhone7 = _GPhone7;
            ViewBag.GPhone8 = _GPhone8;
            ViewBag.GPhone9 = _GPhone9;
            ViewBag.GPhone10 = _GPhone10;
            ViewBag.HTel = hTel;
            return View();
        }
        //전송 내역 조회 페이지
        public IActionResult QryList(string gubun, string sDate, string sGubun, int SPage, int sCount)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                return RedirectToAction("Login", "Account");
            }
            ViewData["ConrName"] = " - " + _GConrName;
            ViewBag.sDate = sDate;
            ViewBag.sGubun = sGubun;
            ViewBag.gubun = gubun;
            ViewBag.sCount = sCount;
            // gubun only marks that a search was submitted. A null value renders the empty search
            // form with no model.
            if (gubun == null)
            {
                return View();
            }
            var dateValue = DateTime.Now;
            // sDate must be six characters (yyyyMM) or seven (yyyy-MM). Any other length, a value
            // that does not parse, or a month that starts after now returns the form with no
            // model.
            if (sDate == null || (sDate.Length != 6 && sDate.Length != 7))
            {
                return View();
            }

            if (sDate.Length == 6)
            {
                // yyyyMM is rebuilt as yyyy-MM-01 before parsing. The current month is accepted
                // because its first day is not later than now.
                if (DateTime.TryParse(sDate.Substring(0, 4) + "-" + sDate.Substring(4, 2) + "-01", out dateValue))
                {
                    if (dateValue > DateTime.Now) return View();
                }
                else
                {
                    return View();
                }
            }
            else
            {
                if (DateTime.TryParse(sDate + "-01", out dateValue))
                {
                    if (dateValue > DateTime.Now) return View();
                }
                else
                {
                    return View();
                }
            }

            // Each month's log sits in its own table whose name ends with the yyyyMM month. For
            // that reason the table name is joined into the SQL text.
            var sLogMonth = dateValue.ToString("yyyyMM");
            // Single quotes in the user id are doubled so the value stays inside the quoted SQL
            // literal. A null id becomes an empty string.
            var sUserId = (_user_id ?? "").Replace("'", "''");

            using (var context = new PointDbContext())
            {
                if (sGubun == "1")
                {
                    // Columns are read by position from Select *, so the indexes depend on the
                    // table's column order. The MMS log table keeps its dates, result and contents
                    // at other positions, which is why it has its own mapping.
                    var objSms = SqlQueryExtensions.RawSqlQuery(
                        "Select * from VELLARIA_SMS_LOG_" + sLogMonth + " where USER_ID = '" + sUserId + "'",
                        x => new VELLARIA_SMS_LOG
                        {
                            MSG_ID = (uint)x[0],
                            DELIVER_DATE = (DateTime)x[9],
                            RECEIVER = (string)x[6],
                            RESULT_MESSAGE = (string)x[13],
                            SENT_DATE = (DateTime)x[10],
                            CONTENTS = (string)x[8]
                        });
                    // When the query helper returns null, the view is rendered with no model.
                    if (objSms == null)
                    {
                        return View();
                    }

                    // SPage is the page number and sCount the page size for ToPagedList, and
                    // sCount is also echoed to the view.
                    return View(objSms.ToPagedList(SPage, sCount));
                }
                else
                {
                    var objMms = SqlQueryExtensions.RawSqlQuery(
                        "Select * from VELLARIA_MMS_LOG_" + sLogMonth + " where USER_ID = '" + sUserId + "'",
                        x => new VELLARIA_SMS_LOG
                        {
                            MSG_ID = (uint)x[0],
                            DELIVER_DATE = (DateTime)x[14],
                            RECEIVER = (string)x[6],
                            RESULT_MESSAGE = (string)x[18],
                            SENT_DATE = (DateTime)x[15],
                            CONTENTS = (string)x[9]
                        });
                    if (objMms == null)
                    {
                        return View();
                    }

                    return View(objMms.ToPagedList(SPage, sCount));
                }
            }

        }
        public IActionResult QryRev(string gubun, string sGubun)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                return RedirectToAction("Login", "Account");
            }

            ViewData["ConrName"] = " - " + _GConrName;
            ViewBag.sGubun = sGubun;
            ViewBag.gubun = gubun;

            // With no gubun the form is shown empty, the same way QryList handles it.
            if (gubun == null)
            {
                return View();
            }

            using (var context = new PointDbContext())
            {
                if (sGubun == "1")
                {
                    // Only queued rows (status "0") of this user are listed. Grouping by request
                    // date, sender and contents, along with the fixed status and user, turns a
                    // batch sent to many recipients into one row, with the recipient count in
                    // Int5.
                    var objRev = (from m in context.VELLARIA_SMS
                                  where m.status.Equals("0")
                                  where m.user_id.Equals(_user_id)
                                  group m by new { m.status, m.request_date, m.user_id, m.sender, m.contents }
                        into k
                                  select new TempModel()
                                  {
                                      // DelRev uses the short-message table only when its gubun
                                      // equals this exact label. Str2 is the request date as text,
                                      // and DelRev turns it back into a date with
                                      // Convert.ToDateTime and matches on equality.
                                      Str1 = "단문",
                                      Str2 = Convert.ToString(k.Key.request_date),
                                      Str3 = k.Key.sender,
                                      Str4 = k.Key.contents,
                                      Int5 = k.Count()
                                  }).ToList();
                    return View(objRev);
                }
                else
                {
                    var objRev = (from m in context.VELLARIA_MMS
                                  where m.status.Equals("0")
                                  where m.user_id.Equals(_user_id)
                                  group m by new { m.status, m.request_date, m.user_id, m.sender, m.contents }
                        into k
                                  select new TempModel()
                                  {
                                      Str1 = "장문",
                                      Str2 = Convert.ToString(k.Key.request_date),
                                      Str3 = k.Key.sender,
                                      Str4 = k.Key.contents,
                                      Int5 = k.Count()
                                  }).ToList();
                    return View(objRev);
                }
            }
        }
        //전송
        public JsonResult Send_Msg(string sTel, string sMsg, string ReTel, string sGubun, string RevDate, string RevTime)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                var data = new { rs = 0, message = "로그아웃" };
                return Json(data);
            }
            using (var db = new PointDbContext())
            {
                // i first counts the queued recipients. After the balance update it holds the
                // remaining balance, which is returned.
                double i = 0;

                // Recipients arrive comma-separated, and empty entries are skipped, so "A,,B"
                // queues two rows.
                string[] arTel = sTel.Split(',');

                string tDate = "";
                // sGubun "0" sends now. Any other value schedules the send at RevDate plus RevTime
                // with ":01" seconds added, so a time of "14:30" becomes "14:30:01". The combined
                // text must parse for Convert.ToDateTime.
                if (sGubun == "0")
                    tDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                else
                    tDate = RevDate + " " + RevTime + ":01";
                foreach (var uTel in arTel)
                {
                    if (uTel == null) continue;
                    if (uTel == "") continue;
                    // Each row enters with status "0", the same value QryRev and DelRev filter on
                    // to find pending rows.
                    var objText = new VELLARIA_SMS
                    {
                        type = "1",
                        status = "0",
                        priority = "2",
                        request_date = Convert.ToDateTime(tDate),
                        receiver = uTel,
                        sender = ReTel,
                        contents = sMsg,
                        user_id = _user_id,
                        user_name = _user_name
                    };

                    db.AddRange(objText);
                    i++;
                }
                
                // All rows are saved in one call. If no rows are affected, which happens when
                // every number was empty, an error is returned and nothing is charged.
                if (db.SaveChanges() <= 0)
                {
                    var dataerr = new { rs = 0, message = "문자 전송중 오류가 발생하였습니다." };
                    return Json(dataerr);
                }
                // The balance is changed in a second context, and only after the messages were
                // saved.
                using (var dbMoney = new PointDbContext())
                {
                    //금액 
                    RenvoLorSMS objCost = (from s in dbMoney.RenvoLorSMS
                                          where s.CS_ID == _user_id
                                          select s).FirstOrDefault();
                    if (objCost != null)
                    {
                        // Example: 3 recipients at _unit1 = 20 subtract 60. If CS_AmtQty was 1000,
                        // it becomes 940 and i is set to 940.
                        i = i * _unit1;
                        objCost.CS_AmtQty = objCost.CS_AmtQty - i;
                        i = objCost.CS_AmtQty;
                        dbMoney.Update(objCost);
                    }

                    dbMoney.SaveChanges();
                    // "#,##0" rounds to a whole number with the current culture's group
                    // separators, so 12345.6 gives "12,346". If the user has no RenvoLorSMS row, i
                    // still holds the recipient count, and that count is returned as rs.
                    string tUseQty = i.ToString("#,##0");
                    // The session keeps the formatted balance left after this send.
                    HttpContext.Session.SetString("USE_QTY_KEY", tUseQty);
                    var data = new { rs = tUseQty, message = "success" };
                    return Json(data);
                }
                
            }
        }
        //MMS 전송
        public JsonResult Send_MMS(string sTel, string sMsg, string ReTel, string sGubun, string RevDate, string RevTime, string sSub)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                var data = new { rs = 0, message = "로그아웃" };
                return Json(data);
            }
            // Mirrors Send_Msg for long messages. Rows go to VELLARIA_MMS with the subject sSub,
            // and the amount uses _unit2.
            using (var db = new PointDbContext())
            {
                double i = 0;

                string[] arTel = sTel.Split(',');

                string tDate = "";
                if (sGubun == "0")
                    tDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                else
                    tDate = RevDate + " " + RevTime + ":01";

                foreach (var uTel in arTel)
                {
                    if (uTel == null) continue;
                    if (uTel == "") continue;
                    var objText = new VELLARIA_MMS
                    {
                        type = "1",
                        status = "0",
                        priority = "2",
                        request_date = Convert.ToDateTime(tDate),
                        receiver = uTel,
                        sender = ReTel,
                        contents = sMsg,
                        user_id = _user_id,
                        user_name = _user_name,
                        subject = sSub
                    };

                    db.AddRange(objText);
                    i++;
                }
                if (db.SaveChanges() <= 0)
                {
                    var dataerr = new { rs = 0, message = "문자 전송중 오류가 발생하였습니다." };
                    return Json(dataerr);
                }

                using (var dbMoney = new PointDbContext())
                {
                    //금액 
                    var objCost = dbMoney.RenvoLorSMS.FirstOrDefault(s => s.CS_ID == _user_id);
                    if (objCost != null)
                    {
                        // Example: 2 recipients at _unit2 = 50 subtract 100 from CS_AmtQty.
                        i = i * _unit2;
                        objCost.CS_AmtQty = objCost.CS_AmtQty - i;
                        i = objCost.CS_AmtQty;
                        dbMoney.Update(objCost);
                    }

                    dbMoney.SaveChanges();
                    string tUseQty = i.ToString("#,##0");
                    HttpContext.Session.SetString("USE_QTY_KEY", tUseQty);
                    var data = new { rs = tUseQty, message = "success" };

                    return Json(data);
                }
            }
        }
        //예약취소
        public JsonResult Del_ReSMS()
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                var data = new { rs = 0, message = "로그아웃" };
                return Json(data);
            }
            using (var context = new PointDbContext())
            {
                // Cancels this user's short-message rows whose request time is after now, with no
                // status filter. It refunds the row count times _unit1.
                double i = 0;
                var xDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The filter compares request_date as text from Convert.ToString with the current
                // time formatted as yyyy-MM-dd HH:mm:ss. Rows whose text sorts after now are
                // selected.
                var arrDelete = context.VELLARIA_SMS.Where(s => s.user_id == _user_id)
                    .Where(s => Convert.ToString(s.request_date).CompareTo(xDate) > 0);
                // When nothing matches, rs 0 and the message "blank" are returned and the balance
                // is left unchanged.
                if (arrDelete.Count() > 0)
                {
                    foreach (var objText in arrDelete)
                    {
                        i++;
                        context.RemoveRange(objText);
                    }

                    // The deletions are saved before the balance row is read from the same
                    // context.
                    context.SaveChanges();

                    //금액 
                    RenvoLorSMS objCost = (from s in context.RenvoLorSMS
                                          where s.CS_ID == _user_id
                                          select s).FirstOrDefault();
                    if (objCost != null)
                    {
                        // Example: 5 cancelled rows at _unit1 = 20 add 100 back.
                        i = i * _unit1;
                        objCost.CS_AmtQty = objCost.CS_AmtQty + i;
                        i = objCost.CS_AmtQty;
                        context.Update(objCost);
                    }

                    context.SaveChanges();
                    // Unlike the send actions, the balance is stored in the session as unformatted
                    // text and returned as a number.
                    HttpContext.Session.SetString("USE_QTY_KEY", Convert.ToString(i));
                    var data = new { rs = i, message = "success" };
                    return Json(data);
                }
                else
                {
                    var dataerr = new { rs = 0, message = "blank" };
                    return Json(dataerr);
                }
            }
        }
        //예약취소
        public JsonResult Del_ReMMS()
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                var data = new { rs = 0, message = "로그아웃" };
                return Json(data);
            }
            using (var context = new PointDbContext())
            {
                // Same steps as Del_ReSMS, applied to VELLARIA_MMS and refunding at _unit2.
                double i = 0;
                var xDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                var arrDelete = context.VELLARIA_MMS.Where(s => s.user_id == _user_id)
                    .Where(s => Convert.ToString(s.request_date).CompareTo(xDate) > 0);
                if (arrDelete.Count() > 0)
                {
                    foreach (var objText in arrDelete)
                    {
                        i++;
                        context.RemoveRange(objText);
                    }

                    context.SaveChanges();

                    //금액 
                    RenvoLorSMS objCost = (from s in context.RenvoLorSMS
                                          where s.CS_ID == _user_id
                                          select s).FirstOrDefault();
                    if (objCost != null)
                    {
                        i = i * _unit2;
                        objCost.CS_AmtQty = objCost.CS_AmtQty + i;
                        i = objCost.CS_AmtQty;
                        context.Update(objCost);
                    }

                    context.SaveChanges();
                    HttpContext.Session.SetString("USE_QTY_KEY", Convert.ToString(i));
                    var data = new { rs = i, message = "success" };
                    return Json(data);
                }
                else
                {
                    var dataerr = new { rs = 0, message = "blank" };
                    return Json(dataerr);
                }
            }
        }
        //엑셀
        public ActionResult ExportExcel(string sDate, string sGubun)
        {
            // A logged-out caller gets JSON here, while an invalid or future month below gets
            // View() with no model.
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                var data = new { rs = 0, message = "로그아웃" };
                return Json(data);
            }
            var objSmslog = new List<VELLARIA_SMS_LOG>();

            var dateValue = DateTime.Now;
            // The month is checked exactly as in QryList.
            if (sDate == null || (sDate.Length != 6 && sDate.Length != 7))
            {
                return View();
            }

            if (sDate.Length == 6)
            {
                if (DateTime.TryParse(sDate.Substring(0, 4) + "-" + sDate.Substring(4, 2) + "-01", out dateValue))
                {
                    if (dateValue > DateTime.Now) return View();
                }
                else
                {
                    return View();
                }
            }
            else
            {
                if (DateTime.TryParse(sDate + "-01", out dateValue))
                {
                    if (dateValue > DateTime.Now) return View();
                }
                else
                {
                    return View();
                }
            }

            var sLogMonth = dateValue.ToString("yyyyMM");
            var sUserId = (_user_id ?? "").Replace("'", "''");

            using (var context = new PointDbContext())
            {
                if (sGubun == "1")
                {
                    // Uses the same table naming and column positions as QryList, but reads every
                    // row into a list instead of paging it.
                    var objSms = SqlQueryExtensions.RawSqlQuery(
                        "Select * from VELLARIA_SMS_LOG_" + sLogMonth + " where USER_ID = '" + sUserId + "'",
                        x => new VELLARIA_SMS_LOG
                        {
                            MSG_ID = (uint)x[0],
                            DELIVER_DATE = (DateTime)x[9],
                            RECEIVER = (string)x[6],
                            RESULT_MESSAGE = (string)x[13],
                            SENT_DATE = (DateTime)x[10],
                            CONTENTS = (string)x[8]
                        });

                    if (objSms == null)
                        return View();

                    objSmslog = objSms.ToList();
                }
                else
                {
                    var objMms = SqlQueryExtensions.RawSqlQuery(
                        "Select * from VELLARIA_MMS_LOG_" + sLogMonth + " where USER_ID = '" + sUserId + "'",
                        x => new VELLARIA_SMS_LOG
                        {
                            MSG_ID = (uint)x[0],
                            DELIVER_DATE = (DateTime)x[14],
                            RECEIVER = (string)x[6],
                            RESULT_MESSAGE = (string)x[18],
                            SENT_DATE = (DateTime)x[15],
                            CONTENTS = (string)x[9]
                        });

                    if (objMms == null)
                        return View();

                    objSmslog = objMms.ToList();
                }

                // Five header labels fill row 1, columns A to E. The range below covers the same
                // five cells for bold text and a solid white fill.
                var columnNames = new List<string> { "발송일시", "전화번호", "결과", "처리완료일시", "발송내역" };
                using (var package = new ExcelPackage())
                {
                    var workSheet = package.Workbook.Worksheets.Add("SMSList");
                    using (var cells = workSheet.Cells[1, 1, 1, 5])
                    {
                        cells.Style.Font.Bold = true;
                        cells.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        cells.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.White);
                    }

                    for (var i = 0; i < columnNames.Count(); i++)
                    {
                        workSheet.Cells[1, i + 1].Value = columnNames[i];
                    }

                    // Data starts at row 2 below the header, one row per log entry. Column A holds
                    // DELIVER_DATE and column D holds SENT_DATE.
                    var recordIndex = 2;
                    foreach (var o in objSmslog)
                    {
                        workSheet.Cells["A" + recordIndex.ToString()].Value = Convert.ToString(o.DELIVER_DATE);
                        workSheet.Cells["B" + recordIndex.ToString()].Value = o.RECEIVER;
                        workSheet.Cells["C" + recordIndex.ToString()].Value = o.RESULT_MESSAGE;
                        workSheet.Cells["D" + recordIndex.ToString()].Value = Convert.ToString(o.SENT_DATE);
                        workSheet.Cells["E" + recordIndex.ToString()].Value = o.CONTENTS;
                        recordIndex = recordIndex + 1;
                    }

                    // The file is saved under the export name plus "." and the session id, but
                    // only the bare name is returned. Download rebuilds the same path to find the
                    // file.
                    _filePath += "." + HttpContext.Session.Id;
                    using (var fs = new FileStream(_filePath, FileMode.Create, FileAccess.ReadWrite))
                    {
                        package.SaveAs(fs);
                    }
                }

                var errorMessage = "you can return the errors here!";
                // This JSON only reports the file name. The bytes come from a follow-up Download
                // request in the same session.
                return Json(new { FileName = _fileName, ErrorMessage = errorMessage });
            }
        }

        [HttpGet]
        public ActionResult Download()
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");
            // Adds the session id the same way ExportExcel did, so a session reads only its own
            // file.
            _filePath += "." + HttpContext.Session.Id;
            var fileBytes = System.IO.File.ReadAllBytes(_filePath);
            // The file is deleted once read, so each export can be downloaded once.
            System.IO.File.Delete(_filePath);
            // The bytes are returned with the application/vnd.ms-excel content type, and the bare
            // export name is used as the download name.
            return File(fileBytes, "application/vnd.ms-excel", _fileName);
        }

        //예약취소
        public JsonResult DelRev(string TDate, string gubun, double tCount)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                var data = new { rs = 0, message = "로그아웃" };
                return Json(data);
            }
            // A gubun equal to "단문", the label QryRev puts in Str1 for short messages, cancels
            // from VELLARIA_SMS and refunds at _unit1. Any other value uses VELLARIA_MMS and
            // _unit2.
            if (gubun == "단문")
            {
                using (var context = new PointDbContext())
                {
                    // TDate must equal a batch's request time exactly, because rows are matched on
                    // request_date equality together with this user and status "0".
                    var xDate = Convert.ToDateTime(TDate);
                    string tUseQty = "";
                    var arrDelete = context.VELLARIA_SMS.Where(m => m.request_date.Equals(xDate))
                        .Where(m => m.user_id.Equals(_user_id))
                        .Where(m => m.status.Equals("0"));
                    if (arrDelete.Count() > 0)
                    {
                        // The incoming tCount is replaced by the number of matched rows, so the
                        // caller's value never affects the refund.
                        tCount = arrDelete.Count();
                        context.RemoveRange(arrDelete);

                        //금액 
                        RenvoLorSMS objCost = (from s in context.RenvoLorSMS
                                              where s.CS_ID == _user_id
                                              select s).FirstOrDefault();
                        if (objCost != null)
                        {
                            // Example: 4 rows at _unit1 = 20 add 80 back. tCount then holds the
                            // new balance. If the user has no RenvoLorSMS row, tCount stays the
                            // row count.
                            tCount = tCount * _unit1;
                            objCost.CS_AmtQty = objCost.CS_AmtQty + tCount;
                            tCount = objCost.CS_AmtQty;
                            context.Update(objCost);
                        }

                        tUseQty = tCount.ToString("#,##0");
                        // The removal and the balance change commit together in one SaveChanges
                        // call. The session balance is updated only when that call reports
                        // changes.
                        if (context.SaveChanges() > 0)
                        {
                            HttpContext.Session.SetString("USE_QTY_KEY", tUseQty);
                            var data = new { rs = 1, message = "success" };
                            return Json(data);
                        }
                        else
                        {
                            var data = new { rs = 0, message = "fail" };
                            return Json(data);
                        }
                    }
                    else
                    {
                        var data = new { rs = 0, message = "fail" };
                        return Json(data);
                    }
                }
            }
            else
            {
                using (var context = new PointDbContext())
                {
                    // Same steps as the short branch, on VELLARIA_MMS.
                    var xDate = Convert.ToDateTime(TDate);
                    string tUseQty = "";

                    var arrDelete = context.VELLARIA_MMS.Where(s => s.request_date.Equals(xDate))
                        .Where(s => s.user_id.Equals(_user_id))
                        .Where(s => s.status.Equals("0"));
                    if (arrDelete.Count() > 0)
                    {
                        tCount = arrDelete.Count();
                        context.RemoveRange(arrDelete);

                        //금액 
                        RenvoLorSMS objCost = (from s in context.RenvoLorSMS
                                              where s.CS_ID == _user_id
                                              select s).FirstOrDefault();
                        if (objCost != null)
                        {
                            // Example: 4 rows at _unit2 = 50 add 200 back.
                            tCount = tCount * _unit2;
                            objCost.CS_AmtQty = objCost.CS_AmtQty + tCount;
                            tCount = objCost.CS_AmtQty;
                            context.Update(objCost);
                        }

                        tUseQty = tCount.ToString("#,##0");
                        if (context.SaveChanges() > 0)
                        {
                            HttpContext.Session.SetString("USE_QTY_KEY", tUseQty);
                            var data = new { rs = 1, message = "success" };
                            return Json(data);
                        }
                        else
                        {
                            var data = new { rs = 0, message = "fail" };
                            return Json(data);
                        }
                    }
                    else
                    {
                        var data = new { rs = 0, message = "fail" };
                        return Json(data);
                    }
                }
            }
        }

    }
}
