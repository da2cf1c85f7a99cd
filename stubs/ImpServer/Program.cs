// Stand-in for the IMP server: the .aspx pages the IMP client calls (PROTOCOL.md), answered from data.json kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ImpServer
{
    public static class Program
    {
        public static ImpData Data { get; private set; }
        public static string FilesDir => Environment.GetEnvironmentVariable("IMP_SERVER_DIR") is string d && d != "" ? d : Path.Combine(Path.GetTempPath(), "ImpServer");
        static string L = "1";
        static HashSet<string> Images;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/x8AAwMCAO+ip1sAAAAASUVORK5CYII=";

        public static void Main(string[] args)
        {
            var app = Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080", args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json"));
            Console.WriteLine("IMP server listening on " + string.Join(" ", app.Urls) + ", files in " + FilesDir);
            app.WaitForShutdown();
        }

        public static WebApplication Start(string url, string dataFile)
        {
            string json = File.ReadAllText(dataFile);
            Data = JsonSerializer.Deserialize<ImpData>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            Images = Regex.Matches(json, "Images/[^\"#;]+?\\.png").Select(m => m.Value.ToLowerInvariant()).ToHashSet();
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            app.Run(Handle);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static async Task Handle(HttpContext ctx)
        {
            string path = WebUtility.UrlDecode(ctx.Request.Path.Value ?? "").Trim().Trim('/').Trim().ToLowerInvariant();
            var q = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kv in ctx.Request.Query) q[kv.Key.Trim()] = kv.Value.ToString().Trim();
            string body = HttpMethods.IsPost(ctx.Request.Method) ? await new StreamReader(ctx.Request.Body).ReadToEndAsync() : "";
            string text, type = "text/plain; charset=utf-8";
            byte[] bytes = null;
            lock (Data)
            {
                L = Get(q, "LangID") == "2" ? "2" : "1";
                switch (path)
                {
                    case "connectsp.aspx": text = Connect(q); break;
                    case "gethomeservices.aspx": text = Home(ctx); break;
                    case "getadditionaldata.aspx": text = Additional(q); break;
                    case "login.aspx": text = Login(q); break;
                    case "getmenudata.aspx": text = MenuData(q); break;
                    case "getservicedatacached.aspx": text = ServiceData(q); break;
                    case "getserviceinputparameters.aspx": text = Params(q); break;
                    case "impgetaccounts.aspx": text = Accounts(q); break;
                    case "getserviceaccounts.aspx": text = Meters(q); break;
                    case "changesystemlang.aspx": text = ChangeLang(q); break;
                    case "setcustomerlocation.aspx": text = SetLocation(q); break;
                    case "pdf/pdf_003.aspx": text = PdfPage(q); break;
                    case "inquiry.aspx/inquiry": text = "{\"d\":\"" + Post(body, true) + "\"}"; type = "application/json; charset=utf-8"; break;
                    case "payment.aspx/payment": text = "{\"d\":\"" + Post(body, false) + "\"}"; type = "application/json; charset=utf-8"; break;
                    default:
                        text = null;
                        if (Images.Contains(path)) { bytes = Convert.FromBase64String(Png); type = "image/png"; }
                        else if (path.StartsWith("pdf/files/") && File.Exists(Path.Combine(FilesDir, "PDF", Path.GetFileName(path)))) { bytes = File.ReadAllBytes(Path.Combine(FilesDir, "PDF", Path.GetFileName(path))); type = "application/pdf"; }
                        else if (Regex.IsMatch(path, "^qr/qr_\\w+\\.aspx$")) { text = QrPage(q, path.Substring(6, path.Length - 11)); type = "text/html; charset=utf-8"; }
                        else if (Data.Pages.TryGetValue(path, out var page)) { text = Html(page.Split('|')[0], page.Substring(page.IndexOf('|') + 1)); type = "text/html; charset=utf-8"; }
                        break;
                }
            }
            if (text == null && bytes == null) { ctx.Response.StatusCode = 404; return; }
            ctx.Response.ContentType = type;
            await ctx.Response.Body.WriteAsync(bytes ?? Encoding.UTF8.GetBytes(text));
        }

        // ---- helpers ----
        static string Get(Dictionary<string, string> d, string k) => d.TryGetValue(k, out var v) ? v : null;
        static string T(string en, string ar) => L == "2" ? ar : en;
        static string Ok(string payload) => "00," + payload;
        static string Err(string en, string ar) => "-1," + T(en, ar);
        static string Clean(string s) => Regex.Replace(s ?? "", "[,\"\\\\$;#|*\\r\\n]", " ").Trim();
        static string B64(string s) => Regex.Replace(s ?? "", "[^A-Za-z0-9+/=]", "");
        static string Money(decimal m) => m.ToString("0.000", Inv) + " JOD";
        static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm", Inv);
        static Service Svc(string key) => Data.Services.Find(s => s.Key == key);
        static IEnumerable<Account> AccountsOf(User u) => Data.Accounts.Where(a => a.Customer == u.CustomerID);
        static string Html(string title, string body) => "<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title></head><body>" + body + "</body></html>";

        public static string Encrypt(string text, string key)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(key)).Take(16).ToArray();
            return Convert.ToHexString(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV, PaddingMode.PKCS7)).ToLowerInvariant();
        }

        static bool PassOk(User u, string name, string pass) =>
            pass == u.Password || string.Equals(pass, Encrypt(u.Password, Data.EncryptKey.Replace("#", name)), StringComparison.OrdinalIgnoreCase);

        // The user a call speaks for: Username (+ Password when the client sends one), CustomerID when given must match.
        static User Auth(Dictionary<string, string> q, bool needPass)
        {
            string name = Get(q, "Username"), pass = Get(q, "Password"), cust = Get(q, "CustomerID");
            var u = !string.IsNullOrEmpty(name) ? Data.Users.Find(x => x.Username.Equals(name, StringComparison.OrdinalIgnoreCase))
                : !string.IsNullOrEmpty(cust) ? Data.Users.Find(x => x.CustomerID == cust) : null;
            if (u == null || (needPass || pass != null) && (pass == null || !PassOk(u, name ?? u.Username, pass))) return null;
            if (!string.IsNullOrEmpty(cust) && cust != u.CustomerID) return null;
            if (Get(q, "LangID") == null) L = u.LangID;
            return u;
        }
        static string Denied() => Err("Wrong user name or password", "اسم المستخدم أو كلمة المرور غير صحيحة");

        // ---- before login ----
        static string Connect(Dictionary<string, string> q)
        {
            var u = Data.Users.Find(x => x.Username.Equals(Get(q, "username") ?? "", StringComparison.OrdinalIgnoreCase));
            if (u == null) return Err("Unknown user", "مستخدم غير معروف");
            if (u.ServerKey == "0" && u.LocAtLogin == "0" && u.LocAtTransaction == "0" && u.LocTimer == "0") return Ok("0");
            return Ok(string.Join("#", u.ServerKey, u.LocAtLogin, u.LocAtTransaction, u.LocTimer, u.Minutes));
        }

        static string Home(HttpContext ctx)
        {
            string bas = ctx.Request.Scheme + "://" + ctx.Request.Host + "/";
            return Ok(string.Join(";", Data.Home.Select(h => string.Join("#", h.ID, h.AR, h.EN, h.Icon, h.IconUrl, h.Key, h.Key1, h.Key2, h.Url.Replace("{base}", bas)))));
        }

        static string Additional(Dictionary<string, string> q)
        {
            if (Get(q, "Username") == null)
            {
                string n = Data.NotificationService ?? "-1";
                return Ok(Data.HeaderIcon + "#" + Data.LoginBackground + "$ForgatePassword#" + Data.ForgatePassword + "#-;SaveUserName#" + Data.SaveUserName
                    + "#-;RegisterNewUser#" + Data.RegisterNewUser + "#-;Notification#" + (n == "-1" ? "0" : "1") + "#" + n);
            }
            var u = Auth(q, true);
            if (u == null) return Denied();
            var mains = Data.Menus.Where(m => m.Parent == "").Select(m => m.Key).ToList();
            var side = Data.Services.Where(s => mains.Contains(s.Parent)).Select(s => string.Join("#", s.Parent, s.Key, s.IconUrl == "-1" ? s.Icon : "-1", s.IconUrl == "-1" ? "-" : s.IconUrl));
            return Ok(string.Join(";", side) + "$" + u.DefaultService + "%" + u.DefaultUrl + "#" + u.UserImage);
        }

        static string Login(Dictionary<string, string> q)
        {
            string name = Get(q, "username") ?? "";
            var u = Data.Users.Find(x => x.Username.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (u == null || !PassOk(u, name, Get(q, "password") ?? "")) return Denied();
            var f = Enumerable.Repeat("0", 41).ToArray();
            f[1] = T("Welcome", "أهلا وسهلا"); f[2] = Clean(u.FullName); f[3] = u.Mobile; f[4] = u.LastVisit; f[5] = Data.Version;
            f[36] = u.CustomerID; f[38] = u.Expired ? "-1" : "0"; f[40] = u.LangID;
            u.LastVisit = Now();
            return string.Join(",", f);
        }

        // ---- menus, parameters, accounts ----
        static string MenuData(Dictionary<string, string> q)
        {
            if (Auth(q, true) == null) return Denied();
            string parent = Get(q, "MenuTypeID") == "13" ? Get(q, "MenuID") ?? "" : "";
            return Ok(string.Join(";", Data.Menus.Where(m => m.Parent == parent).Select(m => string.Join("#", m.Key, m.Key2, m.AR, m.EN, m.Icon, m.IconUrl))));
        }

        static string ServiceData(Dictionary<string, string> q)
        {
            if (Auth(q, true) == null) return Denied();
            return Ok(string.Join(";", Data.Services.Select(s => string.Join("#", s.Key, s.Key2, s.Screen, s.Parent, s.AR, s.EN, s.Icon, s.IconUrl))));
        }

        static string Params(Dictionary<string, string> q)
        {
            if (Auth(q, true) == null) return Denied();
            var s = Svc(Get(q, "ServiceID"));
            if (s == null) return Err("Unknown service", "خدمة غير معروفة");
            string g = Get(q, "ParamaterGroupID") == "1" ? "1" : "2";
            var ps = g == "1" ? s.P1 : s.P2;
            string text = string.Join(";", ps.Select((p, i) => string.Join("#", g, (i + 1).ToString(), p.Type, p.AR, p.EN, p.Name, p.HAR, p.HEN, p.Values)));
            string flagGroup = s.Screen[1] == '1' ? "1" : "2";
            if (g == flagGroup && s.QR + s.FP + s.Photo > 0) text += "$" + s.QR + "$" + s.FP + "$" + s.Photo;
            return Ok(text);
        }

        static string Accounts(Dictionary<string, string> q)
        {
            var u = Auth(q, true);
            if (u == null) return Denied();
            return Ok(string.Join(";", AccountsOf(u).Select(a => string.Join("#", a.Id, a.EN + " " + a.Id + " (" + Money(a.Balance) + ")", a.AR + " " + a.Id + " (" + Money(a.Balance) + ")", a.Icon))));
        }

        static string Meters(Dictionary<string, string> q)
        {
            var u = Auth(q, true);
            if (u == null) return Denied();
            string sid = Get(q, "ServiceID");
            return Ok(string.Join(";", Data.Meters.Where(m => m.Service == sid && m.Customer == u.CustomerID).Select(m => string.Join("#", m.No, m.EN, m.AR, m.Icon))));
        }

        static string ChangeLang(Dictionary<string, string> q)
        {
            var u = Auth(q, false);
            if (u == null) return Denied();
            string lang = Get(q, "LanguageID");
            if (lang != "1" && lang != "2") return Err("Choose a language", "اختر اللغة");
            u.LangID = L = lang;
            return Ok(T("Language changed", "تم تغيير اللغة") + "##" + T("Your system language is now English", "لغة النظام الآن العربية"));
        }

        static string SetLocation(Dictionary<string, string> q)
        {
            var u = Data.Users.Find(x => x.Username.Equals(Get(q, "UserName") ?? "", StringComparison.OrdinalIgnoreCase));
            if (u == null) return Denied();
            var l = new Location { UserName = u.Username, FullName = Get(q, "FullName"), Longitude = Get(q, "longitude"), Latitude = Get(q, "latitude"), Time = Get(q, "Time"), Tel = Get(q, "Tel"), LocationFrom = Get(q, "LocationFrom"), TransactionID = Get(q, "transactionID") };
            Data.Locations.Add(l);
            Directory.CreateDirectory(FilesDir);
            File.AppendAllText(Path.Combine(FilesDir, "locations.log"), string.Join("\t", Now(), l.UserName, l.FullName, l.Longitude, l.Latitude, l.Time, l.Tel, l.LocationFrom, l.TransactionID) + "\n");
            return Ok("ok");
        }

        // ---- receipts, PDF, e-mail, QR page ----
        static string PdfPage(Dictionary<string, string> q)
        {
            var u = Auth(q, false);
            if (u == null) return Denied();
            if (u.LastReceipt == null) return Err("No receipt yet", "لا يوجد إيصال");
            string dir = Path.Combine(FilesDir, "PDF"), name = u.Username + "_" + u.LastTxn + ".pdf";
            Directory.CreateDirectory(dir);
            var pdf = Pdf(u.LastReceipt);
            File.WriteAllBytes(Path.Combine(dir, name), pdf);
            if (Get(q, "downloadorsend") != "2") return Ok("PDF/Files/" + name);
            string outbox = Path.Combine(FilesDir, "outbox");
            Directory.CreateDirectory(outbox);
            File.WriteAllText(Path.Combine(outbox, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + u.Username + ".eml"),
                "To: " + u.Email + "\r\nFrom: imp@citybank.local\r\nSubject: Receipt " + u.LastTxn + "\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"imp\"\r\n\r\n--imp\r\n"
                + "Content-Type: text/plain; charset=utf-8\r\n\r\n" + string.Join("\r\n", u.LastReceipt) + "\r\n--imp\r\nContent-Type: application/pdf; name=\"" + name
                + "\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(pdf, Base64FormattingOptions.InsertLineBreaks) + "\r\n--imp--\r\n");
            return Ok("sent");
        }

        static byte[] Pdf(List<string> lines)
        {
            var t = new StringBuilder("BT /F1 11 Tf 50 800 Td 16 TL\n");
            foreach (var l in lines) t.Append('(').Append(Regex.Replace(l, "[^ -~]", "?").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
            t.Append("ET");
            string[] objs = { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
                "<< /Length " + t.Length + " >>\nstream\n" + t + "\nendstream", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var sb = new StringBuilder("%PDF-1.4\n");
            var offs = new List<int>();
            for (int i = 0; i < objs.Length; i++) { offs.Add(sb.Length); sb.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n"); }
            int xref = sb.Length;
            sb.Append("xref\n0 ").Append(objs.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offs) sb.Append(o.ToString("D10")).Append(" 00000 n \n");
            sb.Append("trailer\n<< /Size ").Append(objs.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        static string QrPage(Dictionary<string, string> q, string sid)
        {
            var u = Auth(q, false);
            if (u == null || u.LastReceipt == null) return Html("QR", "<p>" + T("No receipt", "لا يوجد إيصال") + "</p>");
            return Html("QR", "<h1>QR " + WebUtility.HtmlEncode(sid) + "</h1><pre>IMP|" + sid + "|" + u.LastTxn + "|" + u.CustomerID + "</pre><p>"
                + string.Join("<br>", u.LastReceipt.Select(WebUtility.HtmlEncode)) + "</p>");
        }

        // ---- Inquiry.aspx/Inquiry and Payment.aspx/Payment ----
        static string Post(string body, bool inquiry)
        {
            var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var request = JsonDocument.Parse(body).RootElement.GetProperty("Parameters")[0];
                Fields(request, h);
                foreach (var sp in request.GetProperty("ServiceParameters").EnumerateArray()) Fields(sp, p);
            }
            catch (Exception)
            {
                return Err("The request is not valid", "الطلب غير صالح");
            }
            L = Get(h, "LangID") == "2" ? "2" : "1";
            var u = Auth(h, false);
            if (u == null) return Denied();
            var s = Svc(Get(h, "ServiceID"));
            if (s == null) return Err("Unknown service", "خدمة غير معروفة");
            return inquiry ? Inquiry(u, s, h, p) : Payment(u, s, h, p);
        }

        static void Fields(JsonElement o, Dictionary<string, string> d)
        {
            foreach (var f in o.EnumerateObject()) d.TryAdd(f.Name, f.Value.ToString().Trim());
        }

        static Bill FindBill(User u, Service s, Dictionary<string, string> p)
        {
            string r = Get(p, "Ref") ?? Get(p, "QRData");
            if (!string.IsNullOrEmpty(r)) return Data.Bills.Find(b => b.Service == s.Key && b.Ref.Equals(r, StringComparison.OrdinalIgnoreCase));
            return Data.Bills.Where(b => b.Service == s.Key && b.Customer == u.CustomerID).OrderBy(b => b.Paid).FirstOrDefault();
        }

        static string Inquiry(User u, Service s, Dictionary<string, string> h, Dictionary<string, string> p)
        {
            if (s.Screen[4] == '1' && p.Count == 1 && Get(p, "InguiryID") == "0")
            {
                var open = Data.Bills.Where(b => b.Service == s.Key && b.Customer == u.CustomerID && !b.Paid).ToList();
                return Ok(string.Join(";", new[] { T("Outstanding: ", "غير مدفوع: ") + open.Count }.Concat(open.Select(b => b.Ref + " " + T(b.EN, b.AR) + ": " + Money(b.Amount)))));
            }
            if (s.Kind != "bill") return Err("This service has no inquiry", "لا يوجد استعلام لهذه الخدمة");
            var bill = FindBill(u, s, p);
            if (bill == null) return Err("No bill found for this reference", "لا توجد فاتورة بهذا الرقم");
            if (bill.Paid) return Err("This bill is already paid", "هذه الفاتورة مدفوعة");
            return Ok(string.Join(";", T("Service: ", "الخدمة: ") + T(s.EN, s.AR), T("Bill No: ", "رقم الفاتورة: ") + bill.Ref,
                T("Description: ", "الوصف: ") + T(bill.EN, bill.AR), T("Amount: ", "المبلغ: ") + Money(bill.Amount), T("Status: Unpaid", "الحالة: غير مدفوعة")));
        }

        static Account PickAccount(User u, Dictionary<string, string> h)
        {
            string id = Get(h, "AccountID");
            return string.IsNullOrEmpty(id) || id == "0" ? AccountsOf(u).FirstOrDefault() : AccountsOf(u).FirstOrDefault(a => a.Id == id);
        }

        static void Book(Account a, decimal amount, string no, string en, string ar)
        {
            a.Balance += amount;
            Data.Transactions.Add(new Txn { No = no, Account = a.Id, Date = DateTime.Now.ToString("yyyy-MM-dd", Inv), EN = en, AR = ar, Amount = amount, Balance = a.Balance });
        }

        static string Payment(User u, Service s, Dictionary<string, string> h, Dictionary<string, string> p)
        {
            var en = new List<string>(); var ar = new List<string>();
            void Line(string e, string a, string v) { en.Add(e + ": " + v); ar.Add(a + ": " + v); }
            string type = "0", no = null;
            if (s.Kind == "summary" || s.Kind == "notify")
            {
                type = "2";
                if (s.Kind == "summary")
                    foreach (var a in AccountsOf(u)) { en.Add(a.EN + " " + a.Id + ": " + Money(a.Balance) + "#" + a.Icon); ar.Add(a.AR + " " + a.Id + ": " + Money(a.Balance) + "#" + a.Icon); }
                else
                {
                    foreach (var n in u.Notifications) { en.Add(n); ar.Add(n); }
                    var mine = AccountsOf(u).Select(a => a.Id).ToList();
                    foreach (var t in Data.Transactions.Where(t => mine.Contains(t.Account)).Reverse().Take(5))
                    { en.Add(t.Date + " " + t.EN + " " + Money(t.Amount) + "#txn.png"); ar.Add(t.Date + " " + t.AR + " " + Money(t.Amount) + "#txn.png"); }
                }
                if (en.Count == 0) { en.Add("Nothing to show#info.png"); ar.Add("لا يوجد شيء#info.png"); }
            }
            else if (s.Kind == "password")
            {
                string old = Get(p, "OldPassword") ?? "", nw = Get(p, "NewPassword") ?? "";
                if (!PassOk(u, u.Username, old)) return Err("The current password is wrong", "كلمة المرور الحالية غير صحيحة");
                if (nw.Length < 4 || Clean(nw) != nw || nw == u.Password) return Err("Choose a new password of 4 characters or more", "اختر كلمة مرور جديدة من 4 خانات أو أكثر");
                u.Password = nw; u.Expired = false;
                return Ok(T("Your password has been changed. Please sign in again", "تم تغيير كلمة المرور. الرجاء تسجيل الدخول مجددا"));
            }
            else
            {
                var acc = PickAccount(u, h);
                if (acc == null) return Err("Unknown account", "حساب غير معروف");
                if (s.Kind == "statement")
                {
                    type = "1";
                    en.Add("No#Date#Description#Amount#Balance"); ar.Add("الرقم#التاريخ#الوصف#المبلغ#الرصيد");
                    foreach (var t in Data.Transactions.Where(t => t.Account == acc.Id))
                    {
                        string am = t.Amount.ToString("0.000", Inv), bal = t.Balance.ToString("0.000", Inv);
                        en.Add(string.Join("#", t.No, t.Date, t.EN, am, bal)); ar.Add(string.Join("#", t.No, t.Date, t.AR, am, bal));
                    }
                }
                else
                {
                    decimal amount; string what = T(s.EN, s.AR); Account to = null; Bill bill = null; Meter meter = null;
                    if (s.Kind == "bill")
                    {
                        bill = FindBill(u, s, p);
                        if (bill == null) return Err("No bill found for this reference", "لا توجد فاتورة بهذا الرقم");
                        if (bill.Paid) return Err("This bill is already paid", "هذه الفاتورة مدفوعة");
                        amount = bill.Amount;
                    }
                    else
                    {
                        if (!decimal.TryParse(Get(p, "Amount"), NumberStyles.Number, Inv, out amount) || amount <= 0) return Err("Enter a valid amount", "أدخل مبلغا صحيحا");
                        if (s.Kind == "transfer")
                        {
                            string tid = Get(p, "ToAccount") ?? Get(p, "QRData");
                            to = Data.Accounts.Find(a => a.Id == tid);
                            if (to == null || to == acc) return Err("Unknown beneficiary account", "حساب المستفيد غير معروف");
                        }
                        else if (s.Kind == "topup")
                        {
                            meter = Data.Meters.Find(m => m.Service == s.Key && m.Customer == u.CustomerID && m.No == Get(p, "FirstServiceParameters"));
                            if (meter == null) return Err("Unknown meter", "عداد غير معروف");
                        }
                        else if (s.Kind != "deposit") return Err("This service has no payment", "لا يوجد دفع لهذه الخدمة");
                    }
                    if (s.Kind != "deposit" && acc.Balance < amount) return Err("Insufficient balance", "الرصيد غير كاف");
                    no = (Data.NextTxn++).ToString(Inv);
                    string de = s.EN + (bill != null ? " " + bill.Ref : to != null ? " to " + to.Id : meter != null ? " " + meter.No : "");
                    string da = s.AR + (bill != null ? " " + bill.Ref : to != null ? " إلى " + to.Id : meter != null ? " " + meter.No : "");
                    Book(acc, s.Kind == "deposit" ? amount : -amount, no, de, da);
                    if (to != null) Book(to, amount, no, s.EN + " from " + acc.Id, s.AR + " من " + acc.Id);
                    if (bill != null) { bill.Paid = true; bill.PaidTxn = no; }
                    Line("Transaction No", "رقم الحركة", no);
                    Line("Service", "الخدمة", what);
                    if (bill != null) { Line("Bill No", "رقم الفاتورة", bill.Ref); Line("Description", "الوصف", T(bill.EN, bill.AR)); }
                    if (to != null) Line("To account", "إلى حساب", to.Id + " " + Clean(T(to.EN, to.AR)));
                    if (meter != null) { Line("Meter", "العداد", meter.No); Line("Token", "رمز الشحن", (long.Parse(no) * 7919 % 100000000).ToString("D8")); }
                    foreach (var pr in s.P1.Concat(s.P2).Where(x => x.Type == "2" || x.Type == "5" || x.Type == "4"))
                    {
                        string v = Get(p, pr.Name) ?? "";
                        var lab = pr.Values.Split('|').Select(x => x.Split('*')).FirstOrDefault(x => x[0] == v);
                        if (v != "") { en.Add(pr.HEN + ": " + Clean(lab != null ? lab[2] : v)); ar.Add(pr.HAR + ": " + Clean(lab != null ? lab[1] : v)); }
                    }
                    Line("Amount", "المبلغ", Money(amount));
                    Line(s.Kind == "deposit" ? "To account" : "From account", s.Kind == "deposit" ? "إلى حساب" : "من حساب", acc.Id);
                    Line("Balance", "الرصيد", Money(acc.Balance));
                    Line("Date", "التاريخ", Now());
                    string img = B64(Get(p, "Signature") ?? Get(p, "Imagebase64"));
                    if (img != "") { en.Add("Image:" + (s.Kind == "deposit" ? "Cheque" : "Signature") + "#" + img); ar.Add("Image:" + (s.Kind == "deposit" ? "الشيك" : "التوقيع") + "#" + img); }
                }
            }
            if (s.Kind != "notify")
            {
                u.LastTxn = no ?? (Data.NextTxn - 1).ToString(Inv);
                u.LastReceipt = en.Select(x => x.StartsWith("Image:") ? x.Substring(6, x.IndexOf('#') - 6) + ": (image)" : type == "0" ? x : type == "2" ? x.Split('#')[0] : x.Replace("#", " | ")).ToList();
            }
            string F(string f) => s.Receipt.Split(' ').Contains(f) ? "1" : "0";
            return Ok(string.Join(";", L == "2" ? ar : en) + "$-$-$-$-$" + type + "$" + F("qr") + "$" + F("pdf") + "$" + F("printer") + "$" + F("email") + "$" + F("hideshare")
                + "$" + s.Weights + "$" + L + "$" + F("stamp") + "$" + F("image"));
        }
    }
}
