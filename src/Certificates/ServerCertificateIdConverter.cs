namespace CA.Core.Certificates;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Telvonex.Core.Contracts;

public static class ServerCertificateIdConverter
{
	// 160 bits of SHA256 is used to create the server certificate ID, which should be enough
	// to provide sufficient uniqueness.
	private const int BitsToUse = 160;
	/// <summary>
	/// 40 hex characters are 160 bits, which make 32 characters of 5 bits each.
	/// </summary>
	private const int HexCharactersNeeded = 40;
	private const int BitsPerCharacter = 5;
	/// <summary>
	/// 32 characters in groups of 4 give 8 groups, 39 characters with separators.
	/// </summary>
	private const int GroupSize = 4;
	private const string GroupSeparator = " ";

	// No 0, O, 5, S
	private static readonly char[] ServerCertificateIdAlphabet =
	{
		'1', '2', '3', '4', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'
	};

	/// <summary>
	/// Expects a 64-character hex SHA-256 and produces an ID that avoids easily confused
	/// characters. For example, a hash starting with "00..." yields the bits 00000, which map to
	/// '1'.
	/// </summary>
	public static string ToServerCertificateId(string sha256)
	{
		Parameter.RequiresNotNullOrWhiteSpace(sha256);
		Parameter.Requires(sha256.Length == 64);

		var mappedString = Get5BitCharacterMappedString(sha256);
		var groupedString = SplitStringIntoEqualParts(mappedString, GroupSize);
		return string.Join(GroupSeparator, groupedString).ToUpperInvariant();
	}

	private static IEnumerable<string> SplitStringIntoEqualParts(string mappedString, int partSize)
	{
		// Any remainder that does not fill a whole part is dropped; with 32 characters and parts
		// of 4 there is none.
		return Enumerable.Range(0, mappedString.Length / partSize)
			.Select(i => mappedString.Substring(i * partSize, partSize));
	}

	private static string Get5BitCharacterMappedString(
		string sha256)
	{
		var mappedString = new StringBuilder(BitsToUse / BitsPerCharacter);

		// Take the first 40 hex characters of the string, think 40 hex chars as 40 nibbles
		// Then convert it into a string of 5-bit binary representation so we can create 5-bit groups
		// that are used as indexes into the new mapped alphabet
		var bitString = HexStringToBitString(sha256.Substring(0, HexCharactersNeeded));
		for (var i = 0; i < BitsToUse; i += BitsPerCharacter)
		{
			// Each 5-bit value ranges 0..31, which fits exactly in the 32-character alphabet.
			var index = Convert.ToByte(bitString.Substring(i, BitsPerCharacter), 2);
			var mappedCharacter = ServerCertificateIdAlphabet[index];
			mappedString.Append(mappedCharacter);
		}
		return mappedString.ToString();
	}

	private static string HexStringToBitString(string hexString) =>
		string.Join(string.Empty, hexString.Select(CharToBinaryString));

	private static string CharToBinaryString(char c) =>
		Convert.ToString(HexToInteger(c), 2).PadLeft(4, '0');

	/// <summary>
	/// Accepts upper- and lower-case hex digits; any other character throws.
	/// </summary>
	private static int HexToInteger(char c) =>
		Convert.ToInt32(c.ToString(), 16);
}
