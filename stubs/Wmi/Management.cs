// Stand-in for WMI (the framework's System.Management), which Windows serves and Mono does not.
// It declares only what TelveTia's ObsalinApi calls, and answers for the classes it queries with
// values from environment variables (see README.md), read at each query, with plausible defaults.
// WmiMonitorBrightness and MSAcpi_ThermalZoneTemperature have an instance only when their variable
// is set, as on a PC whose firmware does not offer them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementClass
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(path);
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string query)
        {
            this.query = query;
        }

        /// <summary>
        /// The scope is dropped here, unlike WMI, which queries the given namespace.
        /// </summary>
        public ManagementObjectSearcher(string scope, string query) : this(query)
        {
        }

        public ManagementObjectCollection Get()
        {
            // Only the class name after FROM is used, so WHERE clauses and selected properties are
            // ignored. An unknown class gives an empty collection here, unlike WMI, which throws a
            // ManagementException.
            return new ManagementObjectCollection(Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private static readonly Dictionary<string, string[][]> classes =
            new Dictionary<string, string[][]>(StringComparer.OrdinalIgnoreCase)
        {
            // property, variable, default (null: no instance unless the variable is set)
            { "Win32_OperatingSystem", new[] { new[] { "Caption", "WMI_OS_CAPTION", "Microsoft Windows 10 Enterprise LTSC" },
                                               new[] { "Version", "WMI_OS_VERSION", "10.0.19044" } } },
            { "Win32_BIOS", new[] { new[] { "SerialNumber", "WMI_BIOS_SERIAL", "5CD1234XYZ" } } },
            { "Win32_Processor", new[] { new[] { "ProcessorId", "WMI_PROCESSOR_ID", "BFEBFBFF000906EA" } } },
            { "Win32_ComputerSystemProduct", new[] { new[] { "Name", "WMI_PRODUCT_NAME", "Embedded Touch PC 15" },
                                                     new[] { "UUID", "WMI_PRODUCT_UUID", "4C4C4544-0042-3510-8052-B2C04F4D3232" } } },
            { "WmiMonitorBrightness", new[] { new[] { "CurrentBrightness", "WMI_MONITOR_BRIGHTNESS", null } } },
            { "MSAcpi_ThermalZoneTemperature", new[] { new[] { "CurrentTemperature", "WMI_THERMAL_ZONE_TEMP", null } } },
        };

        private readonly List<ManagementObject> instances = new List<ManagementObject>();

        internal ManagementObjectCollection(string className)
        {
            string[][] properties;
            if (!classes.TryGetValue(className, out properties)) return;
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (string[] p in properties)
                values[p[0]] = Environment.GetEnvironmentVariable(p[1]) ?? p[2];
            if (values.Values.All(v => v != null)) instances.Add(new ManagementObject(values));
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        internal ManagementObject(Dictionary<string, object> values)
        {
            Properties = new PropertyDataCollection(values);
        }

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
        }

        public object GetPropertyValue(string propertyName)
        {
            return Properties[propertyName].Value;
        }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData(values[propertyName]); }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
