/*
 * Deep-copies an object by serializing it with BinaryFormatter into memory and reading it back. T
 * must be marked serializable, and that check runs before the null test, so a null source still
 * throws for such types.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace com.fenbenix.td.utils
{
	public static class ObjectCopier
	{
		public static T Clone<T>(T source)
		{
			if (!typeof(T).IsSerializable)
			{
				throw new ArgumentException("The type must be serializable.", "source");
			}

			if (Object.ReferenceEquals(source, null))
				return default(T);

			BinaryFormatter formatter = new BinaryFormatter();
			Stream stream = new MemoryStream();
			using (stream)
			{
				formatter.Serialize(stream, source);
				stream.Seek(0, SeekOrigin.Begin);
				return (T)formatter.Deserialize(stream);
			}
		}
	}
}
