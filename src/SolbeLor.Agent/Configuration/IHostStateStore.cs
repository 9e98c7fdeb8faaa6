/*
 * Contract for saving the host id, certificate thumbprint and connector account.
 */
namespace SolbeLor.Agent.Configuration;

public interface IHostStateStore
{
    void SaveHostId(Guid hostId);
    void SaveCertThumbprint(string thumbprint);
    void SaveConnectorAccount(string accountName);
}
