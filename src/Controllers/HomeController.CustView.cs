/*
 * Part of HomeController: CustView loads one customer row, limited to the current _GConr, into
 * ViewBag for display, and LunarDate turns a Korean lunar date into a Gregorian date string.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Point.Model;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using static Point.MVC6.MembershipManager;
using Point.DataContext;
using OfficeOpenXml.Style;

namespace Point.MVC6.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>
        /// Returns false only when a positive ID has no row for _GConr; any ID of zero or less
        /// returns true and leaves ViewBag unset.
        /// </summary>
        private bool CustView(int CustID)
        {
            if (CustID > 0)
            {
                using (MainDbContext db = new MainDbContext())
                {
                    // SingleOrDefault throws if more than one row matches the ID and _GConr.
                    Point.Model.Customer people = db.Customer.SingleOrDefault(s => (s.Cust_ID == CustID) && (s.Cust_Conr == _GConr));

                    if (people == null) { return false; };
                    ViewBag.CustID = people.Cust_ID;
                    // The name is unprotected with no empty-string check, unlike phone, birth date
                    // and Addr1; email and Addr are shown as stored.
                    ViewBag.CustName = _IDataProtection.Unprotect(people.Cust_Name);
                    ViewBag.CustSex = people.Cust_Sex;
                    ViewBag.CustHTel = people.Cust_HTel == "" ? "" : _IDataProtection.Unprotect(people.Cust_HTel);
                    ViewBag.CustSorl = people.Cust_Sorl;
                    ViewBag.CustBir = people.Cust_Bir == "" ? "" : _IDataProtection.Unprotect(people.Cust_Bir);
                    ViewBag.CustEmail = people.Cust_Email;
                    ViewBag.CustAddr = people.Cust_Addr;
                    ViewBag.CustAddr1 = people.Cust_Addr1 == "" ? "" : _IDataProtection.Unprotect(people.Cust_Addr1);
                    ViewBag.CustInDate = people.Cust_InDate;
                    ViewBag.CustVisDate = people.Cust_VisDate;
                    ViewBag.CustCnt = people.Cust_Cnt.ToString("#,##0");
                    // The total adds both amounts, for example 1000 + 234500 shows as "235,500" in
                    // a comma-grouping culture.
                    ViewBag.CustAmt = (people.Cust_Amt + people.Cust_cAmt).ToString("#,##0");
                    ViewBag.CustcAmt = people.Cust_cAmt.ToString("#,##0");
                    ViewBag.CustPoint = people.Cust_Point.ToString("#,##0");
                    ViewBag.CustMisu = people.Cust_Misu.ToString("#,##0");
                    ViewBag.CustMemo = people.Cust_Memo;
                    ViewBag.CustNewBir = people.Cust_NewBir;
                    ViewBag.CustCall = people.Cust_Call;
                    return true;
                }


            }
            return true;
        }

        /// <summary>
        /// Takes a lunar year, a month counted without the leap month, and a day, and returns
        /// yyyy-MM-dd.
        /// </summary>
        public string LunarDate(int sYear, int sMonth, int sDay)
        {
            KoreanLunisolarCalendar kc = new KoreanLunisolarCalendar();

            // Only years with 13 months have a leap month. From the leap month's index on, every
            // month index moves up by one.
            if (kc.GetMonthsInYear(sYear) > 12)
            {
                // Example: if GetLeapMonth returns 5, month 5 becomes index 6 and month 4 stays 4.
                bool isLeapMonth = sMonth >= kc.GetLeapMonth(sYear);
                if (isLeapMonth == true)
                {
                    sMonth = sMonth + 1;
                }
            }

            // ToDateTime throws if the year, month index or day is outside the calendar's range.
            string trueDate = kc.ToDateTime(sYear, sMonth, sDay, 0, 0, 0, 0).ToString("yyyy-MM-dd");

            return trueDate;


        }




    }
}
