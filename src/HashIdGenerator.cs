/*
 * Derives short text codes from SHA-256 digests of salted input, and converts integers to and from
 * a reversible seven-character code. Each MakeHashed method hashes the UTF-8 bytes of a prefix,
 * the uniqueness code, a separator and the input. It then Base64-encodes the digest, applies a
 * fixed chain of character replacements and cuts the result to a maximum length. All three methods
 * share one hasher, created on the first call to any of them. ToHexCode builds on MakeHashedId.
 * EncodeNumber and DecodeNumber run mirrored steps, so each undoes the other.
 */
using System;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// <b>HashIdGenerator</b> creates salted hash codes and encodes numbers into text codes.
/// </summary>
internal sealed class HashIdGenerator
{
	#region Data Members

	/// <summary>
	/// Created lazily by whichever hashing method runs first, then reused by all three.
	/// </summary>
	private SHA256Managed mSHAHasher = null;
	#endregion

	/// <summary>
	/// Constructor
	/// </summary>
	internal HashIdGenerator()
	{
	}

	/// <summary>
	/// Generate Data Hash Code.
	/// </summary>
	internal string MakeHashedKey(string pAssetData, int pUniquenessCode, int pMaxDataLength)
	{
		// Any exception below is swallowed and yields an empty string, so callers must treat empty
		// as failure.
		string lMD5String = string.Empty;

		try
		{
			if (mSHAHasher == null)
			{
				mSHAHasher = new SHA256Managed();
			}

			// Only this first prefix differs among the three hashing methods, so the same input
			// gives a different code from each method.
			lMD5String = StringTable.GetString(-123694919) + pUniquenessCode.ToString() + StringTable.GetString(-123675541) + pAssetData;
			Byte[] lHash = Encoding.UTF8.GetBytes(lMD5String);
			lHash = mSHAHasher.ComputeHash(lHash);
			lMD5String = Convert.ToBase64String(lHash);
			// The replacements run in this order, and a later pair can act on characters an
			// earlier pair produced, so reordering them may change every code.
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694944), StringTable.GetString(-123694952));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694960), StringTable.GetString(-123694968));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694976), StringTable.GetString(-123694856));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694864), StringTable.GetString(-123694872));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694880), StringTable.GetString(-123694888));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123695882), StringTable.GetString(-123694896));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694616), StringTable.GetString(-123694904));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694912), StringTable.GetString(-123694280));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694288), StringTable.GetString(-123694296));

			// Keeps the first pMaxDataLength characters when the string is at least that long,
			// else returns empty. For example, a 44-character string with limit 23 gives its first
			// 23 characters, and with limit 50 gives empty. A negative limit makes Substring
			// throw, which the catch turns into empty.
			if (lMD5String.Length > (pMaxDataLength - 1))
			{
				lMD5String = lMD5String.Substring(0, pMaxDataLength);
			}
			else
			{
				lMD5String = string.Empty;
			}
		}
		catch (Exception)
		{
			lMD5String = string.Empty;
		}
		return lMD5String;
	}

	internal string MakeHashedName(string pAssetToken, int pUniquenessCode, int pMaxTokenLength)
	{
		string lMD5String = string.Empty;

		try
		{
			if (mSHAHasher == null)
			{
				mSHAHasher = new SHA256Managed();
			}

			lMD5String = StringTable.GetString(-123694304) + pUniquenessCode.ToString() + StringTable.GetString(-123675541) + pAssetToken;
			Byte[] lHash = Encoding.UTF8.GetBytes(lMD5String);
			lHash = mSHAHasher.ComputeHash(lHash);
			lMD5String = Convert.ToBase64String(lHash);
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694944), StringTable.GetString(-123694952));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694960), StringTable.GetString(-123694968));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694976), StringTable.GetString(-123694856));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694864), StringTable.GetString(-123694872));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694880), StringTable.GetString(-123694888));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123695882), StringTable.GetString(-123694896));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694616), StringTable.GetString(-123694904));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694912), StringTable.GetString(-123694280));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694288), StringTable.GetString(-123694296));

			if (lMD5String.Length > (pMaxTokenLength - 1))
			{
				lMD5String = lMD5String.Substring(0, pMaxTokenLength);
			}
			else
			{
				lMD5String = string.Empty;
			}
		}
		catch (Exception)
		{
			lMD5String = string.Empty;
		}

		return lMD5String;
	}

	internal string MakeHashedId(string pString, int pUniquenessCode, int pMaxHashLength)
	{
		string lMD5String = string.Empty;

		try
		{
			if (mSHAHasher == null)
			{
				mSHAHasher = new SHA256Managed();
			}

			lMD5String = StringTable.GetString(-123694315) + pUniquenessCode.ToString() + StringTable.GetString(-123675541) + pString;
			Byte[] lHash = Encoding.UTF8.GetBytes(lMD5String);
			lHash = mSHAHasher.ComputeHash(lHash);
			lMD5String = Convert.ToBase64String(lHash);
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694944), StringTable.GetString(-123694952));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694960), StringTable.GetString(-123694968));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694976), StringTable.GetString(-123694856));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694864), StringTable.GetString(-123694872));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694880), StringTable.GetString(-123694888));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123695882), StringTable.GetString(-123694896));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694616), StringTable.GetString(-123694904));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694912), StringTable.GetString(-123694280));
			lMD5String = lMD5String.Replace(StringTable.GetString(-123694288), StringTable.GetString(-123694296));

			if (lMD5String.Length > (pMaxHashLength - 1))
			{
				lMD5String = lMD5String.Substring(0, pMaxHashLength);
			}
			else
			{
				lMD5String = string.Empty;
			}
		}
		catch (Exception)
		{
			lMD5String = string.Empty;
		}

		return lMD5String;
	}

	/// <summary>
	/// Get Uniqueness Code based on input start and end number.
	/// </summary>
	internal string ToHexCode(int pStartNumber, int pEndNumber)
	{
		// The start number, as text, is the hashed input and the end number is the uniqueness
		// code, so swapping them gives another code. An empty result from a failed hash stays
		// empty.
		string lPadCode = MakeHashedId(pStartNumber.ToString(), pEndNumber, 23);
		return lPadCode.ToUpper();
	}

	/// <summary>
	/// Parse a trimmed text into a number, zero if it is not a number.
	/// </summary>
	internal int ParseIntOrZero(string pText)
	{
		int lNumber = 0;
		int lOutNumber = 0;
		// pText must not be null, because Trim runs first and nothing catches its exception. Text
		// that is not an Int32 yields zero, the same as "0".
		bool l0 = Int32.TryParse(pText.Trim(), out lOutNumber);

		if (l0)
		{
			lNumber = lOutNumber;
		}

		return lNumber;
	}

	/// <summary>
	/// Convert Value into Hex Code.
	/// </summary>
	internal string EncodeNumber(int pValue)
	{
		// Formats and pads the value, reverses it, then swaps the pad character. DecodeNumber
		// parses as hexadecimal, so the format must produce hex digits for the round trip to hold.
		return PadNumber2HexCode(reverse(GetHexCodeReversed(pValue)));
	}

	/// <summary>
	/// Convert Hex Code Back into Number.
	/// </summary>
	internal int DecodeNumber(string pHex)
	{
		// Returns zero when the text does not parse, which cannot be told apart from a decoded
		// zero.
		return GetNumberFromHexCode(reverse(PadHexCode2Number(pHex)));
	}

	// Hexadecimal Code
	private string PadNumber2HexCode(string pString)
	{
		return pString.Replace(StringTable.GetString(-123695882), StringTable.GetString(-123694330));
	}

	// Number
	private string PadHexCode2Number(string pString)
	{
		return pString.Replace(StringTable.GetString(-123694330), StringTable.GetString(-123695882));
	}

	// Hex Code padded to seven digits
	private string GetHexCodeReversed(int pValue)
	{
		// PadLeft only widens the text, so a value needing more than seven characters keeps its
		// full length.
		return pValue.ToString(StringTable.GetString(-123694210)).PadLeft(7, Convert.ToChar(StringTable.GetString(-123695882)));
	}

	// Get Number via Hex and was reversed before hand.
	private int GetNumberFromHexCode(string pHex)
	{
		int lNumber = 0;
		int lOutNumber = 0;
		// HexNumber accepts hex digits with surrounding whitespace, but no sign or prefix.
		bool l0 = System.Int32.TryParse(pHex, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out lOutNumber);

		if (l0)
		{
			lNumber = lOutNumber;
		}

		return lNumber;
	}

	// Get Reversed Text
	private string reverse(string pString)
	{
		char[] lChar = pString.ToCharArray();
		Array.Reverse(lChar);
		return new string(lChar);
	}

	/// <summary>
	/// Insert a new character for every so many characters into a string.
	/// </summary>
	/// <param name="pBase">String Base</param>
	/// <param name="pCharCount">Character Interval Count</param>
	/// <param name="pInsert">Character to Insert</param>
	/// <returns>New String</returns>
	internal string InsertSeparators(string pBase, int pCharCount, string pInsert)
	{
		Int64 l0 = 0;
		string lNewString = string.Empty;

		try
		{
			// Example: "ABCDEF" with 2 and "-" appends a separator after positions 2, 4 and 6,
			// giving "AB-CD-EF-" before trimming. A zero pCharCount or a null pBase throws, which
			// ends in an empty result.
			for (l0 = 0; l0 < (pBase.Length); l0++)
			{
				lNewString = lNewString + pBase.Substring((int)l0, 1);

				if ((l0 + 1) % pCharCount == 0)
				{
					lNewString = lNewString + pInsert;
				}
			}

			if (lNewString.EndsWith(pInsert))
			{
				// TrimEnd strips every trailing character found in pInsert, not just one copy of
				// it, so a base ending in such characters loses them too.
				lNewString = lNewString.TrimEnd(pInsert.ToCharArray());
			}
		}
		catch (Exception)
		{
			lNewString = string.Empty;
		}

		return lNewString;
	}
}
