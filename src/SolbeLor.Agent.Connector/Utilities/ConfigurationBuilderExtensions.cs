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
            using var directoryService = key.OpenSubKey("DirectoryService");
            var data = new Dictionary<string, string>
            {
                { "DirectoryService:Domain", directoryService?.GetValue("Domain")?.ToString() },
                { "DirectoryService:Container", directoryService?.GetValue("Container")?.ToString() }
            };

            builder.AddInMemoryCollection(data);
        }

        return builder;
    }
}
