using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common
{
    /// <summary>
    /// Runs one WMI query (a WQL statement or a class name) in a namespace, and hands back all the
    /// objects at once, disposed together; null when the query fails, which the log tells.
    /// </summary>
    public sealed class SmarterWmiHelper
    {
        private static readonly IDtpLog _log = DtpLog.Create("Wmi");
        private readonly string _scope;
        private readonly string _query;

        public SmarterWmiHelper(string scope, string query)
        {
            _scope = scope;
            _query = query;
        }

        public DisposableEnumerable<ManagementObject> Get()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(new ManagementScope(_scope), new SelectQuery(_query)))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    return new DisposableEnumerable<ManagementObject>(results.Cast<ManagementObject>().ToList());
                }
            }
            catch (Exception e)
            {
                _log.Error($"WMI query '{_query}' in {_scope} failed").Debug(e);
                return null;
            }
        }
    }

    /// <summary>A list of disposable items that disposes every item when it is disposed.</summary>
    public sealed class DisposableEnumerable<T> : IEnumerable<T>, IDisposable where T : IDisposable
    {
        private readonly List<T> _items;

        public DisposableEnumerable(List<T> items)
        {
            _items = items;
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() => _items.ForEach(item => item?.Dispose());
    }
}
