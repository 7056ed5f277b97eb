using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AddressRange = Elmerex.FlashProgrammer.Type.AddressRange;

namespace Elmerex.FlashProgrammer.Common.CommandLine
{
    public static class ParameterConverter
    {
        //============================================================
        // Enum
        //============================================================
        // Convert a string value to a corresponding enum. (case-insensitive)
        // If the 'value' can't be converted, this method throw an exception.
        public static TEnum ToEnum<TEnum>(string value, IReadOnlyDictionary<string, TEnum> valueTable)
            where TEnum : Enum
        {
            // Keys are lowercased before lookup, so the table's keys must be stored in lowercase
            // or they can never match.
            string key = value.ToLowerInvariant();
            if (!valueTable.ContainsKey(key))
            {
                throw new ArgumentException(Messages.Cli.InvalidValue(value));
            }
            return valueTable[key];
        }


        //============================================================
        // Byte and UInt
        //============================================================
        private static string TrimHexAffix(string value)
        {
            //
            // "Trim" prefix and postfix of a byte value string
            //
            //  Prefix
            //    0x , 0X  
            //
            //  Postfix
            //    h , H  
            //
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                // The prefix is removed before the suffix is checked, so "0x1Fh" becomes "1F".
                value = value.Substring(startIndex: 2, value.Length - 2);
            }
            if (value.EndsWith("h", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(startIndex: 0, value.Length - 1);
            }
            return value;
        }

        //============================================================
        // Byte[]
        //============================================================
        // Convert a byte value string to bytes.
        // If the 'value' can't be converted or is invalid size, this method throw an exception.
        //   length of value string must be multiple of 2
        //
        public static byte[] ToBytes(string value)
        {
            // Affixes are trimmed before the length check, so "0x0A0B" is checked as "0A0B" and
            // gives the two bytes 0x0A and 0x0B.
            value = TrimHexAffix(value);

            // Each byte needs exactly two hex digits, so "ABC" is rejected rather than padded. An
            // empty string after trimming gives an empty array.
            if (value.Length % 2 == 1)
            {
                throw new ArgumentException(Messages.Cli.InvalidValue(value));
            }

            try
            {
                byte[] bytes = new byte[value.Length / 2];
                for (int i = 0; i < value.Length / 2; i++)
                {
                    // Base-16 parsing rejects non-hex characters. That failure is rethrown as
                    // ArgumentException with the original as the inner exception.
                    bytes[i] = Convert.ToByte(value.Substring(2 * i, 2), 16);
                }
                return bytes;
            }
            catch (Exception e)
            {
                throw new ArgumentException(Messages.Cli.InvalidValue(value), e);
            }
        }


        //============================================================
        // UInt
        //============================================================

        // Convert a hexadecimal-format value string to an unsigned integer value.
        // - Empty string is allowed (it returns 0x00_00_00_00).
        // - If the 'value' can't be converted, this method throw an exception.
        public static uint ToUInt(string value)
        {
            // Null, empty or whitespace input returns 0 before any parsing is tried.
            if (value.IsNullOrWhiteSpace()) return 0;

            try
            {
                // Values above FFFFFFFF overflow in Convert.ToUInt32, and the overflow is rethrown
                // as ArgumentException.
                return Convert.ToUInt32(TrimHexAffix(value), 16);
            }
            catch (Exception e)
            {
                throw new ArgumentException(Messages.Cli.InvalidValue(value), e);
            }
        }

        //============================================================
        // Uint[]
        //============================================================

        // Convert a hexadecimal-format value string to an array of unsigned integer values.
        // - Empty string is allowed (returned array is empty).
        // - If the 'value' can't be converted, this method throw an exception.
        public static uint[] ToUIntArray(string value)
        {
            // Empty entries are dropped, so "10,,20" yields two values. Entries are trimmed, so
            // "100, 1FF" works, and a whitespace-only entry becomes 0, so "1, ,2" yields {1, 0, 2}.
            return value.Split(separator:',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => ToUInt(s.Trim()))
                        .ToArray();
        }

        //============================================================
        // Address
        //============================================================

        // Convert a hexadecimal-format value string to the address value (unsigned integer).
        // - Empty string is allowed (it returns "0x00_00_00_00").
        // - If the 'value' can't be converted, this method throw an exception.
        // - This method does not check the HexFile format.
        public static uint ToAddress(string value)
        {
            return ToUInt(value);
        }


        //============================================================
        // AddressRange and AddressRangeList
        //============================================================
        // Convert a hexadecimal-format value string to the address range.
        // - Comma-separated pair ("start, end") format.
        // - Empty string is not allowed. The address range has exactly one range.
        // - If the 'value' can't be converted, this method throw an exception.
        // - If the address range is invalid, this method throw an exception.
        //      start > end ... invalid
        //      start = end ... valid
        //      start < end ... valid
        public static AddressRange ToAddressRange(string value)
        {
            var values = ToUIntArray(value);
            // Exactly two values are required. An empty string yields zero values and is rejected
            // here.
            if (values.Length != 2)
            {
                throw new ArgumentException (Messages.Cli.InvalidValue (value));
            }
            // Equal start and end are accepted and describe a single-address range.
            if (values[0] > values[1])      // start > end
            {
                throw new ArgumentException (Messages.Cli.InvalidValue (value));
            }
            return new AddressRange (values[0], values[1]);
        }

        // Convert a hexadecimal-format value string to the list of address range.
        // - Comma-separated pairs ("start0, end0, start1, end1, ...") format. 
        // - If the 'value' can't be converted, this method throw an exception.
        // - If any address ranges is invalid, this method throw an exception.
        //      Read AddressRange.ToAddressRange description
        public static IEnumerable<AddressRange> ToAddressRangeList(string value)
        {
            var values = ToUIntArray(value);
            // An odd count leaves a start without an end. An empty string yields an empty list
            // without throwing.
            if (values.Length % 2 != 0)
            {
                throw new ArgumentException(Messages.Cli.InvalidValue(value));
            }

            var list = new List<AddressRange>();
            // Values are taken in pairs, so "0,FF,100,1FF" gives the ranges 0-FF and 100-1FF.
            for (int i = 0; i < values.Length; i+=2)
            {
                if (values[i] > values[i+1])        // start > end
                {
                    throw new ArgumentException(Messages.Cli.InvalidValue(value));
                }
                list.Add(new AddressRange(values[i], values[i + 1]));
            }
            return list;
        }


        //============================================================
        // FilePath
        //============================================================
        // Convert a path value string to a full path.
        // - Empty path is not allowed.
        // - If the 'value' can't be converted, this method throw an exception.
        // - If the 'value' is empty, this method throw an exception. 
        // - If an environment variable specified in path, it expand environment variable to a full path.
        // - If the path does not have drive letter, hierachy or extension, 
        //   It is treated as "relative path of current folder + name"
        // - This method does not check the file exist or not and does not create a file.
        public static string ToFilePath(string value)
        {
            return FilePath.GetFullPath(value);
        }

        //============================================================
        // Integer (integer + unit)
        //============================================================
        //
        // Addition of unit value. (standard 'Integer' does not have this feature)
        //
        //  Unit value: 'k', 1K = 1000, recommended
        //  
        //      30K     30,000
        //     300K    300,000 
        //     3000K 3,000,000
        // 
        //   case-insensitive.
        // 
        public static int ToIntegerWithUnit(string value)
        {
            // Empty is allowed.
            if (value.IsNullOrWhiteSpace()) return 0;

            try
            {
                // ToUpperInvariant makes the suffix case-insensitive regardless of machine
                // culture, so "30k" and "30K" both give 30000.
                var last = char.ToUpperInvariant(value.Last());
                string body = value;
                int unit = 1;

                if (last == 'K')
                {
                    body = body.Substring(startIndex: 0, body.Length - 1);
                    unit = 1000;    // 1k = one thousand
                }
                else if (last == 'M')
                {
                    body = body.Substring(startIndex: 0, body.Length - 1);
                    unit = 1000000; // 1M = one million
                }

                // Unit only? --> error
                if (body.IsNullOrWhiteSpace())
                {
                    throw new ArgumentException();
                }

                // The body may be a decimal, so "1.5K" gives 1.5 * 1000 = 1500 and "2,5M" gives
                // 2500000.
                return ToIntegerWithFloatingPoint(body, unit);
            }
            catch (Exception e)
            {
                throw new ArgumentException (Messages.Cli.InvalidValue (value), e);
            }
        }

        //============================================================
        //
        // Convert a string value which contains floating point value to integer.
        // - Empty string is allowed (it returns 0).
        // - This methos cat treat 'comma' and 'dot' as the decimal point.
        // - If the 'value' can't be converted, this method throw an exception.
        // - If the 'value' is Nan, this method throw an exception.
        // - The unit can't be specified in this method. 
        //
        // Caution:
        //   'Multiplier' must not contain decimal point.
        //
        public static int ToIntegerWithFloatingPoint(string value, int multiplier)
        {
            // Empty is allowed.
            if (value.IsNullOrWhiteSpace()) return 0;

            try
            {
                // Math.Round with no mode rounds midpoints to even, so "0.0025" with multiplier
                // 1000 gives 2.5, which rounds to 2, while 3.5 rounds to 4.
                int returnValue = (int)Math.Round(ToDouble(value) * multiplier);

                // Negative results are rejected. This throw sits inside the try, so it is
                // rewrapped with itself as the inner exception.
                if (returnValue < 0)
                {
                    throw new ArgumentException(Messages.Cli.InvalidValue(value));
                }

                return returnValue;
            }
            catch (Exception e)
            {
                throw new ArgumentException(Messages.Cli.InvalidValue(value), e);
            }
        }


        //============================================================
        //
        // Convert a string value which represents a integer value to 'integer.'
        // - Empty string is allowed (it returns 0).
        // - If the 'value' is Nan, this method throw an exception.
        // - If the 'value' can't be converted, this method throw an exception.
        //
        public static int ToInteger(string value)
        {
            if (value.IsNullOrWhiteSpace()) return 0;

            try
            {
                // int.Parse uses the current culture's number format. Decimals such as "1.5" are
                // rejected.
                return int.Parse(value);
            }
            catch (Exception e)
            {
                throw new ArgumentException(Messages.Cli.InvalidValue(value), e);
            }
        }


        //============================================================
        //
        // Convert a comma-separated string value 'integer' values.
        // 
        //  ToIntegerArray ("0, 2, 4") --> returns {0, 2, 4}
        // 
        public static int[] ToIntegerArray(string value)
        {
            // Whitespace-only entries map to 0 through ToInteger, so "0, ,4" gives {0, 0, 4}.
            return value.Split(separator:',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(ToInteger)
                        .ToArray();
        }


        //============================================================
        // Double
        //============================================================
        //
        // Convert a string value to a double value.
        //   Comma and dot are allowed as a decimal point.
        //
        //    0.0000001   --> 0.0000001
        //    1,23        --> 1.23
        //    0,0000001   --> 1.0E-07
        //
        //=========================
        public static double ToDouble(string value)
        {
            if (value.IsNullOrWhiteSpace()) return 0;

            try
            {
                // Commas become dots and parsing uses the invariant culture, so "1,23" and "1.23"
                // both give 1.23 on any machine locale.
                return double.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                throw new ArgumentException (Messages.Cli.InvalidValue (value), e);
            }
        }
    }
}
