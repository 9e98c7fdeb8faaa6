/*
 * Writes each host value as a registry string under the same HKLM key that
 * RegistryConfigurationExtensions reads, so saved values show up in configuration built later.
 */
using Microsoft.Win32;
using System.Runtime.Versioning;

namespace SolbeLor.Agent.Configuration;

[SupportedOSPlatform("windows")]
public sealed class WindowsHostStateStore : IHostStateStore
{
    private const string KeyPath = @"SOFTWARE\SolbeLor\Agent";

    public void SaveHostId(Guid hostId) => Write("HostId", hostId.ToString());
    public void SaveCertThumbprint(string thumbprint) => Write("CertThumbprint", thumbprint);
    public void SaveConnectorAccount(string accountName) => Write("ConnectorAccount", accountName);

    private static void Write(string name, string value)
    {
        // CreateSubKey creates the key if it is absent; the key is opened and disposed on each
        // write.
        using var key = Registry.LocalMachine.CreateSubKey(KeyPath);
        key.SetValue(name, value, RegistryValueKind.String);
    }
}
