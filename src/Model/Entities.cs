/*
 * Defines the entities that MainDbContext maps to the shop database, one class per table, with
 * columns named by the properties. Database generation is switched off for the Customer and
 * Code_Conr keys, so the application supplies those keys. The other tables' integer keys fall
 * under Entity Framework's default, where the database generates them on insert.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Point.Model
{
    // The shop database's tables (MainDbContext). Name, phone, birthday, detail address and the
    // phone's last four digits are stored protected; the other fields are plain.
    public class Customer
    {
        /// <summary>
        /// Cust_ID must be set before a Customer is added. Entity Framework sends the given value,
        /// and a number already in the table fails on save.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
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
        public int Cust_Conr { get; set; }
    }

    public class Code_Conr
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Conr_Code { get; set; }
        public string Conr_Name { get; set; }
        public double Conr_aAmt { get; set; }
        public double Conr_aPoint { get; set; }
        public double Conr_cAmt { get; set; }
        public double Conr_cPoint { get; set; }
        public string Conr_Tel { get; set; }
        public string Conr_Kid { get; set; }
        public string Conr_PrintName { get; set; }
        public string Conr_Send { get; set; }
    }

    public class Code_Sawon
    {
        /// <summary>
        /// As an integer key with no attribute turning generation off, Sawon_No is generated on
        /// insert, so a new staff row can leave it at 0. Modify_Sawon and Delete_Sawon need the
        /// stored number.
        /// </summary>
        [Key]
        public int Sawon_No { get; set; }
        public string Sawon_ID { get; set; }
        public string Sawon_Pass { get; set; }
        public string Sawon_Name { get; set; }
        public string Sawon_Tel { get; set; }
        public string Sawon_Level { get; set; }
        /// <summary>
        /// Holds a Conr_Code. Sawon_List matches it against the Code_Conr dictionary to find the
        /// store name.
        /// </summary>
        public int Sawon_Conr { get; set; }
        /// <summary>
        /// Not a column, so Entity Framework neither reads nor writes it. It stays null until
        /// Sawon_List fills it.
        /// </summary>
        [NotMapped]
        public string Sawon_ConrName { get; set; }
    }

    public class Sale_Tran
    {
        [Key]
        public int Tran_No { get; set; }
        public string Tran_Date { get; set; }
        public string Tran_Time { get; set; }
        public string Tran_Gubun { get; set; }
        public int Tran_Conr { get; set; }
        public int Tran_Cust { get; set; }
        public int Tran_Sawon { get; set; }
        public double Tran_Amt { get; set; }
        public double Tran_cAmt { get; set; }
        public double Tran_Misu { get; set; }
        public double Tran_Point { get; set; }
        public double Tran_pPoint { get; set; }
        public string Tran_Memo { get; set; }
    }

    public class Cust_Memo
    {
        [Key]
        public int Memo_No { get; set; }
        public int Memo_Cust { get; set; }
        public string Memo_Date { get; set; }
        public string Memo_Text { get; set; }
    }
}
