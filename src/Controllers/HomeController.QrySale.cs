/*
 * Serves the sales query page. It checks the session login, limits the branch (Conr) filter to the
 * current user's branch unless that branch code is 1, and echoes every input back through ViewBag
 * so the form keeps its values. When Gubun is "1", it joins sale transactions to employees,
 * filters by date range and branch, and fills in each row's customer name. It then sorts the rows
 * by date and time or by customer name, in either direction, and returns them in a Temp_Sale with
 * the branch list. Any other Gubun returns only the branch list, with no rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Point.IDAL;
using Point.DAL;
using Point.DataContext;
using Point.Model;
using Microsoft.AspNetCore.Mvc;
using OfficeOpenXml;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;


namespace Point.MVC6.Controllers
{
    public partial class HomeController : Controller
    {

        /// <summary>
        /// Date bounds are compared as strings, so CustInDate1 and CustInDate2 must use the same
        /// text format as Tran_Date for the range to be correct. A null bound means no limit on
        /// that side.
        /// </summary>
        public IActionResult QrySale(string CustName, string CustInDate1 , string CustInDate2, string CustOrderby1, string CustOrderby2, string Gubun , int SaleConr)
        {
            // Without USE_LOGIN_KEY in the session, nothing is queried and the user is sent to
            // Account/Login.
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
                return RedirectToAction("Login", "Account");
                // A user whose branch is not 1 cannot query another branch. For example, _GConr 3
                // with SaleConr 5 queries branch 3.
                if (_GConr != 1)
                    SaleConr = _GConr;
                ViewData["ConrName"] = " - " +_GConrName;
                ViewBag.CustName = CustName;

                ViewBag.CustInDate1 = CustInDate1;
                ViewBag.CustInDate2 = CustInDate2;
                ViewBag.CustOrderby1 = CustOrderby1;
                ViewBag.CustOrderby2 = CustOrderby2;
                ViewBag.Gubun = Gubun;
                // Only the displayed value is replaced here. With _GConr 1 and SaleConr 0, the
                // form shows 1, but SaleConr stays 0 below, so the branch filter is skipped and
                // all branches are included.
                ViewBag.SaleConr = SaleConr == 0 ? _GConr : SaleConr;
                
                // Only Gubun "1" runs the sales query. A first visit or any other value goes to
                // the else branch and gets an empty result.
                if(Gubun == "1") 
                { 
                    using (MainDbContext db = new MainDbContext())
                    {
                        // This query is deferred. Each branch below calls ToList on it before
                        // returning, which must happen while db is still open inside the using
                        // block.
                        var conr_info = db.Code_Conr.Where(m=> _GConr != 1 ? m.Conr_Code.Equals(_GConr) : m.Conr_Code > 0).OrderBy(m => m.Conr_Code);
                        // This is an inner join on Tran_Sawon = Sawon_No, so a transaction with no
                        // matching employee row is dropped. Each Where clause falls back to
                        // Tran_No > 0 when its filter is unset. Str2 starts empty and is filled
                        // with the customer name later. Int3 is the sum of Tran_cAmt and Tran_Amt,
                        // and Int5 carries the customer id used for that lookup.
                        List<TempModel> sales = db.Sale_Tran.Join(db.Code_Sawon, mm => mm.Tran_Sawon , c => c.Sawon_No , (mm,c) => new {mm,c} )
                                                       .Where(h=> CustInDate1 != null ? h.mm.Tran_Date.CompareTo(CustInDate1) >= 0 : h.mm.Tran_No > 0)
                                                       .Where(h=> CustInDate2 != null ? h.mm.Tran_Date.CompareTo(CustInDate2) <= 0 : h.mm.Tran_No > 0)
                                                       .Where(h=> SaleConr != 0 ? h.mm.Tran_Conr.Equals(SaleConr) : h.mm.Tran_No > 0)
                                                       .Select(h=> new TempModel {Str1 = h.mm.Tran_Date , Str2 = "" ,Str3 = h.mm.Tran_Time , Str4 = h.c.Sawon_Name , Str5 = h.mm.Tran_Memo ,
                                                                                  Int1 = h.mm.Tran_cAmt , Int2 = h.mm.Tran_Amt , Int3 = h.mm.Tran_cAmt+h.mm.Tran_Amt , Int4 = h.mm.Tran_Misu , Int5 = h.mm.Tran_Cust}).ToList();

                        List<Temp_Customer> temp_cust;
                        // A non-null CustName switches to name filtering. The stored names are
                        // protected, so they cannot be matched in the database and must be
                        // decrypted first.
                        if (CustName != null)
                        {
                            // Every customer is loaded, joined to its branch so Cust_Conr holds
                            // the branch name rather than the code. Each protected field is
                            // unprotected only when it is not empty, and an empty field stays
                            // empty.
                            temp_cust = db.Customer.Join(db.Code_Conr, m => m.Cust_Conr, a => a.Conr_Code, (m, a) => new Temp_Customer()
                                       {
                                            Cust_Addr = m.Cust_Addr,
                                            Cust_Addr1 =  m.Cust_Addr1 == "" ? "" : _IDataProtection.Unprotect(m.Cust_Addr1),
                                            Cust_Amt = m.Cust_Amt,
                                            Cust_Bir = m.Cust_Bir == "" ? "" : _IDataProtection.Unprotect(m.Cust_Bir),
                                            Cust_cAmt = m.Cust_cAmt,
                                            Cust_Cnt = m.Cust_Cnt,
                                            Cust_Conr = a.Conr_Name,
                                            Cust_Email = m.Cust_Email,
                                            Cust_HTel =  m.Cust_HTel == "" ? "" : _IDataProtection.Unprotect(m.Cust_HTel) ,
                                            Cust_ID = m.Cust_ID,
                                            Cust_InDate = m.Cust_InDate,
                                            Cust_Memo = m.Cust_Memo,
                                            Cust_Misu = m.Cust_Misu,
                                            Cust_Name =  m.Cust_Name == "" ? "" : _IDataProtection.Unprotect(m.Cust_Name)  ,
                                            Cust_NewBir = m.Cust_NewBir,
                                            Cust_Point = m.Cust_Point,
                                            Cust_PointAll = m.Cust_PointAll,
                                            Cust_Sex = m.Cust_Sex,
                                            Cust_Sorl = m.Cust_Sorl,
                                            Cust_TelNum = m.Cust_TelNum,
                                            Cust_VisDate = m.Cust_VisDate,
                                            Cust_Call = m.Cust_Call
                                       } ).Distinct().ToList();
                                       
                         // This join runs in memory on Int5 = Cust_ID. Sales with no matching
                         // customer, or whose decrypted name does not contain CustName, are
                         // removed. String.Contains here is case-sensitive.
                         sales = sales.Join(temp_cust,m=> m.Int5, a=> a.Cust_ID, (m, a) => new {m,a}).Where(a => a.a.Cust_Name.Contains(CustName))
                                              .Select(a => new TempModel()
                                              {Str1 = a.m.Str1 , Str2 = a.a.Cust_Name ,Str3 = a.m.Str3 , Str4 = a.m.Str4 , Str5 = a.m.Str5 , 
                                               Int1 = a.m.Int1 , Int2 = a.m.Int2 , Int3 = a.m.Int3 , Int4 = a.m.Int4 , Int5 = a.m.Int5}).ToList();
                                              
                         // CustOrderby1 "0" sorts by date (Str1) and then by time (Str3). Any
                         // other value, including null, sorts by customer name (Str2).
                         // CustOrderby2 "0" makes the sort ascending, and any other value makes it
                         // descending.
                         if (CustOrderby1 == "0")
                         {
                             if (CustOrderby2 == "0")
                             {
                                     // Ascending by date, then by time within the same date.
                                     var sorted = sales.OrderBy(m => m.Str1).ThenBy(m => m.Str3).ToList();
                                     Temp_Sale model = new Temp_Sale()
                                     {
                                      Code_Conr = conr_info.ToList(),
                                      TempModel = sorted
                                     };
                                     return View(model);
                             }
                             else
                             {
                                  // Descending on both keys, so the latest date and time come
                                  // first.
                                  var sorted = sales.OrderByDescending(m => m.Str1).ThenByDescending(m => m.Str3).ToList();
                                  Temp_Sale model = new Temp_Sale()
                                  {
                                   Code_Conr = conr_info.ToList(),
                                   TempModel = sorted
                                  };
                                  return View(model);
                             }
                         }
                         else
                         {
                             // Name sort: CustOrderby1 "1" with CustOrderby2 "0" lists customer
                             // names in ascending order.
                             if (CustOrderby2 == "0")
                             {
                                var sorted = sales.OrderBy(m => m.Str2).ToList();
                                Temp_Sale model = new Temp_Sale()
                                {
                                  Code_Conr = conr_info.ToList(),
                                  TempModel = sorted
                                };
                                return View(model);
                             }
                             else
                             {
                                     var sorted = sales.OrderByDescending(m => m.Str2).ToList();
                                     Temp_Sale model = new Temp_Sale()
                                     {
                                       Code_Conr = conr_info.ToList(),
                                       TempModel = sorted
                                     };
                                     return View(model); 
                             }
                         }
                        }
                        else
                        {
                             // Without a name filter, all rows are kept, and each name is looked
                             // up one sale at a time through Find_CustName.
                             foreach (TempModel sale in sales)
                             {
                                  // A customer id of 0 is skipped, so that row keeps the empty
                                  // Str2 set in the projection.
                                  if (sale.Int5 != 0)
                                  {
                                      sale.Str2 = Find_CustName(sale.Int5);
                                  }
                             }
                           
                             // The same sort choice as the name-filtered path. In a name sort,
                             // rows with an empty Str2 come first when ascending and last when
                             // descending.
                             if (CustOrderby1 == "0")
                             {
                                 if (CustOrderby2 == "0")
                                 {
                                     var sorted = sales.OrderBy(m => m.Str1).ThenBy(m => m.Str3).ToList();
                                     Temp_Sale model = new Temp_Sale()
                                     {
                                       Code_Conr = conr_info.ToList(),
                                       TempModel = sorted
                                     };
                                     return View(model);
                                 }
                                 else
                                 {
                                     var sorted = sales.OrderByDescending(m => m.Str1).ThenByDescending(m => m.Str3).ToList();
                                     Temp_Sale model = new Temp_Sale()
                                     {
                                      Code_Conr = conr_info.ToList(),
                                      TempModel = sorted
                                     };
                                     return View(model);
                                 }
                             }
                             else
                             {
                                 if (CustOrderby2 == "0")
                                 {
                                     // Ascending by customer name only. Rows with equal names keep
                                     // the order they had in sales.
                                     var sorted = sales.OrderBy(m => m.Str2).ToList();
                                     Temp_Sale model = new Temp_Sale()
                                     {
                                       Code_Conr = conr_info.ToList(),
                                       TempModel = sorted
                                     };
                                     return View(model); 
                                 }
                                 else
                                 { 
                                     // Descending by customer name only.
                                     var sorted = sales.OrderByDescending(m => m.Str2).ToList();
                                     Temp_Sale model = new Temp_Sale()
                                     { 
                                       Code_Conr = conr_info.ToList(),
                                       TempModel = sorted
                                     };
                                     return View(model);
                                 }
                             }
                        }
                    }
               }
               else
               {
                   using (MainDbContext db = new MainDbContext())
                   {
                       // This repeats the branch list query so the page can still render its
                       // branch selector when no search is run.
                       var conr_info = db.Code_Conr.Where(m=> _GConr != 1 ? m.Conr_Code.Equals(_GConr) : m.Conr_Code > 0).OrderBy(m => m.Conr_Code);
                       // A null TempModel tells the view there are no results.
                       Temp_Sale model = new Temp_Sale()
                       {
                        Code_Conr = conr_info.ToList(),
                        TempModel = null
                       };
                       return View(model);
                   }
               }
        }
     }
}
