using System;
using System.IO;

namespace Elmerex.FlashProgrammer.Common
{
    /// <summary>
    /// Turns path values into full paths, and makes the folders that files are written into.
    /// </summary>
    public static class FilePath
    {
        /// <summary>
        /// The full path of value: %NAME% environment variables are expanded and a relative path
        /// or a bare name is taken from the current folder. Nothing is checked on disk or created.
        /// An empty value, or one that is no path, throws ArgumentException.
        /// </summary>
        public static string GetFullPath(string value)
        {
            if (value.IsNullOrWhiteSpace())
                throw new ArgumentException(Messages.Cli.InvalidValue(value));

            try
            {
                return Path.GetFullPath(Environment.ExpandEnvironmentVariables(value));
            }
            catch (Exception e)
            {
                throw new ArgumentException(Messages.Cli.InvalidValue(value), e);
            }
        }

        /// <summary>
        /// Creates the folder that holds filePath when it is missing.
        /// </summary>
        public static void CreateFileDirectory(string filePath)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!directory.IsNullOrWhiteSpace())
                Directory.CreateDirectory(directory);
        }
    }
}
