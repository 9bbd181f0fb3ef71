/*
 * Exports sales transactions to an Excel workbook in two steps, and also holds an error page
 * action and a user-agent mobile check. ExportExcel2 queries Sale_Tran joined with Code_Sawon,
 * attaches customer names, sorts the rows, writes the sheet with EPPlus and saves it to _filePath2
 * with the session id appended. Download2 must follow in the same session: it rebuilds that path,
 * returns the file as _fileName2 and deletes it. Both actions require the USE_LOGIN_KEY session
 * value.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Diagnostics;
using System.Text.Json;
using OfficeOpenXml;
using System.Drawing;
using System.Collections.Generic;
using Point.MVC6.Models;
using Point.DataContext;
using Point.Model;
using Point.BLL;
using System.Transactions;
using Rotativa.AspNetCore;
using X.PagedList;
using Newtonsoft.Json;
using System.Reflection.Emit;
using System.Text.RegularExpressions;

namespace Point.MVC6.Controllers
{
    public partial class HomeController : Controller
    {
        #region 엑셀(다운로드)

        /// <summary>
        /// CustOrderby1 "0" sorts by date then time, and any other value sorts by customer name.
        /// CustOrderby2 "0" means ascending and anything else descending. SaleConr 0 means all
        /// stores.
        /// </summary>
        public ActionResult ExportExcel2(string CustName, string CustInDate1, string CustInDate2, string CustOrderby1, string CustOrderby2, int SaleConr)
        {
            // Without a login key the caller gets JSON with result 0, not a redirect as in
            // Download2.
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                var result = new { result = 0, strmsg = "로그아웃" };
                return Json(result);
            }
            else
            {
                // Any _GConr other than 1 replaces the requested SaleConr, so the store filter is
                // then fixed to _GConr.
                if (_GConr != 1)
                    SaleConr = _GConr;
                using (var DB = new MainDbContext())
                {
                    // 초기화
                    var tempList = new List<TempModel>();

                    // A null date bound becomes Tran_No > 0, so rows with Tran_No of 0 or less
                    // drop out when a bound is missing. Dates are compared as strings, which
                    // orders correctly only if Tran_Date and the bounds share one fixed-width
                    // format. Int5 carries Tran_Cust for the customer lookup, Int3 is card plus
                    // cash, and Str2 starts empty until a name is filled in.
                    var SqlList = DB.Sale_Tran.Join(DB.Code_Sawon, tran => tran.Tran_Sawon, CS => CS.Sawon_No, (tran, CS) => new { tran, CS }).Where(h => CustInDate1 == null ? h.tran.Tran_No > 0 : h.tran.Tran_Date.CompareTo(CustInDate1) >= 0).Where(h => CustInDate2 == null ? h.tran.Tran_No > 0 : h.tran.Tran_Date.CompareTo(CustInDate2) <= 0).Where(h => SaleConr == 0 ? h.tran.Tran_No > 0 : h.tran.Tran_Conr.Equals(SaleConr)).Select(h => new TempModel
                    {
                        Str1 = h.tran.Tran_Date,
                        Str2 = "",
                        Str3 = h.tran.Tran_Time,
                        Str4 = h.CS.Sawon_Name,
                        Str5 = h.tran.Tran_Memo,
                        Int1 = h.tran.Tran_cAmt,
                        Int2 = h.tran.Tran_Amt,
                        Int3 = h.tran.Tran_cAmt + h.tran.Tran_Amt,
                        Int4 = h.tran.Tran_Misu,
                        Int5 = h.tran.Tran_Cust
                    }).Distinct().ToList();

                    // 회원 검색
                    if (CustName != null)
                    {
                        // Loads every customer that has a matching Code_Conr row and decrypts the
                        // protected fields, skipping Unprotect for empty strings. The name must be
                        // decrypted before it can be searched.
                        var customers = (from m in DB.Customer
                                         join a in DB.Code_Conr on m.Cust_Conr equals a.Conr_Code
                                         select new Temp_Customer
                                         {
                                             Cust_Addr = m.Cust_Addr,
                                             Cust_Addr1 = m.Cust_Addr1 == "" ? "" : _IDataProtection.Unprotect(m.Cust_Addr1),
                                             Cust_Amt = m.Cust_Amt,
                                             Cust_Bir = m.Cust_Bir == "" ? "" : _IDataProtection.Unprotect(m.Cust_Bir),
                                             Cust_cAmt = m.Cust_cAmt,
                                             Cust_Cnt = m.Cust_Cnt,
                                             Cust_Conr = a.Conr_Name,
                                             Cust_Email = m.Cust_Email,
                                             Cust_HTel = m.Cust_HTel == "" ? "" : _IDataProtection.Unprotect(m.Cust_HTel),
                                             Cust_ID = m.Cust_ID,
                                             Cust_InDate = m.Cust_InDate,
                                             Cust_Memo = m.Cust_Memo,
                                             Cust_Misu = m.Cust_Misu,
                                             Cust_Name = m.Cust_Name == "" ? "" : _IDataProtection.Unprotect(m.Cust_Name),
                                             Cust_NewBir = m.Cust_NewBir,
                                             Cust_Point = m.Cust_Point,
                                             Cust_PointAll = m.Cust_PointAll,
                                             Cust_Sex = m.Cust_Sex,
                                             Cust_Sorl = m.Cust_Sorl,
                                             Cust_TelNum = m.Cust_TelNum,
                                             Cust_VisDate = m.Cust_VisDate,
                                             Cust_Call = m.Cust_Call
                                         }).Distinct().ToList();

                        // The in-memory inner join drops transactions with no customer (Int5 of 0)
                        // and those whose decrypted name lacks CustName. Contains is a
                        // case-sensitive substring test.
                        var matched = (from m in SqlList
                                       join a in customers on m.Int5 equals a.Cust_ID
                                       where a.Cust_Name.Contains(CustName)
                                       select new TempModel
                                       {
                                           Str1 = m.Str1,
                                           Str2 = a.Cust_Name,
                                           Str3 = m.Str3,
                                           Str4 = m.Str4,
                                           Str5 = m.Str5,
                                           Int1 = m.Int1,
                                           Int2 = m.Int2,
                                           Int3 = m.Int3,
                                           Int4 = m.Int4,
                                           Int5 = m.Int5

                                       }).Distinct().ToList();

                        //정렬
                        if (CustOrderby1 == "0") {
                            if (CustOrderby2 == "0") {
                                tempList = matched.OrderBy(x => x.Str1).ThenBy(y => y.Str3).ToList();
                            } else {
                                tempList = matched.OrderByDescending(x => x.Str1).ThenByDescending(y => y.Str3).ToList();
                            }
                        } else {
                            if (CustOrderby2 == "0") {
                                // The name sort has no tie-breaker, so rows with equal names keep
                                // their order from matched.
                                tempList = matched.OrderBy(m => m.Str2).ToList();
                            } else {
                                tempList = matched.OrderByDescending(m => m.Str2).ToList();
                            }
                        }
                    }
                    else
                    {
                        // Without a name filter every row is kept, and names are looked up one row
                        // at a time. A row with customer 0 keeps an empty Str2 and sorts first in
                        // an ascending name sort.
                        foreach (var item in SqlList)
                        {
                            if (item.Int5 != 0)
                            {
                                item.Str2 = Find_CustName(item.Int5);
                            }
                        }

                        //정렬
                        if (CustOrderby1 == "0") {
                            if (CustOrderby2 == "0") {
                                tempList = SqlList.OrderBy(m => m.Str1).ThenBy(m => m.Str3).ToList();
                            } else {
                                tempList = SqlList.OrderByDescending(m => m.Str1).ThenByDescending(m => m.Str3).ToList();
                            }
                        } else {
                            if (CustOrderby2 == "0") {
                                tempList = SqlList.OrderBy(m => m.Str2).ToList();
                            } else {
                                tempList = SqlList.OrderByDescending(m => m.Str2).ToList();
                            }
                        }
                    }

                    var CellName = new List<string> { "매출일자", "회원명", "시간", "담당사원", "카드금액", "현금금액", "합계금액", "미수금액", "메모" };
                    using (ExcelPackage pack = new ExcelPackage())
                    {
                        ExcelWorksheet workSheet = pack.Workbook.Worksheets.Add("CustList");
                        // Styles only the header row A1:I1, which is row 1, columns 1 to 9.
                        using (ExcelRange range = workSheet.Cells[1, 1, 1, 9])
                        {
                            range.Style.Font.Bold = true;
                            range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                            range.Style.Fill.BackgroundColor.SetColor(Color.White);
                        }

                        //제목 Command
                        for (int i = 0; i < CellName.Count(); i++)
                        {
                            workSheet.Cells[1, i + 1].Value = CellName[i];
                        }

                        //내용 Command
                        int row = 2;
                        // Data starts under the header, so the n-th item lands in row n + 1; for
                        // example, the third item goes to row 4. Int1 to Int4 fill columns E to H,
                        // and Str5, the memo, goes last to column I.
                        foreach (var item in tempList)
                        {
                            workSheet.Cells["A" + row.ToString()].Value = item.Str1;
                            workSheet.Cells["B" + row.ToString()].Value = item.Str2;
                            workSheet.Cells["C" + row.ToString()].Value = item.Str3;
                            workSheet.Cells["D" + row.ToString()].Value = item.Str4;
                            workSheet.Cells["E" + row.ToString()].Value = item.Int1;
                            workSheet.Cells["F" + row.ToString()].Value = item.Int2;
                            workSheet.Cells["G" + row.ToString()].Value = item.Int3;
                            workSheet.Cells["H" + row.ToString()].Value = item.Int4;
                            workSheet.Cells["I" + row.ToString()].Value = item.Str5;
                            row++;
                        }

                        // The session id suffix keeps concurrent sessions from writing to the same
                        // file. FileMode.Create overwrites an earlier unread export from the same
                        // session.
                        _filePath2 += "." + HttpContext.Session.Id;
                        using (var stream = new System.IO.FileStream(_filePath2, FileMode.Create, FileAccess.ReadWrite))
                        {
                            pack.SaveAs(stream);
                        }
                    }

                    string result = "you can return the errors here!";
                    // Only the download name is returned; the file itself is fetched by a
                    // following Download2 request.
                    return Json(new { fileName = _fileName2, errorMessage = result });
                }
            }
        }
        
        [HttpGet]
        public ActionResult Download2()
        {
            // A missing login redirects to the login page here instead of returning JSON.
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");
            _filePath2 += "." + HttpContext.Session.Id;
            // The file is read fully into memory before it is deleted, so each export can be
            // downloaded only once. A repeated request with no new export throws when ReadAllBytes
            // finds no file.
            byte[] fileBytes = System.IO.File.ReadAllBytes(_filePath2);
            System.IO.File.Delete(_filePath2);
            return File(fileBytes, "application/vnd.ms-excel", _fileName2);
        }

        #endregion

        #region Post(Blank Page)
        /// <summary>
        /// Caching is turned off for the error view. The request id comes from the current Activity
        /// id, or from the trace identifier when there is no activity.
        /// </summary>
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }

        /// <summary>
        /// Returns true for tablets as well as phones. A null or empty agent is not mobile.
        /// </summary>
        public static bool IsMobile(string userAgent)
        {
            if (string.IsNullOrEmpty(userAgent)) { return false; }
            // Tablet check: a named tablet token, or "android" with no "mobile" anywhere after it,
            // as in an Android tablet agent.
            if (Regex.IsMatch(userAgent, @"(tablet|ipad|playbook|silk)|(android(?!.*mobile))", RegexOptions.IgnoreCase)) { return true; }
            // Phone check on common device and browser tokens, matched anywhere in the string and
            // ignoring case. Any agent containing "android" returns true here even if the first
            // pattern missed it.
            if (Regex.IsMatch(userAgent, @"blackberry|iphone|mobile|windows ce|opera mini|htc|sony|palm|symbianos|ipad|ipod|blackberry|bada|kindle|symbian|sonyericsson|android|samsung|nokia|wap|motor", RegexOptions.IgnoreCase)) { return true; }

            return false;
        }
        #endregion
    }
}
