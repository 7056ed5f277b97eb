namespace Elmerex.FlashProgrammer
{
    /// <summary>
    /// Texts of the messages that the library shows or throws.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// Texts of the ArgumentExceptions thrown for a bad command line or parameter value.
        /// </summary>
        public static class Cli
        {
            public static string InvalidValue(string value)
            {
                return $"Invalid value: '{value}'.";
            }

            public static string InvalidOption(string optionName)
            {
                return $"Unknown option: '{optionName}'.";
            }

            public static string RequiredOption(string optionName)
            {
                return $"The option '{optionName}' is required.";
            }

            public static string NoParameter(string parameterName, string optionName)
            {
                return $"The parameter '{parameterName}' of the option '{optionName}' is missing.";
            }

            public static string MultipleParameter(string value)
            {
                return $"The value '{value}' is given to a parameter that already has one.";
            }

            public static string NoCommand => "No command is given.";
        }
    }
}
