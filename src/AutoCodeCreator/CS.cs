/*
 * Tests connectivity, fetches an advert, wraps Triple DES text encryption, and checks a stored
 * validity date. Network pings two configurable hosts and posts to a service whose base URL comes
 * from BuildMe, keeping the first advert returned in static fields. Run_Full_Verify reads an
 * encrypted date from the registry and accepts it while it is today or later. Otherwise it sends
 * an encoded query of machine and organisation details to a verification page, decrypts the date
 * found between markers in the reply, and writes it back to the registry if it is still valid.
 * Encryption derives its key and IV once, and every call reuses them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;

namespace AutoCodeCreator
{
    public static class Network
    {
        /// <summary>
        /// Hold the image and link of the last advert GetAdverts parsed; they stay empty until a
        /// request succeeds.
        /// </summary>
        public static string ImageUrl = "";
        public static string LinkUrl = "";

        /// <summary>
        /// Returns true if either of two pings succeeds; both pings are always attempted, and an
        /// exception from one send only counts as a failure for that host.
        /// </summary>
        public static bool IsConnected()
        {
            bool returnValue = false;
            Ping myPing = new Ping();

            try
            {
                // The host comes from the ping_host_1 app setting, with a fixed fallback when the
                // setting is absent.
                PingReply reply = myPing.Send(System.Configuration.ConfigurationManager.AppSettings["ping_host_1"] ?? "www.google.com");
                if (reply.Status == IPStatus.Success)
                {
                    returnValue = true;
                }
            }
            catch { }

            try
            {
                PingReply reply = myPing.Send(System.Configuration.ConfigurationManager.AppSettings["ping_host_2"] ?? "www.amazon.com");
                if (reply.Status == IPStatus.Success)
                {
                    returnValue = true;
                }
            }
            catch { }

            myPing.Dispose();
            return returnValue;
        }

        /// <summary>
        /// Posts an empty form body with a Token header and keeps the first advert in the reply.
        /// With no await inside, the async void method runs synchronously up to its end, and
        /// callers cannot observe completion; any exception is swallowed and leaves ImageUrl and
        /// LinkUrl unchanged.
        /// </summary>
        public static async void GetAdverts()
        {
            try
            {
                string VerificationToken = "YOUR_API_TOKEN";

                var request = System.Net.WebRequest.Create(Network.BuildMe() + "api/AutoGenerateSP/GetAutoGenerateSPAdverts");
                request.ContentType = "application/x-www-form-urlencoded";
                request.Headers.Add("Token", VerificationToken);
                request.Method = "POST";
                var parameters = "";
                // An empty string encodes to zero bytes, so ContentLength is 0 and the write sends
                // nothing.
                var bytes = System.Text.Encoding.ASCII.GetBytes(parameters);
                request.ContentLength = bytes.Length;
                var os = request.GetRequestStream();
                os.Write(bytes, 0, bytes.Length);
                os.Close();


                var response = request.GetResponse();
                string result;
                if (response != null)
                {
                    result = new StreamReader(response.GetResponseStream()).ReadToEnd().Trim();
                    response.Close();

                    // The reply is treated as a JSON string that wraps a JSON array: removing
                    // backslashes unescapes the inner quotes, and Substring drops the outer
                    // quotes, e.g. "[{\"LinkUrl\":\"x\"}]" becomes [{"LinkUrl":"x"}]. A reply
                    // shorter than two characters makes Substring throw, which the catch absorbs.
                    result = result.Replace("\\", "");
                    result = result.Substring(1, result.Length - 2);

                    // Only element 0 is used; an empty array throws, and the catch below absorbs
                    // it.
                    Adverts Adverts = JsonConvert.DeserializeObject<List<Adverts>>(result)[0];
                    ImageUrl = Adverts.ImageUrl;
                    LinkUrl = Adverts.LinkUrl;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The advert_service_url app setting wins when present; otherwise the result is a local
        /// address on the named machine, or a fixed remote address elsewhere. Callers append a
        /// relative path, so the value must end with a slash.
        /// </summary>
        public static string BuildMe()
        {
            string BaseUrl = "http://localhost:62131/";


            if (Environment.MachineName.ToUpper() != "DEV-PCxxxx")
            {
                BaseUrl = @"http://" + @"www" + @"." + @"sampleservice" + @"." + @"example" + @"/";
            }

            return System.Configuration.ConfigurationManager.AppSettings["advert_service_url"] ?? BaseUrl;
        }

        /// <summary>
        /// Sends a bodiless POST with a Token header and closes the response without reading it;
        /// all failures are ignored.
        /// </summary>
        public static void DPgHit()
        {
            try
            {
                var request = System.Net.WebRequest.Create(Network.BuildMe() + "api/AutoGenerateSP/DPgHit");
                request.Headers.Add("Token", "YOUR_API_TOKEN");
                request.Method = "POST";
                request.ContentLength = 0;
                request.GetResponse().Close();
            }
            catch (Exception)
            {
            }
        }
    }


    /// <summary>
    /// A Triple DES cipher keyed from a passphrase: the same passphrase always derives the same key
    /// and IV, so text encrypted by one instance decrypts with any other instance built from that
    /// passphrase.
    /// </summary>
    public class Encryption
    {
        private System.Security.Cryptography.TripleDESCryptoServiceProvider m_des = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
        private System.Text.UTF8Encoding m_utf8 = new System.Text.UTF8Encoding();
        private byte[] m_key;
        private byte[] m_iv;

        public Encryption(string PasswordEncryptionKey)
        {
            byte[] salt = { 0, 0, 0, 0, 0, 0, 0, 0 };
            System.Security.Cryptography.PasswordDeriveBytes pdb = new System.Security.Cryptography.PasswordDeriveBytes(PasswordEncryptionKey, salt);
            //Hashname
            pdb.IterationCount = 5000;
            pdb.HashName = "SHA1";

            // The key and IV come from one PasswordDeriveBytes stream in sequence, so swapping
            // these calls would change both values and break decryption of data already stored.
            m_key = pdb.GetBytes(24);
            m_iv = pdb.GetBytes(8);
        }

        public byte[] Encrypt(byte[] input)
        {
            return Transform(input, m_des.CreateEncryptor(m_key, m_iv));
        }

        public byte[] Decrypt(byte[] input)
        {
            return Transform(input, m_des.CreateDecryptor(m_key, m_iv));
        }

        /// <summary>
        /// Encodes the text as UTF-8, encrypts it and returns Base64; a null text throws and is
        /// rethrown.
        /// </summary>
        public string Encrypt(string text)
        {
            try
            {
                byte[] input = m_utf8.GetBytes(text);
                return Convert.ToBase64String(Transform(input, m_des.CreateEncryptor(m_key, m_iv)));
            }
            catch (Exception eap)
            {
                throw eap;
            }
        }

        /// <summary>
        /// Reverses the string Encrypt: decodes Base64, decrypts, then decodes UTF-8. Malformed
        /// Base64 throws FormatException directly, while a wrong key or corrupt data surfaces from
        /// Transform as a plain Exception.
        /// </summary>
        public string Decrypt(string text)
        {
            byte[] input = Convert.FromBase64String(text);
            byte[] ret = Transform(input, m_des.CreateDecryptor(m_key, m_iv));
            return m_utf8.GetString(ret);
        }

        /// <summary>
        /// Writes the whole input through the transform into memory. FlushFinalBlock emits the last
        /// block with its padding; with the default padding, 10 input bytes encrypt to 16. Position
        /// is reset to 0 so Read copies from the start, and any failure is rethrown with a prefixed
        /// message.
        /// </summary>
        private byte[] Transform(byte[] input, System.Security.Cryptography.ICryptoTransform CryptoTransform)
        {
            try
            {
                System.IO.MemoryStream memStream = new System.IO.MemoryStream();
                System.Security.Cryptography.CryptoStream crypStream = new System.Security.Cryptography.CryptoStream(memStream,
                CryptoTransform, System.Security.Cryptography.CryptoStreamMode.Write);

                crypStream.Write(input, 0, input.Length);

                crypStream.FlushFinalBlock();
                memStream.Position = 0;

                byte[] result = new byte[(int)memStream.Length];
                memStream.Read(result, 0, result.Length);
                memStream.Close();
                crypStream.Close();

                return result;
            }
            catch (Exception enew)
            {
                throw new Exception("ERROR in Transform" + enew.Message);
            }
        }
    }

    public class Verify_ASPX
    {
        /// <summary>
        /// Stores the date's tick count, encrypted and Base64-encoded, under a value named for the
        /// product and version; Get_R_Date reads it back with the same passphrase.
        /// </summary>
        private static void Write_R_Date(DateTime dt)
        {
            MyRegistry re = new MyRegistry();
            re.SubKey = "SOFTWARE" + @"\" + "VALRARIX" + @"\";
            re.ShowError = true;
            string KeyX = "Auto_Stored_Proc_Creator" + " " + "1.0.0.0";
            Encryption e = new Encryption("REGISTRY_KEY_PLACEHOLDER");
            re.Write(KeyX, e.Encrypt(dt.Ticks.ToString()));
        }

        /// <summary>
        /// Returns the stored date boxed as object, or null when the value is missing, empty,
        /// undecryptable or not a number; no failure path throws.
        /// </summary>
        private static object Get_R_Date()
        {
            try
            {
                MyRegistry re = new MyRegistry();
                re.SubKey = "SOFTWARE" + @"\" + "VALRARIX" + @"\";
                re.ShowError = true;
                string KeyX = "Auto_Stored_Proc_Creator" + " " + "1.0.0.0";

                string OName = re.Read(KeyX);

                if (OName != null && OName != "")
                {
                    Encryption e = new Encryption("REGISTRY_KEY_PLACEHOLDER");
                    string GetIt = e.Decrypt(OName);
                    DateTime Got = DateTime.Today;
                    try
                    {
                        Got = new DateTime(Convert.ToInt64(GetIt));
                    }
                    catch
                    {
                        return null;
                    }
                    return Got;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// When no date is stored, or the stored date is before today, falls back to the remote
        /// check; a stored date equal to today still passes, because Today has no time part.
        /// </summary>
        public static bool Run_Full_Verify()
        {
            // Is verified already?
            var rd = Get_R_Date();
            if (rd == null)
            {
                return Check_W();
            }
            else
            {
                DateTime Valid_Date = Convert.ToDateTime(rd);

                if (DateTime.Today <= Valid_Date)
                {
                    return true;
                }
                else
                {
                    return Check_W();
                }
            }
        }

        /// <summary>
        /// A null or past remote date fails; a valid one is written to the registry, so later runs
        /// pass without calling the server until that date is past.
        /// </summary>
        private static bool Check_W()
        {
            var getV = Run_Verifyw_check_Me_A_Date();
            if (getV == null)
            {
                return false;
            }

            DateTime Valid_Date = Convert.ToDateTime(getV);

            if (DateTime.Today <= Valid_Date)
            {
                Write_R_Date(Valid_Date);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Joins key#value pairs with ~ and encodes the result. Each value has ~ replaced by - and
        /// # by | so it cannot break the pairing, e.g. host A~B#C becomes A-B|C. Defaults remain
        /// when lookups fail, and any exception returns an empty string.
        /// </summary>
        public static string Build_Me_The_A_Parameter()
        {
            string Query = "";
            try
            {
                string sOrg1 = "No_Org1";
                string sRegisteredUser = "No_User";
                Verify_ASPX.Get_Org_Details(ref sOrg1, ref sRegisteredUser);


                // If the registry key is absent this is null, so the Replace below throws and the
                // method returns an empty string.
                string Organization = Verify_ASPX.Get_Organization();

                string sHost_Name = "No_Host", sSemiColon_Separated_IPs = "";
                Verify_ASPX.Get_IP_Details(ref sHost_Name, ref sSemiColon_Separated_IPs);

                const string separator = "~";
                const string equals = "#";

                sOrg1 = sOrg1.Replace(separator, "-");
                sOrg1 = sOrg1.Replace(equals, "|");

                sRegisteredUser = sRegisteredUser.Replace(separator, "-");
                sRegisteredUser = sRegisteredUser.Replace(equals, "|");

                Organization = Organization.Replace(separator, "-");
                Organization = Organization.Replace(equals, "|");

                sHost_Name = sHost_Name.Replace(separator, "-");
                sHost_Name = sHost_Name.Replace(equals, "|");

                sSemiColon_Separated_IPs = sSemiColon_Separated_IPs.Replace(separator, "-");
                sSemiColon_Separated_IPs = sSemiColon_Separated_IPs.Replace(equals, "|");

                sHost_Name = sHost_Name.Replace(separator, "-");
                sHost_Name = sHost_Name.Replace(equals, "|");


                // Produces
                // Org#…~User_Name#…~Org2#…~Host#…~IPs#…~Product#…~Url#No_Url~Set_Expires_Months#1.
                Query = "Org" + equals + sOrg1 + separator + "User_Name" + equals + sRegisteredUser + separator + "Org2" + equals + Organization;
                Query = Query + separator + "Host" + equals + sHost_Name + separator + "IPs" + equals + sSemiColon_Separated_IPs;
                Query = Query + separator + "Product" + equals + "Auto_Stored_Proc_Creator" + " " + "1.0.0.0";
                Query = Query + separator + "Url" + equals + "No_Url";
                Query = Query + separator + "Set_Expires_Months" + equals + "1";


                // Encrypt
                return Encrypt_Query_String.QueryStringEncode(Query);
            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// Callers append the page name directly, so the assembled address ends with a slash.
        /// </summary>
        public static string Build_Me_The_VALRARIX_Base_Url()
        {
            string reconstructme = "";
            for (int i = 1; i <= 3; i++)
            {
                reconstructme = reconstructme + "w";
            }
            string bShMe = "ple";
            string Rcx = "ven";
            string Rcr = "dor";
            string Rvc = "sam";

            reconstructme = reconstructme + "." + Rvc + bShMe + Rcx + Rcr + "." + "co";
            reconstructme = reconstructme + "." + "uk" + "." + "example";

            string Fcc = "ht";
            string Fcg = "tp";

            string VALRARIX_BASE_SERVER_URL;
            VALRARIX_BASE_SERVER_URL = Fcc + Fcg + "://" + reconstructme + @"/";
            return VALRARIX_BASE_SERVER_URL;
        }

        /// <summary>
        /// Sends the encoded parameter as A. The second host, with .co.uk replaced by .com, is
        /// tried only if the first attempt throws; a null result is returned without a retry.
        /// </summary>
        public static object Run_Verifyw_check_Me_A_Date()
        {
            string Para = "INIT";
            string EqA = "Verify" + "" + ".";

            try
            {
                Para = Build_Me_The_A_Parameter();
                return Verify_Me_A_Date(Build_Me_The_VALRARIX_Base_Url() + EqA + "aspx?A=" + Para);
            }
            catch
            {
                try
                {
                    return Verify_Me_A_Date(Build_Me_The_VALRARIX_Base_Url().Replace(".co.uk", ".com") + EqA + "aspx?A=" + Para);
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Downloads the page, takes the text between [STARTX] and [ENDX], decrypts it and parses
        /// it as ticks. The +8 skips the eight characters of [STARTX]: in x[STARTX]abc[ENDX] the
        /// start is 1+8=9, the end marker is at 12, and the result is abc. A missing end marker
        /// gives a negative length, Substring throws, and the method returns null.
        /// </summary>
        public static object Verify_Me_A_Date(string Verify_Url)
        {
            int EQX = 0;
            int EQY = 0;
            try
            {
                string s = retrieveFromURL((HttpWebRequest)System.Net.HttpWebRequest.Create(Verify_Url));
                string p = "VERIFY_KEY_PLACEHOLDER";
                EQX = s.IndexOf("[STARTX]") + 8;
                EQY = s.IndexOf("[ENDX]", EQX);
                string thisReturn = s.Substring(EQX, (EQY - EQX));

                Encryption e = new Encryption("hash" + p);
                string thisReturnd = e.Decrypt(thisReturn);


                return new DateTime(Convert.ToInt64(thisReturnd));

            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Appends each address followed by ; and then trims the final separator, so two addresses
        /// give a;b. With no addresses, or on any failure, the list is No_Ips.
        /// </summary>
        protected static void Get_IP_Details(ref string Host_Name, ref string SemiColon_Separated_IPs)
        {
            try
            {

                Host_Name = System.Net.Dns.GetHostName();
                foreach (System.Net.IPAddress m_IPAddress in System.Net.Dns.GetHostEntry(Host_Name).AddressList)
                {
                    SemiColon_Separated_IPs = SemiColon_Separated_IPs + m_IPAddress + ";";
                }

                if (SemiColon_Separated_IPs == "")
                {
                    SemiColon_Separated_IPs = "No_Ips";
                }
                else
                {
                    SemiColon_Separated_IPs = SemiColon_Separated_IPs.Substring(0, SemiColon_Separated_IPs.Length - 1);
                }

            }
            catch
            {
                SemiColon_Separated_IPs = "No_Ips";
            }
        }

        /// <summary>
        /// Reads from the first Win32_OperatingSystem instance only, because the counter skips
        /// later ones. On failure, a value assigned before the exception stays, and otherwise the
        /// caller's default stays.
        /// </summary>
        protected static void Get_Org_Details(ref string Organization, ref string RegisteredUser)
        {
            try
            {

                System.Management.ManagementClass myManClass
                    = new System.Management.ManagementClass("Win32_OperatingSystem");
                System.Management.ManagementObjectCollection myManObjCol = myManClass.GetInstances();
                int count = 1;
                foreach (System.Management.ManagementObject myManObj in myManObjCol)
                {
                    if (count == 1)
                    {
                        Organization = myManObj["Organization"].ToString();
                        RegisteredUser = myManObj["RegisteredUser"].ToString();
                    }
                    count++;
                }
            }
            catch
            {
                // Nothing
            }
        }

        /// <summary>
        /// Returns No_Org2 only when the read throws; a missing value yields the empty default, and
        /// a missing key yields null.
        /// </summary>
        protected static string Get_Organization()
        {
            string RetVal = "No_Org2";

            try
            {
                RetVal = (string)Microsoft.Win32.Registry.GetValue
                        (@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows NT\CurrentVersion", @"RegisteredOrganization", "");
            }
            catch
            {
                // Nothing
            }

            return RetVal;
        }

        /// <summary>
        /// Returns the whole response body as text; non-success status codes throw WebException
        /// from GetResponse, which callers catch.
        /// </summary>
        protected static string retrieveFromURL(HttpWebRequest request)
        {
            var httpResponse = (HttpWebResponse)request.GetResponse();
            var reader = new StreamReader(httpResponse.GetResponseStream());
            var retSource = reader.ReadToEnd();
            return retSource;
        }

    }

    /// <summary>
    /// JsonConvert maps each element of the advert array onto these properties by name.
    /// </summary>
    public class Adverts
    {
        public string ImageUrl { get; set; }
        public string LinkUrl { get; set; }
    }

}
