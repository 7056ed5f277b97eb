/*
 * Parses command-line arguments against options declared through fluent setters, optionally split
 * into named sub-commands, and prints matching usage text. Options live in _categoryOptions keyed
 * by category name, with the empty key as the main list. A sub-command is also registered there as
 * an ordinary option, so naming it during parsing selects its list. Parse clears earlier results,
 * walks the arguments giving each value to the current option or to the empty-named global option,
 * then validates. The Read methods look options up within SelectedCategory, so their results
 * reflect the last Parse.
 */
using Elmerex.FlashProgrammer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Elmerex.FlashProgrammer.Common.CommandLine
{
    public class CommandLineParser
    {
        /// <summary>
        /// One declared option: its name and aliases, usage text, parameter slots and the flags set
        /// by OptionSetter, plus the Specified state that parsing sets and ClearParsedData resets.
        /// </summary>
        internal class CommandLineData
        {
            public CommandLineData(string optionName, string helpText = "", string displayName = "")
            {
                Name = optionName;
                // A blank display name falls back to the option name, so new
                // CommandLineData("out") is shown as out.
                if (displayName.IsNullOrWhiteSpace())
                    displayName = optionName;

                Usage = new UsageText()
                {
                    DisplayName = displayName,
                    HelpText = helpText
                };
            }

            public string Name { get; }
            public UsageText Usage { get; }
            /// <summary>
            /// Set when the option or one of its values appears on the command line; cleared at the
            /// start of each Parse.
            /// </summary>
            public bool Specified { get; set; } = false;
            public bool IsRequired { get; set; } = false;
            /// <summary>
            /// Passed to Parameters.Add with every value; set by Multiple().
            /// </summary>
            public bool IsVariable { get; set; } = false;
            /// <summary>
            /// When set, AddParameter rejects a second value for a slot that already holds one.
            /// </summary>
            public bool NoOverwrite { get; set; } = false;
            public bool IsGlobalHelpText { get; set; } = false;

            public List<string> AliasNames { get; set; } = new List<string>();
            /// <summary>
            /// Options whose parsed data is cleared when this option is read, so whichever of them
            /// appears last on the command line is the one left specified.
            /// </summary>
            public List<string> ExclusiveOptionNames { get; set; } = new List<string>();

            public Parameters Parameters { get; set; } = new Parameters();

            public bool CompareName(string name)
            {
                // Exact match on the primary name or an alias; the parser strips '/' and '-'
                // before calling this.
                return Name == name || name.IsAny(AliasNames);
            }

            public void AddParameter(int index, string value)
            {
                // Throws ArgumentException when NoOverwrite is set and the slot already has a
                // value. Otherwise the option becomes specified even if its name never appeared,
                // which is how positional values mark the global option.
                Validate(!NoOverwrite || !this.Parameters.Specified(index), Messages.Cli.MultipleParameter(value));

                Specified = true;
                this.Parameters.Add(index, value, IsVariable);
            }

            /// <summary>
            /// An option with a blank name receives the arguments that follow no option; the parser
            /// looks it up as the empty string.
            /// </summary>
            public bool IsGlobalOption => Name.IsNullOrWhiteSpace();

            /// <summary>
            /// Non-blank aliases come first, then the display name, each prefixed with
            /// DisplaySeparatorChar: alias h and display name help give "-h, -help" followed by a
            /// space and the parameter display string.
            /// </summary>
            public string UsageLine => string.Join(", ", AliasNames.Where(s => !s.IsNullOrWhiteSpace()).Concat(new List<string>() { Usage.DisplayName }).Select(s => $"{DisplaySeparatorChar}{s}")) + " " + this.Parameters.DisplayString;

            public void ClearParsedData()
            {
                Specified = false;
                this.Parameters.ClearParsedData();
            }

        }

        public string Title { get; set; } = "";
        public string Version { get; set; } = "";

        internal string CommandName { get; }

        /// <summary>
        /// Characters that mark an argument as an option and are trimmed from its front; usage
        /// output shows DisplaySeparatorChar instead.
        /// </summary>
        internal char[] SeparatorChars { get; } = new char[] { '/', '-' };

        /// <summary>
        /// Option lists per category. The "" entry is the main list, created in the constructor,
        /// and MakeSubCategory adds one entry per sub-command.
        /// </summary>
        private readonly Dictionary<string, List<CommandLineData>> _categoryOptions = new Dictionary<string, List<CommandLineData>>();
        private readonly List<string> _exampleMessages = new List<string>();
        private readonly List<string> _helpOptionNames = new List<string>();
        private readonly List<string> _versionOptionNames = new List<string>();
        /// <summary>
        /// Sub-command names in registration order, used to enumerate categories and to recognise a
        /// sub-command while parsing.
        /// </summary>
        private readonly List<string> _categoryOptionNames = new List<string>();

        /// <summary>
        /// Sub-command chosen by the current parse, or "" when none; it decides which category list
        /// lookups and validation use.
        /// </summary>
        public string SelectedCategory { get; internal set; } = "";

        public CommandLineParser(string commandName = "")
        {
            CommandName = commandName;

            if (CommandName.IsNullOrWhiteSpace())
            {
                // Falls back to the running executable's file name without extension, taken from
                // the first process argument.
                CommandName = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);
            }

            // The main list must exist before any option is added, because GetCategoryOptions("")
            // validates its key.
            _categoryOptions.Add("", new List<CommandLineData>());
        }

        private void ClearParsedData()
        {
            foreach (var optDat in _categoryOptions.SelectMany(cd => cd.Value))
            {
                optDat.ClearParsedData();
            }
            SelectedCategory = "";
        }

        private bool HasCategory()
        {
            return _categoryOptionNames.Any();
        }

        private bool IsCategoryOption(string optName)
        {
            return optName.IsAny(_categoryOptionNames);
        }

        private static void Validate(bool condition, string message)
        {
            if (!condition)
                throw new ArgumentException(message);
        }

        /// <summary>
        /// Throws for the first option in the sequence that was not specified, naming it by its
        /// primary name.
        /// </summary>
        private static void ValidateSpecifiedOption(IEnumerable<CommandLineData> options)
        {
            var unspecifiedOption = options.FirstOrDefault(s => !s.Specified);
            if (unspecifiedOption != null)
                throw new ArgumentException(Messages.Cli.RequiredOption(unspecifiedOption.Name));
        }

        private static void ValidateSpecifiedParameter(CommandLineData commandLineData)
        {
            if (commandLineData.Parameters.Data.Count == 0)
                return;

            // Every parameter slot must hold at least one value and as many as slot 0. For an
            // option with two slots, values [a, c] and [b] throw, which catches an option left
            // short of values.
            var firstValueCount = commandLineData.Parameters.Data[0].Values.Count;
            var invalidParameter = commandLineData.Parameters.Data.FirstOrDefault(s => s.Values.Empty() || s.Values.Count != firstValueCount);

            if (invalidParameter != null)
                throw new ArgumentException(Messages.Cli.NoParameter(invalidParameter.Usage.DisplayName, commandLineData.Name));
        }

        private void AddOptions(CommandLineData commandLineData, string categoryName = "")
        {
            // Adding to the main list checks main options plus every category; adding to a
            // category checks only main plus that category, so two sub-commands may reuse a name.
            Validate(GetAllOptions(categoryName).All(s => !s.CompareName(commandLineData.Name)), "Collision option name: " + commandLineData.Name);

            _categoryOptions[categoryName].Add(commandLineData);
        }

        private IEnumerable<CommandLineData> GetCategoryOptions(string categoryName = "")
        {
            // Throws ArgumentException for a category never created with MakeSubCategory.
            Validate(_categoryOptions.ContainsKey(categoryName), "Unknown command: " + categoryName + "/" + categoryName);
            return _categoryOptions[categoryName];
        }

        /// <summary>
        /// Main options, plus the named category's options when one is given. Unlike GetAllOptions,
        /// a blank name includes no category.
        /// </summary>
        private IEnumerable<CommandLineData> GetOptions(string categoryName = "")
        {
            var options = GetCategoryOptions("");

            if (!categoryName.IsNullOrWhiteSpace())
            {
                options = options.Concat(GetCategoryOptions(categoryName));
            }

            return options;
        }

        /// <summary>
        /// A blank name gives main options plus every category's options; a name gives main plus
        /// that category.
        /// </summary>
        private IEnumerable<CommandLineData> GetAllOptions(string categoryName = "")
        {
            var options = GetCategoryOptions("");
            if (string.IsNullOrWhiteSpace(categoryName))
            {
                options = options.Concat(_categoryOptionNames.SelectMany(GetCategoryOptions));
            }
            else
            {
                options = options.Concat(GetCategoryOptions(categoryName));
            }

            return options;
        }

        private bool HasOption(string optName, string categoryName = "")
        {
            return GetOptions(categoryName).Any(s => s.CompareName(optName));
        }

        private CommandLineData GetOption(string optName, string categoryName = "")
        {
            // Throws ArgumentException with the invalid-option message when no name or alias
            // matches.
            Validate(HasOption(optName, categoryName), Messages.Cli.InvalidOption(optName));

            return GetOptions(categoryName).First(s => s.CompareName(optName));
        }

        /// <summary>
        /// The global option is whichever option matches the empty string, searched in main options
        /// and the given category.
        /// </summary>
        private CommandLineData GetGlobalOption(string categoryName = "")
        {
            return GetOption("", categoryName);
        }

        private bool HasGlobalOption(string categoryName = "")
        {
            return HasOption("", categoryName);
        }

        public static char DisplaySeparatorChar { get; internal set; } = '-';

        public void ShowTitle()
        {
            Display.WriteLine(Title + " " + Version);
        }

        /// <summary>
        /// With no category selected, lists the commands and every category's options; with one
        /// selected, only main and that category's options.
        /// </summary>
        public void ShowUsage()
        {
            var categoryIsEmpty = string.IsNullOrWhiteSpace(SelectedCategory);

            Display.Write("Usage: " + CommandName + " ");

            if (HasCategory())
            {
                Display.Write(categoryIsEmpty ? "[command] " : $"{DisplaySeparatorChar}{SelectedCategory} ");
            }
            Display.Write("[options...] ");

            // The global option's parameters end the usage line. They are bracketed when optional
            // and followed by "..." when the option takes a variable number.
            if (HasGlobalOption(SelectedCategory))
            {
                var globalOption = GetGlobalOption(SelectedCategory);

                if (!globalOption.IsRequired)
                    Display.Write("[");

                Display.Write(globalOption.Parameters.DisplayString ?? "");

                if (globalOption.IsVariable)
                    Display.Write("...");

                if (!globalOption.IsRequired)
                    Display.Write("]");
            }
            Display.WriteLine("");
            Display.WriteLine("");

            if (HasCategory() && categoryIsEmpty)
            {
                Display.WriteLine("Commands:");
                // Commands are the sub-command entries that MakeSubCategory adds to the main list.
                foreach (var commandOpt in GetOptions("").Where(s => IsCategoryOption(s.Name)))
                {
                    Display.WriteUsageLine(commandOpt);
                }
                Display.WriteLine("");
            }

            // Options marked GlobalHelp skip their own parameter lines; their parameter usages are
            // gathered here and printed once under Parameters.
            var globalParameterHelp = new List<CommandLineData>();

            if (categoryIsEmpty)
            {
                // Shared by the main and per-category listings. The global option prints no usage
                // line of its own but can still add to the Parameters section.
                void actionOption(CommandLineData opt)
                {
                    if (!opt.IsGlobalOption)
                        Display.WriteUsageLine(opt);

                    if (opt.IsGlobalHelpText)
                        globalParameterHelp.Add(opt);
                    else if (!opt.IsGlobalOption)
                        Display.WriteParamUsageLine(opt);
                }

                Display.WriteLine("Options:");
                // Sub-command entries are excluded because they were already listed under
                // Commands.
                foreach (var optsOption in GetCategoryOptions("").Where(s => !s.IsGlobalOption && !IsCategoryOption(s.Name)))
                {
                    actionOption(optsOption);
                }
                Display.WriteLine("");

                foreach (var category in _categoryOptionNames)
                {
                    Display.WriteLine("Options for " + category + ":");
                    foreach (var commandOpt in GetCategoryOptions(category))
                    {
                        actionOption(commandOpt);
                    }
                    Display.WriteLine("");
                }
            }
            else
            {
                Display.WriteLine("Options:");
                foreach (var optsOption in GetAllOptions(SelectedCategory).Where(s => !s.IsGlobalOption && !IsCategoryOption(s.Name)))
                {
                    Display.WriteUsageLine(optsOption);

                    if (optsOption.IsGlobalHelpText)
                        globalParameterHelp.Add(optsOption);
                    else
                        Display.WriteParamUsageLine(optsOption);
                }
                Display.WriteLine("");
            }

            // The global option is checked on its own because both listings above filter it out.
            if (HasGlobalOption(SelectedCategory))
            {
                var globalOption = GetGlobalOption(SelectedCategory);
                if (globalOption.IsGlobalHelpText)
                {
                    globalParameterHelp.Add(globalOption);
                }
            }

            if (globalParameterHelp.Any())
            {
                Display.WriteLine("Parameters:");
                // Distinct drops repeated entries, so a usage shared by several options prints
                // once.
                foreach(var u in globalParameterHelp.SelectMany(s => s.Parameters.Usages).Distinct())
                {
                    Display.WriteUsageLine(u);
                }
                Display.WriteLine("");
            }

            if (_exampleMessages.Any())
            {
                Display.WriteLine("Examples:");
                foreach (var msg in _exampleMessages)
                {
                    Display.WriteUsageLine($"> {CommandName} {msg}");
                }
                Display.WriteLine("");
            }
        }

        /// <summary>
        /// Cursor state carried from one argument to the next. ProcessOption is the option
        /// receiving values ("" for the global option), ProcessParamNo is the next slot, and
        /// StopOptionParse is set after "--".
        /// </summary>
        private class ParseInfo
        {
            public string ProcessOption = "";
            public int ProcessParamNo;
            public bool StopOptionParse;
        }

        private void InternalParseAll(IEnumerable<string> args, ParseInfo info)
        {
            foreach (var arg in args)
            {
                // "--" ends option parsing. Control returns to the global option, and every later
                // argument is a value, even one starting with a separator.
                if (arg == "--")
                {
                    info.ProcessOption = "";
                    info.StopOptionParse = true;
                    continue;
                }

                // An argument is an option when it starts with '/' or '-', is not a lone "-", and
                // has fewer than two '/'. "-v" and "/out" are options; "-" and "/tmp/a.bin" are
                // values. An empty argument yields '\0' and is treated as a value.
                var isOption = arg.FirstOrDefault().IsAny(SeparatorChars) && arg != "-" && arg.Count(s => s == '/') < 2;
                if (isOption && !info.StopOptionParse)
                {

                    // Leading separators are stripped in any mix, so "--verbose" and "/verbose"
                    // both name verbose. An unknown name makes GetOption throw.
                    info.ProcessOption = arg.TrimStart(SeparatorChars);
                    info.ProcessParamNo = 0;

                    var opt = GetOption(info.ProcessOption, SelectedCategory);

                    // Marked here so that options taking no parameters still count as given.
                    opt.Specified = true;

                    // Partners are cleared after this option is marked, so the later of two
                    // conflicting options wins. A partner name not found in the main or selected
                    // category throws.
                    foreach (var opName in opt.ExclusiveOptionNames)
                    {
                        GetOption(opName, SelectedCategory).ClearParsedData();
                    }
                }
                else
                {
                    // Surrounding quotes and whitespace are removed. An argument that becomes
                    // empty is skipped without advancing the slot.
                    var param = arg.Trim('"').Trim();

                    if (!param.IsNullOrWhiteSpace())
                    {
                        // Values outside any option go to the global option, so a value throws
                        // when no global option is defined.
                        GetOption(info.ProcessOption, SelectedCategory).AddParameter(info.ProcessParamNo, param);
                        info.ProcessParamNo++;
                    }
                }

                // Naming a sub-command selects it and returns to the global option. Only the first
                // sub-command counts, because SelectedCategory is then no longer blank.
                if (SelectedCategory.IsNullOrWhiteSpace() && IsCategoryOption(info.ProcessOption))
                {
                    SelectedCategory = info.ProcessOption;
                    info.ProcessOption = "";
                    info.ProcessParamNo = 0;
                }
                else if (HasOption(info.ProcessOption, SelectedCategory) && info.ProcessParamNo >= GetOption(info.ProcessOption, SelectedCategory).Parameters.Count)
                {
                    info.ProcessOption = "";
                    info.ProcessParamNo = 0;
                }
            }
        }

        private void InternalParseAll(IEnumerable<string> args)
        {
            InternalParseAll(args, new ParseInfo());
        }

        /// <summary>
        /// Returns false without further checks when a version or help option was given, with
        /// version checked first, so help works even when required options are missing. Otherwise
        /// it throws ArgumentException on a missing command, uneven parameter values or a missing
        /// required option, and returns true.
        /// </summary>
        public bool Parse(params string[] args)
        {
            // Resets every option and SelectedCategory so the parser can be reused on another
            // argument list.
            ClearParsedData();

            InternalParseAll(args);

            if (SpecifiedVersionOption()) return false;
            if (SpecifiedHelpOption()) return false;

            // Once any sub-command is declared, one must be named.
            Validate(!HasCategory() || !SelectedCategory.IsNullOrWhiteSpace(), Messages.Cli.NoCommand);

            foreach (var opt in GetAllOptions(SelectedCategory).Where(s => s.Specified))
            {
                ValidateSpecifiedParameter(opt);
            }
            ValidateSpecifiedOption(GetAllOptions(SelectedCategory).Where(s => s.IsRequired));

            return true;
        }

        /// <summary>
        /// Each name becomes a separate parameterless main option rather than an alias of the
        /// others. Each is remembered so SpecifiedHelpOption recognises it.
        /// </summary>
        public void AddHelpOptions(params string[] optNames)
        {
            _helpOptionNames.AddRange(optNames);

            AddGlobalOptions(optNames);
        }

        public void AddVersionOptions(params string[] optNames)
        {
            _versionOptionNames.AddRange(optNames);

            AddGlobalOptions(optNames);
        }

        /// <summary>
        /// Registers parameterless options in the main list. Passing "" registers the empty-named
        /// option that receives positional values.
        /// </summary>
        public void AddGlobalOptions(params string[] optNames)
        {
            foreach (var optName in optNames)
            {
                AddOptions(new CommandLineData(optName), "");
            }
        }

        /// <summary>
        /// Fluent configuration of an option already added to a category; each method changes the
        /// shared CommandLineData and returns the same setter.
        /// </summary>
        public class OptionSetter
        {
            private readonly CommandLineParser _commandLine;
            private readonly CommandLineData _commandLineData;

            internal OptionSetter(CommandLineParser commandLine, CommandLineData commandLineData)
            {
                _commandLine = commandLine;
                _commandLineData = commandLineData;
            }

            public OptionSetter Param(string paramName, string helpText = "")
            {
                // Each call appends one parameter slot; the slot count decides when the parser
                // leaves the option.
                _commandLineData.Parameters.MakeParameter(paramName, helpText);

                return this;
            }

            public OptionSetter Multiple()
            {
                _commandLineData.IsVariable = true;

                return this;
            }

            public OptionSetter NoOverwrite()
            {
                _commandLineData.NoOverwrite = true;

                return this;
            }

            public OptionSetter Alias(string aliasName)
            {
                // The alias must not match any name or alias in the main list or in any category,
                // even when the option belongs to a single category.
                Validate(_commandLine.GetAllOptions().All(s => !s.CompareName(aliasName)), "Collision option name: " + aliasName);

                _commandLineData.AliasNames.Add(aliasName);

                return this;
            }

            public OptionSetter Exclusive(string exclusiveName)
            {
                // Not validated here; the name is looked up only when this option is parsed.
                _commandLineData.ExclusiveOptionNames.Add(exclusiveName);

                return this;
            }

            public OptionSetter Required()
            {
                // Parse throws when a required option is not specified. Receiving any value also
                // counts, since AddParameter sets Specified.
                _commandLineData.IsRequired = true;

                return this;
            }

            public OptionSetter GlobalHelp()
            {
                _commandLineData.IsGlobalHelpText = true;

                return this;
            }
        }

        /// <summary>
        /// Adds options to one category; MainCategory and MakeSubCategory each hand out a new
        /// instance bound to its category name.
        /// </summary>
        public class CommandLineSetter
        {
            private readonly CommandLineParser _commandLine;
            private readonly string _categoryName;

            internal CommandLineSetter(CommandLineParser commandLine, string categoryName = "")
            {
                _commandLine = commandLine;
                _categoryName = categoryName;
            }

            public OptionSetter Add(string optName, string helpText = "", string displayName = "")
            {
                var opt = new CommandLineData(optName, helpText, displayName);
                _commandLine.AddOptions(opt, _categoryName);

                return new OptionSetter(_commandLine, opt);
            }

            internal OptionSetter Get(string optName)
            {
                return new OptionSetter(_commandLine, _commandLine.GetOption(optName, _categoryName));
            }

            public void SetAliasName(string optName, string aliasName)
            {
                Get(optName).Alias(aliasName);
            }
        }

        /// <summary>
        /// Returns a fresh setter on each access; it holds only the parser and the empty category
        /// name.
        /// </summary>
        public CommandLineSetter MainCategory => new CommandLineSetter(this, "");

        public CommandLineSetter MakeSubCategory(string categoryName, string helpText = "")
        {
            // The sub-command is registered as a main option first, so parsing its name finds it
            // and usage lists it under Commands. A duplicate name throws here, before the
            // dictionary key is added.
            AddOptions(new CommandLineData(categoryName, helpText), "");

            _categoryOptionNames.Add(categoryName);
            _categoryOptions.Add(categoryName, new List<CommandLineData>());

            return new CommandLineSetter(this, categoryName);
        }

        public void AddExample(string message)
        {
            _exampleMessages.Add(message);
        }


        public bool SpecifiedHelpOption()
        {
            return _helpOptionNames.Any(SpecifiedOption);
        }

        public bool SpecifiedVersionOption()
        {
            return _versionOptionNames.Any(SpecifiedOption);
        }

        /// <summary>
        /// Searches main options and the selected category, or every category when none is
        /// selected. An unknown name returns false rather than throwing.
        /// </summary>
        public bool SpecifiedOption(string optName)
        {
            return GetAllOptions(SelectedCategory).FirstOrDefault(s => s.CompareName(optName))?.Specified ?? false;
        }

        public IReadOnlyList<IReadOnlyList<string>> ReadOptionParameters(string optName)
        {
            // Data holds one value list per parameter slot, and these lists are transposed. Lookup
            // covers only main options and the selected category, and other names throw.
            return Extensions.Transpose(GetOption(optName, SelectedCategory).Parameters.Data.Select(s => s.Values));
        }

        /// <summary>
        /// Any failure, including an unknown option name, yields defaultValue.
        /// </summary>
        public string ReadSingleOptionParameterOrDefault(string optName, string defaultValue = "")
        {
            try
            {
                return ReadSingleOptionParameter(optName);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public string ReadSingleOptionParameter(string optName)
        {
            var read = ReadOptionParameters(optName);
            try
            {
                // Takes the first value of the first row. An option with no values fails this
                // indexing and is reported as a missing required option.
                return read[0][0];
            }
            catch (Exception)
            {
                throw new ArgumentException(Messages.Cli.RequiredOption(optName));
            }
        }
        public TEnum ReadSingleOptionParameter<TEnum>(string optName, IReadOnlyDictionary<string, TEnum> valueTable) where TEnum : Enum
        {
            return ParameterConverter.ToEnum(ReadSingleOptionParameter(optName), valueTable);
        }
        public TEnum ReadSingleOptionParameterOrDefault<TEnum>(string optName, IReadOnlyDictionary<string, TEnum> valueTable, TEnum defaultValue) where TEnum : Enum
        {
            // A blank value, from an absent option or a failed read, returns defaultValue without
            // conversion.
            var read =  ReadSingleOptionParameterOrDefault(optName);
            if (!read.IsNullOrWhiteSpace())
                return ParameterConverter.ToEnum(read, valueTable);

            return defaultValue;
        }
    }
}
