/*
 * Stores setting values keyed by a namespace and a name, as a map from namespace to
 * ParameterGroup. Add validates both names, creates the namespace's group on first use and refuses
 * duplicates. Get and Contains only look groups up, so reading never creates a namespace. A
 * missing namespace or name makes Get throw ParameterDefinitionException, while Contains returns
 * false.
 */
using System;
using System.Collections.Generic;
using CA.Core.Text.FormattingTools;

namespace CA.Core.ApplicationSettings
{
    public class ParameterStorage
    {
        public ParameterStorage()
        {
            Groups = new Dictionary<string, ParameterGroup>();
        }
        
        private IDictionary<string, ParameterGroup> Groups { get; set; }

        public void Add(string parameterNamespace, string parameterName, object parameterValue)
        {
            if (string.IsNullOrEmpty(parameterNamespace))
            {
                throw new ArgumentNullException(nameof(parameterNamespace));
            }

            if (string.IsNullOrEmpty(parameterName))
            {
                throw new ArgumentNullException(nameof(parameterName));
            }

            // For a new namespace the group is created empty here, and the duplicate check below
            // then always passes.
            var group = AcquireGroup(parameterNamespace);

            // Checked here so the error names both the namespace and the parameter;
            // ParameterGroup.Add would throw its own message without the namespace.
            if (group.Exists(parameterName))
            {
                throw new ParameterDefinitionException(StringFormat.InvariantCulture(
                    "A parameter in namespace '{0}' named '{1}' already exists", parameterNamespace, parameterName));
            }
            
            group.Add(parameterName, parameterValue);
        }

        public object Get(string parameterNamespace, string parameterName)
        {
            // Names are not validated first: a null namespace makes the dictionary lookup throw
            // ArgumentNullException, and an empty namespace finds no group because Add never
            // stores one under an empty key.
            var group = LookupGroup(parameterNamespace);

            object value = null;

            // A stored null is a valid result; only a missing group or name reaches the throw
            // below.
            if (group != null && group.TryGet(parameterName, out value))
            {
                return value;
            }

            throw new ParameterDefinitionException(StringFormat.InvariantCulture(
                "Namespace '{0}' has no parameter '{1}'", parameterNamespace, parameterName));
        }

        public T Get<T>(string parameterNamespace, string parameterName)
        {
            var value = Get(parameterNamespace, parameterName);

            // Null skips this check and is cast to T, which works for reference types but throws
            // for a non-nullable value type such as int. A stored string requested as int fails
            // the check and throws InvalidCastException.
            if ((value != null) && (!typeof (T).IsAssignableFrom(value.GetType())))
            {
                throw new InvalidCastException(StringFormat.InvariantCulture("The value's type '{0}' is not assignable to the requested type '{1}'", value.GetType().ToString(), typeof(T)));
            }

            return (T) value;
        }

        public bool Contains(string parameterNamespace, string parameterName)
        {
            var group = LookupGroup(parameterNamespace);

            if (group != null && group.Exists(parameterName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the existing group or registers a new empty one; only Add calls this.
        /// </summary>
        private ParameterGroup AcquireGroup(string parameterGroupName)
        {
            var group = LookupGroup(parameterGroupName);

            if (group == null)
            {
                group = new ParameterGroup();
                Groups[parameterGroupName] = group;
            }
            
            return group;
        }

        private ParameterGroup LookupGroup(string parameterGroupName)
        {
            ParameterGroup group;

            if (Groups.TryGetValue(parameterGroupName, out group))
            {
                return group;
            }

            return null;
        }
    }
}
