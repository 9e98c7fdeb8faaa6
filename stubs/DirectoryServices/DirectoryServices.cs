// Stand-in, not part of the product: the System.DirectoryServices types and members that the
// connector calls, over the domain that DirectoryStore holds.
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace System.DirectoryServices;

using Attributes = Dictionary<string, List<string>>;

[Flags]
public enum AuthenticationTypes
{
    Secure = 1,
    Encryption = 2,
}

public enum SearchScope
{
    OneLevel = 1,
    Subtree = 2,
}

/// <summary>
/// An entry at LDAP://server[:port]/DN. Property changes stay in the entry until CommitChanges.
/// </summary>
public class DirectoryEntry : IDisposable
{
    private PropertyCollection? _properties;

    public DirectoryEntry(string path, string? username, string? password, AuthenticationTypes authenticationType)
    {
        var rest = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path[7..] : path;
        var slash = rest.IndexOf('/');
        Server = slash < 0 ? rest : rest[..slash];
        if (!DirectoryStore.Current.Serves(Server))
            throw new COMException("The server is not operational.", unchecked((int)0x8007203A));
        DistinguishedName = slash < 0 || slash == rest.Length - 1 ? DirectoryStore.Current.RootDn : rest[(slash + 1)..];
    }

    internal DirectoryEntry(string server, string distinguishedName)
    {
        Server = server;
        DistinguishedName = distinguishedName;
    }

    internal string Server { get; }

    internal string DistinguishedName { get; private set; }

    public string Path => $"LDAP://{Server}/{DistinguishedName}";

    public PropertyCollection Properties =>
        _properties ??= new PropertyCollection(DirectoryStore.Current.Read(DistinguishedName) ?? throw DirectoryStore.NoSuchObject());

    public DirectoryEntry Parent => new(Server, DirectoryStore.ParentOf(DistinguishedName));

    /// <summary>
    /// Moves the entry under another container at once, keeping its relative name.
    /// </summary>
    public void MoveTo(DirectoryEntry newParent)
    {
        var relativeName = DistinguishedName[..^(DirectoryStore.ParentOf(DistinguishedName).Length + 1)];
        var newName = $"{relativeName},{newParent.DistinguishedName}";
        DirectoryStore.Current.Move(DistinguishedName, newName);
        DistinguishedName = newName;
        _properties = null;
    }

    public void CommitChanges()
    {
        if (_properties is not null) DirectoryStore.Current.Write(DistinguishedName, _properties.Attributes);
    }

    public void Dispose()
    {
    }
}

public class PropertyCollection
{
    internal PropertyCollection(Attributes attributes) => Attributes = attributes;

    internal Attributes Attributes { get; }

    public PropertyValueCollection this[string propertyName] => new(propertyName, Attributes);
}

/// <summary>
/// The values of one attribute: objectGUID reads as its 16 bytes, every other value as a string.
/// </summary>
public class PropertyValueCollection
{
    private readonly Attributes _attributes;

    internal PropertyValueCollection(string propertyName, Attributes attributes)
    {
        PropertyName = propertyName;
        _attributes = attributes;
    }

    public string PropertyName { get; }

    public object? Value
    {
        get
        {
            var values = _attributes.GetValueOrDefault(PropertyName) ?? [];
            return values.Count switch
            {
                0 => null,
                1 => ToValue(values[0]),
                _ => values.Select(ToValue).ToArray(),
            };
        }
    }

    public int Add(object value)
    {
        if (!_attributes.TryGetValue(PropertyName, out var values)) _attributes[PropertyName] = values = [];
        values.Add(value is byte[] bytes ? new Guid(bytes).ToString() : value.ToString()!);
        return values.Count - 1;
    }

    private object ToValue(string value) =>
        PropertyName.Equals("objectGUID", StringComparison.OrdinalIgnoreCase) ? Guid.Parse(value).ToByteArray() : value;
}

public class DirectorySearcher : IDisposable
{
    private readonly DirectoryEntry _searchRoot;

    public DirectorySearcher(DirectoryEntry searchRoot) => _searchRoot = searchRoot;

    public SearchScope SearchScope { get; set; } = SearchScope.Subtree;

    public string Filter { get; set; } = "(objectClass=*)";

    public StringCollection PropertiesToLoad { get; } = [];

    public SearchResultCollection FindAll()
    {
        var store = DirectoryStore.Current;
        var found = store.Search(_searchRoot.DistinguishedName, SearchScope, LdapFilter.Parse(Filter));
        return new SearchResultCollection(found.Select(dn => new SearchResult(_searchRoot, dn, store.Read(dn)!)).ToList());
    }

    public void Dispose()
    {
    }
}

public class SearchResultCollection : IEnumerable, IDisposable
{
    private readonly List<SearchResult> _results;

    internal SearchResultCollection(List<SearchResult> results) => _results = results;

    public IEnumerator GetEnumerator() => _results.GetEnumerator();

    public void Dispose()
    {
    }
}

public class SearchResult
{
    private readonly DirectoryEntry _searchRoot;
    private readonly string _distinguishedName;

    internal SearchResult(DirectoryEntry searchRoot, string distinguishedName, Attributes attributes)
    {
        _searchRoot = searchRoot;
        _distinguishedName = distinguishedName;
        Properties = new ResultPropertyCollection(attributes);
    }

    public ResultPropertyCollection Properties { get; }

    public DirectoryEntry GetDirectoryEntry() => new(_searchRoot.Server, _distinguishedName);
}

public class ResultPropertyCollection
{
    private readonly Attributes _attributes;

    internal ResultPropertyCollection(Attributes attributes) => _attributes = attributes;

    public ResultPropertyValueCollection this[string name] => new(_attributes.GetValueOrDefault(name) ?? []);
}

public class ResultPropertyValueCollection : IEnumerable
{
    private readonly List<string> _values;

    internal ResultPropertyValueCollection(List<string> values) => _values = values;

    public int Count => _values.Count;

    public IEnumerator GetEnumerator() => _values.GetEnumerator();
}
