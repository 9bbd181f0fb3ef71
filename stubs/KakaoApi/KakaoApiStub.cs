// Stand-in for the Kakao business-message HTTP API, which cannot be reached from here. It takes
// the POSTs that KakaoController and HomeController.Send_Kakao make to send/, history/,
// template/ and cancel/, each with an AUTH header (the account key in Base64); an empty or
// missing key is refused. Messages are kept in memory per key; the templates come from
// templates.json beside this program, and a message's text is its template's content with the
// #{...} parameters filled in order. Run: dotnet KakaoApi.dll --urls http://127.0.0.1:5100
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace KakaoApi
{
    public static class KakaoApiStub
    {
        private class Message
        {
            public int SeqNo;
            public string Phone, Callback, TemplateCode, Text, Reserve, RequestDate;
            public DateTime SendAt;
        }

        private const string Stamp = "yyyy-MM-dd HH:mm:ss";

        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var templates = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "templates.json"))).AsArray();
            var accounts = new Dictionary<string, List<Message>>();
            int lastSeq = 0;

            app.MapPost("/api/{call}/", async (string call, HttpRequest request) =>
            {
                string key;
                try { key = Encoding.UTF8.GetString(Convert.FromBase64String(request.Headers["AUTH"].ToString())); }
                catch (FormatException) { key = ""; }
                if (key == "")
                    return Results.Json(new { code = 401, message = "인증 키가 없습니다." }, statusCode: 401);
                var body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject();
                lock (accounts)
                {
                    if (!accounts.TryGetValue(key, out var messages))
                        accounts[key] = messages = new List<Message>();
                    var now = DateTime.Now;
                    switch (call)
                    {
                        case "template":
                            var code = (string)body["templateCode"];
                            return Results.Json(new { code = 200, list = templates.Where(t => code == null || (string)t["templateCode"] == code) });
                        case "send":
                            var template = templates.FirstOrDefault(t => (string)t["templateCode"] == (string)body["templateCode"]);
                            if (template == null)
                                return Results.Json(new { code = 404, message = "템플릿이 없습니다." });
                            bool reserve = (string)body["reserve"] == "Y";
                            int success = 0, fail = 0;
                            foreach (var item in body["list"]?.AsArray() ?? new JsonArray())
                            {
                                var phone = Regex.Replace((string)item["phone"] ?? "", "[^0-9]", "");
                                if (!Regex.IsMatch(phone, "^01[016789][0-9]{7,8}$")) { fail++; continue; }
                                var values = item["templateParam"]?.AsArray().Select(v => (string)v).ToList() ?? new List<string>();
                                int i = 0;
                                messages.Add(new Message
                                {
                                    SeqNo = ++lastSeq,
                                    Phone = phone,
                                    Callback = (string)body["resendCallback"],
                                    TemplateCode = (string)template["templateCode"],
                                    Text = Regex.Replace((string)template["templateContent"], @"#\{[^}]*\}", m => i < values.Count ? values[i++] : m.Value),
                                    Reserve = reserve ? "Y" : "N",
                                    RequestDate = now.ToString(Stamp),
                                    SendAt = reserve && DateTime.TryParseExact(Regex.Replace((string)body["sendDate"] ?? "", "[^0-9]", "").PadRight(14, '0'),
                                        "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var at) ? at : now
                                });
                                success++;
                            }
                            return Results.Json(new { code = 200, message = "요청되었습니다.", success, fail });
                        case "history":
                            string from = Day((string)body["startDate"]), to = Day((string)body["endDate"]), only = (string)body["reserve"];
                            var list = messages
                                .Where(m => string.CompareOrdinal(Day(m.RequestDate), from) >= 0 && string.CompareOrdinal(Day(m.RequestDate), to) <= 0)
                                .Where(m => only == null || m.Reserve == only)
                                .Select(m =>
                                {
                                    bool sent = m.SendAt <= now;
                                    return new
                                    {
                                        seqNo = m.SeqNo, phone = m.Phone, callback = m.Callback, templateCode = m.TemplateCode,
                                        sendMessage = m.Text, reserve = m.Reserve, requestDate = m.RequestDate,
                                        sendDate = m.SendAt.ToString(Stamp), receiveDate = sent ? m.SendAt.ToString(Stamp) : "",
                                        statusCode = sent ? "OK" : "WAIT", statusCodeName = sent ? "성공" : "대기",
                                        reserveStatus = m.Reserve == "Y" ? (sent ? "발송" : "예약") : "", resendStatusName = ""
                                    };
                                }).ToList();
                            return Results.Json(new { code = 200, message = "조회되었습니다.", list });
                        case "cancel":
                            var seqNo = (string)body["seqNo"];
                            var found = messages.FirstOrDefault(m => m.SeqNo.ToString() == seqNo && m.Reserve == "Y" && m.SendAt > now);
                            if (found == null)
                                return Results.Json(new { code = 404, message = "취소할 수 없는 메시지입니다." });
                            messages.Remove(found);
                            return Results.Json(new { code = 200, message = "취소되었습니다." });
                        default:
                            return Results.NotFound();
                    }
                }
            });
            return app;
        }

        // The date's digits alone, yyyyMMdd, so that "2026-12-13" and "20261213" compare alike.
        private static string Day(string date) => Regex.Replace(date ?? "", "[^0-9]", "").PadRight(8, '0').Substring(0, 8);
    }
}
