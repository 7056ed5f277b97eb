/*
 * Keeps an ordered list of named parameters, each holding zero or more string values plus a
 * display name and help text. Callers register parameters with MakeParameter and then address them
 * by position through Specified and Add, so registration order fixes each parameter's index.
 * ClearParsedData empties every parameter's values but keeps the registered names and help text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Elmerex.FlashProgrammer.Common.CommandLine
{
    // This class has parameter name and optional parameter values.
    // It has 0+ parameter values.
    // 
    //   NOTE:
    //     "CommandLineParameters" has:
    //         first command-line ( e.g. -bc0x1000, -blank-check0x1000...)
    //         
    //     "Parameters" has:
    //         second command-line (e.g. -ser=1234567890-ramcopyoff...)
    // 
    class Parameters
    {
        //=========================
        public int Count => Data.Count;
        public IEnumerable<UsageText> Usages => Data.Select(s => s.Usage);


        //============================================================
        // Constructor
        //============================================================
        public Parameters() { }

        //============================================================
        // Methods
        //============================================================
        public void MakeParameter(string parameterName, string helpText = "")
        {
            Data.Add(new ParameterData(parameterName, helpText));
        }

        public bool Specified (int index)
        {
            // Only an index past the end is rejected here; a negative index reaches the list
            // indexer, which throws its own exception.
            if (index >= Data.Count) throw new ArgumentException("Invalid index");
            // A parameter counts as specified once it holds any value, even an empty string.
            return Data[index].Values.Any();
        }

        public void Add(int index, string value, bool addition)
        {
            if (index >= Data.Count) throw new ArgumentException("Invalid index");
            // With addition set, values accumulate; otherwise the new value replaces all earlier
            // ones, so the last value given wins.
            if (addition)
            {
                Data[index].Values.Add(value);
            }
            else
            {
                Data[index].Values = new List<string> { value };
            }
        }

        public string DisplayString
        {
            get
            {
                // Names are joined by single spaces in registration order, and a null name
                // contributes an empty entry.
                return string.Join(" ", Data.Select(s => s.Usage.DisplayName ?? ""));
            }
        }
        


        //=========================
        internal class ParameterData
        {
            public ParameterData(string parameterName, string helpText = "")
            {
                Usage = new UsageText
                {
                    DisplayName = parameterName,
                    HelpText = helpText,
                };
            }
            /// <summary>
            /// Settable so that Add can replace the whole list with a fresh one-item list.
            /// </summary>
            public List<string> Values { get; set; } = new List<string>();
            public UsageText Usage { get; }
            public void ClearParsedData()
            {
                Values.Clear();
            }
        }
        public List<ParameterData> Data { get; } = new List<ParameterData>();

        public void ClearParsedData()
        {
            foreach (var s in Data)
            {
                s.ClearParsedData();
            }
        }
    }

    internal struct UsageText
    {
        public string DisplayName;
        public string HelpText;
        public bool HasHelpText => !HelpText.IsNullOrWhiteSpace();
    }
}
