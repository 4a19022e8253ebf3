/*
 * Small extension helpers: bit masking on ints, expansion of "a:b" ranges in separated lists
 * (which feeds the channel parsers), uint-to-byte conversion, hex-or-decimal parsing, writing
 * bytes to a file, and scaling a list of lists. The two list expanders return null on any
 * exception, while the other helpers let most exceptions through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Utilities
{
    internal static class BitExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ClearBits(this int value, List<int> bits)
        {
            foreach (int bit in bits)
            {
                // Shift counts are taken modulo 32, so bit 33 acts on bit 1. Clearing [0,2] in 15
                // (binary 1111) gives 10 (binary 1010).
                value &= ~(1 << bit);
            }
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int SetBits(this int value, List<int> bits)
        {
            foreach (int bit in bits)
            {
                // Setting bits [1,3] on 0 gives 10. A bit that is already set stays set.
                int mask = 1 << bit;
                value |= mask;
            }
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ExtractBits(this int value, int high, int low)
        {
            // Subtraction binds tighter than the shift, so the mask has high-low+1 ones. For value
            // 180, high 5 and low 2: mask 15, 180>>2 is 45, and 45&15 is 13.
            int mask = (1 << high - low + 1) - 1;
            return value >> low & mask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> SplitAndExpand(this string text, char rangeSeparator, char separator)
        {
            try
            {
                // "1,5:7" with ':' and ',' gives "1", "5", "6", "7". Parts without the range
                // separator are kept untouched, spaces included.
                List<string> parts = text.Split(separator).ToList();
                List<string> result = new List<string>();
                foreach (string part in parts)
                {
                    if (part.Contains(rangeSeparator))
                    {
                        result.AddRange(ExpandRange(part, rangeSeparator));
                    }
                    else
                    {
                        result.Add(part);
                    }
                }
                return result;
            }
            catch
            {
                // Any failure, such as "5:x", a missing bound, or a null text, yields null instead
                // of a partial list.
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<string> ExpandRange(this string text, char rangeSeparator)
        {
            try
            {
                List<string> bounds = text.Split(rangeSeparator).ToList();
                List<string> result = new List<string>();
                // Only the first two bounds are used, so "5:6:7" gives 5 and 6. "7:5" gives an
                // empty list. int.Parse accepts surrounding spaces, so "1 : 3" works.
                for (int i = int.Parse(bounds[0]); i <= int.Parse(bounds[1]); i++)
                {
                    result.Add(i.ToString());
                }
                return result;
            }
            catch
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ToBytes(this uint[] values, bool reverseBytes = true)
        {
            // BitConverter.GetBytes uses machine byte order. On a little-endian machine,
            // 0x01020304 gives 01 02 03 04 with reversal and 04 03 02 01 without.
            if (reverseBytes)
            {
                List<byte> bytes = new List<byte>();
                foreach (uint value in values)
                {
                    bytes.AddRange(BitConverter.GetBytes(value).Reverse());
                }
                return bytes.ToArray();
            }
            else
            {
                return values.SelectMany(BitConverter.GetBytes).ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ParseHexOrDecimal(this string text)
        {
            try
            {
                // ToLower makes the prefix check case-insensitive, so "0X1F" gives 31. A null text
                // throws, and a parse error is rethrown to the caller.
                return text.ToLower().StartsWith("0x") ? int.Parse(text.Substring(2), System.Globalization.NumberStyles.HexNumber) : int.Parse(text);
            }
            catch
            {
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SaveToFile(this byte[] data, string path, bool append = false)
        {
            System.IO.BinaryWriter writer;
            try
            {
                // A relative path is resolved against the current working directory.
                string fullPath = System.IO.Path.GetFullPath(path);
                if (append)
                {
                    // Append creates the file if it is missing and writes after any existing
                    // content. Create truncates an existing file.
                    writer = new System.IO.BinaryWriter(new System.IO.FileStream(fullPath, System.IO.FileMode.Append));
                }
                else
                {
                    writer = new System.IO.BinaryWriter(new System.IO.FileStream(fullPath, System.IO.FileMode.Create));
                }
            }
            catch (System.IO.IOException createError)
            {
                // Only IOException is caught here. Other failures, such as an invalid path or
                // denied access, propagate to the caller.
                Console.WriteLine(createError.Message + "\n Cannot create file.");
                return;
            }
            try
            {
                writer.Write(data);
            }
            catch (System.IO.IOException writeError)
            {
                Console.WriteLine(writeError.Message + "\n Cannot write to file.");
                writer.Close();
                return;
            }
            writer.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<List<int>> MultiplyAll(this List<List<int>> rows, int factor)
        {
            // Builds new lists and leaves the input untouched. [[1,2],[3]] times 4 gives
            // [[4,8],[12]].
            List<List<int>> result = new List<List<int>>();
            for (int row = 0; row < rows.Count; row++)
            {
                result.Add(new List<int>());
                for (int column = 0; column < rows[row].Count; column++)
                {
                    result[row].Add(rows[row][column] * factor);
                }
            }
            return result;
        }
    }
}
