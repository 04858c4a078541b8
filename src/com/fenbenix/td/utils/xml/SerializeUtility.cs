using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.utils.xml
{
	/// <summary>
	/// XML and JSON conversion, hashing and the reversible encryption of the saved profile.
	/// </summary>
	public static class SerializeUtility
	{
		private static readonly Dictionary<Type, XmlSerializer> _serializers = new Dictionary<Type, XmlSerializer>();

		public static XmlSerializer GetSerializer(Type type)
		{
			lock (_serializers)
			{
				XmlSerializer serializer;
				if (!_serializers.TryGetValue(type, out serializer))
				{
					serializer = new XmlSerializer(type);
					_serializers[type] = serializer;
				}
				return serializer;
			}
		}

		public static T XmlStr2Obj<T>(string xml)
		{
			return (T)XmlStr2Obj(xml, typeof(T));
		}

		public static object XmlStr2Obj(string xml, Type type)
		{
			using (StringReader reader = new StringReader(xml))
			{
				return GetSerializer(type).Deserialize(reader);
			}
		}

		public static string Obj2XmlStr(this object obj)
		{
			using (StringWriter writer = new StringWriter())
			{
				GetSerializer(obj.GetType()).Serialize(writer, obj);
				return writer.ToString();
			}
		}

		public static string Obj2JsonStr(this object obj)
		{
			return JsonWriter.Serialize(obj);
		}

		public static T JsonStr2Obj<T>(string json)
		{
			return JsonReader.Deserialize<T>(json);
		}

		public static object JsonStr2Obj(string json, Type type)
		{
			return JsonReader.Deserialize(json, type);
		}

		/// <summary>
		/// Escapes text for use inside JSON quotes; the quotes themselves are not added.
		/// </summary>
		public static string ToJSONString(string str)
		{
			return System.Web.HttpUtility.JavaScriptStringEncode(str);
		}

		public static string GetMd5Hash(string str)
		{
			return GetMd5Hash(Encoding.UTF8.GetBytes(str));
		}

		/// <summary>
		/// Lower-case hex of the MD5 of the bytes.
		/// </summary>
		public static string GetMd5Hash(byte[] data)
		{
			return Convert.ToHexStringLower(MD5.HashData(data));
		}

		/// <summary>
		/// Joins the parts into a key of exactly len characters: a shorter one is padded with pad, a
		/// longer one is replaced by its MD5 hex first.
		/// </summary>
		public static string MakeKey(int len, char pad, params string[] parts)
		{
			string key = string.Concat(parts);
			if (key.Length > len)
			{
				key = GetMd5Hash(key);
			}
			return key.Length >= len ? key.Substring(0, len) : key.PadRight(len, pad);
		}

		/// <summary>
		/// AES-256-CBC under the SHA-256 of the key; a fresh IV leads the cipher text, all base64.
		/// </summary>
		public static string Encrypt(string text, string key)
		{
			using (Aes aes = CreateAes(key))
			{
				byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
				byte[] result = new byte[aes.IV.Length + cipher.Length];
				aes.IV.CopyTo(result, 0);
				cipher.CopyTo(result, aes.IV.Length);
				return Convert.ToBase64String(result);
			}
		}

		/// <summary>
		/// Throws when the text was not encrypted under this key.
		/// </summary>
		public static string Decrypt(string text, string key)
		{
			byte[] data = Convert.FromBase64String(text);
			using (Aes aes = CreateAes(key))
			{
				int ivLength = aes.BlockSize / 8;
				return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength)));
			}
		}

		private static Aes CreateAes(string key)
		{
			Aes aes = Aes.Create();
			aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			return aes;
		}
	}
}
