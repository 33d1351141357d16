// Stand-in for System.Management (WMI), whose queries Mono doesn't implement. Just the members
// Sup.exe uses: "SELECT * FROM <class>" queries, with or without a scope, answered from
// ManagementStandIn.xml beside the program, which describes the Windows machine this one stands
// for: one element a class, its attributes the properties of the one object the class holds.
namespace System.Management
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObject
    {
        private readonly XElement element;

        internal ManagementObject(XElement element)
        {
            this.element = element;
        }

        public object this[string propertyName]
        {
            get
            {
                XAttribute attribute = element.Attribute(propertyName);
                if (attribute == null)
                {
                    throw new ManagementException("Not found: " + element.Name + "." + propertyName);
                }
                return attribute.Value;
            }
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectSearcher(string scope, string queryString) : this(queryString)
        {
        }

        public IEnumerable<ManagementObject> Get()
        {
            Match query = Regex.Match(queryString, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!query.Success)
            {
                throw new ManagementException("Invalid query: " + queryString);
            }
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ManagementStandIn.xml");
            return XElement.Load(file).Elements(query.Groups[1].Value).Select(e => new ManagementObject(e)).ToList();
        }
    }
}
