/*
 * Reports the connector service's current state as one of four values.
 */
namespace SolbeLor.Agent.Connector;

public enum ConnectorServiceState
{
    NotConfigured,
    Running,
    Stopped,
    Updating
}

public interface IConnectorStateProvider
{
    ConnectorServiceState GetState();
}
