/*
 * Startup checks that report, as booleans, whether the file system and registry permission checks
 * pass.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace SolbeLor.Agent.Connector.Services
{
    public interface IStartupValidationService
    {
        bool ValidateFileSystemPermissions();
        bool ValidateRegistryPermissions();
    }
}
