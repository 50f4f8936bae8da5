// A stand-in for the target's system API, with only the members that the program calls.
// A target is the file <hostname>.json in the folder that the environment variable
// SYSAPI_TARGETS names: its Username, its Password and its Items, each item a set of
// properties keyed by the names of the AttributeTags below or by numeric attribute ids.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.SystemApi
{
    /// <summary>
    /// Names an attribute of an item on the target.
    /// </summary>
    public class AttributeTag
    {
        public static readonly AttributeTag ItemIsDevice = new AttributeTag("ItemIsDevice");
        public static readonly AttributeTag SimulatedVirtual = new AttributeTag("SimulatedVirtual");
        public static readonly AttributeTag DriverProgName0 = new AttributeTag("DriverProgName0");

        public AttributeTag(int id) : this(id.ToString(CultureInfo.InvariantCulture))
        {
        }

        private AttributeTag(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }

    /// <summary>
    /// How search criteria are met.
    /// </summary>
    public enum FilterMode
    {
        /// <summary>An item must meet every criterion.</summary>
        AllAttributes
    }

    /// <summary>
    /// The error the system API reports, with its error code.
    /// </summary>
    public class SysApiException : ExternalException
    {
        public SysApiException(string message, int errorCode) : base(message, errorCode)
        {
        }
    }

    /// <summary>
    /// Properties of an item, or the criteria of a search.
    /// </summary>
    public class PropertyBag
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _wildcards = new HashSet<string>();

        /// <summary>
        /// The target's item that a search found, or null for criteria.
        /// </summary>
        internal JObject Item { get; set; }

        /// <summary>
        /// Sets a property; a wildcard criterion matches any value of that property.
        /// </summary>
        public void SetProperty(AttributeTag tag, object value, bool wildcard)
        {
            _values[tag.Name] = value;
            if (wildcard)
            {
                _wildcards.Add(tag.Name);
            }
            else
            {
                _wildcards.Remove(tag.Name);
            }
        }

        public object GetPropertyOrDefault(AttributeTag tag, object defaultValue)
        {
            return _values.TryGetValue(tag.Name, out object value) ? value : defaultValue;
        }

        /// <summary>
        /// Whether an item carries every property of these criteria, with an equal value
        /// where the criterion is not a wildcard.
        /// </summary>
        internal bool IsMetBy(JObject item)
        {
            return _values.All(criterion => item.TryGetValue(criterion.Key, out JToken value)
                && (_wildcards.Contains(criterion.Key) || JToken.DeepEquals(value, JToken.FromObject(criterion.Value))));
        }
    }

    /// <summary>
    /// A session with a target.
    /// </summary>
    public class SysFramework
    {
        private const int LoginCredentialsInvalid = -2147220598;
        private const int TargetNotExist = -2147220621;

        private readonly string _hostname;
        private JObject _target;

        public SysFramework(string hostname)
        {
            _hostname = hostname;
        }

        public void Login(string username, string password)
        {
            string path = Path.Combine(Environment.GetEnvironmentVariable("SYSAPI_TARGETS") ?? "", _hostname + ".json");
            if (string.IsNullOrEmpty(_hostname) || !File.Exists(path))
            {
                throw new SysApiException($"The target {_hostname} does not exist.", TargetNotExist);
            }

            JObject target = JObject.Parse(File.ReadAllText(path));
            if ((string)target["Username"] != username || (string)target["Password"] != password)
            {
                throw new SysApiException("The login credentials are not valid.", LoginCredentialsInvalid);
            }

            _target = target;
        }

        /// <summary>
        /// Returns a property bag for each item of the target that meets the criteria.
        /// </summary>
        public List<PropertyBag> SearchForItemsAndProperties(PropertyBag criteria, FilterMode mode)
        {
            return _target["Items"].Children<JObject>().Where(criteria.IsMetBy)
                .Select(item => new PropertyBag { Item = item }).ToList();
        }

        /// <summary>
        /// Puts the item's values of the given attributes into its property bag.
        /// </summary>
        public void PopulateOrRefreshProperties(PropertyBag item, int[] attributeIds)
        {
            foreach (int id in attributeIds)
            {
                AttributeTag tag = new AttributeTag(id);
                if (item.Item.TryGetValue(tag.Name, out JToken value))
                {
                    item.SetProperty(tag, value.ToObject<object>(), false);
                }
            }
        }
    }
}
