/*
 * Holds the shapes that views receive: bundles that pair rows with the Code_Conr store list, and
 * general rows whose numbered fields carry whatever a screen needs. They hold no logic, and no
 * list property has an initializer, so each starts null.
 */
using System.Collections.Generic;

namespace Point.Model
{
    // The member screen: the search result, the opened member's sales and memos.
    public class ViewModel
    {
        /// <summary>
        /// A view that enumerates one of these lists while the controller has left it unset throws.
        /// </summary>
        public List<Temp_Customer> TempCust { get; set; }
        public List<Sale_Tran> SaleTran { get; set; }
        public List<Cust_Memo> CustMemo { get; set; }
        /// <summary>
        /// A Customer entity, not a Temp_Customer, so it keeps the stored field types: here
        /// Cust_Conr is the int store code.
        /// </summary>
        public Customer CustSave { get; set; }
    }

    // A general row: Str1-Str13 and Int1-Int5 carry whatever columns the screen lists.
    public class TempModel
    {
        public string Str1 { get; set; }
        public string Str2 { get; set; }
        public string Str3 { get; set; }
        public string Str4 { get; set; }
        public string Str5 { get; set; }
        public string Str6 { get; set; }
        public string Str7 { get; set; }
        public string Str8 { get; set; }
        public string Str9 { get; set; }
        public string Str10 { get; set; }
        public string Str11 { get; set; }
        public string Str12 { get; set; }
        public string Str13 { get; set; }
        /// <summary>
        /// Int1 to Int4 hold doubles, so amounts with fractions fit; Int5 alone is an int.
        /// </summary>
        public double Int1 { get; set; }
        public double Int2 { get; set; }
        public double Int3 { get; set; }
        public double Int4 { get; set; }
        public int Int5 { get; set; }
    }

    // A member with decrypted fields; Cust_Conr holds the store's name, Cust_ConrCode its code.
    public class Temp_Customer
    {
        public int Cust_ID { get; set; }
        public string Cust_Name { get; set; }
        public string Cust_Sex { get; set; }
        public string Cust_Sorl { get; set; }
        public string Cust_Bir { get; set; }
        public string Cust_NewBir { get; set; }
        public string Cust_HTel { get; set; }
        public string Cust_TelNum { get; set; }
        public string Cust_Email { get; set; }
        public string Cust_Addr { get; set; }
        public string Cust_Addr1 { get; set; }
        public string Cust_InDate { get; set; }
        public string Cust_VisDate { get; set; }
        public int Cust_Cnt { get; set; }
        public double Cust_Amt { get; set; }
        public double Cust_cAmt { get; set; }
        public double Cust_Misu { get; set; }
        public double Cust_Point { get; set; }
        public double Cust_PointAll { get; set; }
        public string Cust_Memo { get; set; }
        public string Cust_Call { get; set; }
        /// <summary>
        /// A string, where Customer.Cust_Conr is an int. Copying from a Customer therefore cannot
        /// assign this field directly; the name has to come from Code_Conr.
        /// </summary>
        public string Cust_Conr { get; set; }
        public int Cust_ConrCode { get; set; }
    }

    public class Temp_Qry
    {
        /// <summary>
        /// Typed as IEnumerable rather than a list, so it may hold a deferred query that runs again
        /// on each enumeration.
        /// </summary>
        public IEnumerable<Temp_Customer> Temp_Customer { get; set; }
        public List<Code_Conr> Code_Conr { get; set; }
    }

    public class Temp_Sale
    {
        public List<TempModel> TempModel { get; set; }
        public List<Code_Conr> Code_Conr { get; set; }
    }

    public class Temp_Sawon
    {
        public List<Code_Sawon> Code_Sawon { get; set; }
        public List<Code_Conr> Code_Conr { get; set; }
    }

    public class ViewKakao
    {
        /// <summary>
        /// Carries general rows, members and uploaded sheet rows in one model; any of the three may
        /// be left null.
        /// </summary>
        public List<TempModel> TempModel { get; set; }
        public List<Temp_Customer> Temp_Customer { get; set; }
        public List<TempXls> TempXls { get; set; }
    }

    // One row of an uploaded sheet: the phone, then the template values of columns 2-16.
    public class TempXls
    {
        /// <summary>
        /// Sheet column n lands in Str(n-1); for example, column 5 goes to Str4 and column 16 to
        /// Str15.
        /// </summary>
        public string Phone { get; set; }
        public string Str1 { get; set; }
        public string Str2 { get; set; }
        public string Str3 { get; set; }
        public string Str4 { get; set; }
        public string Str5 { get; set; }
        public string Str6 { get; set; }
        public string Str7 { get; set; }
        public string Str8 { get; set; }
        public string Str9 { get; set; }
        public string Str10 { get; set; }
        public string Str11 { get; set; }
        public string Str12 { get; set; }
        public string Str13 { get; set; }
        public string Str14 { get; set; }
        public string Str15 { get; set; }
    }
}
