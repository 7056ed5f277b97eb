/*
 * Tests ParameterConverter's conversions of text into hex bytes, unsigned values, address ranges,
 * integers, doubles, unit-scaled numbers, table names and full file paths. Every failure is an
 * ArgumentException whose message is Messages.Cli.InvalidValue of the text at fault. For a list,
 * that text is the bad item alone, but for a range, or a range list that is reversed or left with
 * an odd count, it is the whole text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elmerex.FlashProgrammer.Common.CommandLine;
using Xunit;

namespace Elmerex.FlashProgrammer.Common.Tests
{
    public class ParameterConverterTests
    {
        /// <summary>
        /// Compares the whole message, so the test also pins down which part of the input the error
        /// names.
        /// </summary>
        private static void AssertInvalid(string value, Action convert)
        {
            var e = Assert.Throws<ArgumentException>(convert);
            Assert.Equal(Messages.Cli.InvalidValue(value), e.Message);
        }

        [Fact]
        public void ConvertHexValues()
        {
            // A 0x prefix is accepted, and each pair of hex digits becomes one byte. Odd-length
            // text like "ABC" fails below.
            Assert.Equal(new byte[] { 0x0A, 0x0B }, ParameterConverter.ToBytes("0x0A0B"));
            // The 0x prefix and the h suffix may both appear on one value, and empty text reads as
            // 0.
            Assert.Equal(0x1Fu, ParameterConverter.ToUInt("0x1Fh"));
            Assert.Equal(0u, ParameterConverter.ToUInt(""));
            // The empty item between the two commas is skipped rather than read as 0.
            Assert.Equal(new uint[] { 0x10, 0x20 }, ParameterConverter.ToUIntArray("10,,20"));
            Assert.Equal(0x1000u, ParameterConverter.ToAddress("1000h"));

            var range = ParameterConverter.ToAddressRange("100,1FF");
            Assert.Equal((0x100u, 0x1FFu), (range.Start, range.End));
            range = ParameterConverter.ToAddressRange("100, 1FF");
            Assert.Equal((0x100u, 0x1FFu), (range.Start, range.End));
            // Values are taken in pairs, and 100,100 is a one-address range because the end is
            // included.
            var list = ParameterConverter.ToAddressRangeList("0,FF,100,100");
            Assert.Equal(new[] { (0u, 0xFFu), (0x100u, 0x100u) }, list.Select(s => (s.Start, s.End)));
        }

        [Fact]
        public void BadHexValuesThrow()
        {
            AssertInvalid("ABC", () => ParameterConverter.ToBytes("ABC"));
            AssertInvalid("0G", () => ParameterConverter.ToBytes("0G"));
            // Nine hex digits exceed 32 bits.
            AssertInvalid("100000000", () => ParameterConverter.ToUInt("100000000"));
            AssertInvalid("X", () => ParameterConverter.ToUIntArray("1,X"));
            // A start above its end is rejected, and the message quotes the whole text.
            AssertInvalid("FF,0", () => ParameterConverter.ToAddressRange("FF,0"));
            AssertInvalid("", () => ParameterConverter.ToAddressRange(""));
            AssertInvalid("0,FF,100", () => ParameterConverter.ToAddressRangeList("0,FF,100"));
            AssertInvalid("0,FF,1FF,100", () => ParameterConverter.ToAddressRangeList("0,FF,1FF,100"));
        }

        [Fact]
        public void ConvertNumbersAndNames()
        {
            var table = new Dictionary<string, DayOfWeek> { { "mon", DayOfWeek.Monday } };

            Assert.Equal(42, ParameterConverter.ToInteger("42"));
            Assert.Equal(new[] { 0, 2, 4 }, ParameterConverter.ToIntegerArray("0, 2, 4"));
            // A comma is read as a decimal point, so "1,23" is 1.23.
            Assert.Equal(1.23, ParameterConverter.ToDouble("1,23"));
            Assert.Equal(30000, ParameterConverter.ToIntegerWithUnit("30k"));
            // "2,5M" is 2.5 × 1,000,000 = 2500000. The k suffix likewise gives 30 × 1000 = 30000.
            Assert.Equal(2500000, ParameterConverter.ToIntegerWithUnit("2,5M"));
            Assert.Equal(12, ParameterConverter.ToIntegerWithUnit("12"));
            // The second argument scales the parsed value: 1.5 × 1000 = 1500.
            Assert.Equal(1500, ParameterConverter.ToIntegerWithFloatingPoint("1.5", 1000));
            // Names match the table ignoring case.
            Assert.Equal(DayOfWeek.Monday, ParameterConverter.ToEnum("MON", table));

            AssertInvalid("K", () => ParameterConverter.ToIntegerWithUnit("K"));
            AssertInvalid("-1", () => ParameterConverter.ToIntegerWithFloatingPoint("-1", 1));
            AssertInvalid("1.5", () => ParameterConverter.ToInteger("1.5"));
            AssertInvalid("abc", () => ParameterConverter.ToDouble("abc"));
            AssertInvalid("tue", () => ParameterConverter.ToEnum("tue", table));
        }

        [Fact]
        public void ConvertFilePath()
        {
            Environment.SetEnvironmentVariable("FLASH_TEST_DIR", "/tmp/flash");

            // The %NAME% variable set above is expanded before the path is made full.
            Assert.Equal("/tmp/flash/app.bin", ParameterConverter.ToFilePath("%FLASH_TEST_DIR%/app.bin"));
            // A bare name is taken from the current folder, and the file does not need to exist.
            Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "no-such.bin"), ParameterConverter.ToFilePath("no-such.bin"));
            Assert.False(File.Exists("no-such.bin"));
            // Whitespace-only text is invalid, and the message keeps the space.
            AssertInvalid(" ", () => ParameterConverter.ToFilePath(" "));
        }
    }
}
