/*
 * Wraps System.Text.Json with shared options. Output uses camelCase names, and input matches names
 * regardless of case, so both camelCase and PascalCase JSON deserialize.
 */
using System.Text.Json;

namespace SolbeLor.Agent.Connector.Utilities;

public static class MessageSerializer
{
    private static readonly JsonSerializerOptions SerializeOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private static readonly JsonSerializerOptions DeserializeOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    public static byte[] Serialize<T>(T message)
    {
        return JsonSerializer.SerializeToUtf8Bytes(message, SerializeOptions);
    }

    public static string SerializeToJson<T>(T message)
    {
        return JsonSerializer.Serialize(message, SerializeOptions);
    }

    public static T Deserialize<T>(byte[] data)
    {
        // The null-forgiving operator hides a null result, which is what JSON null produces.
        return JsonSerializer.Deserialize<T>(data, DeserializeOptions)!;
    }

    public static T Deserialize<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json, DeserializeOptions)!;
    }
}
