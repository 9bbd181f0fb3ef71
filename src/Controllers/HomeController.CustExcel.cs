/*
 * Builds an Excel workbook from a filtered and sorted customer list, and then lets the same
 * session download it once. ExportExcel loads customers, decrypts their protected fields and
 * filters them in memory. It writes one row per customer to a file whose path is _filePath plus
 * the session ID, and returns the download name in JSON. Download rebuilds that path from the same
 * session ID, reads the file and deletes it. ExportExcel must therefore run before Download in the
 * same session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Point.DataContext;
using Point.Model;
using OfficeOpenXml;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.DataProtection;

namespace Point.MVC6.Controllers {
    public partial class HomeController : Controller {
        /// <summary>
        /// A null text filter is skipped. CustCall "1" keeps Cust_Call "0", "2" keeps "1", and any
        /// other value keeps all. CustConr 0 means every store. Without a login key in the session,
        /// it returns JSON with code 0 instead of a file.
        /// </summary>
        public ActionResult ExportExcel(string CustName, string CustTel, string CustInDate1, string CustInDate2, string CustAddr, string CustOrderby1, string CustOrderby2, string CustCall, int CustConr) {
            if (!HttpContext.Session.GetInt32("USE_LOGIN_KEY").HasValue) {
                var data = new { code = 0, msg = "로그아웃" };
                return Json(data);
            } else {
                // Only when _GConr is 1 can the caller choose the store, or use 0 for all stores;
                // otherwise the export is limited to the _GConr store.
                if (_GConr != 1)
                    CustConr = _GConr;
                // The finally block disposes this context on every path, including exceptions from
                // decryption or file writing.
                var dataContext = new MainDbContext();
                try {
                    var CustomerList = new List<Temp_Customer>();
                    // The join swaps the store code for the store name in Cust_Conr and keeps the
                    // code in Cust_ConrCode for filtering. Address detail, birthday, phone and
                    // name are unprotected unless they are empty, so the filters below match on
                    // decrypted text.
                    var list = dataContext.Customer
                                          .Join(dataContext.Code_Conr, m => m.Cust_Conr, a => a.Conr_Code,
                                                            (m, a) => new Temp_Customer {
                                                                Cust_Addr = m.Cust_Addr, Cust_Addr1 = m.Cust_Addr1 == "" ? "" : _IDataProtection.Unprotect(m.Cust_Addr1), Cust_Amt = m.Cust_Amt,
                                                                Cust_Bir = m.Cust_Bir == "" ? "" : _IDataProtection.Unprotect(m.Cust_Bir), Cust_cAmt = m.Cust_cAmt, Cust_Cnt = m.Cust_Cnt,
                                                                Cust_Conr = a.Conr_Name, Cust_Email = m.Cust_Email, Cust_HTel = m.Cust_HTel == "" ? "" : _IDataProtection.Unprotect(m.Cust_HTel), Cust_ID = m.Cust_ID,
                                                                Cust_InDate = m.Cust_InDate, Cust_Memo = m.Cust_Memo, Cust_Misu = m.Cust_Misu, Cust_Name = m.Cust_Name == "" ? "" : _IDataProtection.Unprotect(m.Cust_Name), 
                                                                Cust_NewBir = m.Cust_NewBir, Cust_Point = m.Cust_Point, Cust_PointAll = m.Cust_PointAll, Cust_Sex = m.Cust_Sex,
                                                                Cust_Sorl = m.Cust_Sorl, Cust_TelNum = m.Cust_TelNum, Cust_VisDate = m.Cust_VisDate, Cust_Call = m.Cust_Call, Cust_ConrCode = m.Cust_Conr,
                                                            }).Distinct().ToList().OrderByDescending(s => s.Cust_ID);

                    // When a filter is absent, the fallback !(Cust_ID <= 0) still drops rows whose
                    // Cust_ID is not positive. For example, with CustName null, Cust_ID 5 is kept
                    // and Cust_ID 0 is dropped. Date bounds compare strings and are inclusive, so
                    // they must use the same format as Cust_InDate.
                    var li = list.Where(m => CustName != null ? m.Cust_Name.Contains(CustName) : !(m.Cust_ID <= 0))
                                 .Where(m => CustTel != null ? m.Cust_HTel.Contains(CustTel) : !(m.Cust_ID <= 0))
                                 .Where(m => CustInDate1 != null ? m.Cust_InDate.CompareTo(CustInDate1) >= 0 : !(m.Cust_ID <= 0))
                                 .Where(m => CustInDate2 != null ? m.Cust_InDate.CompareTo(CustInDate2) <= 0 : !(m.Cust_ID <= 0))
                                 .Where(m => CustCall == "1" ? m.Cust_Call == "0" : (CustCall == "2" ? m.Cust_Call == "1" : !(m.Cust_ID <= 0)))
                                 .Where(m => CustAddr != null ? m.Cust_Addr.Contains(CustAddr) : !(m.Cust_ID <= 0))
                                 .Where(m => CustConr != 0 ? m.Cust_ConrCode.Equals(CustConr) : !(m.Cust_ID <= 0))
                                 .Select(m => new Temp_Customer() {
                                     Cust_Name = m.Cust_Name, Cust_HTel = m.Cust_HTel, Cust_ID = m.Cust_ID, Cust_Addr = m.Cust_Addr, Cust_Addr1 = m.Cust_Addr1,
                                     Cust_InDate = m.Cust_InDate, Cust_Amt = m.Cust_Amt, Cust_Bir = m.Cust_Bir, Cust_Call = m.Cust_Call, Cust_cAmt = m.Cust_cAmt,
                                     Cust_Cnt = m.Cust_Cnt, Cust_Conr = m.Cust_Conr, Cust_Email = m.Cust_Email, Cust_Memo = m.Cust_Memo,
                                     Cust_Misu = m.Cust_Misu, Cust_NewBir = m.Cust_NewBir, Cust_Point = m.Cust_Point, Cust_PointAll = m.Cust_PointAll,
                                     Cust_Sex = m.Cust_Sex, Cust_Sorl = m.Cust_Sorl, Cust_TelNum = m.Cust_TelNum, Cust_VisDate = m.Cust_VisDate,
                                 }).Distinct().ToList();

                    #region 정렬
                    // CustOrderby1 "0" sorts by name and any other value sorts by join date.
                    // CustOrderby2 "0" sorts ascending, anything else descending. This order
                    // replaces the earlier Cust_ID ordering.
                    if (CustOrderby1 == "0") {
                        if (CustOrderby2 == "0") {
                            CustomerList = li.OrderBy(x => x.Cust_Name).ToList();
                        } else {
                            CustomerList = li.OrderByDescending(x => x.Cust_Name).ToList();
                        }
                    } else {
                        if (CustOrderby2 == "0") {
                            CustomerList = li.OrderBy(x => x.Cust_InDate).ToList();
                        } else {
                            CustomerList = li.OrderByDescending(x => x.Cust_InDate).ToList();
                        }
                    }
                    #endregion

                    // These thirteen headers match columns A through M, which are filled for each
                    // customer below.
                    List<string> Columns = new List<string> { "가입매장", "회원명", "성별", "생년월일", "전화번호", "이메일",
                                                             "가입일", "최근방문", "구매금액", "포인트", "미수금액", "주소", "메모" };

                    using (var package = new ExcelPackage()) {
                        ExcelWorksheet workSheet = package.Workbook.Worksheets.Add("CustList");
                        // Only the header row A1:M1 gets bold text and a solid white fill.
                        using(ExcelRange range = workSheet.Cells[1, 1, 1, 13]){
                        range.Style.Font.Bold = true;
                        range.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        range.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.White);
                        }
                        for (int i = 0; i < Columns.Count(); i++) {
                            workSheet.Cells[1, i + 1].Value = Columns[i];
                        }

                        // Row 1 holds the headers, so customer rows start at row 2.
                        int index = 2;

                        foreach (var part in CustomerList) {
                            workSheet.Cells["A" + index].Value = part.Cust_Conr;
                            workSheet.Cells["B" + index].Value = part.Cust_Name;
                            // A Cust_Sex of "1" gets the female label and any other value the male
                            // label.
                            workSheet.Cells["C" + index].Value = (part.Cust_Sex == "1") ? "여자" : "남자";
                            workSheet.Cells["D" + index].Value = part.Cust_Bir;
                            workSheet.Cells["E" + index].Value = part.Cust_HTel;
                            workSheet.Cells["F" + index].Value = part.Cust_Email;
                            workSheet.Cells["G" + index].Value = part.Cust_InDate;
                            workSheet.Cells["H" + index].Value = part.Cust_VisDate;
                            // The purchase column shows Cust_Amt plus Cust_cAmt, not either amount
                            // alone.
                            workSheet.Cells["I" + index].Value = part.Cust_Amt + part.Cust_cAmt;
                            workSheet.Cells["J" + index].Value = part.Cust_Point;
                            workSheet.Cells["K" + index].Value = part.Cust_Misu;
                            // Address and address detail are joined with one space, which still
                            // appears when the detail is empty.
                            workSheet.Cells["L" + index].Value = part.Cust_Addr + " " + part.Cust_Addr1;
                            workSheet.Cells["M" + index].Value = part.Cust_Memo;
                            index++;
                        }

                        // The session ID suffix lets Download in the same session find the file,
                        // and FileMode.Create overwrites that session's earlier export.
                        _filePath += "." + HttpContext.Session.Id;
                        using(FileStream fs = new FileStream(_filePath, FileMode.Create, FileAccess.ReadWrite)) {
                            package.SaveAs(fs);
                        }
                    }
                    var OutputMsg = "you can return the errors here!";
                    // Download uses _fileName as the name of the file it sends.
                    return Json(new { fn = _fileName, emsg = OutputMsg });
                } finally {
                    dataContext.Dispose();
                }
            }
        }

        /// <summary>
        /// Without a login key it redirects to the login page. Otherwise it sends the file that
        /// ExportExcel saved for this session.
        /// </summary>
        [HttpGet]
        public ActionResult Download() {
            if (!HttpContext.Session.GetInt32("USE_LOGIN_KEY").HasValue)
                return RedirectToAction("Login", "Account");
            _filePath += "." + HttpContext.Session.Id;
            // The bytes are read fully before the file is deleted, so each export can be
            // downloaded only once.
            byte[] fileBytes = System.IO.File.ReadAllBytes(_filePath);
            System.IO.File.Delete(_filePath);

            // The bytes are sent with the Excel content type under _fileName.
            return File(fileBytes, "application/vnd.ms-excel", _fileName);
        }
    }
}
