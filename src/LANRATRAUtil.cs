/*
 * Static helpers that turn primitives and UTF-8 strings into byte arrays and back, bridge JSON
 * text, objects and bytes through JsonFx's JsonWriter and JsonReader, parse enum names, and
 * encode, check and decode Base64. They also round integers up to a multiple and make quick
 * bracket checks on strings that might hold JSON. The JSON byte helpers chain the string and UTF-8
 * helpers, and Base64_IsEncodedString ends by calling Base64_EncodedStringToByteArray. The only
 * state is a shared zero-length array.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Pathfinding.Serialization.JsonFx;

public static class LANRATRAUtil
{
	/// <summary>
	/// Lets Base64_IsEncodedString hand back the decoded bytes as an optional output.
	/// </summary>
	public class ByteArrayRef
	{
		public byte [] Value;
	}
	
	/// <summary>
	/// Encoded in place of a null array or a non-positive count, so the encoder yields an empty
	/// result instead of throwing.
	/// </summary>
	private static byte [] gNullByteArray = new byte [ 0 ];
	
	public static byte [] ConvertByteToByteArray(byte valueIn)
	{
		return new byte [] { valueIn };
	}
	
	public static byte [] ConvertSByteToByteArray(sbyte valueIn)
	{
		return new byte []{ (byte)valueIn };
	}
	
	/// <summary>
	/// BitConverter uses the host's byte order, so these arrays match the readers below on the same
	/// machine but are not fixed to one endianness.
	/// </summary>
	public static byte [] ConvertInt16ToByteArray(Int16 valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}
	
	public static byte [] ConvertUInt16ToByteArray(UInt16 valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}
	
	public static byte [] ConvertInt32ToByteArray(Int32 valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}
	
	public static byte [] ConvertUInt32ToByteArray(UInt32 valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}
	
	public static byte [] ConvertInt64ToByteArray(Int64 valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}
	
	public static byte [] ConvertUInt64ToByteArray(UInt64 valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}
	
	public static byte [] ConvertFloatToByteArray(float valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}
	
	public static byte [] ConvertDoubleToByteArray(double valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}
	
	/// <summary>
	/// Reads only element 0 and ignores the rest; an empty array throws IndexOutOfRangeException.
	/// </summary>
	public static byte ConvertByteArrayToByte(byte [] byteArrayIn)
	{
		return byteArrayIn [ 0 ];
	}
	
	public static sbyte ConvertByteArrayToSByte(byte [] byteArrayIn)
	{
		return (sbyte)(byteArrayIn [ 0 ]);
	}
	
	/// <summary>
	/// Each reader decodes from index 0, ignores trailing bytes and throws ArgumentException when
	/// the array is too short for the type, such as 3 bytes for an Int32.
	/// </summary>
	public static Int16 ConvertByteArrayToInt16(byte [] byteArrayIn)
	{
		return BitConverter.ToInt16(byteArrayIn, 0);
	}

	public static UInt16 ConvertByteArrayToUInt16(byte [] byteArrayIn)
	{
		return BitConverter.ToUInt16(byteArrayIn, 0);
	}
	
	public static Int32 ConvertByteArrayToInt32(byte [] byteArrayIn)
	{
		return BitConverter.ToInt32(byteArrayIn, 0);
	}
	
	public static UInt32 ConvertByteArrayToUInt32(byte [] byteArrayIn)
	{
		return BitConverter.ToUInt32(byteArrayIn, 0);
	}
	
	public static Int64 ConvertByteArrayToInt64(byte [] byteArrayIn)
	{
		return BitConverter.ToInt64(byteArrayIn, 0);
	}
	
	public static UInt64 ConvertByteArrayToUInt64(byte [] byteArrayIn)
	{
		return BitConverter.ToUInt64(byteArrayIn, 0);
	}
	
	public static float ConvertByteArrayToFloat(byte [] byteArrayIn)
	{
		return BitConverter.ToSingle(byteArrayIn, 0);
	}
	
	public static double ConvertByteArrayToDouble(byte [] byteArrayIn)
	{
		return BitConverter.ToDouble(byteArrayIn, 0);
	}

	public static byte[] ConvertUTF8StringToByteArray(string stringIn)
	{
		return Encoding.UTF8.GetBytes(stringIn);
	}

	public static string ConvertByteArrayToUTF8String(byte[] byteArrayIn)
	{
		return Encoding.UTF8.GetString(byteArrayIn);
	}

	public static string ConvertByteArrayToUTF8String(byte[] byteArrayIn, int indexIn, int numBytesIn)
	{
		return Encoding.UTF8.GetString(byteArrayIn, indexIn, numBytesIn);
	}
	
	public static T ParseEnum<T>(string stringValueIn)
	{
		// Case-insensitive; Enum.Parse also accepts numeric strings and comma-separated names, and
		// throws on null, empty or unknown names.
		return (T)Enum.Parse(typeof(T), stringValueIn, /*ignore case=*/ true);
	}
	
	/// <summary>
	/// Any failure, including null input or a T that is not an enum, yields the default, yet a
	/// numeric string such as "7" still parses even if no member has that value.
	/// </summary>
	public static T ParseEnumDefault<T>(string stringValueIn, T defaultValueIn)
	{
		T enumValue = defaultValueIn;
		try
		{
			enumValue = (T)Enum.Parse(typeof(T), stringValueIn, /*ignore case=*/ true);
		}
		catch(System.Exception)
		{
			enumValue = defaultValueIn;
		}
		
		return enumValue;
	}
	
	public static string ConvertJSONObjectToJSONString(object jsonObjectIn)
	{
		return JsonWriter.Serialize(jsonObjectIn);
	}

	public static object ConvertJSONStringToJSONObject(string jsonStringIn)
	{
		return JsonReader.Deserialize(jsonStringIn);
	}
	
	/// <summary>
	/// Serializes to JSON text, then encodes that text as UTF-8; ConvertByteArrayToJSONObject
	/// reverses the two steps.
	/// </summary>
	public static byte [] ConvertJSONObjectToByteArray(object jsonObjectIn)
	{
		string jsonString = ConvertJSONObjectToJSONString(jsonObjectIn);
		return ConvertUTF8StringToByteArray(jsonString);
	}

	public static object ConvertByteArrayToJSONObject(byte [] byteArrayIn)
	{
		string jsonString = ConvertByteArrayToUTF8String(byteArrayIn);
		return ConvertJSONStringToJSONObject(jsonString);
	}
	
	public static string Base64_ByteArrayToEncodedString(byte [] byteArrayIn, int startIndexIn, int numBytesIn)
	{
		string base64String = string.Empty;
		
		byte [] byteArray = byteArrayIn;
		int startIndex = startIndexIn;
		int length = numBytesIn;
		
		// A null array or a count below 1 encodes nothing rather than throwing, but a non-null
		// array with an out-of-range start or count still throws.
		if (byteArray == null || numBytesIn < 1)
		{
			byteArray = gNullByteArray;
			startIndex = 0;
			length = 0;
		}
		
		// None keeps the output on one line; every 3 input bytes become 4 characters, with '='
		// padding at the end.
		base64String = Convert.ToBase64String(byteArray, startIndex, length, Base64FormattingOptions.None);
		
		return base64String;
	}
	
	public static string Base64_ByteArrayToEncodedString(byte [] byteArrayIn)
	{
		if (byteArrayIn == null)
		{
			return Base64_ByteArrayToEncodedString((byte [])null, 0, 0);
		}
		
		return Base64_ByteArrayToEncodedString(byteArrayIn, 0, byteArrayIn.Length);		
	}
	
	public static bool Base64_IsEncodedString(string encodedStringIn, LANRATRAUtil.ByteArrayRef byteArrayRefIn = null)
	{
		if (byteArrayRefIn != null)
		{
			// Cleared first so that every false result leaves Value null.
			byteArrayRefIn.Value = null;
		}
		
		if (encodedStringIn == null)
		{
			return false;
		}
		
		string trimmedString = encodedStringIn.Trim();
		
		// Base64 text comes in 4-character groups, so a trimmed length such as 6 is rejected
		// before the pattern check.
		if ((trimmedString.Length % 4) != 0)
		{
			return false;
		}
		
		// Allows letters, digits, '+' and '/' followed by up to three '='; "Q===" passes here but
		// fails to decode below and so returns false.
		if (!Regex.IsMatch(trimmedString, @"^[a-zA-Z0-9\+/]*={0,3}$", RegexOptions.None))
		{
			return false;
		}
		
		try
		{
			// Decodes the untrimmed input, relying on Convert.FromBase64String skipping
			// surrounding whitespace.
			byte [] decodedByteArray = Base64_EncodedStringToByteArray(encodedStringIn);
			
			if (byteArrayRefIn != null)
			{
				byteArrayRefIn.Value = decodedByteArray;
			}
		}
		catch(Exception)
		{
			return false;
		}
		
		return true;
	}
	
	public static byte [] Base64_EncodedStringToByteArray(string encodedStringIn)
	{
		if (encodedStringIn == null)
		{
			// Null gives an empty array; malformed text makes Convert.FromBase64String throw
			// FormatException.
			return new byte [ 0 ];
		}
		
		return Convert.FromBase64String(encodedStringIn);
	}
	
	/// <summary>
	/// Quantizes the value up (towards +inf) in multiples of the quantize amount. If the
	/// supplied [valueIn] is already a multiple of [quantizeAmountIn], then it is returned unaltered.
	/// 
	/// EXAMPLES
	/// 
	/// If [quantizeAmountIn] is 16,
	/// 		[valueIn]   -28 -->    -16
	/// 		[valueIn]   -14 -->      0
	/// 		[valueIn]     0 -->      0
	/// 		[valueIn]    14 -->     16
	/// 		[valueIn]    28 -->     32
	/// 
	/// If [quantizeAmountIn] is 7,
	/// 		[valueIn]  -21 -->   -21
	/// 		[valueIn]  -20 -->   -14
	/// 		[valueIn]  - 7 -->    -7
	/// 		[valueIn]    0 -->     0
	/// 		[valueIn]    7 -->     7
	/// 		[valueIn]    8 -->    14
	/// 		[valueIn]   13 -->    14
	/// 
	/// </summary>
	/// <returns>The quantize up or same.</returns>
	/// <param name="valueIn">Value in.</param>
	/// <param name="quantizeAmountIn">Quantize amount in.</param>
	public static Int64 QuantizeUpOrSameInt64(Int64 valueIn, Int64 quantizeAmountIn)
	{
		// Amounts of 1 or less, including 0 and negatives, become 1, which avoids division by zero
		// and returns valueIn unchanged.
		Int64 quantizeAmount = ((quantizeAmountIn > 1) ? quantizeAmountIn : 1);
		Int64 result = 0;

		if (valueIn <= 0)
		{
			// Integer division truncates toward zero, which rounds negatives up: -14 / 16 is 0,
			// giving 0, and -28 / 16 is -1, giving -16.
			result = (valueIn / quantizeAmount) * quantizeAmount;
		}
		else
		{
			// Subtracting 1 first keeps exact multiples in place: with amount 16, 16 gives (15 /
			// 16 + 1) * 16 = 16, 14 gives 16 and 17 gives 32.
			result = (((valueIn - 1) / quantizeAmount) + 1) * quantizeAmount;
		}

		return result;
	}

	/// <summary>
	/// Quantizes the value up (towards +inf) in multiples of the quantize amount. If the
	/// supplied [valueIn] is already a multiple of [quantizeAmountIn], then it is returned unaltered.
	/// 
	/// EXAMPLES
	/// 
	/// If [quantizeAmountIn] is 16,
	/// 		[valueIn]   -28 -->    -16
	/// 		[valueIn]   -14 -->      0
	/// 		[valueIn]     0 -->      0
	/// 		[valueIn]    14 -->     16
	/// 		[valueIn]    28 -->     32
	/// 
	/// If [quantizeAmountIn] is 7,
	/// 		[valueIn]  -21 -->   -21
	/// 		[valueIn]  -20 -->   -14
	/// 		[valueIn]  - 7 -->    -7
	/// 		[valueIn]    0 -->     0
	/// 		[valueIn]    7 -->     7
	/// 		[valueIn]    8 -->    14
	/// 		[valueIn]   13 -->    14
	/// 
	/// </summary>
	/// <returns>The quantize up or same.</returns>
	/// <param name="valueIn">Value in.</param>
	/// <param name="quantizeAmountIn">Quantize amount in.</param>
	public static Int32 QuantizeUpOrSameInt(Int32 valueIn, Int32 quantizeAmountIn)
	{
		// Same arithmetic as the Int64 version; in an unchecked context a result above
		// Int32.MaxValue wraps, so 2147483647 with amount 16 yields -2147483648.
		Int32 quantizeAmount = ((quantizeAmountIn > 1) ? quantizeAmountIn : 1);
		Int32 result = 0;
		
		if (valueIn <= 0)
		{
			result = (valueIn / quantizeAmount) * quantizeAmount;
		}
		else
		{
			result = (((valueIn - 1) / quantizeAmount) + 1) * quantizeAmount;
		}
		
		return result;
	}
	
	public static bool DoesStringLookLikeAJSONStruct(string stringIn)
	{
		if (string.IsNullOrEmpty(stringIn))
		{
			return false;
		}
		
		// Only the first and last characters are checked, with no trimming, so " {}" is rejected
		// and "{ not json }" is accepted.
		if (stringIn.StartsWith("{") && stringIn.EndsWith("}"))
		{
			return true;
		}
		
		return false;
	}
	
	public static bool DoesStringLookLikeAJSONArray(string stringIn)
	{
		if (string.IsNullOrEmpty(stringIn))
		{
			return false;
		}
		
		// Same first-and-last-character test using square brackets.
		if (stringIn.StartsWith("[") && stringIn.EndsWith("]"))
		{
			return true;
		}
		
		return false;
	}
	
	public static bool DoesStringLookLikeAJSONStructOrArray(string stringIn)
	{
		if (string.IsNullOrEmpty(stringIn))
		{
			return false;
		}
		
		if (DoesStringLookLikeAJSONStruct(stringIn))
		{
			return true;
		}
		
		if (DoesStringLookLikeAJSONArray(stringIn))
		{
			return true;
		}
		
		return false;
	}
};
