using System;
using System.IO;
using Xunit;

namespace Elmerex.FlashProgrammer.Common.Tests
{
    /// <summary>
    /// Tests that redirect Console or touch Terminal's static state run in this collection, one
    /// at a time.
    /// </summary>
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection
    {
    }

    /// <summary>
    /// Redirects Console.Out, Console.Error and Console.In for one test and restores them.
    /// </summary>
    internal sealed class ConsoleCapture : IDisposable
    {
        private readonly TextWriter _out = Console.Out;
        private readonly TextWriter _error = Console.Error;
        private readonly TextReader _in = Console.In;

        public StringWriter Out { get; } = new StringWriter();
        public StringWriter Error { get; } = new StringWriter();

        public ConsoleCapture(string input = "")
        {
            Console.SetOut(Out);
            Console.SetError(Error);
            Console.SetIn(new StringReader(input));
        }

        public void Dispose()
        {
            Console.SetOut(_out);
            Console.SetError(_error);
            Console.SetIn(_in);
        }
    }
}
