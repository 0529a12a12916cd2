// Stand-in for the part of the framework's System.Management (WMI) that the dialog calls, for
// machines without WMI: Win32_PhysicalMedia is read from Linux's /sys/block.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only a query ending in FROM Win32_PhysicalMedia is served; any other query throws
            // NotSupportedException in this stub, where System.Management would pass it to WMI.
            if (!this.queryString.EndsWith("FROM Win32_PhysicalMedia", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException(this.queryString);
            }
            List<ManagementObject> media = new List<ManagementObject>();
            string[] devices = Directory.GetDirectories("/sys/block");
            Array.Sort(devices, StringComparer.Ordinal);
            foreach (string device in devices)
            {
                string file = Path.Combine(device, "serial");
                if (!File.Exists(file))
                {
                    file = Path.Combine(device, "device/serial");
                }
                string serial = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
                ManagementObject medium = new ManagementObject();
                medium.properties["SerialNumber"] = serial == "" ? null : serial;
                media.Add(medium);
            }
            return new ManagementObjectCollection(media);
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return this.objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException in this stub, unlike
            // System.Management, which throws ManagementException.
            get { return this.properties[propertyName]; }
        }
    }
}
