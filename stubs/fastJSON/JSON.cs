// Stand-in for the fastJSON library, which NuGet does not serve here. It keeps the members that
// Installer.Core calls and hands the work on to Newtonsoft.Json.
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace fastJSON
{
    public sealed class JSONParameters
    {
        /// <summary>
        /// Kept for callers; there are no DataSets to write, so it changes nothing here.
        /// </summary>
        public bool UseOptimizedDatasetSchema = true;
        /// <summary>
        /// Kept for callers; type names are written inline when UseExtensions is set.
        /// </summary>
        public bool UsingGlobalTypes = true;
        /// <summary>
        /// Writes "$type" names so that objects read back as their own types.
        /// </summary>
        public bool UseExtensions = true;
        /// <summary>
        /// Writes properties that have no setter.
        /// </summary>
        public bool ShowReadOnlyProperties = false;
    }

    public static class JSON
    {
        public static JSONParameters Parameters = new JSONParameters();

        public static string ToJSON(object obj)
        {
            return JsonConvert.SerializeObject(obj, Settings());
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings());
        }

        private static JsonSerializerSettings Settings()
        {
            return new JsonSerializerSettings
            {
                TypeNameHandling = Parameters.UseExtensions ? TypeNameHandling.Objects : TypeNameHandling.None,
                ContractResolver = new ReadOnlyAwareResolver(Parameters.ShowReadOnlyProperties)
            };
        }

        private sealed class ReadOnlyAwareResolver : DefaultContractResolver
        {
            private readonly bool _showReadOnly;

            public ReadOnlyAwareResolver(bool showReadOnly)
            {
                _showReadOnly = showReadOnly;
            }

            protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(
                System.Type type, MemberSerialization memberSerialization)
            {
                var properties = base.CreateProperties(type, memberSerialization);
                return _showReadOnly ? properties : properties.Where(p => p.Writable).ToList();
            }
        }
    }
}
