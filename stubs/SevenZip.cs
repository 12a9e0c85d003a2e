// Stand-in for SevenZipSharp (7-Zip archives, used for save games). It does the real work by
// handing on to System.IO.Compression: the files are written as a small table (count, then name
// and compressed length of each) followed by each file deflated. The archive starts wherever the
// stream stands, so a header written before it stays readable. Only the members the game calls.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SevenZip
{
	public enum CompressionMethod
	{
		Copy,
		Deflate,
		Lzma,
	}

	public enum CompressionLevel
	{
		None,
		Fast,
		Low,
		Normal,
		High,
		Ultra,
	}

	public sealed class SevenZipCompressor
	{
		public CompressionMethod CompressionMethod { get; set; } = CompressionMethod.Lzma;
		public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.Normal;

		public void CompressFiles(Stream archiveStream, params string[] fileFullNames)
		{
			var level = CompressionLevel == CompressionLevel.None ? System.IO.Compression.CompressionLevel.NoCompression
				: CompressionLevel <= CompressionLevel.Low ? System.IO.Compression.CompressionLevel.Fastest
				: System.IO.Compression.CompressionLevel.Optimal;
			var packed = new List<byte[]>();
			foreach (string file in fileFullNames)
			{
				using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (var buffer = new MemoryStream())
				{
					using (var deflate = new DeflateStream(buffer, level, true))
						source.CopyTo(deflate);
					packed.Add(buffer.ToArray());
				}
			}
			var writer = new BinaryWriter(archiveStream);
			writer.Write(fileFullNames.Length);
			for (int i = 0; i < fileFullNames.Length; i++)
			{
				writer.Write(Path.GetFileName(fileFullNames[i]));
				writer.Write((long)packed[i].Length);
			}
			foreach (byte[] data in packed)
				writer.Write(data);
			writer.Flush();
		}
	}

	public sealed class SevenZipExtractor
	{
		readonly Stream archive;
		readonly long dataStart;
		readonly long[] lengths;

		public SevenZipExtractor(Stream archiveStream)
		{
			archive = archiveStream;
			var reader = new BinaryReader(archiveStream);
			lengths = new long[reader.ReadInt32()];
			for (int i = 0; i < lengths.Length; i++)
			{
				reader.ReadString();
				lengths[i] = reader.ReadInt64();
			}
			dataStart = archiveStream.Position;
		}

		public void ExtractFile(int index, Stream stream)
		{
			long offset = dataStart;
			for (int i = 0; i < index; i++)
				offset += lengths[i];
			archive.Position = offset;
			var packed = new byte[lengths[index]];
			archive.ReadExactly(packed, 0, packed.Length);
			using (var deflate = new DeflateStream(new MemoryStream(packed), CompressionMode.Decompress))
				deflate.CopyTo(stream);
		}
	}
}
