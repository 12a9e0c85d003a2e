/*
 * Turns a resource stream into a byte array. The first byte is bit-inverted to give a flags value,
 * and one more byte is skipped. Flag 2 makes it DES-decrypt the rest with an IV and key read from
 * the stream. Flag 8 makes it inflate the data, decrypted or not. With neither flag it returns the
 * remaining bytes as they are. All of this runs under one lock because two static MemoryStreams
 * are reused between calls, and the result is always copied out into a new array.
 */
using System;
using System.Reflection;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.Security.Cryptography;

namespace Game.Protection
{
	internal sealed class ResourceDecoder
	{
		/// <summary>
		/// Returns the 16 hex digits after the token label in the assembly's full name as 8 bytes
		/// in text order: on a little-endian machine, GetBytes reverses them and Array.Reverse puts
		/// them back. It returns null when the label is missing, when the value starts with n, or
		/// on any exception.
		/// </summary>
		private static byte[] GetPublicKeyToken(Assembly assembly)
		{
			try
			{
				string fullName = assembly.FullName;
				int i = fullName.IndexOf("PublicKeyToken=");
				if (i < 0)
				{
					i = fullName.IndexOf("publickeytoken=");
				}
				if (i < 0)
				{
					return null;
				}
				// Skips the 15 characters of "PublicKeyToken=".
				i += 15;
				if (fullName[i] == 'n' || fullName[i] == 'N')
				{
					return null;
				}
				string value = fullName.Substring(i, 16);
				long token = long.Parse(value, NumberStyles.HexNumber);
				byte[] tokenBytes = BitConverter.GetBytes(token);
				Array.Reverse(tokenBytes);
				return tokenBytes;
			}
			catch
			{
			}
			return null;
		}

		internal static byte[] Decode(sbyte tag, Stream input)
		{
			Stream stream = input;
			MemoryStream memoryStream = null;
			object syncRoot = ResourceDecoder.SyncRoot;
			byte[] result;
			lock (syncRoot)
			{
				ushort flags = (ushort)input.ReadByte();
				// A stored byte of 0xF5 inverts to low bits 0x0A, so both flag 2 and flag 8 are
				// set.
				flags = (ushort)(~(int)flags);
				// The loop runs exactly once and skips the second header byte.
				for (int i = 1; i < 2; i++)
				{
					input.ReadByte();
				}
				if ((flags & 2) != 0)
				{
					DESCryptoServiceProvider des = new DESCryptoServiceProvider();
					byte[] iv = new byte[8];
					input.Read(iv, 0, 8);
					des.IV = iv;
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
					// When all 8 key bytes read from the stream are zero, the assembly's public
					// key token is used as the key.
					if (keyIsEmpty)
					{
						key = ResourceDecoder.GetPublicKeyToken(Assembly.GetExecutingAssembly());
					}
					des.Key = key;
					// DecryptBuffer is shared, so it is emptied before each use.
					ResourceDecoder.DecryptBuffer.SetLength(0L);
					ResourceDecoder.DecryptBuffer.Position = 0L;
					ICryptoTransform cryptoTransform = des.CreateDecryptor();
					int inputBlockSize = cryptoTransform.InputBlockSize;
					byte[] outputBlock = new byte[cryptoTransform.OutputBlockSize];
					byte[] inputBlock = new byte[cryptoTransform.InputBlockSize];
					int i = (int)input.Position;
					// Only full blocks that have at least one byte after them are handled here, so
					// the final block goes to TransformFinalBlock. With data starting at 18 and a
					// length of 42, blocks at 18 and 26 go through this loop and the last 8 bytes
					// go to the final call.
					while ((long)(i + inputBlockSize) < input.Length)
					{
						input.Read(inputBlock, 0, inputBlockSize);
						int written = cryptoTransform.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
						ResourceDecoder.DecryptBuffer.Write(outputBlock, 0, written);
						i += inputBlockSize;
					}
					input.Read(inputBlock, 0, (int)(input.Length - (long)i));
					byte[] finalBlock = cryptoTransform.TransformFinalBlock(inputBlock, 0, (int)(input.Length - (long)i));
					ResourceDecoder.DecryptBuffer.Write(finalBlock, 0, finalBlock.Length);
					// Inflation, if flagged, then reads the decrypted bytes instead of the input.
					stream = ResourceDecoder.DecryptBuffer;
					stream.Position = 0L;
					memoryStream = ResourceDecoder.DecryptBuffer;
				}
				if ((flags & 8) != 0)
				{
					try
					{
						ResourceDecoder.InflateBuffer.SetLength(0L);
						ResourceDecoder.InflateBuffer.Position = 0L;
						DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress);
						int bufferSize = 1000;
						byte[] buffer = new byte[bufferSize];
						int read;
						// Reading stops at the first read that returns fewer than 1000 bytes.
						do
						{
							read = deflateStream.Read(buffer, 0, bufferSize);
							if (read > 0)
							{
								ResourceDecoder.InflateBuffer.Write(buffer, 0, read);
							}
						}
						while (read >= bufferSize);
						// This is set only after inflation finishes; if it throws, the decrypted
						// buffer or the raw remaining input is returned instead.
						memoryStream = ResourceDecoder.InflateBuffer;
					}
					catch (Exception)
					{
					}
				}
				if (memoryStream != null)
				{
					result = memoryStream.ToArray();
				}
				else
				{
					// Raw data is read from the current position, after the two header bytes.
					byte[] data = new byte[input.Length - input.Position];
					input.Read(data, 0, data.Length);
					result = data;
				}
			}
			return result;
		}

		private static readonly object SyncRoot = new object();

		/// <summary>
		/// Reused by every call and guarded by SyncRoot; ToArray copies the data out before the
		/// lock is released.
		/// </summary>
		private static readonly MemoryStream DecryptBuffer = new MemoryStream(0);

		private static readonly MemoryStream InflateBuffer = new MemoryStream(0);
	}
}
