using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Mimerex
{
    /// <summary>
    /// Exception class for error parsing command line input
    /// </summary>
    public class CmdLineException : Exception
    {
        public CmdLineException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public CmdLineException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public CmdLineException(string message)
            : base(message)
        {
        }

        public CmdLineException()
            : base()
        {
        }
    }

    /// <summary>
    /// Base class for parsing command line input
    /// </summary>
    public class CmdLine : IDisposable
    {
        #region CmdLineParameter class
        public class CmdLineParameter
        {
            /// <summary>
            /// Instances can only be created inside this assembly, for example by AddParam.
            /// </summary>
            internal CmdLineParameter() { }

            /// <summary>
            ///  Name of the parameter. Parameters name should be lower case.
            /// </summary>
            public virtual string Name { get; set; }

            /// <summary>
            /// True, when parameter is present in command line
            /// </summary>
            public virtual bool IsPresent { get; set; }

            /// <summary>
            /// True, when check for value is success
            /// </summary>
            public virtual bool CheckValues()
            {
                return true;
            }

            /// <summary>
            /// Value for command line parameter
            /// </summary>
            public virtual string Value { get; set; }
        }
        #endregion

        private Dictionary<int, CmdLineParameter> _cmdLineParams = new Dictionary<int, CmdLineParameter>();

        /// <summary>
        /// Adds command line parameter and its value
        /// </summary>
        /// <param name="param">Name of the parameter. Pramater should be lower cased.</param>
        /// <param name="cmd">Id of the parameter</param>
        public void AddParam(string param, int cmd)
        {
            foreach (KeyValuePair<int, CmdLineParameter> item in _cmdLineParams)
            {
                // Both the id and the name must be new, because Dictionary.Add would only reject a
                // repeated id. Names are compared here exactly as given, while Parse lowercases
                // both sides. That is why callers should pass lower-case names.
                if (item.Key == cmd || (item.Value.Name.CompareTo(param) == 0))
                    throw new InvalidOperationException();
            }

            CmdLineParameter p = new CmdLineParameter();
            p.Name = param;

            _cmdLineParams.Add(cmd, p);
        }

        /// <summary>
        /// Parse command line
        /// </summary>
        /// <param name="cmdline">Command line</param>
        public void Parse(string[] cmdline)
        {
            // Holds the switch that is waiting for its value. It is cleared once a value is taken,
            // so each switch binds at most one following argument.
            CmdLineParameter cmdLineParam = null;
            foreach (string arg in cmdline)
            {
                // An empty argument skips the switch test and is treated as a value. For example,
                // /conn "" sets Value to "". With no pending switch, it throws "unbound value".
                if (arg.Length > 0)
                {
                    // An argument starting with '-' or '/' is always read as a switch. So a value
                    // such as "-5" cannot be passed and raises "unknown parameter".
                    if ((arg[0] == '-') || (arg[0] == '/'))
                    {

                        bool param_recognized = false;
                        string param = arg.Substring(1).ToLower();
                        foreach (CmdLineParameter item in this._cmdLineParams.Values)
                        {
                            if (param.Equals(item.Name.ToLower()))
                            {
                                // IsPresent is never reset. A repeated switch throws, and so would
                                // a second Parse on the same instance for any switch already seen.
                                if (item.IsPresent)
                                    throw new CmdLineException(string.Format("Error: multiple definition of '{0}'", param));

                                item.IsPresent = true;
                                cmdLineParam = item;
                                param_recognized = true;
                                break;
                            }
                        }

                        if (!param_recognized)
                            throw new CmdLineException(string.Format("Error: unknown parameter '{0}'", param));

                        // A switch with no value after it keeps IsPresent true and Value null.
                        // Callers must check for this.
                        continue;
                    }
                }

                if (cmdLineParam != null)
                {
                    cmdLineParam.Value = arg;
                    cmdLineParam = null;
                }
                else
                {
                    throw new CmdLineException(string.Format("Error: unbound value '{0}'", arg));
                }
            }
        }

        /// <summary>
        /// Access to params state by command id
        /// </summary>
        /// <param name="cmd">Command id</param>
        /// <returns>True when present</returns>
        public bool IsPresent(int cmd)
        {
            // An id that was never added throws KeyNotFoundException.
            return _cmdLineParams[cmd].IsPresent;
        }

        /// <summary>
        /// Gets the value associated with the specific command id
        /// </summary>
        /// <param name="cmd">Command id</param>
        /// <returns>String representation of assoc. value</returns>
        public string GetStringValue(int cmd)
        {
            return _cmdLineParams[cmd].Value;
        }

        /// <summary>
        /// Gets command object
        /// </summary>
        /// <param name="cmd">Command id</param>
        public CmdLineParameter this[int cmd]
        {
            get { return _cmdLineParams[cmd]; }
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
