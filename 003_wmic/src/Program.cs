using System;
using System.Collections.Specialized;
using System.Linq;
using System.Management;
using System.Configuration;
using System.IO;



// this program can execute a WMI query called by a remote server
// it generate a result to standart output
// you can execute it to a lot of Windows running WMI resource on your LAN
// Remark : I still don't know how to use WMI function on a remote computer
//          without authentication
//          In fact it's really usefull when you have a user password
//          And you have to specify domain name when logging too.
//          Without it, you cannot get information on a remote computer.
// Notes to compile this :
// csc Program.cs /reference:System.Management.dll /reference:System.Configuration.dll

namespace wmic
{
    public struct program_args
    {
        public string hostname;
        public string query;
        public string ns;
        public string delim;

        public string user;
        public string domain;
        public string pass;
    }



    class Program
    {
        static ConnectionOptions aConnectionOptions;
        static program_args localargs = new program_args();
        static string logfile_key = "log_output_file";
        static string logfile_setting;
        static string logoutput_key = "log_output";
        static bool logoutput = true;

        static void Main(string[] args)
        {

            // get configuration
            NameValueCollection appSettings = ConfigurationManager.AppSettings;

            logfile_setting = appSettings[Program.logfile_key];

            // bool.Parse throws when the "log_output" setting is missing or not "true"/"false",
            // before any argument is read.
            Program.logoutput = bool.Parse(appSettings[Program.logoutput_key]);

            // parse command line arguments
            parse_args(args);

            //connect to remote server
            aConnectionOptions = new ConnectionOptions();
            if (localargs.hostname.ToLower() != "localhost")
            {
                if (localargs.hostname != "127.0.0.1")
                {
                    // The user "####" is a sentinel for a remote connection made without explicit
                    // credentials.
                    if (localargs.user != "####")
                    {
                        aConnectionOptions.Username = localargs.domain + "\\" + localargs.user;
                        aConnectionOptions.Password = localargs.pass;
                    }
                    else
                    {
                        Wlog("wmi connexion without user");
                    }
                }
            }

            // The password is never written to the log; a fixed mask is logged in its place.
            Wlog(string.Format("wmi connexion : user={0}, domain={1}, password={2}", localargs.user, localargs.domain, "****"));

            //Connect to remote WMI
            ManagementScope aManagementScope =
                new ManagementScope("\\\\" + localargs.hostname + localargs.ns, aConnectionOptions);

            Wlog("Management set to \\\\" + localargs.hostname + localargs.ns);

            try
            {
                //Make the connection
                aManagementScope.Connect();

                //Modify The query to make it compatible

                localargs.query = localargs.query.Replace("\\\"", "\"");

                ObjectQuery aObjectQuery =
                    new ObjectQuery(localargs.query);

                ManagementObjectSearcher aManagementObjectSearcher =
                    new ManagementObjectSearcher(aManagementScope, aObjectQuery);
                ManagementObjectCollection aManagementObjectCollection = aManagementObjectSearcher.Get();

                int cptr = 0;
                int ptrproperty = 0;
                // The counter makes the class name and header row print only for the first
                // returned object; an empty result prints nothing at all.
                foreach (ManagementObject aManagementObject in aManagementObjectCollection)
                {
                    ptrproperty = 0;
                    if (cptr == 0)
                    {
                        //Inform the namespace and the class that we have used only once
                        Console.Out.WriteLine("CLASS: {0}", aManagementObject.ClassPath.ClassName);

                        //print each property from the model
                        foreach (System.Management.PropertyData property in aManagementObject.Properties)
                        {
                            // The delimiter goes before every property except the first, so a row
                            // never starts or ends with it.
                            if (ptrproperty > 0)
                            {
                                Console.Out.Write(localargs.delim);
                            }
                            Console.Out.Write("{0}", property.Name);
                            ptrproperty++;
                        }
                        // Add closing return line
                        Console.Out.Write(Console.Out.NewLine);
                    }

                    // print each property values

                    ptrproperty = 0;
                    foreach (System.Management.PropertyData property in aManagementObject.Properties)
                    {
                        if (ptrproperty > 0)
                        {
                            Console.Out.Write(localargs.delim);
                        }
                        // A null property value prints as an empty field, keeping the column count
                        // the same on every row.
                        Console.Out.Write("{0}", property.Value);
                        ptrproperty++;
                    }
                    // Add closing return line
                    Console.Out.Write(Console.Out.NewLine);
                    cptr++;
                }

            }
            catch (Exception ex)
            {
                Console.Out.WriteLine("Exception launch :");
                Console.Out.WriteLine(ex.Message);
                wmic.Program.Wlog(ex.Message);
                // Catch any kind of error (syntax error, access denied...)
                System.Environment.Exit(1);
            }

            //Generate a success error code (not the expected value from the WMI query)
             System.Environment.Exit(0);

        }


        private static void Wlog( string line)
        {
            if (logoutput == true)
            {
                // Each log line reopens the file in append mode, so earlier runs are kept and
                // nothing stays open between calls.
                using (StreamWriter w = File.AppendText(Program.logfile_setting))
                {
                    // The line text is appended after the format string is built, so braces in the
                    // message are written literally rather than parsed as placeholders.
                    w.WriteLine(String.Format("{0} {1} ", System.DateTime.Now.ToLongTimeString(), System.DateTime.Now.ToLongDateString()) + line);
                }
            }
        }


        private static void parse_args(string[] args)
        {
            bool nextarg_user = false;
            bool nextarg_ns = false;
            bool user_specified = false;

            // Defaults are set before parsing so a missing "--namespace" still yields a usable
            // scope path, and a missing host means this machine.
            localargs.ns = "\\root\\cimv2";
            localargs.hostname = "localhost";
            // print arguments if log is in use
            if (logoutput)
            {
                wmic.Program.Wlog(string.Format("WMIC Arguments :"));
                bool hide_next = false;
                foreach (string env_arg in args)
                {
                    wmic.Program.Wlog(string.Format("{0}", hide_next ? "****" : env_arg));
                    // The flag is recomputed for every argument, so only the one value directly
                    // after "-u" is masked.
                    hide_next = env_arg.ToLower().Trim() == "-u";
                }
            }


            // the next characters are customisable to a non random value
            // that way you can use out of character the delimitation of the output
            // of the class properties values.
            // as the result of the program is to standart output you can redirect
            // The output to a file and use his content as a table view
            // Example : WMIC mon_host "select * from Win32_ProcessesWHERE ProcessId = 2" > test
            //
            localargs.delim = "|";

            // parse the command arguments
            foreach (var pname in args)
            {
                // The value that follows "-u" holds the password, so it is masked in the log here
                // and in the argument dump above.
                wmic.Program.Wlog(string.Format("Argument : {0}", (nextarg_user ? "****" : pname)));
                // Arguments are matched case-insensitively and ignoring surrounding spaces, so
                // "-U" and " --Namespace" are recognised.
                switch (pname.ToLower().Trim())
                {
                    case "wmic": break;     // call by the name of the program
                    case "--namespace":
                        nextarg_ns = true;
                        break;  // The next argument will be the namespace
                    case "-u":
                        nextarg_user = true;
                        break; // the next argument will be user
                    default:
                        {
                            // Each flag consumes exactly one following argument; any other
                            // argument that is neither a flag value nor a host is taken as the
                            // query, and a later one replaces an earlier one.
                            if (nextarg_user == true)
                            {
                                wmic.Program.Wlog(string.Format("Processing the user"));

                                // Analyse the user
                                nextarg_user = false;
                                // Set the local user
                                localargs.domain = "";
                                localargs.user = "";
                                localargs.pass = "";


                                // User Analyses
                                if (pname.Trim().ToLower() == "local")
                                {
                                    localargs.domain = "local";
                                    localargs.user = "local";
                                    localargs.pass = "local";
                                    user_specified = true;
                                    continue;
                                }


                                // The text after the first '%' is the password, e.g.
                                // "dom\bob%secret" gives pass "secret"; text after a second '%' is
                                // ignored, and without any '%' the password stays empty.
                                string[] splitpass = pname.Split('%');
                                if (splitpass.Length > 1)
                                {
                                    localargs.pass = splitpass[1];
                                }
                                
                                // Both '\' and '/' separate domain from user, so "dom/bob" and
                                // "dom\bob" both give domain "dom" and user "bob"; without a
                                // separator the domain stays empty.
                                string[] splituser = splitpass[0].Split(new[] { '\\', '/' });
                                if (splituser.Length > 1)
                                {
                                    localargs.domain = splituser[0];
                                    localargs.user = splituser[1];
                                }
                                else
                                {
                                    localargs.user = splituser[0];
                                }           
                                user_specified = true;

                            }
                            else if (nextarg_ns == true)
                            {
                                wmic.Program.Wlog(string.Format("Processing the namespace"));
                                // Analyse the namespace
                                // namespace need to be uncomplicated to use wmi library construction function

                                if (pname.StartsWith("\\") == false)
                                {
                                    localargs.ns = "\\" + pname;
                                }
                                else
                                {
                                    localargs.ns = pname;
                                }
                                wmic.Program.Wlog(string.Format("ns set to : {0}", localargs.ns));

                                localargs.ns = localargs.ns.Replace('/', '\\');
                                wmic.Program.Wlog(string.Format("ns corrected into {0}", localargs.ns));
                                
                                nextarg_ns = false;                                
                            }
                            // Analyse what can be a host
                            else if (pname.StartsWith("\\\\") || pname.StartsWith("//"))
                            {
                                // Only the first two characters of the argument are dropped before
                                // the rest is kept as the host name, so "//server" gives "server".
                                localargs.hostname = pname.Substring(2); // remove the two first anti-slash
                                wmic.Program.Wlog(string.Format("Hostname set to : {0}", localargs.hostname));
                            }

                            // Analyse what can be a query
                            else
                            {
                                localargs.query = pname;
                                wmic.Program.Wlog(string.Format("Query set to : {0}", localargs.query));
                            }

                            break;

                        };

                }
            }


            // force to localhost -- doesnt need password or domain
            if (localargs.hostname.ToLower() == "localhost" || localargs.hostname == "127.0.0.1")
            {
                localargs.domain = "local";
                localargs.user = "local";
                localargs.pass = "local";
                user_specified = true; // force not to enter if next loop
            }

            // With no "-u" argument the user becomes "local", which Main then passes as the
            // connection user name for a remote host.
            if (user_specified == false)
            {
                localargs.domain = "local";
                localargs.user = "local";
                localargs.pass = "local";
            }





        }

    }
}
