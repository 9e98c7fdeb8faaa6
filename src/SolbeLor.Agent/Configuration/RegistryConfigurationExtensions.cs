/*
 * Adds agent settings read from the HKLM SOFTWARE\SolbeLor\Agent registry key to a configuration
 * builder, as an in-memory source under the Agent section.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace SolbeLor.Agent.Configuration;

public static class RegistryConfigurationExtensions
{
    public static IConfigurationBuilder AddAgentRegistry(this IConfigurationBuilder builder)
    {
        // On non-Windows systems, or when the key does not exist, the builder is returned
        // unchanged.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return builder;
        }

        using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SolbeLor\Agent");
        if (key is null)
        {
            return builder;
        }

        // Each registry value is converted to a string under an Agent: key, and absent or blank
        // values are dropped, so such a key stays unset rather than set to empty.
        var values = new Dictionary<string, string?>
        {
            ["Agent:ApiBaseUrl"] = key.GetValue("ApiBaseUrl")?.ToString(),
            ["Agent:HostId"] = key.GetValue("HostId")?.ToString(),
            ["Agent:CertThumbprint"] = key.GetValue("CertThumbprint")?.ToString(),
            ["Agent:ConnectorAccount"] = key.GetValue("ConnectorAccount")?.ToString()
        }
        .Where(pair => !string.IsNullOrWhiteSpace(pair.Value))
        .ToDictionary(pair => pair.Key, pair => pair.Value);

        return builder.AddInMemoryCollection(values);
    }
}
