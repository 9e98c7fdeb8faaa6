namespace SolbeLor.Agent;

public class AgentOptions
{
    /// <summary>
    /// This is the configuration section name that Program binds these options from.
    /// </summary>
    public const string SectionName = "Agent";

    /// <summary>
    /// The empty default fails startup validation, so configuration must supply an absolute http or
    /// https URL.
    /// </summary>
    public string ApiBaseUrl { get; set; } = string.Empty;

    public Guid? HostId { get; set; }

    public string? CertThumbprint { get; set; }

    /// <summary>
    /// Path defaults are resolved against the application base directory each time an instance is
    /// constructed.
    /// </summary>
    public string ConnectorLogsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "connector", "logs");

    public string AssertionAudience { get; set; } = "solbelor-agent-assertion";

    public string ConnectorPipeName { get; set; } = "solbelor-connector";

    // Service the agent starts when a connector.deploy job arrives.
    public string ConnectorServiceName { get; set; } = "SolbeLor Agent AD Connector";

    // The connector service's logon account (a configured LocalSystem/managed account).
    // null = leave the service's existing account untouched; set = the agent provisions and enforces
    // this account on deploy and on every reconcile.
    public string? ConnectorAccount { get; set; }

    // Durable local staging root for downloaded updates + update state.
    public string StagingPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "staging");

    // Hard cap on a single update package download (the service enforces too; this is the local guard).
    public long MaxPackageSizeBytes { get; set; } = 256L * 1024 * 1024;

    // Expected Authenticode signer organization of the MSI.
    public string ExpectedSignerOrganization { get; set; } = "SolbeLor A/S";

    public string HubPath { get; set; } = "/hubs/agent";
}
