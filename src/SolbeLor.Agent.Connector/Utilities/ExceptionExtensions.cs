/*
 * Turns an exception into JSON holding its message, stack trace and full type name, with inner
 * exceptions serialized recursively into a nested string, or null when there is none.
 */
using System.Text.Json;

namespace SolbeLor.Agent.Connector.Utilities;

public static class ExceptionExtensions
{
    public static string Serialize(this Exception ex)
    {
        return JsonSerializer.Serialize(
            new
            {
                ex.Message,
                ex.StackTrace,
                ExceptionType = ex.GetType().FullName,
                InnerException = ex.InnerException != null ? ex.InnerException.Serialize() : null,
            }
        );
    }
}
