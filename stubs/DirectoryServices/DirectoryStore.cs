// Stand-in, not part of the product: the one Active Directory domain that the
// System.DirectoryServices stand-ins read and write. Entries are held in memory by distinguished
// name, read from the JSON file that the setting DirectoryStub:File names (relative to the
// program's folder) and written back on every change.
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace System.DirectoryServices;

using Attributes = Dictionary<string, List<string>>;

internal sealed class DirectoryStore
{
    private static readonly Lazy<DirectoryStore> Instance = new(Load);
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly object _lock = new();
    private readonly string _path;
    private readonly DirectoryFile _file;
    private readonly Dictionary<string, Attributes> _entries = new(StringComparer.OrdinalIgnoreCase);

    private DirectoryStore(string path)
    {
        _path = path;
        _file = JsonSerializer.Deserialize<DirectoryFile>(File.ReadAllText(path))
                ?? throw new InvalidDataException($"{path} holds no directory.");
        foreach (var (dn, attributes) in _file.Entries)
        {
            _entries[dn] = new Attributes(attributes, StringComparer.OrdinalIgnoreCase);
        }
    }

    public static DirectoryStore Current => Instance.Value;

    public string DnsName => _file.DnsName;

    public string RootDn => _file.RootDn;

    /// <summary>
    /// True when the server name, port aside, is the domain's DNS or NetBIOS name.
    /// </summary>
    public bool Serves(string server)
    {
        var host = server.Split(':')[0];
        return host.Equals(_file.DnsName, StringComparison.OrdinalIgnoreCase)
               || host.Equals(_file.NetBiosName, StringComparison.OrdinalIgnoreCase);
    }

    public bool Exists(string dn)
    {
        lock (_lock) return _entries.ContainsKey(dn);
    }

    /// <summary>
    /// A copy of the entry's attributes with its distinguishedName, or null when there is none.
    /// </summary>
    public Attributes? Read(string dn)
    {
        lock (_lock)
        {
            if (!_entries.TryGetValue(dn, out var stored)) return null;
            var copy = new Attributes(StringComparer.OrdinalIgnoreCase);
            foreach (var (name, values) in stored) copy[name] = [.. values];
            copy["distinguishedName"] = [dn];
            return copy;
        }
    }

    public void Write(string dn, Attributes attributes)
    {
        lock (_lock)
        {
            if (!_entries.ContainsKey(dn) && !_entries.ContainsKey(ParentOf(dn)))
                throw NoSuchObject();
            var stored = new Attributes(StringComparer.OrdinalIgnoreCase);
            foreach (var (name, values) in attributes)
            {
                if (values.Count > 0 && !name.Equals("distinguishedName", StringComparison.OrdinalIgnoreCase))
                    stored[name] = [.. values];
            }

            _entries[dn] = stored;
            Persist();
        }
    }

    /// <summary>
    /// Renames an entry and the references to it in group memberships.
    /// </summary>
    public void Move(string dn, string newDn)
    {
        lock (_lock)
        {
            if (!_entries.ContainsKey(ParentOf(newDn)) || !_entries.Remove(dn, out var attributes))
                throw NoSuchObject();
            if (_entries.ContainsKey(newDn))
            {
                _entries[dn] = attributes;
                throw new COMException("The object already exists.", unchecked((int)0x80071392));
            }

            // Only this entry's key changes: entries below it keep DNs under the old name, whereas
            // Active Directory moves a container's whole subtree with it.
            _entries[newDn] = attributes;
            foreach (var entry in _entries.Values)
            {
                if (entry.TryGetValue("member", out var members))
                    entry["member"] = members.Select(m => m.Equals(dn, StringComparison.OrdinalIgnoreCase) ? newDn : m).ToList();
            }

            Persist();
        }
    }

    /// <summary>
    /// The DNs at the scope below baseDn whose attributes pass the filter.
    /// </summary>
    public List<string> Search(string baseDn, SearchScope scope, Func<Attributes, bool> filter)
    {
        lock (_lock)
        {
            if (!_entries.ContainsKey(baseDn)) throw NoSuchObject();
            return _entries.Keys
                .Where(dn => InScope(dn, baseDn, scope) && filter(Read(dn)!))
                .ToList();
        }
    }

    /// <summary>
    /// A SID in the domain with the next free relative id.
    /// </summary>
    public string NewSid()
    {
        lock (_lock)
        {
            var prefix = _file.DomainSid + "-";
            var highest = _entries.Values
                .SelectMany(entry => entry.GetValueOrDefault("objectSid") ?? [])
                .Where(sid => sid.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .Select(sid => long.TryParse(sid[prefix.Length..], out var rid) ? rid : 0)
                .DefaultIfEmpty(1000)
                .Max();
            return prefix + (highest + 1);
        }
    }

    /// <summary>
    /// The DN after the first comma that is not escaped.
    /// </summary>
    public static string ParentOf(string dn)
    {
        for (var i = 0; i < dn.Length; i++)
        {
            if (dn[i] == '\\') i++;
            else if (dn[i] == ',') return dn[(i + 1)..];
        }

        return string.Empty;
    }

    public static COMException NoSuchObject() =>
        new("There is no such object on the server.", unchecked((int)0x80072030));

    /// <summary>
    /// OneLevel compares only the direct parent; any other scope climbs through every ancestor, so
    /// Base acts like Subtree here. The base entry itself never matches, whereas an LDAP base
    /// search returns only the base entry and a subtree search includes it.
    /// </summary>
    private static bool InScope(string dn, string baseDn, SearchScope scope)
    {
        for (var parent = ParentOf(dn); parent.Length > 0; parent = ParentOf(parent))
        {
            if (parent.Equals(baseDn, StringComparison.OrdinalIgnoreCase)) return true;
            if (scope == SearchScope.OneLevel) return false;
        }

        return false;
    }

    private void Persist()
    {
        _file.Entries = _entries.ToDictionary(pair => pair.Key, pair => pair.Value);
        File.WriteAllText(_path, JsonSerializer.Serialize(_file, JsonOptions));
    }

    private static DirectoryStore Load()
    {
        var environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
                          ?? Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT")
                          ?? "Production";
        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true)
            .AddJsonFile($"appsettings.{environment}.json", optional: true)
            .AddEnvironmentVariables()
            .Build();
        var file = configuration["DirectoryStub:File"]
                   ?? throw new InvalidOperationException("DirectoryStub:File names no directory file.");
        return new DirectoryStore(Path.GetFullPath(file, AppContext.BaseDirectory));
    }

    private sealed class DirectoryFile
    {
        public string About { get; set; } = string.Empty;
        public string DnsName { get; set; } = string.Empty;
        public string NetBiosName { get; set; } = string.Empty;
        public string DomainSid { get; set; } = string.Empty;
        public string RootDn { get; set; } = string.Empty;
        public Dictionary<string, Attributes> Entries { get; set; } = [];
    }
}

/// <summary>
/// LDAP filters (RFC 4515) with equality, presence, &amp;, | and !; a filter may leave out its
/// outer parentheses.
/// </summary>
internal static class LdapFilter
{
    public static Func<Attributes, bool> Parse(string filter)
    {
        var text = filter.Trim();
        if (!text.StartsWith('(')) text = $"({text})";
        var position = 0;
        var parsed = ParseFilter(text, ref position);
        if (position != text.Length) throw new ArgumentException($"The search filter {filter} is invalid.");
        return parsed;
    }

    private static Func<Attributes, bool> ParseFilter(string text, ref int position)
    {
        Expect(text, ref position, '(');
        Func<Attributes, bool> result;
        switch (text[position])
        {
            case '&' or '|':
                var all = text[position++] == '&';
                var parts = new List<Func<Attributes, bool>>();
                while (position < text.Length && text[position] == '(') parts.Add(ParseFilter(text, ref position));
                result = all ? entry => parts.All(part => part(entry)) : entry => parts.Any(part => part(entry));
                break;
            case '!':
                position++;
                var inner = ParseFilter(text, ref position);
                result = entry => !inner(entry);
                break;
            // Only equality and presence items are read here. A value with * inside, such as
            // cn=Al*, is compared literally, where LDAP takes it as a substring match. An item
            // such as age>=5 becomes the attribute age> with the value 5, where LDAP compares by
            // order.
            default:
                var end = text.IndexOf(')', position);
                if (end < 0) throw new ArgumentException($"The search filter {text} is invalid.");
                var item = text[position..end];
                position = end;
                var equals = item.IndexOf('=');
                if (equals <= 0) throw new ArgumentException($"The search filter {text} is invalid.");
                var attribute = item[..equals];
                var value = item[(equals + 1)..];
                result = value == "*"
                    ? entry => entry.TryGetValue(attribute, out var present) && present.Count > 0
                    : entry => entry.TryGetValue(attribute, out var values)
                               && values.Contains(Unescape(value), StringComparer.OrdinalIgnoreCase);
                break;
        }

        Expect(text, ref position, ')');
        return result;
    }

    private static void Expect(string text, ref int position, char expected)
    {
        if (position >= text.Length || text[position] != expected)
            throw new ArgumentException($"The search filter {text} is invalid.");
        position++;
    }

    /// <summary>
    /// Turns \xx escapes back into the bytes they stand for.
    /// </summary>
    private static string Unescape(string value)
    {
        var bytes = new List<byte>();
        for (var i = 0; i < value.Length; i++)
        {
            if (value[i] == '\\' && i + 2 < value.Length)
            {
                bytes.Add(Convert.ToByte(value.Substring(i + 1, 2), 16));
                i += 2;
            }
            else
            {
                bytes.AddRange(Encoding.UTF8.GetBytes(value[i].ToString()));
            }
        }

        return Encoding.UTF8.GetString(bytes.ToArray());
    }
}
