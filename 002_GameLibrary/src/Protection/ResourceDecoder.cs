using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;

namespace Protection
{
	internal sealed class ResourceDecoder
	{
		/// <summary>
		/// Returns the simple name, the part of FullName before the first comma.
		/// </summary>
		private static string GetAssemblyName(Assembly assembly)
		{
			string fullName = assembly.FullName;
			int commaIndex = fullName.IndexOf(',');
			if (commaIndex >= 0)
			{
				fullName = fullName.Substring(0, commaIndex);
			}
			return fullName;
		}

		/// <summary>
		/// Returns the 8-byte token in the order its hex digits are written. It returns null when
		/// FullName has no token, when the token is "null", or when parsing fails.
		/// </summary>
		private static byte[] GetPublicKeyToken(Assembly assembly)
		{
			byte[] result;
			try
			{
				string fullName = assembly.FullName;
				int tokenIndex = fullName.IndexOf("PublicKeyToken=");
				if (tokenIndex < 0)
				{
					tokenIndex = fullName.IndexOf("publickeytoken=");
				}
				if (tokenIndex < 0)
				{
					result = null;
				}
				else
				{
					tokenIndex += 15;
					if (fullName[tokenIndex] == 'n' || fullName[tokenIndex] == 'N')
					{
						result = null;
					}
					else
					{
						long token = long.Parse(fullName.Substring(tokenIndex, 16), System.Globalization.NumberStyles.HexNumber);
						// BitConverter returns the bytes in machine order. Reversing them on a
						// little-endian machine restores the written order, so "0123456789abcdef"
						// gives 01 23 45 … ef.
						byte[] bytes = BitConverter.GetBytes(token);
						Array.Reverse(bytes);
						result = bytes;
					}
				}
			}
			catch
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Reads a header of two bytes: the first, bit-inverted, holds the flags; the second is
		/// skipped. Bit 2 means the rest is DES-encrypted and bit 8 means it is deflate-compressed.
		/// If both are set, decryption runs first and inflation reads its output. Both buffers are
		/// shared static state, so the whole call runs under one lock.
		/// </summary>
		internal static byte[] Decode(sbyte tag, Stream input)
		{
			lock (ResourceDecoder.SyncRoot)
			{
				Stream stream = input;
				MemoryStream memoryStream = null;
				ushort flags = (ushort)input.ReadByte();
				// The stored byte is inverted, so a stored 0xFD gives flags 0x02 in the low byte,
				// meaning encrypted only.
				flags = (ushort)~flags;
				for (int i = 1; i < 2; i++)
				{
					input.ReadByte();
				}
				// Layout after the header: an 8-byte IV, an 8-byte key, then ciphertext up to the
				// end of the stream.
				if ((flags & 2) != 0)
				{
					DESCryptoServiceProvider descryptoServiceProvider = new DESCryptoServiceProvider();
					byte[] iv = new byte[8];
					input.Read(iv, 0, 8);
					descryptoServiceProvider.IV = iv;
					byte[] key = new byte[8];
					input.Read(key, 0, 8);
					bool keyIsEmpty = true;
					foreach (byte b in key)
					{
						if (b != 0)
						{
							keyIsEmpty = false;
							break;
						}
					}
					// An all-zero key field means the key comes from the executing assembly's
					// public key token instead.
					if (keyIsEmpty)
					{
						key = ResourceDecoder.GetPublicKeyToken(Assembly.GetExecutingAssembly());
					}
					descryptoServiceProvider.Key = key;
					if (ResourceDecoder.DecryptBuffer == null)
					{
						if (ResourceDecoder.DecryptCapacity == 2147483647)
						{
							ResourceDecoder.DecryptBuffer.Capacity = (int)input.Length;
						}
						else
						{
							ResourceDecoder.DecryptBuffer.Capacity = ResourceDecoder.DecryptCapacity;
						}
					}
					// Only Position is reset, so output from an earlier, longer call stays past
					// the new end. ToArray copies up to Length, so it can return those trailing
					// bytes as well.
					ResourceDecoder.DecryptBuffer.Position = 0L;
					ICryptoTransform cryptoTransform = descryptoServiceProvider.CreateDecryptor();
					int blockSize = cryptoTransform.InputBlockSize;
					int outputBlockSize = cryptoTransform.OutputBlockSize;
					byte[] outputBlock = new byte[cryptoTransform.OutputBlockSize];
					byte[] inputBlock = new byte[cryptoTransform.InputBlockSize];
					// Whole blocks are transformed while at least one more byte follows them. The
					// rest, from one byte up to a full block, goes to TransformFinalBlock, which
					// removes the padding.
					int position = (int)input.Position;
					while (position + blockSize < input.Length)
					{
						input.Read(inputBlock, 0, blockSize);
						int written = cryptoTransform.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);
						ResourceDecoder.DecryptBuffer.Write(outputBlock, 0, written);
						position += blockSize;
					}
					input.Read(inputBlock, 0, (int)(input.Length - position));
					byte[] finalBlock = cryptoTransform.TransformFinalBlock(inputBlock, 0, (int)(input.Length - position));
					ResourceDecoder.DecryptBuffer.Write(finalBlock, 0, finalBlock.Length);
					// The inflate step below reads from the decrypted buffer, rewound to its
					// start, instead of the raw input.
					stream = ResourceDecoder.DecryptBuffer;
					stream.Position = 0L;
					memoryStream = ResourceDecoder.DecryptBuffer;
				}
				if ((flags & 8) != 0)
				{
					try
					{
						if (ResourceDecoder.InflateBuffer == null)
						{
							if (ResourceDecoder.InflateCapacity == -2147483648)
							{
								ResourceDecoder.InflateBuffer.Capacity = (int)stream.Length * 2;
							}
							else
							{
								ResourceDecoder.InflateBuffer.Capacity = ResourceDecoder.InflateCapacity;
							}
						}
						ResourceDecoder.InflateBuffer.Position = 0L;
						DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress);
						int bufferSize = 1000;
						byte[] buffer = new byte[bufferSize];
						int read;
						do
						{
							read = deflateStream.Read(buffer, 0, bufferSize);
							if (read > 0)
							{
								ResourceDecoder.InflateBuffer.Write(buffer, 0, read);
							}
						}
						while (read >= bufferSize);
						memoryStream = ResourceDecoder.InflateBuffer;
					}
					catch (Exception)
					{
					}
				}
				if (memoryStream != null)
				{
					return memoryStream.ToArray();
				}
				// With neither flag set, the bytes after the two-byte header are returned
				// unchanged.
				byte[] remaining = new byte[input.Length - input.Position];
				input.Read(remaining, 0, remaining.Length);
				return remaining;
			}
		}

		public ResourceDecoder()
		{
		}

		private static readonly object SyncRoot = new object();

		private static readonly int DecryptCapacity = int.MaxValue;

		private static readonly int InflateCapacity = int.MinValue;

		private static readonly MemoryStream DecryptBuffer = new MemoryStream(0);

		private static readonly MemoryStream InflateBuffer = new MemoryStream(0);
	}
}
