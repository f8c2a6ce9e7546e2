// Stand-in for the invoicing gateway, written to run the add-in on this machine.
// A small HTTP server on 127.0.0.1 that keeps all of its state (merchants, keys,
// one-time codes, invoices) in memory; "sent" messages go to an outbox TextWriter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gateway
{
    public class Merchant
    {
        public string Email, Mobile;
        public List<string> Keys = new List<string>();
    }

    public class Invoice
    {
        public string Id, Token, Link;
        public Merchant Merchant;
        public string Description;
        public decimal Amount, AmountCollected;
        public DateTime CreatedOn, ExpiresOn;
        public DateTime? PaidOn;
        public int ResendCount;
        public string CustomerName, CustomerEmail;
    }

    public class PendingOtp
    {
        public string Code;
        public int AttemptsRemaining;
    }

    public class Store
    {
        public readonly object Sync = new object();
        public List<Merchant> Merchants = new List<Merchant>();
        public List<Invoice> Invoices = new List<Invoice>();
        public Dictionary<string, PendingOtp> Otps = new Dictionary<string, PendingOtp>(StringComparer.OrdinalIgnoreCase);
        public int InvoiceCounter, BatchCounter;

        public Merchant FindMerchant(string email)
        {
            return Merchants.FirstOrDefault(m => string.Equals(m.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public Merchant FindByKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            return Merchants.FirstOrDefault(m => m.Keys.Contains(key));
        }
    }

    public class GatewayServer
    {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        static readonly string[] ExpiryFormats = { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" };
        static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        readonly int port;
        readonly TextWriter outbox;
        readonly HttpListener listener = new HttpListener();
        readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();
        Thread loop;

        public GatewayServer(int port, TextWriter outbox)
        {
            this.port = port;
            this.outbox = outbox ?? TextWriter.Null;
            Store = new Store();
        }

        public string BaseUrl { get { return "http://127.0.0.1:" + port; } }
        public Store Store { get; private set; }

        public void Start()
        {
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            loop = new Thread(Listen) { IsBackground = true, Name = "Gateway listener" };
            loop.Start();
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; } // listener stopped
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        class Reply
        {
            public int Code = 200;
            public string Type = "application/json";
            public string Body;
        }

        static Reply Json(object o, int code = 200) { return new Reply { Code = code, Body = JsonConvert.SerializeObject(o) }; }

        static Reply Html(int code, string title, string text)
        {
            string body = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title)
                + "</title></head><body><h1>" + WebUtility.HtmlEncode(title) + "</h1><p>" + WebUtility.HtmlEncode(text) + "</p></body></html>";
            return new Reply { Code = code, Type = "text/html", Body = body };
        }

        void Serve(HttpListenerContext ctx)
        {
            Reply reply;
            try { reply = Route(ctx.Request); }
            catch (Exception ex) { reply = Json(new { status = -1, message = "Server error: " + ex.Message }, 500); }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
                ctx.Response.StatusCode = reply.Code;
                ctx.Response.ContentType = reply.Type + "; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { } // client went away
        }

        Reply Route(HttpListenerRequest req)
        {
            string path = req.Url.AbsolutePath;
            if (req.HttpMethod == "GET" && path.StartsWith("/pay/", StringComparison.Ordinal))
                return Pay(path.Substring(5));
            if (req.HttpMethod == "POST")
            {
                string body;
                using (var reader = new StreamReader(req.InputStream, req.ContentEncoding ?? Encoding.UTF8))
                    body = reader.ReadToEnd();
                string sig = req.Headers["signature"];
                switch (path)
                {
                    case "/auth/op/isMerchantExists": return MerchantExists(Form(body));
                    case "/auth/op/generateAndSendExcelPluginOTP": return SendOtp(Form(body));
                    case "/invoicing/merchant/verifyOtpForExcelPluginLoginAndSignUp": return VerifyOtp(Form(body));
                    case "/payment/op/v1/bulk/excel/create": return CreateInvoices(body);
                    case "/invoicing/merchant/fetchlinkdetails": return FetchDetails(sig, Form(body));
                    case "/invoicing/merchant/sendlink": return SendLink(sig, Form(body));
                }
            }
            return Json(new { status = -1, message = "Not found: " + req.HttpMethod + " " + path }, 404);
        }

        static Dictionary<string, string> Form(string body)
        {
            // Decoded by hand: System.Web would replace the configuration system of a process that
            // hosts this server (the add-in's tests).
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in (body ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                d[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')).Trim() : "";
            }
            return d;
        }

        static string Get(Dictionary<string, string> form, string key)
        {
            string v;
            return form.TryGetValue(key, out v) ? v : "";
        }

        void Send(string line)
        {
            lock (outbox) { outbox.WriteLine(line); outbox.Flush(); }
        }

        string RandomHex(int bytes)
        {
            var b = new byte[bytes];
            lock (rng) rng.GetBytes(b);
            return string.Concat(b.Select(x => x.ToString("x2")));
        }

        string RandomCode()
        {
            var b = new byte[4];
            lock (rng) rng.GetBytes(b);
            return (BitConverter.ToUInt32(b, 0) % 1000000).ToString("D6");
        }

        static DateTime Now()
        {
            var now = DateTime.Now;
            return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        }

        static string Fmt(DateTime d) { return d.ToString(DateFormat, CultureInfo.InvariantCulture); }
        static string Money(decimal d) { return d.ToString("0.00", CultureInfo.InvariantCulture); }

        // ---- sign-up / sign-in ----

        Reply MerchantExists(Dictionary<string, string> form)
        {
            string email = Get(form, "emailId");
            if (!EmailPattern.IsMatch(email)) return Json(new { status = -1, message = "Invalid email address" });
            lock (Store.Sync)
                return Json(new { status = 0, message = "SUCCESS", result = new { isExists = Store.FindMerchant(email) != null ? 1 : 0 } });
        }

        Reply SendOtp(Dictionary<string, string> form)
        {
            string email = Get(form, "emailId"), mobile = Get(form, "mobileNo"), existing = Get(form, "existing");
            if (!EmailPattern.IsMatch(email)) return Json(new { status = -1, message = "Invalid email address" });
            if (existing != "1" && existing != "0") return Json(new { status = -1, message = "existing must be 1 or 0" });
            string code;
            lock (Store.Sync)
            {
                bool known = Store.FindMerchant(email) != null;
                if (existing == "1" && !known) return Json(new { status = -1, message = "Merchant not registered" });
                if (existing == "0" && known) return Json(new { status = -1, message = "Merchant already registered" });
                if (existing == "0" && mobile == "") return Json(new { status = -1, message = "Mobile number is required" });
                code = RandomCode();
                Store.Otps[email] = new PendingOtp { Code = code, AttemptsRemaining = 3 };
            }
            Send("OTP for " + email + ": " + code);
            return Json(new { status = 0, message = "OTP sent" });
        }

        static Reply KeyError(string code, string msg, int attempts)
        {
            return Json(new { key = (string)null, errorCode = code, errorMsg = msg, result = new { attemptsRemaining = attempts } });
        }

        Reply VerifyOtp(Dictionary<string, string> form)
        {
            string email = Get(form, "email"), otp = Get(form, "otp"), name = Get(form, "name"), mobile = Get(form, "mobile");
            string isLogin = Get(form, "isLogin");
            lock (Store.Sync)
            {
                PendingOtp pending;
                if (!Store.Otps.TryGetValue(email, out pending)) return KeyError("404", "No OTP requested for this email", 0);
                if (pending.Code != otp)
                {
                    pending.AttemptsRemaining--;
                    if (pending.AttemptsRemaining <= 0) Store.Otps.Remove(email);
                    return KeyError("401", "Invalid OTP", pending.AttemptsRemaining);
                }
                Merchant m = Store.FindMerchant(email);
                if (isLogin == "1")
                {
                    if (m == null) return KeyError("404", "Merchant not registered", pending.AttemptsRemaining);
                }
                else if (isLogin == "0")
                {
                    if (m != null) return KeyError("409", "Merchant already registered", pending.AttemptsRemaining);
                    if (name == "" || mobile == "") return KeyError("400", "Name and mobile number are required", pending.AttemptsRemaining);
                    m = new Merchant { Email = email, Mobile = mobile };
                    Store.Merchants.Add(m);
                }
                else return KeyError("400", "isLogin must be 1 or 0", pending.AttemptsRemaining);
                Store.Otps.Remove(email); // the code is used up
                string key = RandomHex(16);
                m.Keys.Add(key);
                return Json(new { key = key, errorCode = (string)null, errorMsg = (string)null, result = new { attemptsRemaining = pending.AttemptsRemaining } });
            }
        }

        // ---- invoices ----

        static string Str(JToken t)
        {
            return t == null || t.Type == JTokenType.Null ? "" : t.ToString().Trim();
        }

        Reply CreateInvoices(string body)
        {
            JObject root;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(body ?? "")) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                {
                    root = JObject.Load(reader);
                    if (reader.Read()) throw new JsonReaderException("Unexpected content after the JSON object");
                }
            }
            catch (JsonException ex) { return Json(new { status = -1, message = "Invalid JSON: " + ex.Message }); }

            lock (Store.Sync)
            {
                Merchant m = Store.FindByKey(Str(root["signature"]));
                if (m == null) return Json(new { status = -1, message = "Invalid signature" });
                var items = root["bulkInvoiceJson"] as JArray;
                if (items == null) return Json(new { status = -1, message = "bulkInvoiceJson is missing" });
                DateTime now = Now();
                var responses = items.Select(item => CreateOne(item as JObject, m, now)).ToList();
                string batchId = "BATCH" + (++Store.BatchCounter).ToString("D6");
                return Json(new { status = 0, rows = responses.Count, message = "SUCCESS", result = new { batchId = batchId, bulkInvoiceResponse = responses } });
            }
        }

        static object Entry(int seq, int code, string msg, Invoice inv)
        {
            return new
            {
                specialMsg = inv == null ? null : inv.Link,
                data = inv == null ? null : inv.Id,
                errorCode = code,
                errorMsg = msg,
                sequenceId = seq,
                createdDate = inv == null ? null : Fmt(inv.CreatedOn),
                expiryDate = inv == null ? null : Fmt(inv.ExpiresOn)
            };
        }

        object CreateOne(JObject item, Merchant m, DateTime now)
        {
            int seq;
            if (item == null) return Entry(0, 400, "Invalid invoice entry", null);
            int.TryParse(Str(item["sequenceId"]), NumberStyles.Integer, CultureInfo.InvariantCulture, out seq);

            decimal amount;
            var amountObj = item["amount"] as JObject;
            if (!decimal.TryParse(Str(amountObj == null ? null : amountObj["subAmount"]), NumberStyles.Float, CultureInfo.InvariantCulture, out amount) || amount <= 0)
                return Entry(seq, 400, "Amount must be greater than zero", null);

            DateTime expires;
            string expiry = Str(item["expiryDate"]);
            if (expiry == "") expires = now.AddDays(30);
            else if (!DateTime.TryParseExact(expiry, ExpiryFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out expires))
                return Entry(seq, 400, "Invalid expiry date: " + expiry, null);

            var user = item["userDetails"] as JObject ?? new JObject();
            string token = RandomHex(12);
            var inv = new Invoice
            {
                Id = "INV" + (++Store.InvoiceCounter).ToString("D6"),
                Token = token,
                Link = BaseUrl + "/pay/" + token,
                Merchant = m,
                Description = Str(item["invoiceDescription"]),
                Amount = amount,
                CreatedOn = now,
                ExpiresOn = expires,
                CustomerName = Str(user["name"]),
                CustomerEmail = Str(user["email"])
            };
            Store.Invoices.Add(inv);
            return Entry(seq, 201, null, inv);
        }

        static string StatusOf(Invoice inv, DateTime now)
        {
            if (inv.PaidOn != null) return "PAID";
            return inv.ExpiresOn < now ? "EXPIRED" : "UNPAID";
        }

        Reply FetchDetails(string sig, Dictionary<string, string> form)
        {
            lock (Store.Sync)
            {
                Merchant m = Store.FindByKey(sig);
                if (m == null) return Json(new { status = -1, message = "Invalid signature" });
                DateTime now = DateTime.Now;
                var ids = Get(form, "bulkinvoiceNumbers").Split(',').Select(s => s.Trim()).Where(s => s != "").Distinct();
                var results = new List<object>();
                foreach (string id in ids)
                {
                    Invoice inv = Store.Invoices.FirstOrDefault(i => i.Merchant == m && string.Equals(i.Id, id, StringComparison.OrdinalIgnoreCase));
                    if (inv == null) continue;
                    results.Add(new
                    {
                        errorCode = 0,
                        errorMessage = (string)null,
                        invoiceSearchResponse = new
                        {
                            addedOn = Fmt(inv.CreatedOn),
                            invoiceNumber = inv.Id,
                            invoiceDescription = inv.Description,
                            amount = Money(inv.Amount),
                            status = StatusOf(inv, now),
                            shortenedUrl = inv.Link,
                            expiryDate = Fmt(inv.ExpiresOn)
                        },
                        amountCollected = Money(inv.AmountCollected),
                        successfulPaymentDetailsDTO = inv.PaidOn == null ? new object[0] : new object[]
                        {
                            new { succesfullTxnDates = Fmt(inv.PaidOn.Value), consumerEmailList = inv.CustomerEmail, paymentId = "PAY" + inv.Id.Substring(3) }
                        },
                        customerName = inv.CustomerName,
                        taxAmount = "0.00",
                        shippingCharge = "0.00"
                    });
                }
                return Json(new { status = 0, rows = results.Count, message = "SUCCESS", result = results });
            }
        }

        static Reply SendLinkResult(int status, string message, int code, string msg)
        {
            return Json(new { status = status, message = message, result = new { errorCode = code, errorMsg = msg, status = code == 0 ? "SUCCESS" : "FAILED" } });
        }

        Reply SendLink(string sig, Dictionary<string, string> form)
        {
            lock (Store.Sync)
            {
                Merchant m = Store.FindByKey(sig);
                if (m == null) return SendLinkResult(-1, "Invalid signature", 401, "Invalid signature");
                string link = Get(form, "paymentLink");
                Invoice inv = Store.Invoices.FirstOrDefault(i => i.Merchant == m && i.Link == link);
                if (inv == null) return SendLinkResult(0, "SUCCESS", 404, "Unknown payment link");
                if (inv.PaidOn != null) return SendLinkResult(0, "SUCCESS", 409, "Invoice already paid");
                inv.ResendCount++;
                var channels = new List<string>();
                if (Get(form, "viaSms") == "1") channels.Add("SMS to " + Get(form, "phoneNumber"));
                if (Get(form, "viaEmail") == "1") channels.Add("email to " + Get(form, "email"));
                Send("Re-sent " + inv.Id + " (#" + inv.ResendCount + ") via " + (channels.Count == 0 ? "no channel" : string.Join(", ", channels)) + ": " + inv.Link);
                return SendLinkResult(0, "SUCCESS", 0, null);
            }
        }

        // ---- the customer's side ----

        Reply Pay(string token)
        {
            lock (Store.Sync)
            {
                Invoice inv = Store.Invoices.FirstOrDefault(i => i.Token == token);
                if (inv == null) return Html(404, "Unknown payment link", "No invoice belongs to this link.");
                if (inv.PaidOn != null)
                    return Html(409, "Already paid", "Invoice " + inv.Id + " was already paid on " + Fmt(inv.PaidOn.Value) + ".");
                DateTime now = DateTime.Now;
                if (inv.ExpiresOn < now)
                    return Html(410, "Link expired", "Invoice " + inv.Id + " expired on " + Fmt(inv.ExpiresOn) + " and can no longer be paid.");
                inv.PaidOn = now;
                inv.AmountCollected = inv.Amount;
                Send("Payment received for " + inv.Id + ": " + Money(inv.Amount) + " at " + Fmt(now));
                return Html(200, "Invoice paid", "Invoice " + inv.Id + " (" + inv.Description + ") for " + Money(inv.Amount) + " is paid. Thank you.");
            }
        }
    }
}
