// Stand-in for System.Management on machines that have no WMI service: only the members that
// 003_wmic calls. It serves this machine alone, in the namespace root\cimv2, and one class,
// Win32_Process, read from the processes running now. Credentials are taken as given.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ManagementScope
    {
        private readonly string path;

        public ManagementScope(string path, ConnectionOptions options)
        {
            this.path = path;
        }

        // The path is \\<host>\<namespace>
        public void Connect()
        {
            string[] parts = path.TrimStart('\\').Split(new[] { '\\' }, 2);
            string host = parts[0].ToLower();
            // Any other host, including the "." that real WMI accepts for this machine, gets the
            // RPC error here, where real WMI would try to connect to it.
            if (host != "localhost" && host != "127.0.0.1" && host != Environment.MachineName.ToLower())
                throw new ManagementException("The RPC server is unavailable.");
            if (parts.Length < 2 || parts[1].ToLower() != "root\\cimv2")
                throw new ManagementException("Invalid namespace");
        }
    }

    public class ObjectQuery
    {
        internal readonly string text;

        public ObjectQuery(string query)
        {
            text = query;
        }
    }

    public class ManagementPath
    {
        public string ClassName { get; internal set; }
    }

    public class PropertyData
    {
        public string Name { get; internal set; }
        public object Value { get; internal set; }
    }

    public class ManagementObject
    {
        public ManagementPath ClassPath { get; } = new ManagementPath();
        public List<PropertyData> Properties { get; } = new List<PropertyData>();
    }

    public class ManagementObjectCollection : List<ManagementObject> { }

    public class ManagementObjectSearcher
    {
        // SELECT * | <prop>[, <prop>...] FROM <class> [WHERE <prop> = <number> | '<text>' | "<text>"]
        private static readonly Regex Wql = new Regex(
            @"^\s*select\s+(?<props>\*|\w+(\s*,\s*\w+)*)\s+from\s+(?<class>\w+)" +
            @"(\s+where\s+(?<key>\w+)\s*=\s*((?<value>\d+)|'(?<value>[^']*)'|""(?<value>[^""]*)""))?\s*$",
            RegexOptions.IgnoreCase);
        private static readonly string[] Win32ProcessProperties = { "Name", "ProcessId" };

        private readonly ObjectQuery query;

        /// <summary>
        /// The scope is ignored, unlike the real searcher, which runs the query in that scope;
        /// processes always come from this machine.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match match = Wql.Match(query.text);
            if (!match.Success)
                throw new ManagementException("Invalid query");
            if (!match.Groups["class"].Value.Equals("Win32_Process", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Invalid class");
            string[] names = match.Groups["props"].Value == "*" ? Win32ProcessProperties
                : match.Groups["props"].Value.Split(',').Select(Property).ToArray();
            string key = match.Groups["key"].Success ? Property(match.Groups["key"].Value) : null;

            ManagementObjectCollection result = new ManagementObjectCollection();
            foreach (Process process in Process.GetProcesses())
            {
                ManagementObject item = new ManagementObject();
                item.ClassPath.ClassName = "Win32_Process";
                try
                {
                    if (key != null && !Convert.ToString(Read(process, key)).Equals(match.Groups["value"].Value, StringComparison.OrdinalIgnoreCase))
                        continue;
                    item.Properties.AddRange(names.Select(name => new PropertyData { Name = name, Value = Read(process, name) }));
                }
                catch (InvalidOperationException)
                {
                    continue; // the process ended while it was read
                }
                result.Add(item);
            }
            return result;
        }

        // The property's own name, whatever the letter case it is asked in
        private static string Property(string name)
        {
            string found = Array.Find(Win32ProcessProperties, p => p.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));
            if (found == null)
                throw new ManagementException("Invalid query");
            return found;
        }

        private static object Read(Process process, string name)
        {
            // Name is the process name as .NET reports it, without the ".exe" that real WMI shows
            // in Win32_Process.Name.
            return name == "Name" ? process.ProcessName : (object)(uint)process.Id;
        }
    }
}
