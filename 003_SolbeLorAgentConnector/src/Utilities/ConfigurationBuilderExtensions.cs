using System.Runtime.InteropServices;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;

namespace SolbeLor.Agent.Connector.Utilities;

public static class ConfigurationBuilderExtensions
{
    /// <summary>
    /// Reads only the Domain and Container values under
    /// HKLM\SOFTWARE\SolbeLor\Agent\DirectoryService. A missing Agent key adds nothing, and a
    /// missing value adds a null entry.
    /// </summary>
    public static IConfigurationBuilder AddRegistry(this IConfigurationBuilder builder)
    {
        if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return builder;
        }

        using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SolbeLor\Agent");

        if (key != null)
        {
            var data = new Dictionary<string, string>
            {
                { "DirectoryService:Domain", key.OpenSubKey("DirectoryService")?.GetValue("Domain")?.ToString() },
                { "DirectoryService:Container", key.OpenSubKey("DirectoryService")?.GetValue("Container")?.ToString() }
            };

            builder.AddInMemoryCollection(data);
        }

        return builder;
    }
}
