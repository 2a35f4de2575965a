/*
 * Holds one namespace's parameters as a name-to-value map that refuses duplicate names.
 * ParameterStorage creates one per namespace and checks Exists before it calls Add.
 */
using System;
using System.Collections.Generic;
using CA.Core.Text.FormattingTools;

namespace CA.Core.ApplicationSettings
{
    internal class ParameterGroup
    {
        public ParameterGroup()
        {
            Parameters = new Dictionary<string, object>();

        }

        /// <summary>
        /// Keys use the default string comparer, so names are case-sensitive; values may be null.
        /// </summary>
        private IDictionary<string, object> Parameters { get; set; }

        public void Add(string parameterName, object value)
        {
            // A duplicate name throws instead of overwriting, so once a value is added it can
            // never be replaced.
            if (Parameters.ContainsKey(parameterName))
            {
                throw new ParameterDefinitionException(StringFormat.InvariantCulture(
                    "A Parameter '{0}' already exists", parameterName));
            }

            Parameters[parameterName] = value;
        }

        public bool TryGet(string parameterName, out object value)
        {
            // Empty names are rejected here, reported as ArgumentNullException, although Add does
            // not check them.
            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentNullException(nameof(parameterName));
            }

            return Parameters.TryGetValue(parameterName, out value);

        }

        public bool Exists(string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentNullException(nameof(parameterName));
            }

            return Parameters.ContainsKey(parameterName);
        }
    }
}
