// Stand-in for JsonFx.Json's JsonReader and JsonWriter: hands on to Newtonsoft.Json, honouring JsonName and JsonIgnore.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json
{
	public class JsonFxContractResolver : DefaultContractResolver
	{
		public static readonly JsonFxContractResolver Instance = new JsonFxContractResolver();

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			// Read-only properties are left out: JsonFx writes only what it can read back.
			if (member.IsDefined(typeof(JsonIgnoreAttribute), true) || member is PropertyInfo p && !p.CanWrite)
			{
				property.Ignored = true;
			}
			JsonNameAttribute name = member.GetCustomAttribute<JsonNameAttribute>(true);
			if (name != null && !string.IsNullOrEmpty(name.Name))
			{
				property.PropertyName = name.Name;
			}
			return property;
		}
	}

	public static class JsonReader
	{
		public static T Deserialize<T>(string value)
		{
			return (T)Deserialize(value, typeof(T));
		}

		public static object Deserialize(string value, Type type)
		{
			// Bad input throws Newtonsoft's exceptions here, not JsonFx's
			// JsonDeserializationException as the real JsonReader does.
			return JsonConvert.DeserializeObject(value, type, JsonWriter.Settings);
		}
	}

	public static class JsonWriter
	{
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = JsonFxContractResolver.Instance,
			Converters = { new StringEnumConverter() },
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore
		};

		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, Settings);
		}
	}
}
