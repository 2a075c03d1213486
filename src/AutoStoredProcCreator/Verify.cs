/*
 * Decides whether the program counts as verified: one check always passes, while the other reads
 * the machine's registered organization through WMI and the registry and weighs it against a date
 * cutoff.
 */
using System;
using System.Management;

namespace AutoStoredProcCreator
{
    class Verify
    {
        /// <summary>
        /// Copies Organization and RegisteredUser from only the first operating-system instance WMI
        /// returns; an exception is swallowed and leaves both ref values as passed in.
        /// </summary>
        protected static void Get_Org_Details(ref string Organization, ref string RegisteredUser)
        {
            try
            {
                ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
                int counter = 1;
                foreach (ManagementObject mbo in mc.GetInstances())
                {
                    if (counter == 1)
                    {
                        Organization = mbo["Organization"].ToString();
                        RegisteredUser = mbo["RegisteredUser"].ToString();
                    }
                    counter++;
                }
            }
            catch { }
        }

        protected static string Get_Organization()
        {
            string organization = "";

            // A missing value yields the empty default, and a missing key or other failure is
            // caught, so the result stays empty.
            try { organization = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows NT\\CurrentVersion", "RegisteredOrganization", "").ToString(); }
            catch { }

            return organization;
        }

        public static bool Verify_Me()
        {
            return true;
        }

        public static bool Verify_Me_Local_Fendeza_Taltedex()
        {
            string year = "11";
            string month = "01";
            bool verified = false;

            //Find Organization and RegisteredUser details 
            string organization = "";
            string registeredUser = "";
            Get_Org_Details(ref organization, ref registeredUser);
            string organization2 = Get_Organization();
            // If either source contains the concatenated substring, ignoring case, verified is
            // set.
            if (organization2.ToLower().IndexOf("con" + "toso") >= 0 || organization.ToLower().IndexOf("con" + "toso") >= 0)
            {
                verified = true;
            }
            DateTime dateTime = DateTime.Today;

            string day = "01";
            

            // On or after the cutoff day the result becomes false whatever matched above; the date
            // string is parsed with the current culture.
            if (dateTime >= Convert.ToDateTime(day + "/" + month + "/20" + year))
                verified = false;

            // An exact, case-sensitive registry organization match overrides both checks and
            // returns true.
            if (organization2 == "Fabrikam")
                verified = true;

            return verified;
        }
    }
}
