using System.IO;
using System.IO.Compression;

namespace CompressString
{
	/// <summary>
	/// What the file browser stores is a saved design packed with gzip; opening unpacks it again.
	/// </summary>
	public static class StringCompressor
	{
		public static byte[] Compress(byte[] b)
		{
			MemoryStream ms = new MemoryStream();
			using (GZipStream gz = new GZipStream(ms, CompressionLevel.Optimal))
			{
				gz.Write(b, 0, b.Length);
			}
			return ms.ToArray();
		}

		/// <summary>
		/// Throws InvalidDataException when b is not gzip data.
		/// </summary>
		public static byte[] Decompress(byte[] b)
		{
			MemoryStream ms = new MemoryStream();
			using (GZipStream gz = new GZipStream(new MemoryStream(b), CompressionMode.Decompress))
			{
				gz.CopyTo(ms);
			}
			return ms.ToArray();
		}
	}
}
