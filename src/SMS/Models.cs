/*
 * Declares the login form and the SMS relay's records. LoginViewModel takes both a partner's and a
 * user's credentials. RenvoLorSMS and the two queue classes are PointDbContext's tables, and
 * VELLARIA_SMS_LOG receives rows read from the monthly logs.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace SMS_Vellaria.Models
{
    public class LoginViewModel
    {
        /// <summary>
        /// All four fields are required, so model validation fails unless a partner ID and password
        /// and a user ID and password all arrive; each field carries its own error text.
        /// </summary>
        [Required(ErrorMessage = "협력사 ID를 입력하여 주십시오.")]
        public string CS_ID { get; set; }

        [Required(ErrorMessage = "협력사 비밀번호를 입력하여 주십시오.")]
        [DataType(DataType.Password)]
        public string CS_Pass { get; set; }

        [Required(ErrorMessage = "사용자 ID를 입력하여 주십시오.")]
        public string Sawon_ID { get; set; }

        [Required(ErrorMessage = "사용자 비밀번호를 입력하여 주십시오.")]
        [DataType(DataType.Password)]
        public string Sawon_Pass { get; set; }
    }

    // A partner of the SMS relay: its login, the shop database it uses (CS_DB), the protector
    // purpose (CS_Enc), its balance (CS_AmtQty), unit prices and sender numbers.
    public class RenvoLorSMS
    {
        /// <summary>
        /// A string key, which Entity Framework does not generate, so the partner ID must be
        /// supplied.
        /// </summary>
        [Key]
        public string CS_ID { get; set; }
        public string CS_Pass { get; set; }
        public string CS_Name { get; set; }
        public string CS_DB { get; set; }
        public string CS_Enc { get; set; }
        public double CS_AmtQty { get; set; }
        public double CS_Unit1 { get; set; }
        public double CS_Unit2 { get; set; }
        public string CS_STel { get; set; }
        public string CS_Tel1 { get; set; }
        public string CS_Tel2 { get; set; }
        public string CS_Tel3 { get; set; }
        public string CS_Tel4 { get; set; }
        public string CS_Tel5 { get; set; }
        public string CS_Tel6 { get; set; }
        public string CS_Tel7 { get; set; }
        public string CS_Tel8 { get; set; }
        public string CS_Tel9 { get; set; }
        public string CS_Tel10 { get; set; }
        public string CS_KakaoKey { get; set; }
        public string CS_Template { get; set; }
    }

    // The relay's SMS queue: status "0" waits until request_date.
    public class VELLARIA_SMS
    {
        /// <summary>
        /// An unsigned integer key with no attribute turning generation off, so under Entity
        /// Framework's convention it is generated on insert.
        /// </summary>
        [Key]
        public uint msg_id { get; set; }
        public string type { get; set; }
        public string status { get; set; }
        public string priority { get; set; }
        public DateTime request_date { get; set; }
        public string sender { get; set; }
        public string receiver { get; set; }
        public string user_name { get; set; }
        public string contents { get; set; }
        public string user_id { get; set; }
    }

    /// <summary>
    /// The same fields as the SMS queue row, plus a subject.
    /// </summary>
    public class VELLARIA_MMS
    {
        [Key]
        public uint msg_id { get; set; }
        public string type { get; set; }
        public string status { get; set; }
        public string priority { get; set; }
        public DateTime request_date { get; set; }
        public string sender { get; set; }
        public string receiver { get; set; }
        public string user_name { get; set; }
        public string subject { get; set; }
        public string contents { get; set; }
        public string user_id { get; set; }
    }

    // A row of the relay's monthly SMS or MMS log, read by column position.
    public class VELLARIA_SMS_LOG
    {
        public uint MSG_ID { get; set; }
        public string RECEIVER { get; set; }
        public string CONTENTS { get; set; }
        /// <summary>
        /// Both dates are non-nullable DateTime, so a log row whose date is empty cannot be held as
        /// null.
        /// </summary>
        public DateTime DELIVER_DATE { get; set; }
        public DateTime SENT_DATE { get; set; }
        public string RESULT { get; set; }
        public string RESULT_MESSAGE { get; set; }
    }
}
