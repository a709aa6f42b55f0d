using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChromeleonDownloader
{
    // This class is used to serialize the properties in alphabetical order
    public class OrderedContractResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            // Sorting by the serialized name, not the C# member name, gives "export_type" before
            // "injection_uri" on save. Without it, properties appear in declaration order.
            return base.CreateProperties(type, memberSerialization).OrderBy(p => p.PropertyName).ToList();
        }
    }
}
