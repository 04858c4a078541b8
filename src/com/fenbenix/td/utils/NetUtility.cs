/*
 * Guesses a text payload's format from its first non-whitespace character, and GZip-compresses or
 * decompresses byte arrays through SharpZipLib.
 */
using System;
using System.IO;
using System.IO.Compression;

using ICSharpCode.SharpZipLib.GZip;

namespace com.fenbenix.td.utils
{
	public static class NetUtility
	{
		public static bool IsJson(this string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return false;
			}

			foreach (char c in str)
			{
				if (!char.IsWhiteSpace(c))
				{
					// Only the first non-whitespace character decides: "  {x" counts as JSON, and
					// all-whitespace text gives false.
					return c == '{';
				}
			}

			return false;
		}

		public static bool IsXml(this string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return false;
			}

			foreach (char c in str)
			{
				if (!char.IsWhiteSpace(c))
				{
					return c == '<';
				}
			}

			return false;
		}

		public static byte[] Zip(this byte[] source, CompressionMode mode)
		{
			if (mode == CompressionMode.Compress)
			{
				using (var memStream = new MemoryStream())
				{
					using (var zipStream = new GZipOutputStream(memStream))
					{
						zipStream.Write(source, 0, source.Length);
						// Finish writes the GZip trailer before the buffer is read; without it the
						// array would lack the stream's end.
						zipStream.Finish();

						byte[] compressed = memStream.ToArray();
						return compressed;
					}
				}
			}
			else
			{
				// Decompression copies in 4096-byte chunks until Read returns 0; the output stream
				// starts at the compressed size and grows as needed.
				var tempBytes = new byte[4096];
				using (var tempStream = new MemoryStream(source.Length))
				{
					using (var inputStream = new GZipInputStream(new MemoryStream(source)))
					{
						int byteCount;

						while ((byteCount = inputStream.Read(tempBytes, 0, tempBytes.Length)) > 0)
						{
							tempStream.Write(tempBytes, 0, byteCount);
						}

						return tempStream.ToArray();
					}
				}
			}
		}
	}
}
