/*
 * Holds a fixed table of masked bytes and hands out strings cut from it, such as the OCR licence
 * file name and the output file extensions the converters pass to GetUniqueFileName. The static
 * constructor unmasks the whole table once, before any member is first used. After that, each
 * accessor returns its entry from Cache or, on first use, decodes its slice of Data through Decode
 * and stores it there. Every accessor owns one Cache index, from 0 to 26.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace RenvoNor.KeySign
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class KeySignStrings
	{

		/// <summary>
		/// Turns the byte slice [offset, offset + length) of the unmasked Data into a string and
		/// stores it under index, so each accessor decodes at most once unless a second call
		/// arrives before the first result is stored.
		/// </summary>
		private static string Decode(int index, int offset, int length)
		{
			// The offset and length must stay inside Data, or GetString throws
			// ArgumentOutOfRangeException.
			string value = Encoding.UTF8.GetString(KeySignStrings.Data, offset, length);
			// Stores the result before returning it, so the caller's null check on Cache finds it
			// on the next call.
			KeySignStrings.Cache[index] = value;
			return value;
		}

		public static string DefaultResultText()
		{
			return KeySignStrings.Cache[0] ?? KeySignStrings.Decode(0, 0, 0);
		}

		public static string Value1()
		{
			// The slices follow one another with no gap. This one covers bytes 0 to 28, and the
			// next starts at 29 (0 + 29).
			return KeySignStrings.Cache[1] ?? KeySignStrings.Decode(1, 0, 29);
		}

		public static string Value2()
		{
			// Reads bytes 29 to 40. The next slice starts at 41 (29 + 12), and every later offset
			// is the previous offset plus the previous length.
			return KeySignStrings.Cache[2] ?? KeySignStrings.Decode(2, 29, 12);
		}

		public static string Value3()
		{
			return KeySignStrings.Cache[3] ?? KeySignStrings.Decode(3, 41, 24);
		}

		public static string Value4()
		{
			return KeySignStrings.Cache[4] ?? KeySignStrings.Decode(4, 65, 29);
		}

		public static string Value5()
		{
			return KeySignStrings.Cache[5] ?? KeySignStrings.Decode(5, 94, 11);
		}

		public static string Value6()
		{
			return KeySignStrings.Cache[6] ?? KeySignStrings.Decode(6, 105, 19);
		}

		public static string Value7()
		{
			return KeySignStrings.Cache[7] ?? KeySignStrings.Decode(7, 124, 23);
		}

		public static string Value8()
		{
			return KeySignStrings.Cache[8] ?? KeySignStrings.Decode(8, 147, 3);
		}

		public static string Value9()
		{
			return KeySignStrings.Cache[9] ?? KeySignStrings.Decode(9, 150, 3);
		}

		public static string Value10()
		{
			return KeySignStrings.Cache[10] ?? KeySignStrings.Decode(10, 153, 1);
		}

		public static string Value11()
		{
			return KeySignStrings.Cache[11] ?? KeySignStrings.Decode(11, 154, 1);
		}

		/// <summary>
		/// CPDFConverterWord and CPDFConverterTxt join this name to ocrModelFolderPath to build the
		/// path they pass to ComDocumentAIOCR.
		/// </summary>
		public static string OcrLicenseFileName()
		{
			return KeySignStrings.Cache[12] ?? KeySignStrings.Decode(12, 155, 16);
		}

		public static string Value13()
		{
			return KeySignStrings.Cache[13] ?? KeySignStrings.Decode(13, 171, 9);
		}

		public static string Value14()
		{
			return KeySignStrings.Cache[14] ?? KeySignStrings.Decode(14, 180, 1);
		}

		public static string Value15()
		{
			return KeySignStrings.Cache[15] ?? KeySignStrings.Decode(15, 181, 11);
		}

		public static string Value16()
		{
			return KeySignStrings.Cache[16] ?? KeySignStrings.Decode(16, 192, 6);
		}

		public static string HtmlExtension()
		{
			return KeySignStrings.Cache[17] ?? KeySignStrings.Decode(17, 198, 5);
		}

		public static string JsonExtension()
		{
			return KeySignStrings.Cache[18] ?? KeySignStrings.Decode(18, 203, 5);
		}

		public static string PdfExtension()
		{
			return KeySignStrings.Cache[19] ?? KeySignStrings.Decode(19, 208, 4);
		}

		public static string RtfExtension()
		{
			return KeySignStrings.Cache[20] ?? KeySignStrings.Decode(20, 212, 4);
		}

		public static string MergedCsvExtension()
		{
			return KeySignStrings.Cache[21] ?? KeySignStrings.Decode(21, 216, 4);
		}

		public static string CsvExtension()
		{
			return KeySignStrings.Cache[22] ?? KeySignStrings.Decode(22, 220, 4);
		}

		public static string ExcelExtension()
		{
			return KeySignStrings.Cache[23] ?? KeySignStrings.Decode(23, 224, 5);
		}

		public static string PptExtension()
		{
			return KeySignStrings.Cache[24] ?? KeySignStrings.Decode(24, 229, 5);
		}

		public static string TxtExtension()
		{
			// CPDFConverterTxt passes this to GetUniqueFileName before it starts the native Txt
			// conversion.
			return KeySignStrings.Cache[25] ?? KeySignStrings.Decode(25, 234, 4);
		}

		public static string DocxExtension()
		{
			// CPDFConverterWord passes this to GetUniqueFileName before it starts the native Word
			// conversion.
			return KeySignStrings.Cache[26] ?? KeySignStrings.Decode(26, 238, 5);
		}

		/// <summary>
		/// The static field initializers for Data and Cache run before this body, even though they
		/// are declared below it. This means the loop always sees the masked table.
		/// </summary>
		static KeySignStrings()
		{
			for (int i = 0; i < KeySignStrings.Data.Length; i++)
			{
				// The mask for byte i is i XOR 170, so index 0 uses 170 and index 1 uses 171. XOR
				// reverses itself, so running this loop a second time would mask the table again.
				// Decode relies on it having run exactly once.
				KeySignStrings.Data[i] = (byte)(KeySignStrings.Data[i] ^ i ^ 170);
			}
		}

		/// <summary>
		/// Stays masked until the static constructor rewrites it in place. From then on it holds
		/// the bytes that Decode reads.
		/// </summary>
		internal static byte[] Data = new byte[]
		{
			249,
			206,
			196,
			204,
			205,
			219,
			140,
			135,
			130,
			197,
			210,
			206,
			203,
			135,
			243,
			204,
			212,
			136,
			138,
			230,
			252,
			222,
			207,
			216,
			240,
			220,
			209,
			195,
			210,
			228,
			209,
			199,
			227,
			234,
			228,
			199,
			251,
			226,
			238,
			232,
			240,
			208,
			229,
			237,
			227,
			228,
			240,
			165,
			176,
			187,
			254,
			235,
			241,
			242,
			188,
			202,
			251,
			253,
			163,
			163,
			201,
			213,
			253,
			250,
			153,
			184,
			141,
			133,
			139,
			140,
			152,
			205,
			200,
			195,
			134,
			147,
			137,
			138,
			196,
			178,
			147,
			149,
			203,
			203,
			161,
			175,
			142,
			146,
			145,
			150,
			131,
			130,
			153,
			133,
			164,
			135,
			165,
			168,
			173,
			186,
			189,
			160,
			190,
			132,
			166,
			172,
			176,
			164,
			168,
			164,
			178,
			154,
			173,
			180,
			170,
			181,
			186,
			235,
			238,
			237,
			252,
			183,
			188,
			189,
			149,
			135,
			144,
			147,
			105,
			68,
			70,
			95,
			75,
			93,
			88,
			72,
			80,
			109,
			65,
			85,
			79,
			81,
			65,
			11,
			94,
			87,
			84,
			65,
			8,
			11,
			68,
			5,
			4,
			111,
			111,
			85,
			89,
			84,
			65,
			88,
			111,
			101,
			124,
			104,
			103,
			33,
			97,
			98,
			102,
			102,
			108,
			122,
			36,
			107,
			109,
			107,
			127,
			104,
			58,
			35,
			99,
			100,
			62,
			114,
			112,
			121,
			117,
			114,
			98,
			100,
			54,
			47,
			30,
			10,
			10,
			5,
			11,
			28,
			66,
			5,
			22,
			14,
			12,
			79,
			12,
			20,
			11,
			11,
			84,
			11,
			28,
			31,
			80,
			13,
			8,
			27,
			92,
			16,
			3,
			7,
			88,
			13,
			29,
			5,
			100,
			51,
			36,
			58,
			54,
			97,
			60,
			61,
			54,
			59,
			110,
			53,
			62,
			51,
			106,
			33,
			53,
			56,
			32
		};

		/// <summary>
		/// Has one slot per accessor. A null slot means that entry has not been decoded yet.
		/// </summary>
		internal static string[] Cache = new string[27];

	}
}
