/*
 * Maps integer ids to strings stored in an embedded resource and caches each result. On first use
 * Resolve opens the resource and reads a header that selects either one shared key or per-entry
 * keys. For each new id it seeks to an offset derived from the id, reads the entry and decodes it
 * with XorCipher. When the assembly has a public key token, it also XORs the entry with that
 * token. Once all 937 entries are cached, the reader and key material are released, and later
 * calls read the cache without locking.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class StringTable
{
	private static BinaryReader reader;

	private static byte[] key;

	private static short keyLength;

	private static bool debugMode;

	private static byte[] publicKeyToken;

	private static bool complete;

	private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(937);

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string Resolve(int id)
	{
		string result;
		// After completion, an id that is not cached returns null.
		if (complete)
		{
			cache.TryGetValue(id, out result);
			return result;
		}
		lock (cache)
		{
			if (cache.TryGetValue(id, out result))
			{
				return result;
			}
			if (reader == null)
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				debugMode = false;
				reader = new BinaryReader(executingAssembly.GetManifestResourceStream("\u2007\u200B\u2003\u2006\u2002\u2004\u2005\u2008\u2002\u2005\u2008\u2002\u2006"));
				short num = (short)(reader.ReadInt16() ^ 26589);
				if (num == 0)
				{
					keyLength = (short)(reader.ReadInt16() ^ 13417);
				}
				else
				{
					key = reader.ReadBytes(num);
				}
				publicKeyToken = executingAssembly.GetName().GetPublicKeyToken();
				if (publicKeyToken != null && publicKeyToken.Length == 0)
				{
					publicKeyToken = null;
				}
			}
			// The id XORed with a fixed mask gives the byte position of its entry in the resource.
			int offset = id ^ -1508944707;
			reader.BaseStream.Position = offset;
			byte[] array;
			if (key != null)
			{
				array = key;
			}
			else
			{
				short nameLength;
				if (keyLength == -1)
				{
					nameLength = (short)(reader.ReadInt16() ^ -2834 ^ offset);
				}
				else
				{
					nameLength = keyLength;
				}
				if (nameLength == 0)
				{
					array = null;
				}
				else
				{
					array = reader.ReadBytes(nameLength);
				}
			}
			// The top bit of the decoded length marks an entry stored as one byte per character;
			// the remaining 31 bits give the byte count.
			int valueLength = reader.ReadInt32() ^ offset ^ 318132291;
			bool flag = (valueLength & int.MinValue) != 0;
			if (flag)
			{
				valueLength &= int.MaxValue;
			}
			byte[] array2 = XorCipher.Decrypt(array, reader.ReadBytes(valueLength));
			if ((publicKeyToken != null) != debugMode)
			{
				for (int i = 0; i < valueLength; i++)
				{
					byte b = publicKeyToken[i & 7];
					b = (byte)((b << 3) | (b >> 5));
					array2[i] = (byte)(array2[i] ^ b);
				}
			}
			if (flag && !debugMode)
			{
				char[] array3 = new char[valueLength];
				for (int j = 0; j < valueLength; j++)
				{
					array3[j] = (char)array2[j];
				}
				result = new string(array3);
			}
			else
			{
				result = Encoding.Unicode.GetString(array2, 0, array2.Length);
			}
			if (debugMode)
			{
				result = (id + valueLength ^ 936568).ToString("X");
			}
			result = string.Intern(result);
			cache.Add(id, result);
			// The cache check above keeps each id from being added twice, so the count reaches 937
			// only after every distinct id has been resolved.
			if (cache.Count == 937)
			{
				reader.Close();
				reader = null;
				publicKeyToken = null;
				key = null;
				complete = true;
			}
			return result;
		}
	}
}
