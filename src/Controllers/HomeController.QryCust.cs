/*
 * Serves the customer-record pages for this controller: a name lookup by ID and a search screen.
 * Find_CustName reads one Customer row and returns its name after passing it through
 * _IDataProtection.Unprotect. QryCust first requires a logged-in session, then settles which
 * branch code applies and echoes every filter back through ViewBag. When Gubun is "1" it loads
 * every customer joined to its branch, unprotects the protected fields, filters and sorts in
 * memory, and returns a Temp_Qry. Otherwise it returns the same model type with only the branch
 * list filled. Each database access opens and disposes its own MainDbContext.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Point.BLL;
using Point.DataContext;
using Point.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Point.MVC6.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>
        /// Returns an empty string when no customer has this ID; otherwise it returns the
        /// unprotected Cust_Name of the first match.
        /// </summary>
        public string Find_CustName(int custid)
        {
            string custname ="";
            using (MainDbContext db = new MainDbContext())
            {
                // FirstOrDefault yields null when nothing matches, which is why the check below
                // guards the Unprotect call.
                Customer cus = db.Customer.FirstOrDefault(m => m.Cust_ID == custid);
                if (cus != null)
                {
                    custname = _IDataProtection.Unprotect(cus.Cust_Name);
                }
                return custname;
            }
           
        }
        /// <summary>
        /// 客户档案查询
        /// </summary>
        /// <param name="CustName"></param>
        /// <param name="CustTel"></param>
        /// <param name="CustInDate1"></param>
        /// <param name="CustInDate2"></param>
        /// <param name="CustAddr"></param>
        /// <param name="CustOrderby1"></param>
        /// <param name="CustOrderby2"></param>
        /// <param name="Gubun"></param>
        /// <param name="CustCall"></param>
        /// <param name="CustConr"></param>
        /// <returns></returns>
        public IActionResult QryCust(String CustName, String CustTel, String CustInDate1, String CustInDate2, String CustAddr, String CustOrderby1, String CustOrderby2, String Gubun, String CustCall, Int32 CustConr)
        {
            // A session without USE_LOGIN_KEY is sent to Account/Login before any filter handling
            // or database work happens.
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                return RedirectToAction("Login", "Account");
            }
            else
            {
            // Only a _GConr of 1 lets the caller pick the branch; any other _GConr replaces
            // CustConr. For example, _GConr 3 with CustConr 5 searches branch 3.
            if (_GConr != 1)
                CustConr = _GConr;
            ViewData["ConrName"] = " - " + _GConrName;
            ViewBag.CustName = CustName;
            ViewBag.CustTel = CustTel;
            ViewBag.CustInDate1 = CustInDate1;
            ViewBag.CustInDate2 = CustInDate2;
            ViewBag.CustAddr = CustAddr;
            ViewBag.CustOrderby1 = CustOrderby1;
            ViewBag.CustOrderby2 = CustOrderby2;
            ViewBag.Gubun = Gubun;
            ViewBag.CustCall = CustCall;
            // The view receives _GConr when CustConr is 0, but the CustConr filter below still
            // treats 0 as every branch.
            ViewBag.CustConr = CustConr == 0 ? _GConr : CustConr;

            // Only "1" runs the search. Null or any other value renders the form with the branch
            // list and no customer rows.
            if (Gubun == "1")
            {
                using (MainDbContext db = new MainDbContext())
                {

                    // This query runs when a model is built. With _GConr 1 it returns every branch
                    // code above zero; otherwise it returns just _GConr's own code, ordered by
                    // code.
                    var conrList = db.Code_Conr
                        .Where(m => _GConr == 1 ? m.Conr_Code > 0 : m.Conr_Code.Equals(_GConr))
                        .OrderBy(m => m.Conr_Code);

                    // The inner join drops customers whose Cust_Conr has no Code_Conr row.
                    // Cust_Conr is replaced by the branch name, and the numeric code is kept in
                    // Cust_ConrCode for filtering. Empty protected fields stay empty instead of
                    // being passed to Unprotect. ToList brings the whole joined set into memory
                    // before the filters run.
                    var all = db.Customer
                    .Join(db.Code_Conr, m => m.Cust_Conr, a => a.Conr_Code, (m, a) => new Temp_Customer()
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
                        Cust_Call = m.Cust_Call,
                        Cust_ConrCode = m.Cust_Conr
                    }).Distinct().ToList().OrderByDescending(s => s.Cust_ID);
                    // These filters run in memory on the unprotected values, so name and phone
                    // substring matches see the readable text. A null parameter falls back to
                    // Cust_ID > 0, which keeps any row with a positive ID. CustInDate1 and
                    // CustInDate2 are inclusive bounds. CustCall "1" keeps Cust_Call "0", "2"
                    // keeps "1", and any other value keeps all rows. The Select does not copy
                    // Cust_ConrCode, so the view never gets that value.
                    List<Temp_Customer> list = all

                    .Where(m => CustName != null ? m.Cust_Name.Contains(CustName) : m.Cust_ID >0)
                    .Where(m => CustTel != null ? m.Cust_HTel.Contains(CustTel) : m.Cust_ID >0)
                    .Where(m => CustInDate1 != null ? m.Cust_InDate.CompareTo(CustInDate1) >= 0 : m.Cust_ID >0)
                    .Where(m => CustInDate2 != null ? m.Cust_InDate.CompareTo(CustInDate2) <= 0 : m.Cust_ID >0)
                    .Where(m => CustCall == "1" ? m.Cust_Call =="0" : (CustCall == "2" ? m.Cust_Call =="1" : m.Cust_ID >0))
                    .Where(m => CustAddr != null ? m.Cust_Addr.Contains(CustAddr) : m.Cust_ID >0)
                    .Where(m => CustConr != 0 ? m.Cust_ConrCode.Equals(CustConr) : m.Cust_ID >0)
                    .Select(m => new Temp_Customer()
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


                    // CustOrderby1 "0" sorts by name, and any other value, null included, sorts by
                    // in-date. CustOrderby2 "0" sorts ascending, and anything else sorts
                    // descending. For example, "1"/"0" gives the oldest in-date first, and
                    // null/null gives the newest first.
                    if (CustOrderby1 == "0")
                    {
                        if (CustOrderby2 == "0")
                        {
                            var ord = list.OrderBy(x => x.Cust_Name);
                            // Every sort branch pairs the ordered customers with the materialized
                            // branch list. The ordering itself is evaluated only when the view
                            // enumerates it.
                            var qt = new Temp_Qry()
                            {
                                Temp_Customer = ord,
                                Code_Conr = conrList.ToList(),
                            };
                            return View(qt);
                        }
                        else
                        {
                            var ord = list.OrderByDescending(x => x.Cust_Name);
                            var qt = new Temp_Qry()
                            {
                                Temp_Customer = ord,
                                Code_Conr = conrList.ToList(),
                            };
                            return View(qt);
                        }
                    }
                    else
                    {
                        if (CustOrderby2 == "0")
                        {
                            var ord = list.OrderBy(x => x.Cust_InDate);
                            var qt = new Temp_Qry()
                            {
                                Temp_Customer = ord,
                                Code_Conr = conrList.ToList(),
                            };
                            return View(qt);
                        }
                        else
                        {
                            var ord = list.OrderByDescending(x => x.Cust_InDate);
                            var qt = new Temp_Qry()
                            {
                                Temp_Customer = ord,
                                Code_Conr = conrList.ToList(),
                            };
                            return View(qt);


                        }
                    }


                }
            }
                else
                {
                    using (MainDbContext db = new MainDbContext())
                    {

                        // This is the same branch restriction as the search path, with the
                        // condition written the other way round.
                        var conrList = db.Code_Conr
                            .Where(m => _GConr != 1 ? m.Conr_Code.Equals(_GConr) : m.Conr_Code > 0)
                            .OrderBy(m => m.Conr_Code);

                        // Temp_Customer is left at its default so the view has the branch selector
                        // but no result rows.
                        var qt = new Temp_Qry()
                        {
                        Code_Conr = conrList.ToList(),
                        Temp_Customer = default
                        };
                        
                        return View(qt);

                   }
                }
            }
        }
    }
}
