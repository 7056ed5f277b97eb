/*
 * Writes usage text to Terminal in a fixed two-column layout: names indented two spaces and padded
 * to thirty characters, then help text after a colon. Option lines too long for that column move
 * their help to the next line at the same indent. Parameter names are right-aligned so their
 * colons line up with option lines, and entries without help text are not printed.
 */
namespace Elmerex.FlashProgrammer.Common.CommandLine
{
    internal static class Display
    {

        private static readonly int leftPaddingSize = 2;
        private static readonly int messagePaddingSize = 30;

        private static readonly string leftPadding = new string(' ', leftPaddingSize);
        private static readonly string leftMessagePadding = new string(' ', leftPaddingSize + messagePaddingSize);

        public static void Write(string value)
        {
            Terminal.Write(value);
        }
        public static void WriteLine(string value)
        {
            Terminal.WriteLine(value);
        }

        public static void WriteUsageLine(string value)
        {
            // Pads to the column width without truncating, so trailing spaces are written too.
            Terminal.WriteLine(leftPadding + value.PadRight(messagePaddingSize, ' '));
        }
        public static void WriteUsageLine(UsageText usage)
        {
            if (usage.HasHelpText)
                Terminal.WriteLine(leftPadding + usage.DisplayName.PadRight(messagePaddingSize, ' ') + ": " + usage.HelpText);
        }
        public static void WriteUsageLine(CommandLineParser.CommandLineData opt)
        {
            if (opt.Usage.HasHelpText)
            {
                Terminal.Write(leftPadding + opt.UsageLine.PadRight(messagePaddingSize, ' '));
                // PadRight never truncates, so a longer usage line would push the colon out of
                // line; the help text moves to a new line indented 32 spaces instead.
                if (opt.UsageLine.Length > messagePaddingSize)
                {
                    Terminal.WriteLine("");
                    Terminal.Write(leftMessagePadding);
                }
                Terminal.Write(": " + opt.Usage.HelpText);
                Terminal.WriteLine();
            }
        }

        public static void WriteParamUsageLine(CommandLineParser.CommandLineData opt)
        {
            foreach (var u in opt.Parameters.Usages)
            {
                if (u.HasHelpText)
                    Terminal.WriteLine(u.DisplayName.PadLeft(messagePaddingSize + leftPaddingSize - 1, ' ') + " : " + u.HelpText);
            }
        }
    }
}
