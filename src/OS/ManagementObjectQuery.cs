using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

using Telvonex.Core.Logging;

namespace CA.Core.OS
{
    /// <summary>
    /// Selects one column of a WMI class, one value per row. Get throws when WMI fails; the Try forms
    /// give an empty list (or default) instead.
    /// </summary>
    public class ManagementObjectQuery<T>
    {
        private readonly string table;
        private readonly string column;

        public ManagementObjectQuery(string table, string column)
        {
            this.table = table;
            this.column = column;
        }

        public IList<T> Get()
        {
            return Get(null, null);
        }

        /// <summary>
        /// A null scope is the default namespace (root\cimv2); a null condition selects every row.
        /// </summary>
        public IList<T> Get(string scope, string condition)
        {
            var query = new SelectQuery(table, condition, new[] { column });
            using (var searcher = scope == null
                       ? new ManagementObjectSearcher(query)
                       : new ManagementObjectSearcher(new ManagementScope(scope), query))
            using (var rows = searcher.Get())
            {
                return rows.Cast<ManagementBaseObject>().Select(row => (T)row[column]).ToList();
            }
        }

        public IList<T> TryGet()
        {
            return TryGet(null, null);
        }

        public IList<T> TryGet(string condition)
        {
            return TryGet(null, condition);
        }

        public IList<T> TryGet(string scope, string condition)
        {
            try
            {
                return Get(scope, condition);
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Warn("WMI query for {0}.{1} failed: {2}", table, column, e.Message);
                return new List<T>();
            }
        }

        public T TryGetFirst()
        {
            var values = TryGet();
            return values.Count > 0 ? values[0] : default(T);
        }
    }
}
