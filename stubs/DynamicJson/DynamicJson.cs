// Stand-in for the outside DynamicJson library (namespace Codeplex.Data), which no package
// registry here serves. It holds only what WebData.cs and GeoSearch/Geolonia.cs call, and does
// the work on System.Text.Json: Parse, member access, obj["name"], and foreach over objects
// (one KeyValuePair<string, object> per member) and arrays (their elements).
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;

namespace Codeplex.Data
{
    public class DynamicJson : DynamicObject, IEnumerable
    {
        private readonly JsonElement _element;

        private DynamicJson(JsonElement element)
        {
            _element = element;
        }

        /// <summary>
        /// Parses JSON text; an object or array comes back as a DynamicJson.
        /// </summary>
        public static dynamic Parse(string json)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                return ToValue(doc.RootElement.Clone());
            }
        }

        /// <summary>
        /// A string is a string, a number a double, true/false a bool, null null, and an object
        /// or array a DynamicJson.
        /// </summary>
        private static object ToValue(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Object:
                case JsonValueKind.Array: return new DynamicJson(e);
                default: return null;
            }
        }

        private bool TryMember(string name, out object result)
        {
            result = null;
            if (JsonValueKind.Object != _element.ValueKind || !_element.TryGetProperty(name, out JsonElement value))
            {
                return false;
            }
            result = ToValue(value);
            return true;
        }

        /// <summary>
        /// A missing member returns false, so the binder throws RuntimeBinderException.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return TryMember(binder.Name, out result);
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            if (1 == indexes.Length && indexes[0] is string name)
            {
                return TryMember(name, out result);
            }
            result = null;
            return false;
        }

        public IEnumerator GetEnumerator()
        {
            if (JsonValueKind.Object == _element.ValueKind)
            {
                foreach (JsonProperty p in _element.EnumerateObject())
                {
                    yield return new KeyValuePair<string, object>(p.Name, ToValue(p.Value));
                }
            }
            else if (JsonValueKind.Array == _element.ValueKind)
            {
                foreach (JsonElement e in _element.EnumerateArray())
                {
                    yield return ToValue(e);
                }
            }
        }
    }
}
