// Stand-in for System.Management: WMI is a service of Windows, and Mono's System.Management throws
// NotImplementedException for every call. This assembly answers the calls that the program makes
// from a small repository read from wmi-repository.txt beside it. Only the members that the
// program calls are here.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace System.Management
{
    public enum ManagementStatus
    {
        NoError = 0,
        InvalidClass = -2147217392,
        InvalidNamespace = -2147217394,
        InvalidQuery = -2147217385,
    }

    public enum TextFormat
    {
        Mof,
    }

    /// <summary>
    /// Carries only a message, which here begins with the status name; System.Management's
    /// exception also exposes the status as ErrorCode.
    /// </summary>
    public class ManagementException : Exception
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Namespace, then class, then the instances, each a list of properties whose first is the key.
    /// </summary>
    static class Repository
    {
        static readonly StringComparer Names = StringComparer.OrdinalIgnoreCase;

        internal static readonly Dictionary<string, Dictionary<string, List<PropertyData[]>>> Namespaces = Load();

        static Dictionary<string, Dictionary<string, List<PropertyData[]>>> Load()
        {
            var namespaces = new Dictionary<string, Dictionary<string, List<PropertyData[]>>>(Names);
            var file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Repository).Assembly.CodeBase).LocalPath), "wmi-repository.txt");
            foreach (var fields in File.ReadAllLines(file).Where(l => !l.StartsWith("#")).Select(l => l.Split('|')).Where(f => f.Length > 1))
            {
                if (!namespaces.TryGetValue(fields[0], out var classes))
                {
                    namespaces[fields[0]] = classes = new Dictionary<string, List<PropertyData[]>>(Names);
                }
                if (!classes.TryGetValue(fields[1], out var instances))
                {
                    classes[fields[1]] = instances = new List<PropertyData[]>();
                }
                if (fields.Length > 2)
                {
                    // Every value is kept as the text after the first '=', so it is always a
                    // string, whereas System.Management gives each property its CIM type, such as
                    // an integer.
                    instances.Add(fields.Skip(2).Select(p => p.Split(new[] { '=' }, 2)).Select(p => new PropertyData(p[0], p[1])).ToArray());
                }
            }
            return namespaces;
        }

        internal static ManagementStatus Find(ManagementPath path, out List<PropertyData[]> instances)
        {
            instances = null;
            if (!Namespaces.TryGetValue(path.NamespacePath, out var classes))
            {
                return ManagementStatus.InvalidNamespace;
            }
            return classes.TryGetValue(path.ClassName ?? "", out instances) ? ManagementStatus.NoError : ManagementStatus.InvalidClass;
        }
    }

    public class ManagementPath
    {
        /// <summary>
        /// A namespace path, with or without a leading \\server.
        /// </summary>
        public ManagementPath(string path)
        {
            // Only a leading \\server\ is stripped, so a class or key after a colon stays in
            // NamespacePath, whereas System.Management parses a full path into namespace, class
            // and key.
            this.NamespacePath = Regex.Replace(path, @"^\\\\[^\\]*\\", "");
        }

        public string NamespacePath { get; }

        public string ClassName { get; set; }

        internal string Key { get; set; }

        public ManagementPath Clone() => (ManagementPath)this.MemberwiseClone();

        public override string ToString()
            => $@"\\{Environment.MachineName}\{this.NamespacePath}" + (this.ClassName == null ? "" : ":" + this.ClassName + this.Key);
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            this.Path = new ManagementPath(path);
        }

        public ManagementPath Path { get; }

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            if (!Repository.Namespaces.ContainsKey(this.Path.NamespacePath))
            {
                throw new ManagementException($"{ManagementStatus.InvalidNamespace}: {this.Path}");
            }
            this.IsConnected = true;
        }
    }

    public class ManagementClass : IDisposable
    {
        private readonly ManagementPath path;

        public ManagementClass(ManagementPath path)
        {
            this.path = path;
        }

        public void Get()
        {
            var status = Repository.Find(this.path, out _);
            if (status != ManagementStatus.NoError)
            {
                throw new ManagementException($"{status}: {this.path}");
            }
        }

        /// <summary>
        /// Releases nothing here, unlike System.Management, where disposing frees the underlying
        /// WMI object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// WQL of the form SELECT * FROM class, or SELECT property, ... FROM class.
    /// </summary>
    public class SelectQuery
    {
        public SelectQuery(string queryString)
        {
            var match = Regex.Match(queryString, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ArgumentException($"{ManagementStatus.InvalidQuery}: {queryString}");
            }
            this.ClassName = match.Groups[2].Value;
            this.SelectedProperties = match.Groups[1].Value.Trim() == "*" ? null : match.Groups[1].Value.Split(',').Select(p => p.Trim()).ToArray();
        }

        public string ClassName { get; }

        internal string[] SelectedProperties { get; }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public class ManagementBaseObject : IDisposable
    {
        internal ManagementBaseObject(string className, IEnumerable<PropertyData> properties)
        {
            this.ClassName = className;
            this.Properties = properties.ToList();
        }

        internal string ClassName { get; }

        public IReadOnlyList<PropertyData> Properties { get; }

        public string GetText(TextFormat format)
            => $"instance of {this.ClassName}\n{{\n{string.Concat(this.Properties.Select(p => $"\t{p.Name} = \"{p.Value}\";\n"))}}};";

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(ManagementPath path, IEnumerable<PropertyData> properties)
            : base(path.ClassName, properties)
        {
            this.Path = path;
        }

        public ManagementPath Path { get; }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator() => this.objects.GetEnumerator();
    }

    public class ObjectReadyEventArgs : EventArgs
    {
        internal ObjectReadyEventArgs(ManagementBaseObject newObject)
        {
            this.NewObject = newObject;
        }

        public ManagementBaseObject NewObject { get; }
    }

    public class CompletedEventArgs : EventArgs
    {
        internal CompletedEventArgs(ManagementStatus status)
        {
            this.Status = status;
        }

        public ManagementStatus Status { get; }

        public ManagementBaseObject StatusObject { get; }
    }

    public delegate void ObjectReadyEventHandler(object sender, ObjectReadyEventArgs e);

    public delegate void CompletedEventHandler(object sender, CompletedEventArgs e);

    public class ManagementOperationObserver
    {
        public event ObjectReadyEventHandler ObjectReady;

        public event CompletedEventHandler Completed;

        internal void OnObjectReady(ManagementBaseObject newObject) => this.ObjectReady?.Invoke(this, new ObjectReadyEventArgs(newObject));

        internal void OnCompleted(ManagementStatus status) => this.Completed?.Invoke(this, new CompletedEventArgs(status));
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly SelectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        /// <summary>
        /// The instances of the queried class with the selected properties. A selected property
        /// that an instance lacks makes the query invalid, as in WMI.
        /// </summary>
        private ManagementStatus Find(out List<ManagementObject> objects)
        {
            objects = new List<ManagementObject>();
            var path = this.scope.Path.Clone();
            path.ClassName = this.query.ClassName;
            var status = Repository.Find(path, out var instances);
            foreach (var properties in instances ?? new List<PropertyData[]>())
            {
                var selected = this.query.SelectedProperties ?? properties.Select(p => p.Name).ToArray();
                if (selected.Any(s => !properties.Any(p => p.Name.Equals(s, StringComparison.OrdinalIgnoreCase))))
                {
                    objects.Clear();
                    return ManagementStatus.InvalidQuery;
                }
                var objectPath = path.Clone();
                objectPath.Key = $".{properties[0].Name}=\"{properties[0].Value}\"";
                objects.Add(new ManagementObject(objectPath, properties.Where(p => selected.Contains(p.Name, StringComparer.OrdinalIgnoreCase))));
            }
            return status;
        }

        public ManagementObjectCollection Get()
        {
            var status = this.Find(out var objects);
            if (status != ManagementStatus.NoError)
            {
                throw new ManagementException($"{status}: {this.query.ClassName}");
            }
            return new ManagementObjectCollection(objects);
        }

        /// <summary>
        /// Raises ObjectReady for each object and then Completed, off the caller's thread.
        /// </summary>
        public void Get(ManagementOperationObserver watcher)
        {
            Task.Run(() =>
            {
                var status = this.Find(out var objects);
                objects.ForEach(watcher.OnObjectReady);
                watcher.OnCompleted(status);
            });
        }

        public void Dispose()
        {
        }
    }
}
