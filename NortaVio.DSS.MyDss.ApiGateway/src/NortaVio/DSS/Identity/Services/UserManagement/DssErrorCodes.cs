/*
 * Converts enum member names to lowercase, underscore-joined error codes and back. ToErrorCode
 * throws on names it cannot split, while TryParseErrorCode returns false instead.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NortaVio.DSS.Identity.Services.UserManagement
{
	public static class DssErrorCodes
	{
		public static string ToErrorCode<TErrorCodesEnum>(this TErrorCodesEnum value)
			where TErrorCodesEnum : struct
		{
			string name = value.ToString();
			// Rejects any name that is not only letters and digits; an undefined value whose
			// ToString is a number such as 42 passes here but fails the next check.
			Regex regex = new Regex("^[a-zA-Z0-9]+$");
			if (!regex.IsMatch(name))
			{
				throw new ArgumentException("value");
			}
			// \G ties each match to the end of the previous one, and the greedy [a-z0-9]* leaves
			// only an uppercase letter or the end after it. A name starting with an uppercase
			// letter is therefore split completely, and one starting lowercase gives no matches.
			// For example, InvalidKeyId splits into Invalid, Key and Id, which become
			// invalid_key_id.
			regex = new Regex("\\G[A-Z][a-z0-9]*");
			var matches = regex.Matches(value.ToString());
			if (matches.Count == 0)
			{
				throw new ArgumentException("value");
			}
			List<string> list = new List<string>();
			foreach (var match in matches)
			{
				char[] array = match.ToString().ToCharArray();
				array[0] = char.ToLowerInvariant(array[0]);
				list.Add(new string(array));
			}
			return string.Join("_", list);
		}

		/// <summary>
		/// Reverse of ToErrorCode and case-sensitive: invalid_key_id gives InvalidKeyId. Codes
		/// containing digits, an empty part or shorter than three characters return false.
		/// </summary>
		public static bool TryParseErrorCode<TErrorCodesEnum>(string errorCode, out TErrorCodesEnum value)
			where TErrorCodesEnum : struct
		{
			// The pattern allows consecutive underscores, so a__b passes here and is then refused
			// by the empty-part check.
			Regex regex = new Regex("^[a-z][a-z_]+[a-z]$");
			var match = regex.Match(errorCode);
			if (!match.Success)
			{
				value = default(TErrorCodesEnum);
				return false;
			}
			List<string> list = new List<string>();
			foreach (string part in errorCode.Split(new char[] { '_' }))
			{
				char[] array = part.ToCharArray();
				if (array.Length == 0)
				{
					value = default(TErrorCodesEnum);
					return false;
				}
				array[0] = char.ToUpper(array[0]);
				list.Add(new string(array));
			}
			// ignoreCase is false, so the rebuilt name must match the member's casing exactly.
			return Enum.TryParse(string.Join(string.Empty, list), false, out value);
		}
	}
}
