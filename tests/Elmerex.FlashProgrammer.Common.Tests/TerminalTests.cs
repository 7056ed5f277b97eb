/*
 * Tests Terminal's static output: text and messages mirrored into a log file, the trace log with
 * optional echo and timestamps, the progress bar drawn on the error stream, queries answered from
 * a queue or Console.In, and the memory view layout. Terminal's settings are static, so each test
 * instance saves them in its field initializers and Dispose puts them back. Dispose also clears
 * the queued answers, stops the bar, detaches the logs and deletes the temporary folder. The
 * Console collection keeps these tests from running alongside the parser tests that also redirect
 * Console.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Elmerex.FlashProgrammer.Common.Tests
{
    [Collection("Console")]
    public class TerminalTests : IDisposable
    {
        private static readonly string NL = Environment.NewLine;

        private readonly bool _noQuery = Terminal.NoQuery;
        private readonly bool _noProgressBar = Terminal.NoProgressBar;
        private readonly bool _noColor = Terminal.NoColor;
        private readonly bool _showTraceLog = Terminal.ShowTraceLog;
        private readonly bool _showTraceTime = Terminal.ShowTraceTime;
        /// <summary>
        /// A fresh folder per test instance, so log files from different tests never share a path.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "flash-test-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Terminal.NoQuery = _noQuery;
            Terminal.NoProgressBar = _noProgressBar;
            Terminal.NoColor = _noColor;
            Terminal.ShowTraceLog = _showTraceLog;
            Terminal.ShowTraceTime = _showTraceTime;
            Terminal.NextQueryInput.Clear();
            Terminal.ProgressBar.Stop();
            // The logs are pointed away from the folder before it is deleted below.
            Terminal.Log.SetFile("");
            Terminal.TraceLog.SetFile("");
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void WriteToConsoleAndResultLog()
        {
            // The "logs" folder does not exist yet, and reading the file back shows that SetFile
            // creates it.
            var logFile = Path.Combine(_folder, "logs", "result.log");
            using (var console = new ConsoleCapture())
            {
                Terminal.Log.SetFile(logFile);
                // Colors and NoColor change nothing in the text. The expected output is the same
                // whether or not color is on.
                Terminal.NoColor = true;
                Terminal.Write("a");
                Terminal.WriteLine("b", ConsoleColor.Green);
                Terminal.NoColor = false;
                Terminal.Write("c", ConsoleColor.Green);
                Terminal.WriteLine("d");
                Terminal.WriteLines(new[] { "e", "f" });
                Terminal.WriteErrorMessage("bad");
                Terminal.WriteWarningMessage("odd");

                // Error and warning messages get a bracketed prefix and go to Console.Out and the
                // log, not to Console.Error.
                var expected = "ab" + NL + "cd" + NL + "e" + NL + "f" + NL + "[Error] bad" + NL + "[Warning] odd" + NL;
                Assert.Equal(expected, console.Out.ToString());
                Assert.Equal(expected, File.ReadAllText(logFile));
            }
        }

        [Fact]
        public void WriteTraceLog()
        {
            var traceFile = Path.Combine(_folder, "trace.log");
            using (var console = new ConsoleCapture())
            {
                Terminal.TraceLog.SetFile(traceFile);
                // Written before ShowTraceLog is set, so this line reaches only the trace file.
                Terminal.CommunicationLogWrite("TX 01\n");
                Terminal.ShowTraceLog = true;
                Terminal.CommunicationLogWrite("RX 02\n");
                Terminal.ShowTraceTime = true;
                Terminal.CommunicationLogWrite("TX 03\n");

                // The timestamp is yyyy/MM/dd HH:mm:ss.fff followed by a space, added only after
                // ShowTraceTime is set.
                var time = @"\d{4}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}\.\d{3} ";
                Assert.Matches(new Regex($"^TX 01\nRX 02\n{time}TX 03\n$"), File.ReadAllText(traceFile));
                Assert.Matches(new Regex($"^RX 02\n{time}TX 03\n$"), console.Out.ToString());
            }
        }

        [Fact]
        public void ShowProgressBar()
        {
            // The bar is erased by a carriage return, 80 spaces and another carriage return.
            var clear = "\r" + new string(' ', 80) + "\r";
            // The bar is 60 wide. At 50%, 29 '=' and a '>' fill half, and 30 spaces fill the rest.
            // The percentage sits right-aligned before it.
            var half = "\r  50% [" + new string('=', 29) + ">" + new string(' ', 30) + "]";
            using (var console = new ConsoleCapture())
            {
                Terminal.NoColor = true;
                // 200 is the total, so SetProgress(100) below draws 50%.
                Terminal.ProgressBar.Start(200);
                Terminal.ProgressBar.UpdateProgressBar();
                Terminal.ProgressBar.SetProgress(100);
                Terminal.ProgressBar.UpdateProgressBar();
                // A line written while the bar is up first erases the bar, and the next update
                // draws it again. That gives half, clear, half in the expected text.
                Terminal.WriteLine("step");
                // Progress past the total draws a full 100% bar.
                Terminal.ProgressBar.SetProgress(500);
                Terminal.ProgressBar.UpdateProgressBar();
                Terminal.ProgressBar.Stop();

                var expected = "\r   0% [" + new string(' ', 60) + "]" + half + clear + half
                    + "\r 100% [" + new string('=', 60) + "]" + clear;
                Assert.Equal(expected, console.Error.ToString());
                Assert.Equal("step" + NL, console.Out.ToString());

                console.Error.GetStringBuilder().Clear();
                // With NoProgressBar set, the whole sequence writes nothing to Console.Error.
                Terminal.NoProgressBar = true;
                Terminal.ProgressBar.Start();
                Terminal.ProgressBar.SetProgress(50);
                Terminal.ProgressBar.UpdateProgressBar();
                Terminal.ProgressBar.Stop();
                Assert.Equal("", console.Error.ToString());
            }
        }

        [Fact]
        public void AskTheUser()
        {
            using (var console = new ConsoleCapture("typed" + NL))
            {
                // A queued answer is used before Console.In and is echoed after the prompt. Typed
                // input is not echoed.
                Terminal.NextQueryInput.Enqueue("yes");
                Assert.Equal("yes", Terminal.Query("go on"));
                Assert.Equal("typed", Terminal.Query("name"));
                // Null once Console.In has no more lines.
                Assert.Null(Terminal.Query("more"));
                // With NoQuery set, Query returns "" and prints "Cancel" instead of asking.
                Terminal.NoQuery = true;
                Terminal.NextQueryInput.Enqueue("no");
                Assert.Equal("", Terminal.Query("go on"));

                Assert.Equal("Enter go on? yes" + NL + "Enter name? Enter more? Enter go on? Cancel" + NL, console.Out.ToString());
            }
        }

        /// <summary>
        /// Splitting on NewLine leaves an empty last item, which SkipLast drops. The helper checks
        /// the header and separator and returns only the data rows.
        /// </summary>
        private static string[] ViewMemory(uint startAddress, byte[] data, uint viewSize, bool isBigEndian)
        {
            using (var console = new ConsoleCapture())
            {
                Terminal.ViewMemory(startAddress, data, viewSize, isBigEndian);
                var lines = console.Out.ToString().Split(NL).SkipLast(1).ToArray();
                Assert.StartsWith("Address  | 00 ", lines[0]);
                Assert.Equal("---------+------------------------------------------------", lines[1]);
                return lines.Skip(2).ToArray();
            }
        }

        [Fact]
        public void ViewMemoryCells()
        {
            var data = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 };

            // 0x100E aligns down to row 0x1000. Fourteen blank 3-character cells come first, then
            // 01 02 at 0x100E and 0x100F, and the other four bytes start row 0x1010.
            Assert.Equal(new[] { "00001000 | " + new string(' ', 14 * 3) + "01 02 ", "00001010 | 03 04 05 06 " },
                ViewMemory(0x100E, data, 1, false));
            // Little endian reads 01 02 as 0201, and each 2-byte cell is 4 digits plus 2 spaces.
            Assert.Equal(new[] { "00002000 | 0201  0403  0605  " }, ViewMemory(0x2000, data, 2, false));
            Assert.Equal(new[] { "00002000 | 0102  0304  0506  " }, ViewMemory(0x2000, data, 2, true));
            // The last cell has only 05 06, and the missing bytes read as 0: 00000605 little
            // endian, 05060000 big endian.
            Assert.Equal(new[] { "00000000 | 04030201    00000605    " }, ViewMemory(0, data, 4, false));
            Assert.Equal(new[] { "00000000 | 01020304    05060000    " }, ViewMemory(0, data, 4, true));
            // No data gives the header and separator with no rows.
            Assert.Empty(ViewMemory(0, new byte[0], 4, false));
        }
    }
}
