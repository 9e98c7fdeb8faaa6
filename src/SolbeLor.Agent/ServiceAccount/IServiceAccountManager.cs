/*
 * Contract for assigning a service account by name, or stopping, each returning an assignment.
 */
namespace SolbeLor.Agent.ServiceAccount;

public interface IServiceAccountManager
{
    Task<ServiceAccountAssignment> AssignAsync(string accountName, CancellationToken cancellationToken);

    Task<ServiceAccountAssignment> StopAsync(CancellationToken cancellationToken);
}
