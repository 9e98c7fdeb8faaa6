using Microsoft.Extensions.Logging;

namespace SolbeLor.Agent.Updates;

internal static partial class UpdateLog
{
    [LoggerMessage(Level = LogLevel.Warning, Message = "Could not read the Authenticode signer certificate of {FilePath}")]
    internal static partial void SignerCertificateUnreadable(ILogger logger, string filePath, Exception exception);
}
