// Stand-in for JsonFx.Json's JsonNameAttribute and JsonIgnoreAttribute (honoured by JsonFxContractResolver).
using System;

namespace JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Enum | AttributeTargets.Class, AllowMultiple = false)]
	public class JsonNameAttribute : Attribute
	{
		public string Name { get; set; }

		public JsonNameAttribute()
		{
		}

		public JsonNameAttribute(string name)
		{
			Name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}
}
