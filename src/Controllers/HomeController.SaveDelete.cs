/*
 * Handles the form posts that create, update and delete customers, sales and customer memos, and
 * sends a template message after a sale is saved. Each action first checks the USE_LOGIN_KEY
 * session value and limits rows to _GConr. It then opens its own MainDbContext and answers with an
 * anonymous { code, message } object. Personal fields are protected with _IDataProtection on save,
 * and xCustName and xCustTel unprotect them again. Save_Sale and Del_Sale keep a customer's
 * running totals in step with the sale rows by adding and subtracting the same amounts. Send_List
 * builds a marker-quoted payload that Send_Kakao turns into JSON and posts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.IO;
using System.Text;            

using Point.BLL;
using Point.DAL;
using Point.DataContext;
using Point.IDAL;
using Point.Model;

using Microsoft.AspNetCore.DataProtection;

namespace Point.MVC6.Controllers
{
    public partial class HomeController : Controller
    {
        // 폼 프로시져
        [HttpPost]
        public JsonResult Save_Cust(int CustID , string CustName, string CustBir, string CustSorl, string CustHTel , string CustAddr, string sCustMemo, string CustSex, string CustEmail, string CustCall , string CustAddr1)
        {
            //로그인체크
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                // Logged-out callers get code 0, the same code used for save errors, so the client
                // can only tell them apart by message. On success the code is the customer ID.
                var eresult = new { code = 0, message = "로그아웃" };
                return Json(eresult);
            }

            string xTelNum = "";
            if (CustHTel != null)
            {
                   // Keeps the last four characters of the handset number for Cust_TelNum, so
                   // "0212345678" gives "5678". The input needs at least four characters, or
                   // Substring throws.
                   int getLength = CustHTel.Length;
                   xTelNum = CustHTel.Substring(getLength - 4, 4);
            }
            
            string xNewBir = "";
            if (CustBir != null)
            {
                // Any CustSorl other than "0", null included, takes the lunar branch.
                if (CustSorl == "0") //양력
                {
                    xNewBir = CustBir;
                }
                else // 음력
                {
                    // Expects CustBir in yyyy-MM-dd layout. For 1990-03-15 the substrings at 0, 5
                    // and 8 give 1990, 3 and 15, and LunarDate's result becomes Cust_NewBir. A
                    // shorter string makes Substring throw.
                    xNewBir = LunarDate(Convert.ToInt32(CustBir.Substring(0,4)),Convert.ToInt32(CustBir.Substring(5,2)),Convert.ToInt32(CustBir.Substring(8,2)));
                }
            }
            
            // CustID 0 means a new customer. Any other value updates an existing row of the same
            // _GConr.
            if (CustID == 0)
            {
                using (var db = new MainDbContext())
                {
                    // Finds the row holding the largest Cust_ID across the whole table, not only
                    // this _GConr.
                    var customer = db.Customer
                         .Where(a => a.Cust_ID == db.Customer.Max(b => b.Cust_ID));

                    //입력일자
                    string InDate = DateTime.Now.ToString("yyyy-MM-dd");

                    //고객 ID
                    int fCustNum = 0;
                    // The new ID is the current maximum plus one, so 41 becomes 42, or 1 when the
                    // table is empty.
                    if ( customer.Count() > 0)
                    {
                       fCustNum = customer.First().Cust_ID;
                       fCustNum = fCustNum + 1;
                    }else{
                       fCustNum = 1;
                    }
                    

                    // Counters and amounts start at zero and Cust_VisDate starts empty; Save_Sale
                    // raises them later and Del_Sale lowers them. Empty or null optional fields
                    // are stored as empty strings without protection, while CustName is protected
                    // whatever it holds.
                    Customer fModel = new Customer
                    {
                        Cust_Addr = CustAddr,
                        Cust_Addr1 = (CustAddr1 == "" || CustAddr1 == null?"": _IDataProtection.Protect(CustAddr1)),
                        Cust_Amt = 0,
                        Cust_Bir = (CustBir == "" || CustBir == null ? "" : _IDataProtection.Protect(CustBir)),
                        Cust_cAmt = 0,
                        Cust_Cnt = 0,
                        Cust_Conr = _GConr,
                        Cust_Email = CustEmail,
                        Cust_HTel = (CustHTel == "" || CustHTel == null ? "" : _IDataProtection.Protect(CustHTel)),
                        Cust_ID = fCustNum,
                        Cust_InDate = InDate,
                        Cust_Memo = sCustMemo,
                        Cust_Misu = 0,
                        Cust_Name = _IDataProtection.Protect(CustName),
                        Cust_NewBir = xNewBir,      //key 값 검색이므로 보호코드 없어야함.
                        Cust_Point = 0,
                        Cust_PointAll = 0,
                        Cust_Sex = CustSex,
                        Cust_Sorl = CustSorl,
                        Cust_VisDate = "",

                        Cust_TelNum = (xTelNum == "" ? "" : _IDataProtection.Protect(xTelNum)),   //전화번호 뒤 4자리
                        Cust_Call = CustCall
                        };                        
                    

                    db.Customer.Add(fModel);
                    //save data 1        
                    if (db.SaveChanges() > 0)
                    {
                        // Returning the new ID lets the client refer to the customer it just
                        // saved.
                        var Rtresult = new { code = fCustNum, message = "success" };
                        return Json(Rtresult);
                    }

                    var result = new { code = 0, message = "회원저장중 오류가 발생하였습니다." };
                    return Json(result);
                }
            }
            else
            {
                using (var db = new MainDbContext())
                {
                    //고객 데이터 가져오기
                    var customer = db.Customer.SingleOrDefault(s => s.Cust_ID == CustID && s.Cust_Conr == _GConr);

                    // Only a row matching both the ID and _GConr is updated. When none matches,
                    // the reply is an empty JSON string rather than a code object.
                    if (customer != null)
                    {
                        // Only form fields change here; amounts, points, visit count, Cust_InDate
                        // and Cust_Conr keep their stored values.
                        customer.Cust_Addr = CustAddr;
                        customer.Cust_Addr1 = (CustAddr1 == "" || CustAddr1 == null ? "" : _IDataProtection.Protect(CustAddr1));
                        customer.Cust_Bir = (CustBir == "" || CustBir == null ? "" : _IDataProtection.Protect(CustBir));
                        customer.Cust_HTel = (CustHTel == "" || CustHTel == null ? "" : _IDataProtection.Protect(CustHTel));
                        customer.Cust_Memo = sCustMemo;
                        customer.Cust_Name = _IDataProtection.Protect(CustName);
                        customer.Cust_Sorl = CustSorl;
                        customer.Cust_Sex = CustSex;
                        customer.Cust_Email = CustEmail;
                        customer.Cust_NewBir = xNewBir;
                        customer.Cust_TelNum = (xTelNum == "" ? "" : _IDataProtection.Protect(xTelNum));   //전화번호 뒤 4자리
                        customer.Cust_Call = CustCall;

                        db.Update(customer);
                        // A zero count from SaveChanges is reported to the client as the save
                        // error with code 0.
                        if (db.SaveChanges() > 0)
                        {
                            var Rtresult = new { code = CustID, message = "success" };
                            return Json(Rtresult);
                        }

                        var result = new { code = 0, message = "회원저장중 오류가 발생하였습니다." };
                        return Json(result);
                    }

                    return Json("");
                }
            }

        }

        // 폼 프로시져
        [HttpPost]
        public JsonResult Del_Cust(int CustID)
        {
            //로그인체크
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                // Deletes a customer of this _GConr but keeps the customer's sales, each of which
                // first becomes a sale without a customer. The reply is code 0 with success
                // whether or not anything matched.
                var eresult = new { code = 0, message = "로그아웃" };
                return Json(eresult);
            }

            using (var db = new MainDbContext())
            {
                //Customer 삭제
                var CustSale = db.Sale_Tran.Where(s => s.Tran_Cust.Equals(CustID) && s.Tran_Conr == _GConr);
                // Sales are detached before the customer goes. Tran_Gubun "0" and Tran_Cust 0
                // match what Save_Sale writes for a sale with no customer.
                if (CustSale.Count() > 0)
                {
                    foreach(var sale in CustSale)
                    {
                        sale.Tran_Gubun = "0";
                        sale.Tran_Cust = 0;
                        db.Update(sale);
                    }

                    // Each step saves on its own, so a later failure leaves the earlier changes
                    // stored.
                    db.SaveChanges();
                }

                var Cust = db.Customer.Where(s => s.Cust_ID.Equals(CustID) && s.Cust_Conr == _GConr);
                // custFound gates the memo deletion below because the memo query filters only by
                // Memo_Cust. Without the gate, a CustID from another _GConr could remove that
                // customer's memos.
                bool custFound = Cust.Count() > 0;
                if (custFound)
                {
                    db.Customer.RemoveRange(Cust);
                    db.SaveChanges();
                }

                if (custFound)
                {
                    var CustMemo = db.Cust_Memo.Where(s => s.Memo_Cust.Equals(CustID));
                    if (CustMemo.Count() > 0)
                    {
                        db.Cust_Memo.RemoveRange(CustMemo);
                        db.SaveChanges();
                    }
                }

                var result = new { code = 0, message = "success" };
                return Json(result);
            }
        }

        // 폼 프로시져
        [HttpPost]
        public JsonResult Del_Memo(int MemoNo)
        {
            //로그인체크
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                // Removes a memo only when its customer belongs to this _GConr. The reply is
                // success even when nothing matched.
                var eresult = new { code = 0, message = "로그아웃" };
                return Json(eresult);
            }

            using (var db = new MainDbContext())
            {
                // The Any subquery ties Memo_Cust to a Customer of this _GConr, so memo numbers
                // belonging to another _GConr match nothing.
                var CustMemo = db.Cust_Memo.Where(s => s.Memo_No.Equals(MemoNo) && db.Customer.Any(c => c.Cust_ID == s.Memo_Cust && c.Cust_Conr == _GConr));
                if (CustMemo.Count() > 0)
                {
                    db.Cust_Memo.RemoveRange(CustMemo);
                    db.SaveChanges();
                }

                var result = new { code = 0, message = "success" };
                return Json(result);
            }
        }


        //매출삭제
        [HttpPost]
        public JsonResult Del_Sale(int TranNo)
        {
            //로그인체크
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                // Deletes one sale of this _GConr and then takes back from its customer what
                // Save_Sale added.
                var eresult = new { code = 0, message = "로그아웃" };
                return Json(eresult);
            }

            // These stay zero when no sale matches. sCust is then 0, and the customer lookup below
            // runs with ID 0.
            double sAmt = 0;
            double camt = 0;
            double misu = 0;
            double addpoint = 0;
            double subpoint = 0;
            int sCust = 0;

            using (var db = new MainDbContext())
            {
                var Sale_Tran = db.Sale_Tran.SingleOrDefault(s => s.Tran_No == TranNo && s.Tran_Conr == _GConr);

                if (Sale_Tran != null)
                {
                    sAmt = Sale_Tran.Tran_Amt;
                    camt = Sale_Tran.Tran_cAmt;
                    sCust = Sale_Tran.Tran_Cust;
                    misu = Sale_Tran.Tran_Misu;
                    addpoint = Sale_Tran.Tran_Point;
                    subpoint = Sale_Tran.Tran_pPoint;

                    // The sale's values were copied into locals above because the entity is
                    // removed here, before the customer is adjusted.
                    db.Remove(Sale_Tran);
                    db.SaveChanges();
                }

                //Customer 정보 변경
                var customer = db.Customer.FirstOrDefault(s => s.Cust_ID == sCust && s.Cust_Conr == _GConr);

                if (customer != null)
                {
                    // Subtracts the sale's amounts and net points. For example, a sale with
                    // Tran_Point 10 and Tran_pPoint 30 changed Cust_Point by -20, so this adds 20
                    // back, and Cust_Cnt drops by one.
                    customer.Cust_Amt = customer.Cust_Amt - sAmt;
                    customer.Cust_cAmt = customer.Cust_cAmt - camt;
                    customer.Cust_Misu = customer.Cust_Misu - misu;

                    customer.Cust_Point = customer.Cust_Point - (addpoint - subpoint);
                    customer.Cust_PointAll = customer.Cust_PointAll - (addpoint - subpoint);
                    customer.Cust_Cnt = customer.Cust_Cnt - 1;
                    db.Update(customer);
                    db.SaveChanges();
                }

                var result = new { code = 0, message = "success" };
                return Json(result);
            }
            
        }

        // 폼 프로시져
        [HttpPost]
        public JsonResult Save_Sale(int CustID, string SaleDate, double SaleAmt, double SalecAmt, double SaleMisu, string SaleMemo, double sPoint, double pPoint)
        {
            //로그인체크
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                // Inserts a sale and, when it has a customer, adds its amounts and points to that
                // customer in the same SaveChanges. After that save it may send a message, and it
                // returns the CustID as code.
                var eresult = new { code = 0, message = "로그아웃" };
                return Json(eresult);
            }

            // The sale time comes from the server clock, while the date comes from the form.
            string fTime = DateTime.Now.ToString("HH:mm:ss");
            string fGubun = "0";
            // Tran_Gubun "1" marks a sale tied to a customer and "0" one without; Del_Cust also
            // sets "0" when it detaches sales.
            if (CustID != 0) { fGubun = "1"; }
                        

            double totMile = 0;
            double cusMile = 0;   //고객사용금액
            double savMile = 0;   //기존 고객마일리지

            // The login check above guarantees a value here, and that value is stored as
            // Tran_Sawon.
            int SawonID  = (int)HttpContext.Session.GetInt32("USE_LOGIN_KEY");
            using (var db = new MainDbContext())
            {
                Sale_Tran Sale_Tran = new Sale_Tran{
                        Tran_Amt = SaleAmt,
                        Tran_cAmt = SalecAmt,
                        Tran_Conr = _GConr,
                        Tran_Cust = CustID,
                        Tran_Date = SaleDate,
                        Tran_Gubun = fGubun,
                        Tran_Memo = SaleMemo,
                        Tran_Misu = SaleMisu,
                        Tran_Point = sPoint,
                        Tran_pPoint = pPoint,
                        Tran_Sawon = SawonID,
                        Tran_Time = fTime
                    };
                    
                // Both the insert and the customer update below are written by the single
                // SaveChanges further down.
                db.Add(Sale_Tran);


                //고객변경 
                if (CustID > 0)
                {
                    var customer = db.Customer.FirstOrDefault(s => s.Cust_ID == CustID && s.Cust_Conr == _GConr);

                    if (customer != null)
                    {
                        customer.Cust_Amt = customer.Cust_Amt + SaleAmt;
                        customer.Cust_cAmt = customer.Cust_cAmt + SalecAmt;
                        customer.Cust_VisDate = SaleDate;
                        customer.Cust_Misu = customer.Cust_Misu + SaleMisu;
                        // Net points are earned minus used, so Cust_Point 100 with sPoint 10 and
                        // pPoint 30 becomes 80.
                        customer.Cust_Point = customer.Cust_Point + (sPoint - pPoint);
                        customer.Cust_PointAll = customer.Cust_PointAll + (sPoint - pPoint);
                        customer.Cust_Cnt = customer.Cust_Cnt + 1;
                        
                        totMile = sPoint;
                        cusMile = pPoint;
                        // savMile is read after the update, so the message shows the new balance,
                        // 80 in the example above.
                        savMile = customer.Cust_Point;

                        db.Update(customer);
                    }
                }

                // These open their own contexts and read the stored customer, which is why they
                // can run before the save. For CustID 0 or an unknown customer both return empty
                // strings.
                string xt_CustName = xCustName(CustID);
                string xt_CustTel = xCustTel(CustID);

            if (db.SaveChanges() > 0)   //해결책 이렇게 표현이 필수처리
            {
                    // A message goes out only when _AutoSend is "1", the sale has a customer and
                    // that customer has a phone number. The string Send_Kakao returns does not
                    // affect the reply.
                    if (_AutoSend == "1" && CustID > 0 && xt_CustTel != "")
                    {
                        
                        //보내는 목록 생성
                        string sendList = Send_List(SaleAmt, SalecAmt, totMile, cusMile, savMile, xt_CustName , xt_CustTel);

                        //카카오 메세지 보내기
                        Send_Kakao(sendList);
                    }
                    var result = new { code = CustID, message = "success" };
                    return Json(result);
                }
                else
                {
                    var result = new { code = 0, message = "매출 저장중 오류가 발생하였습니다." };
                    return Json(result);
                }
            }

        }

        string xCustName(int CustID)
        {
            //고객명가져오키
            using (var db = new MainDbContext())
            {
                //고객 데이터 가져오기
                var customer = db.Customer.FirstOrDefault(s => s.Cust_ID == CustID && s.Cust_Conr == _GConr);

                if (customer != null)
                {
                    // Returns the unprotected name of a customer of this _GConr, or an empty
                    // string when no row matches.
                    return _IDataProtection.Unprotect(customer.Cust_Name);

                }
                else
                {
                    return "";
                }
            }

        }

        string xCustTel(int CustID)
        {
            using (var db = new MainDbContext())
            {
                //고객 데이터 가져오기
                var customer = db.Customer.FirstOrDefault(s => s.Cust_ID == CustID && s.Cust_Conr == _GConr);

                if (customer != null)
                {
                    // An empty stored phone is returned as it is, because Save_Cust stores a
                    // missing number as an empty string without protecting it.
                    if (string.IsNullOrEmpty(customer.Cust_HTel))
                    {
                        return "";
                    }
                    return _IDataProtection.Unprotect(customer.Cust_HTel);
                }
                else
                {
                    return "";
                }
            }

        }
       
        /// <summary>
        /// Adds thousands separators to the integer part and keeps the fractional text as it is, so
        /// "1234567.5" becomes "1,234,567.5". The integer part must fit in an int, or int.Parse
        /// throws.
        /// </summary>
        String LetMoneyTYPE( string Num){
            if (Num.Contains("."))
            {
                char[] delimiterChars = { '.' };
                string[] words = Num.Split(delimiterChars);

                string xiNum1 = string.Format("{0:#,0}", int.Parse(words[0]));
                return String.Format("{0}.{1}", xiNum1,words[1]);
            }
            else
            {
                return string.Format("{0:#,0}", int.Parse(Num));
            }
        }

        //보내는 문자 생성
        string Send_List(double sAmt, double cAmt, double Point1, double Point2, double Point3, string sName , string sTel)
        {
            // Marks every place that needs a double quote with this marker. Send_Kakao first
            // strips real double quotes from the text and then turns each marker into one, so a
            // quote typed into a name is dropped rather than ending a JSON string.
            string xCot = @"ZPOI1";
            string Rstr = "";
            string xParam = "";

            string xDate = DateTime.Now.ToString("yyyy-MM-dd");
            // The total is the sum of the two amounts, so 10000 and 5000 give 15000.
            double totalAmt = sAmt + cAmt;

            // templateParam order is customer name, _SendName, today's date, the two amounts,
            // their total, and then earned, used and resulting points.
            xParam = xCot + sName + xCot;
            xParam = xParam + "," + xCot + _SendName + xCot;
            xParam = xParam + "," + xCot + xDate + xCot;
            xParam = xParam + "," + xCot + LetMoneyTYPE(Convert.ToString(sAmt)) + xCot;
            xParam = xParam + "," + xCot + LetMoneyTYPE(Convert.ToString(cAmt)) + xCot;
            xParam = xParam + "," + xCot + LetMoneyTYPE(Convert.ToString(totalAmt)) + xCot;
            xParam = xParam + "," + xCot + LetMoneyTYPE(Convert.ToString(Point1)) + xCot;
            xParam = xParam + "," + xCot + LetMoneyTYPE(Convert.ToString(Point2)) + xCot;
            xParam = xParam + "," + xCot + LetMoneyTYPE(Convert.ToString(Point3)) + xCot;

            Rstr = xCot + "phone" + xCot + ": " + xCot + sTel + xCot ;
            Rstr = "{ " + Rstr + "," + xCot + "templateParam" + xCot + ": [ " + xParam + " ] }";
            // The result has the shape [ { phone: tel, templateParam: [ ... ] } ], with markers
            // standing where the quotes go.
            Rstr = "[ " + Rstr + " ]";
            return Rstr;

        }

        public static string Base64Encode(string plainText)
        {
            // Encodes the text as UTF-8 bytes in Base64, and Base64Decode reverses it.
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        public static string Base64Decode(string base64EncodedData)
        {
            byte[] base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }


        //카카오 메세지 보내기
        public string Send_Kakao(string slist)
        {
            // Posts to the send endpoint under _KakaoApi.
            string fUrl = _KakaoApi + "send/";

            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(fUrl);

            httpReq.Method = "POST";
            httpReq.ContentType = "application/json;charset=UTF-8";

            // The AUTH header carries _GKakaoKey in Base64 through Base64Encode.
            httpReq.Headers.Add("AUTH", Base64Encode(_GKakaoKey));

            // The order matters: removing literal quotes before replacing the markers leaves only
            // the quotes the markers stand for.
            string T_JsonStr = slist.Replace("\"", "");
            T_JsonStr = T_JsonStr.Replace("ZPOI1", "\"");

            // Parses the recipient list. Malformed text throws here, before the try below.
            dynamic itemList = JsonConvert.DeserializeObject(T_JsonStr);

            string timeT = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");


            // The body combines the template code, immediate sending ("N" for reserve), a
            // timestamp, the callback number and the recipient list.
            JObject item = new JObject();
                item.Add("templateCode", _GTemplate);
                item.Add("reserve", "N");
                item.Add("sendDate", timeT);
                item.Add("resendCallback", _GKakaoPhone);
                item.Add("list", itemList);


            var streamWriter = new StreamWriter(httpReq.GetRequestStream());
            // Write(object) writes item's ToString(), which is its JSON text.
            streamWriter.Write(item);
            streamWriter.Close();

            try
            {
                // GetResponse throws on network failures and error status codes, and the catch
                // turns those into "fail".
                HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse();
                StreamReader streamReader = new StreamReader(httpResp.GetResponseStream());
                string result = streamReader.ReadToEnd();
                streamReader.Close();

                // An answer that is no JSON object counts as a failure.
                JObject.Parse(result);

                return "success";
            }
            catch
            {
                return "fail";
            }
        }

        // 폼 프로시져
        [HttpPost]
        public JsonResult Save_Memo(int MemoID, string MemoDate, string MemoText , int MemoNo)
        {
            //로그인체크
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null)
            {
                // MemoNo 0 inserts a memo for customer MemoID, and any other MemoNo updates that
                // memo. Both paths require the customer to belong to this _GConr.
                var eresult = new { code = 0, message = "로그아웃" };
                return Json(eresult);
            }

            using (var db = new MainDbContext())
            {

                // MemoNo 0 with a customer outside this _GConr falls through to the update branch,
                // which then looks up memo number 0.
                if (MemoNo == 0 && db.Customer.Any(c => c.Cust_ID == MemoID && c.Cust_Conr == _GConr))
                {
                    Cust_Memo Cust_Memo = new Cust_Memo
                    {
                        Memo_Cust = MemoID,
                        Memo_Date = MemoDate,
                        Memo_Text = MemoText
                    };

                    db.Add(Cust_Memo);

                    if (db.SaveChanges() > 0)
                    {
                        var result = new { code = MemoID, message = "success" };
                        return Json(result);
                    }
                    else
                    {
                        var result = new { code = 0, message = "매출 저장중 오류가 발생하였습니다." };
                        return Json(result);
                    }
                }
                else
                {
                    // Uses the same ownership subquery as Del_Memo.
                    var cMemo = db.Cust_Memo.FirstOrDefault(s => s.Memo_No == MemoNo && db.Customer.Any(c => c.Cust_ID == s.Memo_Cust && c.Cust_Conr == _GConr));
                    if (cMemo != null)
                    {
                        cMemo.Memo_Date = MemoDate;
                        cMemo.Memo_Text = MemoText;

                        db.Update(cMemo);

                        if (db.SaveChanges() > 0)
                        {
                            // Success returns MemoID as code, which on updates is whatever value
                            // the client sent.
                            var result = new { code = MemoID, message = "success" };
                            return Json(result);
                            
                        }
                        else
                        {
                            var result = new { code = 0, message = "매출 저장중 오류가 발생하였습니다." };
                            return Json(result);
                            
                        }
                    }

                    // When no memo matches, the reply is an empty JSON string rather than a code
                    // object.
                    return Json("");

                }
            }
        }
    }
}
