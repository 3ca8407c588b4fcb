// Stand-in for Windows' WMI (System.Management), which Mono does not implement: ManagementClass(name).GetInstances()
// answers the instances of that Win32 class from a JSON file (path in the WMI_DATA_FILE environment variable),
// an object of class name -> array of instances, each an object of property name -> value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class ManagementBaseObject : IDisposable
    {
        private readonly JObject _properties;

        internal ManagementBaseObject(JObject properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// A property held as a JSON array or object gives null here, while System.Management
        /// returns array-valued WMI properties as .NET arrays; a missing name throws, as it does
        /// there.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            var value = _properties[propertyName] as JValue;
            if (value == null && !_properties.ContainsKey(propertyName))
            {
                throw new ManagementException($"Not found: {propertyName}");
            }
            return value?.Value;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(IEnumerable<ManagementBaseObject> objects)
        {
            _objects = objects.ToList();
        }

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementClass : IDisposable
    {
        private readonly string _className;

        public ManagementClass(string className)
        {
            _className = className;
        }

        public ManagementObjectCollection GetInstances()
        {
            var path = Environment.GetEnvironmentVariable("WMI_DATA_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new ManagementException($"WMI data file not found: '{path}'");
            }
            var instances = JObject.Parse(File.ReadAllText(path))[_className] as JArray ?? new JArray();
            return new ManagementObjectCollection(instances.OfType<JObject>().Select(x => new ManagementBaseObject(x)));
        }

        public void Dispose()
        {
        }
    }
}
