// A stand-in for Windows Management Instrumentation (System.Management), which this machine
// lacks and Mono leaves unimplemented. It holds only what SmartFlash calls, and answers
// "SELECT * FROM <class>" from wmi.xml beside the running program: each child of its root is
// one instance, its element name the class (matched without regard to case, as WMI does), its
// attributes the properties.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace System.Management
{
    public class EnumerationOptions
    {
        public EnumerationOptions(object context, TimeSpan timeout, int blockSize, bool rewindable, bool returnImmediately,
            bool useAmendedQualifiers, bool ensureLocatable, bool prototypeOnly, bool directRead, bool enumerateDeep)
        {
        }
    }

    public class ManagementBaseObject
    {
        private readonly XmlElement instance;

        internal ManagementBaseObject(XmlElement instance)
        {
            this.instance = instance;
        }

        /// <summary>
        /// The property's value, or null where the instance has no such property.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                XmlAttribute property = instance.Attributes[propertyName];
                return property == null ? null : property.Value;
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(XmlElement instance) : base(instance)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementBaseObject> instances;

        internal ManagementObjectCollection(List<ManagementBaseObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return instances.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private const string Select = "SELECT * FROM ";
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectSearcher(string scope, string queryString, EnumerationOptions options) : this(queryString)
        {
        }

        public ManagementObjectCollection Get()
        {
            if (!queryString.StartsWith(Select, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only SELECT * FROM <class> is answered: " + queryString);
            string className = queryString.Substring(Select.Length).Trim();

            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi.xml"));
            List<ManagementBaseObject> instances = new List<ManagementBaseObject>();
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node is XmlElement && string.Equals(node.Name, className, StringComparison.OrdinalIgnoreCase))
                    instances.Add(new ManagementObject((XmlElement)node));
            }
            return new ManagementObjectCollection(instances);
        }

        public void Dispose()
        {
        }
    }
}
