// Stand-in for System.DirectoryServices (not part of the product): see Ldap.cs.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    public class DirectorySearcher : Component
    {
        public DirectorySearcher() : this(new DirectoryEntry(), null) { }

        public DirectorySearcher(DirectoryEntry searchRoot) : this(searchRoot, null) { }

        public DirectorySearcher(string filter) : this(new DirectoryEntry(), filter) { }

        public DirectorySearcher(DirectoryEntry searchRoot, string filter)
        {
            SearchRoot = searchRoot;
            Filter = filter;
        }

        public DirectoryEntry SearchRoot { get; set; }

        public string Filter { get; set; }

        public SearchScope SearchScope { get; set; } = SearchScope.Subtree;

        public StringCollection PropertiesToLoad { get; } = new StringCollection();

        public int PageSize { get; set; }

        public int SizeLimit { get; set; }

        public SearchResult FindOne() => Find(1).Cast<SearchResult>().FirstOrDefault();

        public SearchResultCollection FindAll() => Find(SizeLimit);

        private SearchResultCollection Find(int limit)
        {
            string server = SearchRoot.Server, dn = SearchRoot.DistinguishedName, filter = Ldap.Filter(Filter);
            int scope = SearchScope == SearchScope.Base ? LdapConnection.SCOPE_BASE : SearchScope == SearchScope.OneLevel ? LdapConnection.SCOPE_ONE : LdapConnection.SCOPE_SUB;
            return new SearchResultCollection(Ldap.Run(c =>
            {
                var found = new List<SearchResult>();
                LdapSearchResults results = c.Search(dn, scope, filter, Ldap.AllAttributes, false);
                while (results.hasMore() && (limit <= 0 || found.Count < limit))
                {
                    LdapEntry entry;
                    try { entry = results.next(); }
                    catch (LdapReferralException) { continue; }
                    found.Add(new SearchResult(server, Ldap.Values(entry)));
                }
                return found;
            }));
        }
    }

    public class SearchResult
    {
        private readonly string server;
        private readonly Dictionary<string, List<object>> values;

        internal SearchResult(string server, Dictionary<string, List<object>> values)
        {
            this.server = server;
            this.values = values;
            values["adspath"] = new List<object> { Path };
        }

        public string Path => "LDAP://" + server + values["distinguishedName"][0];

        public ResultPropertyCollection Properties => new ResultPropertyCollection(values);

        public DirectoryEntry GetDirectoryEntry() => new DirectoryEntry(Path);
    }

    public class SearchResultCollection : ReadOnlyCollectionBase, IDisposable
    {
        internal SearchResultCollection(IEnumerable<SearchResult> results)
        {
            foreach (SearchResult result in results) InnerList.Add(result);
        }

        public SearchResult this[int index] => (SearchResult)InnerList[index];

        public void Dispose() { }
    }

    /// <summary>
    /// As in AD, the names are matched without case and listed in lower case.
    /// </summary>
    public class ResultPropertyCollection : DictionaryBase
    {
        internal ResultPropertyCollection(Dictionary<string, List<object>> values)
        {
            foreach (var value in values) Dictionary.Add(value.Key.ToLowerInvariant(), new ResultPropertyValueCollection(value.Value));
        }

        public ResultPropertyValueCollection this[string name] => (ResultPropertyValueCollection)Dictionary[name.ToLowerInvariant()] ?? new ResultPropertyValueCollection(new List<object>());

        public ICollection PropertyNames => Dictionary.Keys;

        public bool Contains(string propertyName) => Dictionary.Contains(propertyName.ToLowerInvariant());
    }

    public class ResultPropertyValueCollection : ReadOnlyCollectionBase
    {
        internal ResultPropertyValueCollection(IEnumerable<object> values)
        {
            foreach (object value in values) InnerList.Add(value);
        }

        public object this[int index] => InnerList[index];

        public bool Contains(object value) => InnerList.Contains(value);
    }
}

namespace System.DirectoryServices.ActiveDirectory
{
    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message) : base(message) { }
    }
}
