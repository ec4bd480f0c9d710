using System;
using System.IO;
using System.IO.Compression;
using System.Text;

// Packs the island text for a file or a form field: GZip, then Base64; and back.
public class Zipper
{
	public static string ZipString(string text)
	{
		var packed = new MemoryStream();
		using (var zip = new GZipStream(packed, CompressionMode.Compress))
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			zip.Write(bytes, 0, bytes.Length);
		}
		// ToArray runs only after the using block has disposed the GZip stream, which writes its
		// last block and footer; reading sooner gives cut-off data.
		return Convert.ToBase64String(packed.ToArray());
	}

	// Empty for text that is not Base64 of GZip data: the caller's own check then cancels the import.
	public static string UnzipString(string packed)
	{
		try
		{
			using (var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(packed)), CompressionMode.Decompress))
			using (var reader = new StreamReader(zip, Encoding.UTF8))
				return reader.ReadToEnd();
		}
		catch (FormatException) { return string.Empty; }
		catch (InvalidDataException) { return string.Empty; }
	}
}
