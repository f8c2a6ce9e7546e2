/*
 * Wraps an HTTP payment and invoicing gateway for a spreadsheet add-in: an instance holds a base
 * URL, a merchant id and a key, and each public call builds header and parameter lists, posts them
 * through HttpPost to the base URL plus one of the path constants, and reads the JSON reply into a
 * response class with Newtonsoft.Json. VerifyOTPGetKey stores the key returned by the server in
 * Enc_Key, and getInvoiceDetails and resendInvoice then send that key as a "signature" header, so
 * a successful verification must come before them. Every constructor sets the process-wide TLS
 * protocols. Most failures reach the caller as a plain Exception whose message is prefixed with
 * "Error: ".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.IO;

namespace JalroZo
{
    class clsGateway
    {
        /// <summary>
        /// Base address that the path constants are appended to by plain concatenation, e.g. base +
        /// "/auth/op/isMerchantExists"; each path starts with a slash, so the base is used as given
        /// with nothing inserted between them.
        /// </summary>
        private string gatewayURL;
        private string merchantID;
        /// <summary>
        /// Holds the key from VerifyOTPGetKey; sent as the "signature" header by the invoice calls.
        /// </summary>
        private string enc_Key;

        public string GatewayURL{ get  { return gatewayURL; }  set  { gatewayURL = value; } }
        public string MerchantID { get { return merchantID; } set { merchantID = value; } }
        public string Enc_Key  { get { return enc_Key; }  set  { enc_Key = value; }  }  


        /// <summary>
        /// Relative endpoint paths, one per gateway operation, each joined to GatewayURL at call
        /// time.
        /// </summary>
        const string MERCHANT_EXISTS = "/auth/op/isMerchantExists";
        const string GEN_OTP = "/auth/op/generateAndSendExcelPluginOTP";
        const string SIGN_IN_UP = "/invoicing/merchant/verifyOtpForExcelPluginLoginAndSignUp";
        const string CREATEINVOICE = "/payment/op/v1/bulk/excel/create";
        const string FETCHINVLINK = "/invoicing/merchant/fetchlinkdetails";
        const string SENDPAYMENTLINK = "/invoicing/merchant/sendlink";

        /// <summary>
        /// Leaves MerchantID null, which getOtk treats the same as an empty id.
        /// </summary>
        public clsGateway()
        {
            GatewayURL = "https://test.solrovia.com";
            Enc_Key = "";
            setSecurity();
        }

        public clsGateway(string Gateway)
        {
            GatewayURL = Gateway;
            Enc_Key = "";
            setSecurity();
        }

        /// <summary>
        /// Unlike the one-argument constructor, sets MerchantID to an empty string rather than
        /// leaving it null.
        /// </summary>
        public clsGateway(string Gateway, string EncKey)
        {
            GatewayURL = Gateway;
            MerchantID = "";
            Enc_Key = EncKey;
            setSecurity();
        }

        public clsGateway(string Gateway,string Mid,string EncKey)
        {
            GatewayURL = Gateway;
            MerchantID = Mid;
            Enc_Key = EncKey;
            setSecurity();
        }

        /// <summary>
        /// ServicePointManager.SecurityProtocol is static, so this assignment changes the allowed
        /// protocols (TLS 1.0, 1.1 and 1.2 combined as flags) for every later WebRequest in the
        /// application domain, not just this instance.
        /// </summary>
        private void setSecurity()
        {
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Returns an empty string straight away when MerchantID is null or empty; any exception
        /// inside is rethrown with an "Error: " prefix.
        /// </summary>
        public string getOtk()
        {
            string otk = "";
            if (string.IsNullOrEmpty(MerchantID)) return otk;

            try
            {
                List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content-Type", "application/x-www-form-urlencoded") };
                List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("mId", MerchantID.ToString()) };

                return otk;
            }
            catch (Exception ex)
            {
                throw new Exception("Error: " + ex.Message);
            }
        }

        public string Register(string otk)
        {
            string excelVersion = "";
            string macAddr = "";
            string ipaddress = "";
            string osvers = "";
            // A null or empty otk returns the current Enc_Key unchanged, without gathering any
            // machine details.
            if (otk == "" || otk == null) return Enc_Key;
            try
            {
                excelVersion = "2007";
                // Takes the physical address of the first interface whose status is Up, as an
                // uppercase hex string. With no interface up, FirstOrDefault yields null and the
                // ToString call throws, which the catch turns into an "Error: " exception.
                macAddr = NetworkInterface.GetAllNetworkInterfaces().Where(nic =>
                nic.OperationalStatus == OperationalStatus.Up).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault().ToString();

                // The IP address is looked up only when some network is available; otherwise it
                // stays an empty string.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    var host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                    // Picks the first IPv4 address of the local host; a host with only IPv6
                    // addresses makes this throw in the same way as the interface lookup.
                    ipaddress = host.AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
                }


                osvers = Environment.OSVersion.ToString();

                List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content-Type", "application/x-www-form-urlencoded") };
                List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>()
                    {   
                        new KeyValuePair<string, string>("otk", otk),
                        new KeyValuePair<string, string>("machineId",macAddr),
                        new KeyValuePair<string, string>("ipAddress",ipaddress),
                        new KeyValuePair<string, string>("osVersion",osvers),
                        new KeyValuePair<string, string>("excelVersion",excelVersion)
                    };

                return Enc_Key;
            }
            catch (Exception ex)
            {
                throw new Exception("Error: " + ex.Message);
            }

        }

        /// <summary>
        /// An empty email returns false with no request, but a null email is not caught by this
        /// check.
        /// </summary>
        public bool isMerchantExist(string emailid)
        {
            if(emailid =="") return false;
            try
            {
                List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content-Type", "application/x-www-form-urlencoded") };
                List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("emailId", emailid) };

                string responseFromServer = HttpPost(GatewayURL + MERCHANT_EXISTS, Parameters, Headers);

                clsMerchatExists.RootObject dobj = JsonConvert.DeserializeObject<clsMerchatExists.RootObject>(responseFromServer);
                // A status of -1 becomes an exception that carries the server's message.
                if (dobj.status == -1) throw new Exception("Error: " + dobj.message);

                // Only an isExists value of exactly 1 counts as existing; any other value returns
                // false.
                if (dobj.result.isExists == 1)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                // Rethrows with the inner message only; because the status check above already
                // adds "Error: ", the prefix is not doubled.
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Maps the existing flag to the form values "1" or "0"; an empty email returns false
        /// without contacting the server.
        /// </summary>
        public bool SendOTP(string emailid,string mobileno, bool existing)
        {
            if(emailid =="") return false;
            string exst = "1";
            if (!existing) exst = "0";
            try
            {
                List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content-Type", "application/x-www-form-urlencoded") };
                List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("emailId", emailid), new KeyValuePair<string, string>("mobileNo", mobileno), new KeyValuePair<string, string>("existing", exst) };

                string responseFromServer = HttpPost(GatewayURL + GEN_OTP, Parameters, Headers);

                clsSendOtp.RootObject dobj = JsonConvert.DeserializeObject<clsSendOtp.RootObject>(responseFromServer);
                // A status of -1 throws with the server's message, while any other negative status
                // returns false and a status of zero or above returns true.
                if (dobj.status == -1) throw new Exception("Error: " + dobj.message);

                if (dobj.status < 0)
                    return false;
                else
                    return true;
            }
            catch(Exception ex)
            {
                throw new Exception("Error: " + ex.Message);
            }

        }

        /// <summary>
        /// A null or empty otp returns the current Enc_Key with no request. Otherwise the call
        /// posts the contact details, the OTP and the same machine details that Register collects,
        /// and isLogin is sent as "1" or "0".
        /// </summary>
        public string VerifyOTPGetKey(string email, string mobile, string name, string otp, bool isLogin)
        {
            if (otp == "" || otp == null) return Enc_Key;
            string Islogin = "0";
            if (isLogin)
                Islogin = "1";
            string excelVersion = "2007";
            string macaddr = "";
            try
            {
                macaddr = NetworkInterface.GetAllNetworkInterfaces().Where(nic =>
                nic.OperationalStatus == OperationalStatus.Up).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault().ToString();

                string ipAddr = "";

                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    var host = Dns.GetHostEntry(Dns.GetHostName());
                    ipAddr = host.AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
                }


                var osVersion = Environment.OSVersion.ToString();

                List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("Content-Type", "application/x-www-form-urlencoded") };
                List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>()
                    {   
                        new KeyValuePair<string, string>("email", email),
                        new KeyValuePair<string, string>("name",name),
                        new KeyValuePair<string, string>("otp",otp),
                        new KeyValuePair<string, string>("mobile",mobile),
                        new KeyValuePair<string, string>("machineId",macaddr),
                        new KeyValuePair<string, string>("ipAddress",ipAddr),
                        new KeyValuePair<string, string>("osVersion",osVersion),
                        new KeyValuePair<string, string>("excelVersion",excelVersion),
                        new KeyValuePair<string, string>("isLogin",Islogin)
                    };

                string responseFromServer = HttpPost(GatewayURL + SIGN_IN_UP, Parameters, Headers);

                clsVerifyOTPGetKey.RootObject dobj = JsonConvert.DeserializeObject<clsVerifyOTPGetKey.RootObject>(responseFromServer);

                // A reply without a key resets Enc_Key to an empty string, so a failed
                // verification also clears any earlier key that later signed calls would have
                // used.
                if (dobj.key == null)
                    Enc_Key = "";
                else
                    Enc_Key = dobj.key;

                return Enc_Key;
            }
            catch (Exception ex)
            {
                throw new Exception("Error: " + ex.Message);
            }

        }

        /// <summary>
        /// Posts param as the raw JSON body, so the caller must supply text that is already
        /// serialized. Only WebException is wrapped here; JSON and other errors reach the caller
        /// unchanged.
        /// </summary>
        public clsInvoiceResponse.RootObject CreateInvoice(string param)
        {
            try
            {
                var httpWebRequest = WebRequest.Create(GatewayURL + CREATEINVOICE);
                // The timeout is in milliseconds: 600000 ms is ten minutes.
                httpWebRequest.Timeout = 600000;
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                // Disposing the writer closes the request stream, which has to happen before
                // GetResponse sends the request.
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(param);
                    streamWriter.Flush();
                    streamWriter.Close();
                }


                var httpResponse = httpWebRequest.GetResponse();
                if (httpResponse == null) return null;
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    clsInvoiceResponse.RootObject dobj = JsonConvert.DeserializeObject<clsInvoiceResponse.RootObject>(streamReader.ReadToEnd());
                    // Deserializing an empty or "null" body gives null, which is returned as is.
                    if (dobj == null) return null;

                    return dobj;
                }
            }
            catch (System.Net.WebException e)
            {
                throw new Exception("Error: " + e.Message);
            }
        }

        /// <summary>
        /// Has no try/catch, so exceptions from HttpPost and from deserialization reach the caller
        /// directly. Sends Enc_Key as the signature header and passes invoiceID on unchanged as
        /// "bulkinvoiceNumbers".
        /// </summary>
        public clsInvoiceDetails.RootObject getInvoiceDetails(string invoiceID)
        {
            List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("signature", Enc_Key),
                                                                                                     new KeyValuePair<string, string>("source", "excel_plugin")                                                                             
            };
            List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>()
                    {   
                        new KeyValuePair<string, string>("bulkinvoiceNumbers", invoiceID)                        
                    };

            string responseFromServer = HttpPost(GatewayURL + FETCHINVLINK, Parameters, Headers);


            clsInvoiceDetails.RootObject dobj = JsonConvert.DeserializeObject<clsInvoiceDetails.RootObject>(responseFromServer);
            return dobj;
        }

        public clsInvoiceResendResponse.RootObject resendInvoice(string pmtlink, string email, string phone)
        {
            try
            {
                string viaSms = "0";
                string viaEmail = "0";
                if (email != "") viaEmail = "1";
                if (phone != "") viaSms = "1";
                
                List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("signature", Enc_Key) };

                List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>()
                    {   
                        new KeyValuePair<string, string>("paymentLink", pmtlink),
                        new KeyValuePair<string, string>("viaSms", viaSms),
                        new KeyValuePair<string, string>("viaEmail",viaEmail),
                        new KeyValuePair<string, string>("email",email),
                        new KeyValuePair<string, string>("phoneNumber",phone),                       
                        new KeyValuePair<string, string>("source","EXCEL_PLUGIN")

                    };

                string responseFromServer = HttpPost(GatewayURL + SENDPAYMENTLINK, Parameters, Headers);
                clsInvoiceResendResponse.RootObject dobj = JsonConvert.DeserializeObject<clsInvoiceResendResponse.RootObject>(responseFromServer);
                return dobj;
            }
            catch(Exception ex)
            {
                throw new Exception("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends a form-encoded POST and returns the trimmed response body. Headers that
        /// WebHeaderCollection.IsRestricted reports, such as Content-Type, are skipped instead of
        /// added, which is why the Content-Type entries in the callers' lists have no effect and
        /// the type is set through req.ContentType. A non-success HTTP status makes GetResponse
        /// throw a WebException, which is rethrown with its message only.
        /// </summary>
        public static string HttpPost(string URI, List<KeyValuePair<string, string>> Parameters, List<KeyValuePair<string, string>> Headers)
        {
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create(URI);
                req.ContentType = "application/x-www-form-urlencoded";
                req.Timeout = 600000;
                foreach (KeyValuePair<string, string> item in Headers)
                {
                    if (!WebHeaderCollection.IsRestricted(item.Key))
                        req.Headers.Add(item.Key, item.Value);
                }

                string postData = "";
                foreach (KeyValuePair<string, string> item in Parameters)
                {
                    postData += Uri.EscapeDataString(item.Key.ToString()) + "=" + Uri.EscapeDataString(item.Value.ToString()) + "&";
                }
                postData = postData.TrimEnd(new char[] { '&' });

                req.Method = "POST";
                // The escaped text is pure ASCII, so ASCII encoding loses nothing. ContentLength
                // is set to the byte count before the request stream is opened.
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(postData);
                req.ContentLength = bytes.LongLength;
                System.IO.Stream os = req.GetRequestStream();
                os.Write(bytes, 0, bytes.Length);
                os.Close();

                System.Net.WebResponse resp = req.GetResponse();
                if (resp == null) return null;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream()))
                    return sr.ReadToEnd().Trim();
            }
            catch (System.Net.WebException e)
            {
                throw new System.Exception(e.Message);
            }
        }

        /// <summary>
        /// Issues a GET with the given headers and returns the trimmed body. Headers are added as
        /// single "name:value" strings, and restricted names are skipped as in HttpPost. There is
        /// no exception handling, so any WebException reaches the caller unwrapped.
        /// </summary>
        public static string HttpGet(string URI, List<KeyValuePair<string, string>> Headers)
        {
            System.Net.WebRequest req = System.Net.WebRequest.Create(URI);
            req.Timeout = 600000;
            req.ContentType = "application/x-www-form-urlencoded";
            foreach (KeyValuePair<string, string> item in Headers)
            {
                if (!WebHeaderCollection.IsRestricted(item.Key))
                    req.Headers.Add(item.Key.ToString() + ":" + item.Value.ToString());
            }

            System.Net.WebResponse resp = req.GetResponse();
            using (System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream()))
                return sr.ReadToEnd().Trim();
        }
    }
}
