/*
 * Builds printable reports as landscape A4 PDFs: customer lists, sales lists and monthly SMS/MMS
 * send logs. Each action first requires a login key in session, then uses the branch and user
 * settings that the constructor copied from the injected options into static fields. Customer
 * names, phones, birthdays and address details are stored protected, so rows are loaded and
 * decrypted with the data protector before they are filtered or sorted in memory. Two request
 * flags pick the sort key and its direction. Each of the four resulting branches builds the same
 * PDF settings around its sorted model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Point.DataContext;
using Point.Model;
using Rotativa.AspNetCore;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Point.MVC6.Variable;
using Microsoft.EntityFrameworkCore.Internal;
using Point.DAL.DataContext;
using SMS_Vellaria.Models;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Http;
using System.Web;

namespace Point.MVC6.Controllers
{
    /// <summary>
    /// Every action that returns a PDF renders through Rotativa's ViewAsPdf, which uses the view
    /// named after the action unless a view name is set.
    /// </summary>
    public class ReportController : Controller
    {
        /// <summary>
        /// Created from the purpose string in the constructor; Unprotect only succeeds on payloads
        /// that were protected under that same purpose, so every decrypt call in this class depends
        /// on it.
        /// </summary>
        private readonly IDataProtector _IDataProtection;
        /// <summary>
        /// These four fields are static, so every controller instance shares them, and each
        /// construction overwrites them with the current options.
        /// </summary>
        private static string _GConrName;
        /// <summary>
        /// Branch code of the current settings: 1 lets the caller choose any branch (0 meaning
        /// all), while any other value forces reports to that branch.
        /// </summary>
        private static int _GConr;
        private static string _GEnc;
        /// <summary>
        /// User id that SMSList uses to select rows from the monthly log tables.
        /// </summary>
        private static string _user_id;

        [Obsolete]
        public readonly IHostingEnvironment _hostingEnvironment;

        [Obsolete]
        public ReportController(VarString opt, IDataProtectionProvider provider, IHostingEnvironment hostingEnvironment)
        {
            // A null GENC option falls back to a fixed purpose string; if that differs from the
            // purpose used when customer fields were written, Unprotect throws on every non-empty
            // field.
            _GEnc = opt.GENC;
            if (_GEnc == null)
            {
                _GEnc = "YOUR_PROTECTOR_PURPOSE";
            }

            _GConrName = opt.GConrName;
            _GConr = opt.GConr;
            _user_id = opt.User_Id;
            _IDataProtection = provider.CreateProtector(_GEnc);
            _hostingEnvironment = hostingEnvironment;
        }

        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Customer report: filters on name, phone, join-date range, address, call flag and branch,
        /// and sorts by name or join date, ascending or descending.
        /// </summary>
        public IActionResult CustList(string CustName, string CustTel, string CustInDate1, string CustInDate2, string CustAddr, string CustOrderby1, string CustOrderby2, string CustCall, int CustConr, string Gubun)
        {
            // A missing session login key sends the user to the login page before anything is
            // queried.
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");
            // Settings other than branch 1 override whatever branch the request asked for, so such
            // a setup only ever sees its own branch.
            if (_GConr != 1)
                CustConr = _GConr;
            // Branch name suffix shown by the view's heading.
            ViewData["ConrName"] = " - " + _GConrName;

            // Only Gubun "1" produces the PDF; any other value, including null, returns to the
            // customer query page.
            if (Gubun != "1")
            {
                return RedirectToAction("QryCust", "Home");
            }

            // wkhtmltopdf switches for a centred footer with the shop label and page numbering;
            // the tool replaces [page] and [toPage] on each page, with font size 9 and 1 unit of
            // spacing.
            string customSwitches = "--footer-center \"포인트샵   Page: [page] / [toPage]\" --footer-font-size \"9\" --footer-spacing 1 --footer-font-name \"나눔고딕\"";

            using (MainDbContext sc = new MainDbContext())
            {
                // Deferred query; it is only run by the ToList calls in the sort branches, which
                // happen inside the using so the context is still open.
                var listConr = sc.Code_Conr.OrderBy(m => m.Conr_Code);

                // Joins each customer to its branch so Cust_Conr holds the branch name, while
                // Cust_ConrCode keeps the numeric code for the branch filter. Empty protected
                // fields stay "" instead of being passed to Unprotect, and the joined list is
                // materialised and ordered by descending Cust_ID in memory.
                var query = (from m in sc.Customer
                             join a in sc.Code_Conr
                              on m.Cust_Conr equals a.Conr_Code
                             select new Temp_Customer
                             {
                                 Cust_Addr = m.Cust_Addr,
                                 Cust_Addr1 = (m.Cust_Addr1 == "") ? "" : _IDataProtection.Unprotect(m.Cust_Addr1),
                                 Cust_Amt = m.Cust_Amt,
                                 Cust_Bir = (m.Cust_Bir == "") ? "" : _IDataProtection.Unprotect(m.Cust_Bir),
                                 Cust_cAmt = m.Cust_cAmt,
                                 Cust_Cnt = m.Cust_Cnt,
                                 Cust_Conr = a.Conr_Name,
                                 Cust_Email = m.Cust_Email,
                                 Cust_HTel = (m.Cust_HTel == "") ? "" : _IDataProtection.Unprotect(m.Cust_HTel),
                                 Cust_ID = m.Cust_ID,
                                 Cust_InDate = m.Cust_InDate,
                                 Cust_Memo = m.Cust_Memo,
                                 Cust_Misu = m.Cust_Misu,
                                 Cust_Name = (m.Cust_Name == "") ? "" : _IDataProtection.Unprotect(m.Cust_Name),
                                 Cust_NewBir = m.Cust_NewBir,
                                 Cust_Point = m.Cust_Point,
                                 Cust_PointAll = m.Cust_PointAll,
                                 Cust_Sex = m.Cust_Sex,
                                 Cust_Sorl = m.Cust_Sorl,
                                 Cust_TelNum = m.Cust_TelNum,
                                 Cust_VisDate = m.Cust_VisDate,
                                 Cust_Call = m.Cust_Call,
                                 Cust_ConrCode = m.Cust_Conr
                             }).Distinct().ToList().OrderByDescending(s => s.Cust_ID);

                // Filters run on the decrypted in-memory list, so name and phone matches are plain
                // substring checks on clear text. Each null filter falls back to Cust_ID > 0,
                // which keeps every row with a positive ID. CustCall "1" keeps Cust_Call "0", "2"
                // keeps Cust_Call "1", and anything else applies no call filter. Join dates are
                // compared as strings, so they match date order only while both sides share one
                // fixed-width format.
                var temp_query = query.Where(m => CustName != null ? m.Cust_Name.Contains(CustName) : m.Cust_ID > 0)
                                                 .Where(m => CustTel != null ? m.Cust_HTel.Contains(CustTel) : m.Cust_ID > 0)
                                                 .Where(m => CustInDate1 != null ? m.Cust_InDate.CompareTo(CustInDate1) >= 0 : m.Cust_ID > 0)
                                                 .Where(m => CustInDate2 != null ? m.Cust_InDate.CompareTo(CustInDate2) <= 0 : m.Cust_ID > 0)
                                                 .Where(m => (CustCall == "1" ? m.Cust_Call == "0" : (CustCall == "2" ? m.Cust_Call == "1" : m.Cust_ID > 0)))
                                                 .Where(m => CustAddr != null ? m.Cust_Addr.Contains(CustAddr) : m.Cust_ID > 0)
                                                 .Where(m => CustConr != 0 ? m.Cust_ConrCode.Equals(CustConr) : m.Cust_ID > 0)
                                                 .Select(m => new Temp_Customer
                                                 {
                                                     Cust_Name = m.Cust_Name,
                                                     Cust_HTel = m.Cust_HTel,
                                                     Cust_ID = m.Cust_ID,
                                                     Cust_Addr = m.Cust_Addr,
                                                     Cust_Addr1 = m.Cust_Addr1,
                                                     Cust_InDate = m.Cust_InDate,
                                                     Cust_Amt = m.Cust_Amt,
                                                     Cust_Bir = m.Cust_Bir,
                                                     Cust_Call = m.Cust_Call,
                                                     Cust_cAmt = m.Cust_cAmt,
                                                     Cust_Cnt = m.Cust_Cnt,
                                                     Cust_Conr = m.Cust_Conr,
                                                     Cust_Email = m.Cust_Email,
                                                     Cust_Memo = m.Cust_Memo,
                                                     Cust_Misu = m.Cust_Misu,
                                                     Cust_NewBir = m.Cust_NewBir,
                                                     Cust_Point = m.Cust_Point,
                                                     Cust_PointAll = m.Cust_PointAll,
                                                     Cust_Sex = m.Cust_Sex,
                                                     Cust_Sorl = m.Cust_Sorl,
                                                     Cust_TelNum = m.Cust_TelNum,
                                                     Cust_VisDate = m.Cust_VisDate
                                                 }).Distinct().ToList();

                // CustOrderby1 "0" sorts by name and any other value by join date; CustOrderby2
                // "0" sorts ascending and any other value descending. Null flags therefore sort by
                // join date, descending.
                if (CustOrderby1 == "0") {
                    if (CustOrderby2 == "0") {
                        var orderby = temp_query.OrderBy(x => x.Cust_Name);

                        // The customer sequence is already in memory, and the branch list is
                        // materialised here, so the model stays usable after the context is
                        // disposed and the view renders later.
                        var temp_x = new Temp_Qry {
                            Temp_Customer = orderby,
                            Code_Conr = listConr.ToList()
                        };

                        // Margins are given in top, right, bottom, left order: 15, 15, 13, 15.
                        var pdf = new ViewAsPdf
                        {
                            PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                            PageSize = Rotativa.AspNetCore.Options.Size.A4,
                            Model = temp_x,
                            CustomSwitches = customSwitches,
                            PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                        };
                        return pdf;
                    } else {
                        var orderby = temp_query.OrderByDescending(x => x.Cust_Name);

                        var temp_x = new Temp_Qry {
                            Temp_Customer = orderby,
                            Code_Conr = listConr.ToList()
                        };

                        var pdf = new ViewAsPdf
                        {
                            PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                            PageSize = Rotativa.AspNetCore.Options.Size.A4,
                            Model = temp_x,
                            CustomSwitches = customSwitches,
                            PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                        };
                        return pdf;
                    }
                } else {
                    if (CustOrderby2 == "0") {
                        // Join date, ascending; the settings below match the other three branches.
                        var orderby = temp_query.OrderBy(x => x.Cust_InDate);

                        var temp_x = new Temp_Qry {
                            Temp_Customer = orderby,
                            Code_Conr = listConr.ToList()
                        };

                        var pdf = new ViewAsPdf
                        {
                            PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                            PageSize = Rotativa.AspNetCore.Options.Size.A4,
                            Model = temp_x,
                            CustomSwitches = customSwitches,
                            PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                        };
                        return pdf;
                    } else {
                        var orderby = temp_query.OrderByDescending(x => x.Cust_InDate);

                        var temp_x = new Temp_Qry {
                            Temp_Customer = orderby,
                            Code_Conr = listConr.ToList()
                        };

                        var pdf = new ViewAsPdf
                        {
                            PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                            PageSize = Rotativa.AspNetCore.Options.Size.A4,
                            Model = temp_x,
                            CustomSwitches = customSwitches,
                            PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                        };
                        return pdf;
                    } 
                }
            }
        }

        /// <summary>
        /// Sales report: filters transactions by date range and branch, optionally by a
        /// customer-name substring, and sorts by date and time or by customer name.
        /// </summary>
        public IActionResult SaleList(string CustName, string CustInDate1, string CustInDate2, string CustOrderby1, string CustOrderby2, int SaleConr, string Gubun)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");
            // Same branch override as CustList: only settings with branch 1 may pick the branch.
            if (_GConr != 1)
                SaleConr = _GConr;
            ViewData["ConrName"] = " - " + _GConrName;

            // Any Gubun other than "1" returns to the sales query page.
            if (Gubun != "1")
            {
                return RedirectToAction("QrySale", "Home");
            }

            string customSwitches = "--footer-center \"포인트샵   Page: [page] / [toPage]\" --footer-font-size \"9\" --footer-spacing 1 --footer-font-name \"나눔고딕\"";

            using (MainDbContext sc = new MainDbContext())
            {
                var listConr = sc.Code_Conr.OrderBy(m => m.Conr_Code);

                // Inner join with staff on Tran_Sawon, so transactions without a matching staff
                // row are left out. Date and branch filters use only unprotected columns, so they
                // can run in the database; a null filter falls back to Tran_No > 0.
                var query = from mm in sc.Sale_Tran
                            join c in sc.Code_Sawon
                            on mm.Tran_Sawon equals c.Sawon_No
                            where CustInDate1 != null ? mm.Tran_Date.CompareTo(CustInDate1) >= 0 : mm.Tran_No > 0
                            where CustInDate2 != null ? mm.Tran_Date.CompareTo(CustInDate2) <= 0 : mm.Tran_No > 0
                            where SaleConr != 0 ? mm.Tran_Conr.Equals(SaleConr) : mm.Tran_No > 0
                            select new TempModel
                            {
                                // Str1 is the date, Str3 the time, Str4 the staff name and Str5
                                // the memo. Int3 is the sum of Tran_cAmt and Tran_Amt, for example
                                // 3000 plus 7000 gives 10000. Int5 carries the customer id, and
                                // Str2 stays empty until a name is filled in below.
                                Str1 = mm.Tran_Date,
                                Str2 = "", //고객명
                                Str3 = mm.Tran_Time,
                                Str4 = c.Sawon_Name,
                                Str5 = mm.Tran_Memo,
                                Int1 = mm.Tran_cAmt,
                                Int2 = mm.Tran_Amt,
                                Int3 = mm.Tran_cAmt + mm.Tran_Amt,
                                Int4 = mm.Tran_Misu,
                                Int5 = mm.Tran_Cust
                            };

                // Names are protected in the database, so the name filter needs every customer
                // decrypted before it can compare.
                if (CustName != null)
                {
                    // Loads and decrypts every customer with its branch name, as CustList does, so
                    // the name match below sees clear text.
                    var query_Cust = sc.Customer.Join(sc.Code_Conr,
                               m => m.Cust_Conr,
                               a => a.Conr_Code,
                               (m, a) => new Temp_Customer
                               {
                                   Cust_Addr = m.Cust_Addr,
                                   Cust_Addr1 = (m.Cust_Addr1 == "") ? "" : _IDataProtection.Unprotect(m.Cust_Addr1),
                                   Cust_Amt = m.Cust_Amt,
                                   Cust_Bir = (m.Cust_Bir == "") ? "" : _IDataProtection.Unprotect(m.Cust_Bir),
                                   Cust_cAmt = m.Cust_cAmt,
                                   Cust_Cnt = m.Cust_Cnt,
                                   Cust_Conr = a.Conr_Name,
                                   Cust_Email = m.Cust_Email,
                                   Cust_HTel = (m.Cust_HTel == "") ? "" : _IDataProtection.Unprotect(m.Cust_HTel),
                                   Cust_ID = m.Cust_ID,
                                   Cust_InDate = m.Cust_InDate,
                                   Cust_Memo = m.Cust_Memo,
                                   Cust_Misu = m.Cust_Misu,
                                   Cust_Name = (m.Cust_Name == "") ? "" : _IDataProtection.Unprotect(m.Cust_Name),
                                   Cust_NewBir = m.Cust_NewBir,
                                   Cust_Point = m.Cust_Point,
                                   Cust_PointAll = m.Cust_PointAll,
                                   Cust_Sex = m.Cust_Sex,
                                   Cust_Sorl = m.Cust_Sorl,
                                   Cust_TelNum = m.Cust_TelNum,
                                   Cust_VisDate = m.Cust_VisDate,
                                   Cust_Call = m.Cust_Call
                               }).Distinct().ToList();
                    // In-memory inner join on customer id: sales whose Int5 matches no customer,
                    // such as 0, are dropped, and the rest are kept only when the decrypted name
                    // contains CustName. Str2 then receives that name.
                    var join = query.ToList().Join(query_Cust,
                               m => m.Int5,
                               a => a.Cust_ID,
                               (m, a) => new { m, a })
                               .Where(a => a.a.Cust_Name.Contains(CustName))
                               .Select(a => new TempModel
                               {
                                   Str1 = a.m.Str1,
                                   Str2 = a.a.Cust_Name,
                                   Str3 = a.m.Str3,
                                   Str4 = a.m.Str4,
                                   Str5 = a.m.Str5,
                                   Int1 = a.m.Int1,
                                   Int2 = a.m.Int2,
                                   Int3 = a.m.Int3,
                                   Int4 = a.m.Int4,
                                   Int5 = a.m.Int5
                               }).ToList();

                    // CustOrderby1 "0" sorts by date then time, any other value by customer name;
                    // CustOrderby2 "0" means ascending.
                    if (CustOrderby1 == "0") {
                        if (CustOrderby2 == "0") {
                            // Str1 and Str3 are compared as strings, so the order is chronological
                            // only for fixed-width date and time text.
                            var orderby1 = join.OrderBy(m => m.Str1).ThenBy(m => m.Str3);

                            var temp_model = new Temp_Sale {
                                Code_Conr = listConr.ToList(),
                                TempModel = orderby1.ToList()
                            };

                            var pdf = new ViewAsPdf
                            {
                                PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                                PageSize = Rotativa.AspNetCore.Options.Size.A4,
                                Model = temp_model,
                                CustomSwitches = customSwitches,
                                PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                            };
                            return pdf;
                        } else {
                            var orderby1 = join.OrderByDescending(m => m.Str1).ThenByDescending(m => m.Str3);

                            var temp_model = new Temp_Sale {
                                Code_Conr = listConr.ToList(),
                                TempModel = orderby1.ToList()
                            };

                            var pdf = new ViewAsPdf
                            {
                                PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                                PageSize = Rotativa.AspNetCore.Options.Size.A4,
                                Model = temp_model,
                                CustomSwitches = customSwitches,
                                PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                            };
                            return pdf;
                        }
                    } else {
                        if (CustOrderby2 == "0") {
                            // Customer name, ascending; sales with equal names keep no defined
                            // secondary order.
                            var orderby1 = join.OrderBy(m => m.Str2);

                            var temp_model = new Temp_Sale {
                                Code_Conr = listConr.ToList(),
                                TempModel = orderby1.ToList()
                            };

                            var pdf = new ViewAsPdf
                            {
                                PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                                PageSize = Rotativa.AspNetCore.Options.Size.A4,
                                Model = temp_model,
                                CustomSwitches = customSwitches,
                                PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                            };
                            return pdf;
                        } else {
                            var orderby1 = join.OrderByDescending(m => m.Str2);

                            var temp_model = new Temp_Sale {
                                Code_Conr = listConr.ToList(),
                                TempModel = orderby1.ToList()
                            };

                            var pdf = new ViewAsPdf
                            {
                                PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                                PageSize = Rotativa.AspNetCore.Options.Size.A4,
                                Model = temp_model,
                                CustomSwitches = customSwitches,
                                PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                            };
                            return pdf;
                        }
                    }
                }
                else
                {
                    // Without a name filter, every matching sale is kept, and names are looked up
                    // one sale at a time.
                    var sales = query.ToList();
                    foreach (var item in sales)
                    {
                        // Int5 of 0 skips the lookup, so sales without a customer keep the empty
                        // Str2 and sort first when sorted by name ascending.
                        if (item.Int5 != 0)
                        {
                            // Each call opens its own context and runs a single-row query.
                            item.Str2 = Find_CustName(item.Int5);
                        }
                    }

                    if (CustOrderby1 == "0") {
                        if (CustOrderby2 == "0") {
                            var orderby1 = sales.OrderBy(m => m.Str1).ThenBy(m => m.Str3);

                            var temp_model = new Temp_Sale {
                                Code_Conr = listConr.ToList(),
                                TempModel = orderby1.ToList()
                            };

                            var pdf = new ViewAsPdf
                            {
                                PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                                PageSize = Rotativa.AspNetCore.Options.Size.A4,
                                Model = temp_model,
                                CustomSwitches = customSwitches,
                                PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                            };
                            return pdf;
                        } else {
                            var orderby1 = sales.OrderByDescending(m => m.Str1).ThenByDescending(m => m.Str3);

                            var temp_model = new Temp_Sale {
                                Code_Conr = listConr.ToList(),
                                TempModel = orderby1.ToList()
                            };

                            var pdf = new ViewAsPdf
                            {
                                PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                                PageSize = Rotativa.AspNetCore.Options.Size.A4,
                                Model = temp_model,
                                CustomSwitches = customSwitches,
                                PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                            };
                            return pdf;
                        }
                    } else {
                        if (CustOrderby2 == "0") {
                            var orderby1 = sales.OrderBy(m => m.Str2);

                            var temp_model = new Temp_Sale {
                                Code_Conr = listConr.ToList(),
                                TempModel = orderby1.ToList()
                            };

                            var pdf = new ViewAsPdf
                            {
                                PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                                PageSize = Rotativa.AspNetCore.Options.Size.A4,
                                Model = temp_model,
                                CustomSwitches = customSwitches,
                                PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                            };
                            return pdf;
                        } else {
                            var orderby1 = sales.OrderByDescending(m => m.Str2);

                            var temp_model = new Temp_Sale {
                                Code_Conr = listConr.ToList(),
                                TempModel = orderby1.ToList()
                            };

                            var pdf = new ViewAsPdf
                            {
                                PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                                PageSize = Rotativa.AspNetCore.Options.Size.A4,
                                Model = temp_model,
                                CustomSwitches = customSwitches,
                                PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                            };
                            return pdf;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the decrypted name of the customer with this id, or "" when no such customer
        /// exists or the stored name is empty.
        /// </summary>
        public string Find_CustName(int custid)     //고객 성명 찾기
        {
            string cust_name = "";
            // Uses a separate context from the caller's, so it can be called while SaleList's
            // context is still open.
            using (MainDbContext db = new MainDbContext())
            {
                var customer = db.Customer.FirstOrDefault(m => m.Cust_ID == custid);
                if(customer != null && customer.Cust_Name != "")
                {
                    // The stored name goes through the same protector as the list queries; a
                    // payload protected under a different purpose makes Unprotect throw.
                    cust_name = _IDataProtection.Unprotect(customer.Cust_Name);
                }
                return cust_name;
            }
        }

        /// <summary>
        /// Send-log report for one month: sGubun "1" reads the SMS log table and any other value
        /// reads the MMS log table, both named with a year-month suffix.
        /// </summary>
        public IActionResult SMSList(string gubun, string sDate, string sGubun)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");
            string customSwitches = "--footer-center \"포인트샵   Page: [page] / [toPage]\" --footer-font-size \"9\" --footer-spacing 1 --footer-font-name \"나눔고딕\"";

            // A null gubun shows the plain page, which works as the search form.
            if (gubun == null)
            {
                return View();
            }

            DateTime dateValue = DateTime.Now;
            // Only two month formats are accepted: 6 characters as yyyyMM, or 7 characters as
            // yyyy-MM. Any other length shows the plain page.
            if (sDate == null || !(sDate.Length == 6 || sDate.Length == 7)) //테이블 없으면 view로
            {
                return View();
            }
            else if (sDate.Length == 6) //만들어진지 한달 안된 테이블 view로
            {
                // yyyyMM is split into yyyy-MM-01 and parsed. A month whose first day is still in
                // the future shows the plain page, since its table would not exist yet.
                if (DateTime.TryParse(sDate.Substring(0, 4) + "-" + sDate.Substring(4, 2) + "-01", out dateValue))
                {
                    if (dateValue > DateTime.Now)
                    {
                        return View();
                    }
                }
                else
                {
                    return View();
                }
            }
            else if (sDate.Length == 7) //만들어진지 한달 안된 테이블 view로
            {
                // A 7-character input is parsed as given with "-01" appended; if parsing fails, or
                // the first of that month is in the future, the plain page is shown.
                if (DateTime.TryParse(sDate + "-01", out dateValue))
                {
                    if (dateValue > DateTime.Now)
                    {
                        return View();
                    }
                }
                else
                {
                    return View();
                }
            }

            // Hyphens are removed so both accepted formats give the same six-digit table suffix.
            string newDate = sDate.Replace("-", "");
            // Only digits may reach the table name that is built into the SQL text below.
            if (!newDate.All(char.IsDigit))
            {
                return View();
            }
            // Single quotes in the user id are doubled so the value stays inside its SQL string
            // literal; a null id becomes "".
            string userId = (_user_id ?? "").Replace("'", "''");

            using (PointDbContext db = new PointDbContext())
            {
                if (sGubun == "1")
                {
                    // Columns are read by position, and each cast throws if that column's type
                    // differs. The SMS table supplies id 0, receiver 6, contents 8, delivered 9,
                    // sent 10 and result 13.
                    List<VELLARIA_SMS_LOG> result = SqlQueryExtensions.RawSqlQuery("Select * from VELLARIA_SMS_LOG_" + newDate
                                                                 + " where USER_ID = '" + userId + "'", x => new VELLARIA_SMS_LOG()
                                                                 {
                                                                     MSG_ID = (uint)x[0],
                                                                     DELIVER_DATE = (DateTime)x[9],
                                                                     RECEIVER = (string)x[6],
                                                                     RESULT_MESSAGE = (string)x[13],
                                                                     SENT_DATE = (DateTime)x[10],
                                                                     CONTENTS = (string)x[8],
                                                                 });
                    // A null result still produces a PDF, rendered with a null model.
                    if (result == null)
                    {
                        var pdf = new ViewAsPdf
                        {
                            PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                            PageSize = Rotativa.AspNetCore.Options.Size.A4,
                            Model = null,
                            CustomSwitches = customSwitches,
                            PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                        };
                        return pdf;
                    }
                    else
                    {
                        var pdf = new ViewAsPdf
                        {
                            PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                            PageSize = Rotativa.AspNetCore.Options.Size.A4,
                            Model = result,
                            CustomSwitches = customSwitches,
                            PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                        };
                        return pdf;
                    }

                }

                // The MMS table has a different layout, so the same log model is filled from
                // positions 0, 6, 9, 14, 15 and 18.
                List<VELLARIA_SMS_LOG> mms = SqlQueryExtensions.RawSqlQuery("Select * from VELLARIA_MMS_LOG_" + newDate
                                                                + " where USER_ID = '" + userId + "'", x => new VELLARIA_SMS_LOG()
                                                                {
                                                                    MSG_ID = (uint)x[0],
                                                                    DELIVER_DATE = (DateTime)x[14],
                                                                    RECEIVER = (string)x[6],
                                                                    RESULT_MESSAGE = (string)x[18],
                                                                    SENT_DATE = (DateTime)x[15],
                                                                    CONTENTS = (string)x[9]
                                                                });

                // A null result still produces a PDF, rendered with a null model, as in the SMS
                // branch.
                if (mms == null)
                {
                    var pdf = new ViewAsPdf
                    {
                        PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                        PageSize = Rotativa.AspNetCore.Options.Size.A4,
                        Model = null,
                        CustomSwitches = customSwitches,
                        PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                    };
                    return pdf;
                }
                else
                {
                    var pdf = new ViewAsPdf
                    {
                        PageOrientation = Rotativa.AspNetCore.Options.Orientation.Landscape,
                        PageSize = Rotativa.AspNetCore.Options.Size.A4,
                        Model = mms,
                        CustomSwitches = customSwitches,
                        PageMargins = new Rotativa.AspNetCore.Options.Margins(15, 15, 13, 15)
                    };
                    return pdf;
                }
            }
        }
    }
}
