/*
 * Serves pages and JSON calls that list, send and cancel template messages through an external
 * JSON HTTP API, whose base address and keys come from the injected settings. Each action first
 * checks for a login key in the session. Each API call then POSTs a small JSON body to a path
 * under that base address, with a Base64-encoded key in the AUTH header, and turns the JSON reply
 * into view models or a JSON result. The upload action reads recipient rows from the first sheet
 * of an uploaded spreadsheet, which is saved under the web root only while it is read, and returns
 * them with the template list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Point.BLL;
using Point.DataContext;
using Point.IDAL;
using Point.Model;
using Point.MVC6.Variable;
using Rotativa.AspNetCore;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.DependencyInjection.Extensions;
using X.PagedList;

namespace Point.MVC6.Controllers
{
    public class KakaoController : Controller
    {
        /// <summary>
        /// Set by the constructor; the upload action takes its own injected environment instead of
        /// reading this field.
        /// </summary>
        [Obsolete]
        public readonly IHostingEnvironment _hostingEnvironment;

        /// <summary>
        /// Static, so all controller instances share one copy, and each constructor call rewrites
        /// every one of them. _LocalKakaoKey signs the template, send and cancel requests and the
        /// non-"A" history queries; _GKakaoKey signs only the "A" history query.
        /// </summary>
        private static string
            _LocalKakaoKey,
            _GKakaoKey,
            _GConrName,
            _GPhone1, //통신사 전화번호1
            _GPhone2, //통신사 전화번호2
            _GPhone3, //통신사 전화번호3
            _GPhone4, //통신사 전화번호4
            _GPhone5, //통신사 전화번호5
            _GPhone6, //통신사 전화번호6
            _GPhone7, //통신사 전화번호7
            _GPhone8, //통신사 전화번호8
            _GPhone9, //통신사 전화번호9
            _GPhone10, //통신사 전화번호10
            _KakaoApi; //비즈메시지 API 주소


        /// <summary>
        /// ASP.NET Core builds a controller for each request, so these static copies are refreshed
        /// on every request rather than set once.
        /// </summary>
        [Obsolete]
        public KakaoController(VarString opt, IHostingEnvironment hostingEnvironment)
        {
            //초기변수 설정
            _LocalKakaoKey = opt.LocalKakaoKey;
            _GKakaoKey = opt.GKakaoKey;
            _GConrName = opt.GConrName;
            _GPhone1 = opt.GPhone1;
            _GPhone2 = opt.GPhone2;
            _GPhone3 = opt.GPhone3;
            _GPhone4 = opt.GPhone4;
            _GPhone5 = opt.GPhone5;
            _GPhone6 = opt.GPhone6;
            _GPhone7 = opt.GPhone7;
            _GPhone8 = opt.GPhone8;
            _GPhone9 = opt.GPhone9;
            _GPhone10 = opt.GPhone10;
            _KakaoApi = opt.KakaoApi;


            this._hostingEnvironment = hostingEnvironment;
        }


        /// <summary>
        /// Shows the message history for a date range. With no model the bare page is returned
        /// unless gubun is "1". Then the range goes to the history endpoint and each returned row
        /// becomes a TempModel. SGubun picks both the key that signs the request and the reserve
        /// filter that is sent.
        /// </summary>
        [HttpGet]
        public IActionResult Index(string gubun, string StDate, string FiDate, int SPage,
            int sCount,
            string SGubun)
        {
            // GetInt32 yields null when the key was never stored, which sends anonymous users to
            // the login page before any API call.
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null) return RedirectToAction("Login", "Account");

            ViewData["ConrName"] = " - " + _GConrName;

            // Runs before the gubun test, so it also guards the plain page load.
            // Convert.ToDateTime turns null into DateTime.MinValue, so missing dates pass. FiDate
            // exactly 30 days after StDate passes; 31 days fails. An unparseable date throws here,
            // outside the try below.
            if (Convert.ToDateTime(FiDate) > Convert.ToDateTime(StDate).AddDays(30))
            {
                ViewBag.e = "조회기간은 30일을 넘을 수 없습니다.";
                return View();
            }

            ViewBag.StDate = StDate;
            ViewBag.FiDate = FiDate;
            ViewBag.SPage = SPage;
            ViewBag.gubun = gubun;
            ViewBag.sCount = sCount;
            ViewBag.SGubun = SGubun;


            //발신번호별 분류 A:관리자, Y or N:회원
            if (gubun != "1")
            {
                return View();
            }

            // Maps SGubun to the reserve code: "2" gives "A", "0" gives "N", and any other value,
            // null included, gives "Y".
            string tmpgubun = "";

            if (SGubun == "2")
            {
                tmpgubun = "A";
            }
            else
            {
                tmpgubun = SGubun == "0" ? "N" : "Y";
            }


            // History queries use the "history/" path under the base address; the other calls use
            // "template/", "send/" and "cancel/".
            string url = _KakaoApi + "history/";


            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";


            // GetRequestStream runs before the try, so connection errors raised while writing the
            // body leave the action as exceptions.
            StreamWriter osw = new StreamWriter(request.GetRequestStream());


            // The "A" case signs with _GKakaoKey and sends only the range; the other cases sign
            // with _LocalKakaoKey and add the reserve code as a filter.
            if (tmpgubun == "A")
            {
                //본사계정

                request.Headers.Add("AUTH", Base64Encode(_GKakaoKey));

                JObject json = new JObject();
                json.Add("startDate", StDate);
                json.Add("endDate", FiDate);

                // Writing the JObject serializes it through its ToString. Close ends the request
                // body, which must happen before GetResponse.
                osw.Write(json);
                osw.Close();
            }
            else
            {
                //가맹점계정
                request.Headers.Add("AUTH", Base64Encode(_LocalKakaoKey));


                JObject json = new JObject();
                json.Add("startDate", StDate);
                json.Add("endDate", FiDate);
                json.Add("reserve", tmpgubun);


                osw.Write(json);
                osw.Close();
            }

            try
            {
                HttpWebResponse response = (HttpWebResponse) request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string responseText = sr.ReadToEnd();
                sr.Close();

                // The string cast reads a numeric or a string code of 200 as "200". Any other code
                // returns the page with no model and no error text.
                JObject jo = JObject.Parse(responseText);
                string msg = (string) jo["code"];
                JToken items = jo["list"];

                if (msg != "200")
                {
                    return View();
                }


                List<TempModel> messages = new List<TempModel>();
                string templateName = "";
                // If "list" is missing, items is null and the foreach throws, which the catch
                // below reports as an error message.
                foreach (var item in items)
                {
                    // TemplateName makes its own blocking POST for each row, so n rows cost n+1
                    // requests. A failed lookup gives an empty name. Errors raised while writing
                    // its body reach this method's catch.
                    templateName = TemplateName((string) item["templateCode"]);


                    //1:번호,2:수신번호,3:회신번호,4:템플릿네임,5:문자내용 6:전송옵션,7:요청일,8:전송일,9:수신일
                    TempModel temp = new TempModel
                    {
                        Int1 = Convert.ToDouble(item["seqNo"]),
                        Str1 = (string) item["phone"],
                        Str2 = (string) item["callback"],
                        Str3 = templateName,
                        Str4 = (string) item["sendMessage"],
                        Str5 = (string) item["reserve"],
                        Str6 = (string) item["requestDate"],
                        Str7 = (string) item["sendDate"],
                        Str8 = (string) item["receiveDate"],
                        Str9 = (string) item["statusCode"],
                        Str10 = (string) item["statusCodeName"],
                        Str11 = (string) item["reserveStatus"],
                        Str12 = (string) item["resendStatusName"],
                        Str13 = (string) item["seqNo"]
                    };
                    messages.Add(temp);
                }

                // Only the "N" case is paged with the caller's SPage and sCount. ToPagedList
                // throws for a page number or size below 1, and the catch shows that as an error.
                if (tmpgubun == "N")
                {
                    var pagedList = messages.ToPagedList(SPage, sCount);
                    return View(pagedList);
                }

                // The other cases show every row on one page. ToPagedList rejects a page size of
                // 0, so an empty result uses size 10. Example: 25 rows give one page of 25; 0 rows
                // give an empty page.
                if (messages.Count == 0)
                {
                    var pagedList = messages.ToPagedList(1, 10);
                    return View(pagedList);
                }
                else
                {
                    var pagedList = messages.ToPagedList(1, messages.Count);
                    return View(pagedList);
                }
            }
            catch (Exception e)
            {
                // Any failure after the body is sent, from the network call to JSON parsing, ends
                // here with its message shown and no model.
                ViewBag.e = e.Message;
                return View();
            }
        }


        /// <summary>
        /// POSTs the code to "template/" with the local key and returns templateName from the first
        /// "list" item. It returns "" when the list is empty or anything inside the try fails.
        /// Unlike Templates, it does not check the reply code.
        /// </summary>
        public string TemplateName(string TCode)
        {
            string url = _KakaoApi + "template/";
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";

            string templateName = "";


            request.Headers.Add("AUTH", Base64Encode(_LocalKakaoKey));

            JObject json = new JObject();
            json.Add("templateCode", TCode);


            StreamWriter osw = new StreamWriter(request.GetRequestStream());
            osw.Write(json);
            osw.Close();

            try
            {
                HttpWebResponse response = (HttpWebResponse) request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string responseText = sr.ReadToEnd();
                sr.Close();

                JObject jo = JObject.Parse(responseText);
                JToken items = jo["list"];

                // The loop stops after the first item; any later items are ignored.
                foreach (var item in items)
                {
                    templateName = (string) item["templateName"];
                    break;
                }

                return templateName;
            }
            catch (Exception e)
            {
                return "";
            }
        }


        /// <summary>
        /// POSTs an empty JSON object to "template/" and maps each item to the name in Str1, the
        /// content in Str2 and the code in Str3. It returns null on a non-"200" code or any error
        /// inside the try, so the Send views may get a null template list.
        /// </summary>
        private List<TempModel> Templates()
        {
            string url = _KakaoApi + "template/";
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";



            request.Headers.Add("AUTH", Base64Encode(_LocalKakaoKey));

            JObject json = new JObject();


            StreamWriter osw = new StreamWriter(request.GetRequestStream());
            osw.Write(json);
            osw.Close();

            try
            {
                HttpWebResponse response = (HttpWebResponse) request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string responseText = sr.ReadToEnd();
                sr.Close();

                var templates = new List<TempModel>();

                JObject jo = JObject.Parse(responseText);
                string msg = (string) jo["code"];
                JToken items = jo["list"];

                // Checked after "list" is read, so a non-200 reply returns null even when a list
                // is present.
                if (msg != "200")
                {
                    return null;
                }

                foreach (var item in items)
                {
                    TempModel temp = new TempModel
                    {
                        Str1 = (string) item["templateName"],
                        Str2 = (string) item["templateContent"],
                        Str3 = (string) item["templateCode"]
                    };


                    templates.Add(temp);
                }


                return templates.ToList();
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// Builds the send form: the ten sender numbers and an empty template code go through
        /// ViewBag, and the model has the template list but no uploaded rows.
        /// </summary>
        [HttpGet]
        public IActionResult Send()
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null) return RedirectToAction("Login", "Account");

            ViewData["ConrName"] = " - " + _GConrName;

            ViewBag.GPhone1 = _GPhone1;
            ViewBag.GPhone2 = _GPhone2;
            ViewBag.GPhone3 = _GPhone3;
            ViewBag.GPhone4 = _GPhone4;
            ViewBag.GPhone5 = _GPhone5;
            ViewBag.GPhone6 = _GPhone6;
            ViewBag.GPhone7 = _GPhone7;
            ViewBag.GPhone8 = _GPhone8;
            ViewBag.GPhone9 = _GPhone9;
            ViewBag.GPhone10 = _GPhone10;

            ViewBag.TempCode = "";


            ViewKakao view = new ViewKakao
            {
                TempModel = Templates(),
                Temp_Customer = null,
                TempXls = null
            };
            return View(view);
        }

        /// <summary>
        /// Saves the uploaded file under the web root and reads the first worksheet from row 2. The
        /// file is deleted on both the success path and the error path. Rows whose first column
        /// does not reduce to 10 or 11 characters are skipped; each other row keeps up to fifteen
        /// more cells. tempCode is echoed back so the form keeps the chosen template.
        /// </summary>
        [HttpPost]
        [Obsolete]
        public IActionResult Send(IFormFile file, int xCols, string tempCode,
            [FromServices] IHostingEnvironment hostingEnvironment)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null) return RedirectToAction("Login", "Account");

            //화면 변수
            ViewData["ConrName"] = " - " + _GConrName;

            ViewBag.GPhone1 = _GPhone1;
            ViewBag.GPhone2 = _GPhone2;
            ViewBag.GPhone3 = _GPhone3;
            ViewBag.GPhone4 = _GPhone4;
            ViewBag.GPhone5 = _GPhone5;
            ViewBag.GPhone6 = _GPhone6;
            ViewBag.GPhone7 = _GPhone7;
            ViewBag.GPhone8 = _GPhone8;
            ViewBag.GPhone9 = _GPhone9;
            ViewBag.GPhone10 = _GPhone10;
            ViewBag.TempCode = tempCode;


            // The login id prefixes the saved name, so different users uploading the same name get
            // different paths. A repeat upload by the same user overwrites the earlier file,
            // because File.Create truncates it.
            string userId = HttpContext.Session.GetString("USE_LOGIN_ID");


            // Both slash kinds become backslashes and only the last segment is kept, so a client
            // name like C:\docs\list.xlsx becomes list.xlsx.
            string uploadName = Path.GetFileName(file.FileName.Replace('/', '\\').Split('\\').Last());

            string
                serverPath = hostingEnvironment.WebRootPath + "\\files\\" + userId + "_" + uploadName;


            // The using block closes the stream before ExcelPackage opens the same path below.
            using (var stream = System.IO.File.Create(serverPath))
            {
                file.CopyTo(stream);
                stream.Flush();
            }

            List<TempXls> TempList = new List<TempXls>();

            var fileInfo = new FileInfo(serverPath);


            try
            {
                using (ExcelPackage excelPackage = new ExcelPackage(fileInfo))
                {
                    // Dimension is null on an empty sheet, so reading Rows throws and the catch
                    // shows the error.
                    ExcelWorksheet worksheet = excelPackage.Workbook.Worksheets[0];
                    int nRow = 0, nCol = 0;

                    nRow = worksheet.Dimension.Rows;
                    nCol = worksheet.Dimension.Columns;


                    using (MainDbContext context = new MainDbContext())
                    {
                        //전화번호 양식 체크
                        for (int i = 2; i <= nRow; i++)
                        {
                            // Dashes, spaces and dots are stripped before the length check.
                            // Example: 123-4567-8901 becomes 12345678901, 11 characters, and is
                            // kept; an empty cell gives "" and the row is dropped.
                            string tphone =
                                worksheet.Cells[i, 1].Value == null ? "" : worksheet.Cells[i, 1].Value.ToString();
                            if (tphone.Contains("-")) tphone = tphone.Replace("-", "");
                            if (tphone.Contains(" ")) tphone = tphone.Replace(" ", "");
                            if (tphone.Contains(".")) tphone = tphone.Replace(".", "");

                            if (tphone.Length == 10 || tphone.Length == 11)
                            {
                                TempXls tempXls = new TempXls();
                                tempXls.Phone = tphone;


                                // j runs from 2 up to the larger of xCols and nCol, but only
                                // columns 2 to 16 are stored, in Str1 to Str15. Example: xCols 5
                                // on a 20-column sheet still copies columns 2 to 16. xCols 5 on a
                                // 3-column sheet reads columns 4 and 5 as empty cells, giving "".
                                for (int j = 2; j <= xCols || j <= nCol; j++)
                                {
                                    if (j == 2)
                                    {
                                        tempXls.Str1 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 3)
                                    {
                                        tempXls.Str2 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 4)
                                    {
                                        tempXls.Str3 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 5)
                                    {
                                        tempXls.Str4 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 6)
                                    {
                                        tempXls.Str5 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 7)
                                    {
                                        tempXls.Str6 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 8)
                                    {
                                        tempXls.Str7 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 9)
                                    {
                                        tempXls.Str8 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 10)
                                    {
                                        tempXls.Str9 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 11)
                                    {
                                        tempXls.Str10 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 12)
                                    {
                                        tempXls.Str11 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 13)
                                    {
                                        tempXls.Str12 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 14)
                                    {
                                        tempXls.Str13 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 15)
                                    {
                                        tempXls.Str14 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                    else if (j == 16)
                                    {
                                        tempXls.Str15 = worksheet.Cells[i, j].Value == null
                                            ? ""
                                            : worksheet.Cells[i, j].Value.ToString();
                                    }
                                }


                                TempList.Add(tempXls);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On any read error the saved file is removed, and the form is shown again with
                // the message and no rows.
                ViewBag.ErrMsg = e.Message;

                if (System.IO.File.Exists(serverPath))
                {
                    System.IO.File.Delete(serverPath);
                }

                Point.Model.ViewKakao view2 = new ViewKakao
                {
                    TempModel = Templates(),
                    Temp_Customer = null,
                    TempXls = null
                };
                return View(view2);
            }


            // The saved copy is only needed while reading, so it is deleted before the view is
            // built.
            if (System.IO.File.Exists(serverPath))
            {
                System.IO.File.Delete(serverPath);
            }

            Point.Model.ViewKakao view = new ViewKakao
            {
                TempModel = Templates(),
                Temp_Customer = null,
                TempXls = TempList.ToList()
            };
            return View(view);
        }


        // 비즈메시지 발송
        [HttpPost]
        public JsonResult Send_Kakao(
            string templateCode,
            string reserve, string sendDate,
            string resendCallback, string slist
        )
        {
            // A missing login returns zero counts and a logout message rather than a redirect,
            // because the action returns JSON.
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null) return Json(new { success = 0, fail = 0, msg = "로그아웃" });
            string url = _KakaoApi + "send/";

            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);

            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";



            request.Headers.Add("AUTH", Base64Encode(_LocalKakaoKey));


            // Every double quote in slist is dropped, then each ZPOI1 becomes a double quote, and
            // the result is parsed as JSON before the try. Example: [{ZPOI1aZPOI1:ZPOI1bZPOI1}]
            // becomes [{"a":"b"}].
            string tStr = slist.Replace("\"", "");
            tStr = tStr.Replace("ZPOI1", "\"");
            object s = JsonConvert.DeserializeObject(tStr);


            JObject json = new JObject();
            json.Add("templateCode", templateCode);
            json.Add("reserve", reserve); // 예약 1 이면
            json.Add("sendDate", sendDate); //20200509171400
            json.Add("resendCallback", resendCallback);


            // DeserializeObject without a type yields a JToken, and the dynamic cast lets the
            // parsed array or object be added under "list" as it is.
            json.Add("list", (dynamic) s);


            StreamWriter osw = new StreamWriter(request.GetRequestStream());
            osw.Write(json);
            osw.Close();


            try
            {
                HttpWebResponse response = (HttpWebResponse) request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string responseText = sr.ReadToEnd();
                sr.Close();

                JObject jo = JObject.Parse(responseText);
                JToken msg = jo["message"];
                JToken fail = jo["fail"];
                JToken success = jo["success"];


                // Each value defaults to "" when the reply lacks it; present values are returned
                // as their JSON text, so success and fail reach the client as strings.
                string smsg = "";
                string sSuccess = "";
                string sfail = "";
                if (msg != null)
                {
                    smsg = msg.ToString();
                }

                if (fail != null)
                {
                    sfail = fail.ToString();
                }

                if (success != null)
                {
                    sSuccess = success.ToString();
                }


                var ti = new { success = sSuccess, fail = sfail, msg = smsg };

                return Json(ti);
            }
            catch
            {
                // Here the counts are the number 0, not strings as on success.
                var ti = new { success = 0, fail = 0, msg = "전송에 실패 하였습니다." };

                return Json(ti);
            }
        }

        /// <summary>
        /// POSTs seqNo to "cancel/" with the local key and returns the reply's "code" as msg. Any
        /// parsed reply gives success 1 and fail 1 whatever its code, so callers must read msg. An
        /// error inside the try gives 0, 0 and a failure message.
        /// </summary>
        [HttpPost]
        public JsonResult Del_Send(string seqNo)
        {
            if (HttpContext.Session.GetInt32("USE_LOGIN_KEY") == null) return Json(new { success = 0, fail = 0, msg = "로그아웃" });
            string url = _KakaoApi + "cancel/";

            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);

            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";


            request.Headers.Add("AUTH", Base64Encode(_LocalKakaoKey));


            JObject json = new JObject();
            json.Add("seqNo", seqNo);

            StreamWriter osw = new StreamWriter(request.GetRequestStream());
            osw.Write(json);
            osw.Close();


            try
            {
                HttpWebResponse response = (HttpWebResponse) request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string responseText = sr.ReadToEnd();
                sr.Close();

                JObject jo = JObject.Parse(responseText);
                JToken msg = jo["code"];

                string smsg = "";
                if (msg != null)
                {
                    smsg = msg.ToString();
                }


                var ti = new { success = 1, fail = 1, msg = smsg };

                return Json(ti);
            }
            catch
            {
                var ti = new { success = 0, fail = 0, msg = "전송에 실패 하였습니다." };

                return Json(ti);
            }
        }


        /// <summary>
        /// Takes the UTF-8 bytes of plainText and encodes them as Base64 for the AUTH header; for
        /// example, "ab" gives "YWI=". A null key throws ArgumentNullException from GetBytes.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Reverses Base64Encode; input that is not valid Base64 throws FormatException.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
