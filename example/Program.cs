/*
 * Reads a file and prints its bytes as a memory view, with the start address, cell size and byte
 * order taken from the command line. A CommandLineParser is set up with help, version and log
 * options and a "view" command, then parsed. When Parse returns false, the usage or the title is
 * printed and the exit code is 0. Bad values, missing files and refused access are printed as
 * errors, and the exit code is 1.
 */
using System;
using System.IO;
using Elmerex.FlashProgrammer.Common;
using Elmerex.FlashProgrammer.Common.CommandLine;

namespace Elmerex.FlashProgrammer.Example
{
    /// <summary>
    /// The library's example caller: shows the bytes of a file as a memory view.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Title and Version form the "Flash 1.0"-style first line that ShowTitle and ShowUsage
            // print.
            var parser = new CommandLineParser() { Title = "FlashView", Version = "1.0" };
            parser.AddHelpOptions("help", "h");
            parser.AddVersionOptions("version");
            parser.MainCategory.Add("log", "Also writes the output to a file").Param("<file>");

            var view = parser.MakeSubCategory("view", "Shows a file as a memory view");
            // The empty name makes this the bare value on the command line, the file itself, read
            // back with ReadSingleOptionParameter("").
            view.Add("").Param("<file>", "File whose bytes are shown").GlobalHelp();
            view.Add("address", "Address of the first byte").Param("<hex>");
            view.Add("unit", "Bytes in a cell").Param("<1|2|4>");
            view.Add("big", "Shows cells big endian");
            parser.AddExample("-view -address 0x1000 -unit 4 some.bin");

            try
            {
                // Parse returns false when help or version was asked for, before required options
                // are checked.
                if (!parser.Parse(args))
                {
                    if (parser.SpecifiedHelpOption())
                        parser.ShowUsage();
                    else
                        parser.ShowTitle();
                    return 0;
                }

                Terminal.Log.SetFile(parser.ReadSingleOptionParameterOrDefault("log"));
                // A missing -unit counts as "1". A value such as "3" converts but fails the check
                // below, with the message naming "3".
                var unitText = parser.ReadSingleOptionParameterOrDefault("unit", "1");
                var unit = ParameterConverter.ToInteger(unitText);
                if (unit != 1 && unit != 2 && unit != 4)
                    throw new ArgumentException(Messages.Cli.InvalidValue(unitText));

                var address = ParameterConverter.ToAddress(parser.ReadSingleOptionParameterOrDefault("address"));
                // If no file was given, ReadSingleOptionParameter("") throws ArgumentException,
                // which the catch below reports.
                var data = File.ReadAllBytes(ParameterConverter.ToFilePath(parser.ReadSingleOptionParameter("")));
                // A true "big" flag shows a 2-byte cell 01 02 as 0102 instead of 0201.
                Terminal.ViewMemory(address, data, (uint)unit, parser.SpecifiedOption("big"));
                return 0;
            }
            catch (Exception e) when (e is ArgumentException || e is IOException || e is UnauthorizedAccessException)
            {
                Terminal.WriteErrorMessage(e.Message);
                // Only these three exception types become exit code 1. Any other exception passes
                // out of Main.
                return 1;
            }
        }
    }
}
