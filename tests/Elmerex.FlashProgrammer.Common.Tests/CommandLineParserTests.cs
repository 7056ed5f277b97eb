/*
 * Tests CommandLineParser through one configuration built by MakeParser: a main category plus the
 * write and read commands. They cover reading values after a parse, the rules for exclusive,
 * repeated and separator-like arguments, and the early stop on help and version. They also check
 * the exact messages for bad command lines, name collisions when building, and the usage text. The
 * class joins the Console collection because ShowTitle and ShowUsage write to Console, which
 * ShowUsageAndTitle redirects.
 */
using System;
using System.Collections.Generic;
using Elmerex.FlashProgrammer.Common.CommandLine;
using Xunit;

namespace Elmerex.FlashProgrammer.Common.Tests
{
    public enum Speed { Slow, Fast }

    [Collection("Console")]
    public class CommandLineParserTests
    {
        /// <summary>
        /// The keys are lower case, yet ParseAndReadValues passes "Fast" and gets Speed.Fast. Since
        /// the dictionary uses its default comparer, the parser's lookup must ignore case.
        /// </summary>
        private static readonly Dictionary<string, Speed> SpeedTable = new Dictionary<string, Speed>
        {
            { "slow", Speed.Slow },
            { "fast", Speed.Fast },
        };

        /// <summary>
        /// Tests that parse several times reuse the result, so each Parse must replace the state
        /// left by the one before.
        /// </summary>
        private static CommandLineParser MakeParser()
        {
            // "flash" is the program name shown in the usage line as "Usage: flash".
            var parser = new CommandLineParser("flash") { Title = "Flash", Version = "1.0" };
            parser.AddHelpOptions("help", "h");
            parser.AddVersionOptions("version");
            parser.MainCategory.Add("log", "Writes the result log").Param("<file>");

            var write = parser.MakeSubCategory("write", "Writes a file to the device");
            // GlobalHelp lists this parameter once under Parameters, even though both commands
            // declare it.
            write.Add("").Param("<file>", "Hex or binary file").GlobalHelp();
            // Multiple lets -map repeat, and each appearance keeps its own pair of values.
            write.Add("map", "Maps an address range").Param("<start>").Param("<end>").Multiple();
            // Naming each other as Exclusive means that of the two, only the later one given stays
            // specified.
            write.Add("verify", "Verifies after writing").Exclusive("noverify");
            write.Add("noverify", "Skips the verify").Exclusive("verify");
            // NoOverwrite makes a second value an error. The alias "ser" counts as the same
            // option, so "-serial 1 -ser 2" fails on "2".
            write.Add("serial", "Serial number").Param("<number>").NoOverwrite().Alias("ser");
            write.Add("speed", "Programming speed").Param("<speed>", "slow or fast");

            var read = parser.MakeSubCategory("read", "Reads the device into a file");
            read.Add("").Param("<file>", "Hex or binary file").GlobalHelp();
            // Required is checked only when "read" is the selected command.
            read.Add("area", "Area to read").Param("<area>").Required();

            parser.AddExample("-write -map 0 FF app.bin");
            return parser;
        }

        [Fact]
        public void ParseAndReadValues()
        {
            var parser = MakeParser();

            // Both '-' and '/' start an option name, and "/map" adds a second appearance of map.
            Assert.True(parser.Parse("-write", "-map", "0", "FF", "/map", "100", "1FF", "-speed", "Fast", "app.bin"));

            Assert.Equal("write", parser.SelectedCategory);
            Assert.True(parser.SpecifiedOption("map"));
            Assert.False(parser.SpecifiedOption("verify"));
            // One list per appearance, each holding that appearance's parameters in order.
            Assert.Equal(new[] { new[] { "0", "FF" }, new[] { "100", "1FF" } }, parser.ReadOptionParameters("map"));
            Assert.Empty(parser.ReadOptionParameters("verify"));
            Assert.Equal("app.bin", parser.ReadSingleOptionParameter(""));
            Assert.Equal("none", parser.ReadSingleOptionParameterOrDefault("serial", "none"));
            Assert.Equal(Speed.Fast, parser.ReadSingleOptionParameter("speed", SpeedTable));
            // An option that was not given returns the default without consulting the table.
            Assert.Equal(Speed.Slow, parser.ReadSingleOptionParameterOrDefault("serial", SpeedTable, Speed.Slow));
            // Without a default, asking for an option that was not given throws.
            Assert.Throws<ArgumentException>(() => parser.ReadSingleOptionParameter("serial"));
        }

        [Fact]
        public void ParseRules()
        {
            var parser = MakeParser();

            // The later of two exclusive options wins; a repeated single option keeps its last value.
            Assert.True(parser.Parse("-write", "-verify", "-noverify", "-log", "a.txt", "-log", "b.txt"));
            Assert.False(parser.SpecifiedOption("verify"));
            Assert.True(parser.SpecifiedOption("noverify"));
            Assert.Equal("b.txt", parser.ReadSingleOptionParameter("log"));

            // After "--" a value may start with a separator; a path with two '/' is a value too.
            Assert.True(parser.Parse("-write", "--", "-odd.bin"));
            Assert.Equal("-odd.bin", parser.ReadSingleOptionParameter(""));
            Assert.True(parser.Parse("-read", "-area", "code", "/tmp/dump.bin"));
            Assert.Equal("/tmp/dump.bin", parser.ReadSingleOptionParameter(""));

            // Help and version stop before any validation.
            Assert.False(parser.Parse("-h"));
            Assert.True(parser.SpecifiedHelpOption());
            Assert.False(parser.Parse("-read", "-version"));
            Assert.True(parser.SpecifiedVersionOption());
            // The new Parse clears the help flag that "-h" set earlier.
            Assert.False(parser.SpecifiedHelpOption());
        }

        /// <summary>
        /// Each row is a command line and the exact message it must throw. "map" belongs to write,
        /// so under read it is unknown. "-log" alone selects no command. "-map 0" lacks
        /// &lt;end&gt;.
        /// </summary>
        public static IEnumerable<object[]> BadCommandLines => new[]
        {
            new object[] { new[] { "-write", "-bogus" }, Messages.Cli.InvalidOption("bogus") },
            new object[] { new[] { "-read", "-map", "0", "FF" }, Messages.Cli.InvalidOption("map") },
            new object[] { new[] { "-log", "a.txt" }, Messages.Cli.NoCommand },
            new object[] { new[] { "-read", "dump.bin" }, Messages.Cli.RequiredOption("area") },
            new object[] { new[] { "-write", "-map", "0" }, Messages.Cli.NoParameter("<end>", "map") },
            new object[] { new[] { "-write", "-serial", "1", "-ser", "2" }, Messages.Cli.MultipleParameter("2") },
        };

        [Theory]
        [MemberData(nameof(BadCommandLines))]
        public void BadCommandLineThrows(string[] args, string message)
        {
            // A fresh parser per row keeps earlier rows from affecting the result.
            var e = Assert.Throws<ArgumentException>(() => MakeParser().Parse(args));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void NameCollisionThrows()
        {
            var parser = MakeParser();

            // Names are checked across categories: map already exists under write, "write" is a
            // category, and "ser" is an alias of serial.
            Assert.Throws<ArgumentException>(() => parser.MainCategory.Add("map"));
            Assert.Throws<ArgumentException>(() => parser.MakeSubCategory("write"));
            Assert.Throws<ArgumentException>(() => parser.MainCategory.Add("erase").Alias("ser"));
        }

        [Fact]
        public void ShowUsageAndTitle()
        {
            var parser = MakeParser();
            using (var console = new ConsoleCapture())
            {
                parser.ShowTitle();
                parser.Parse("-h");
                parser.ShowUsage();
                // Usage with no command selected lists every command and every command's options.
                var before = console.Out.ToString();

                // The buffer is cleared so that after holds only the second usage.
                console.Out.GetStringBuilder().Clear();
                parser.Parse("-write", "-h");
                parser.ShowUsage();
                var after = console.Out.ToString();

                // The title line comes first, then the usage line with the program name.
                Assert.StartsWith("Flash 1.0" + Environment.NewLine + "Usage: flash [command] [options...] ", before);
                Assert.Contains("Commands:", before);
                // Option labels are padded to 32 columns before ": ". For example, "  -write" is 8
                // characters followed by 24 spaces, and "  -ser, -serial <number>" is 24 followed
                // by 8.
                Assert.Contains("  -write                        : Writes a file to the device", before);
                Assert.Contains("Options for read:", before);
                Assert.Contains("  -ser, -serial <number>        : Serial number", before);
                // A parameter with a description gets its own "<name> : text" line.
                Assert.Contains("<speed> : slow or fast", before);
                // Both commands' file parameter is listed once, under Parameters.
                Assert.Single(before.Split(Environment.NewLine), s => s.Contains("Hex or binary file"));
                Assert.Contains("Parameters:" + Environment.NewLine + "  <file>", before);
                Assert.Contains("Examples:" + Environment.NewLine + "  > flash -write -map 0 FF app.bin", before);

                // With -write selected, the usage line names the command and its file parameter
                // instead of [command].
                Assert.StartsWith("Usage: flash -write [options...] [<file>]", after);
                Assert.DoesNotContain("Commands:", after);
                // The other command's options are left out, but main-category options like -log
                // stay.
                Assert.DoesNotContain("-area", after);
                Assert.Contains("  -log <file>                   : Writes the result log", after);
                Assert.Contains("  -map <start> <end>", after);
                Assert.Contains("Hex or binary file", after);
            }
        }
    }
}
