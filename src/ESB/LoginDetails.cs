/*
 * Holds one process-wide set of bus login credentials: a host list with a rotating selection, a
 * user name, a password, a provider id, a company and a service id that is filled in later. Each
 * Set overload builds an instance through a private constructor and hands it to Set(LoginDetails).
 * Callers then read that instance back through Get. Set must run before Get, because Get ends the
 * process when nothing is stored. Callers move between hosts by calling NextHost and then GetHost.
 */
using System;
using System.Collections.Generic;
using MelreLio.JsonLib;
using MelreLio.Logging;
namespace MelreLio.ESB
{
    // Encapsulate login credentials into a nice portable object
    // also life easier with format of the credentials concentrated.
    // Static singleton design to ensure only login once per
    // application. Service components users need to Set the login
    // credentials first.
    public class LoginDetails
    {
        /// <summary>
        /// The shared instance; a later Set replaces it outright, so every caller of Get sees the
        /// newest one.
        /// </summary>
        private static LoginDetails ld;
        private List<string> hosts;
        private string username;
        private string password;
        private string providerId;
        private string company;
        private string serviceId;
        /// <summary>
        /// Index into hosts of the host that GetHost returns; it starts at 0 and only NextHost
        /// moves it.
        /// </summary>
        private int    hostSelect;


        // Return whether login details exist
        public static bool has()
        {
            return (ld != null);
        }

        // Get the stored login details
        public static LoginDetails Get()
        {
            // When nothing is stored, the message is written and the process exits with code 1, so
            // Get never returns null to a caller.
            if (ld == null)
            {
                Console.Write("Set LoginDetails before using it");
                Environment.Exit(1);
            }
            return (ld);
        }


        // Set login from LoginDetails object
        public static void Set(LoginDetails lo)
        {
            // Replaces any stored instance; passing null makes has() false again, and the next Get
            // then ends the process.
            ld = lo;
        }

        // Set login details with separate arguments,
        // some with defaults
        public static void Set(string host,
                               string username,
                               string password,
                               string providerId,
                               string company)
        {
            // Each Set overload builds a fresh instance, so the service id and host selection of
            // any earlier instance are dropped.
            Set(new LoginDetails(host,
                                 username,
                                 password,
                                 providerId,
                                 company));
        }

        /// <summary>
        /// Leaves the company at the fixed default string that the four-argument constructor sets.
        /// </summary>
        public static void Set(string host,
                               string username,
                               string password,
                               string providerId)
        {
            Set(new LoginDetails(host,
                                 username,
                                 password,
                                 providerId));
        }

        public static void Set(string host,
                               string username,
                               string password)
        {
            // Passes an empty provider id, and the four-argument constructor it reaches fills in
            // the fixed default company.
            Set(new LoginDetails(host,
                                 username,
                                 password,
                                 ""));
        }


        public static void Set(List<string> hosts,
                               string       username,
                               string       password,
                               string       providerId,
                               string       company)
        {
            Set(new LoginDetails(hosts,
                                 username,
                                 password,
                                 providerId,
                                 company));
        }

        public static void Set(List<string> hosts,
                                string        username,
                                string        password,
                                string        providerId)
        {
            Set(new LoginDetails(hosts,
                                 username,
                                 password,
                                 providerId));
        }

        public static void Set(List<string> hosts,
                               string       username,
                               string       password)
        {
            Set(new LoginDetails(hosts,
                                 username,
                                 password,
                                 ""));
        }

        // Private Constructors
        private LoginDetails(string host,
                             string username,
                             string password,
                             string providerId)
        {
            // A single host is wrapped in a one-item list, so GetHost and NextHost behave the same
            // for both constructor families.
            this.hosts = new List<string>() { host };
            this.username      = username;
            this.password      = password;
            this.providerId    = providerId;
            this.company       = "examplecorp";
            // Service id starts empty in every constructor; SetServiceId is the only way to change
            // it.
            this.serviceId     = "";
            this.hostSelect    = 0;
        }

        private LoginDetails(string host,
                             string username,
                             string password,
                             string providerId,
                             string company)
        {
            this.hosts = new List<string>() { host };
            this.username      = username;
            this.password      = password;
            this.providerId    = providerId;
            this.company       = company;
            this.serviceId     = "";
            this.hostSelect    = 0;
        }

        private LoginDetails(List<string> hosts,
                             string       username,
                             string       password,
                             string       providerId)
        {
            // The caller's list object is kept as it is, not copied, so later changes to that list
            // change which hosts GetHost and NextHost see.
            this.hosts = hosts;
            this.username      = username;
            this.password      = password;
            this.providerId    = providerId;
            this.company       = "examplecorp";
            this.serviceId     = "";
            this.hostSelect    = 0;
        }

        private LoginDetails(List<string> hosts,
                             string       username,
                             string       password,
                             string       providerId,
                             string       company)
        {
            this.hosts = hosts;
            this.username      = username;
            this.password      = password;
            this.providerId    = providerId;
            this.company       = company;
            this.serviceId     = "";
            this.hostSelect    = 0;
        }

        #region Gets and Sets

        // Service Id is only set after first successful login.
        public void SetServiceId(string serviceId)
        {
            this.serviceId = serviceId;
        }

        public string GetServiceId()
        {
            return (serviceId);
        }

        public string GetHost()
        {
            // Indexes the list directly, so an empty hosts list throws ArgumentOutOfRangeException
            // here.
            return (hosts[hostSelect]);
        }

        public void NextHost()
        {
            if (hosts.Count > 1)
            {
                // Wraps round the list: with three hosts the index goes 0, 1, 2, then back to 0;
                // with one host nothing changes and nothing is logged.
                hostSelect = (hostSelect + 1) % hosts.Count;
                Log.LogInfo("selecting alternative host " + hosts[hostSelect]);
            }
        }

        public string GetUsername()
        {
            return (username);
        }

        public string GetPassword()
        {
            return (password);
        }

        public string GetProviderId()
        {
            return (providerId);
        }

        public string GetCompany()
        {
            return (company);
        }

        #endregion

        // Log the login details for debugging purposes
        public JsonObject AsJson()
        {
            JsonObject j = new JsonObject();
            j.AddString("host", GetHost());
            // Both the currently selected host and the full list are written, so the output shows
            // which alternative is in use.
            j.AddStringArray("hosts", hosts);
            j.AddString("username", username);
            j.AddString("password", password);
            j.AddString("providerId", providerId);
            j.AddString("company", company);
            return (j);
        }
    }
}
