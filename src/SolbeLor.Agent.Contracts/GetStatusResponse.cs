/*
 * Agent status: LDAP connectivity, machine name and version, all required.
 */
namespace SolbeLor.Agent.Contracts;

public record GetStatusResponse
{
    public required bool LdapConnected { get; set; }
    public required string MachineName { get; set; }
    public required string Version { get; set; }
}
