/*
 * Turns a UserPrincipal into a flat JSON object by reading its public readable instance properties
 * through reflection and keeping only simple values: primitives, enums, strings, decimals,
 * DateTime and Guid, plus their nullable forms for DateTime and Guid. Other nullables such as
 * bool? and all collection or object-typed properties fail the type test and are left out.
 */
using System.DirectoryServices.AccountManagement;
using System.Text.Json;

namespace SolbeLor.Agent.Connector.Utilities;

public static class UserPrincipalExtensions
{
    public static string ToJson(this UserPrincipal user)
    {
        var properties = user
            .GetType()
            .GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
            .Where(propertyInfo =>
                propertyInfo is { CanRead: true, GetMethod.IsPublic: true }
            )
            .Where(propertyInfo =>
                propertyInfo.PropertyType.IsPrimitive
                || propertyInfo.PropertyType.IsEnum
                || propertyInfo.PropertyType == typeof(string)
                || propertyInfo.PropertyType == typeof(decimal)
                || propertyInfo.PropertyType == typeof(DateTime)
                || propertyInfo.PropertyType == typeof(DateTime?)
                || propertyInfo.PropertyType == typeof(Guid?)
                || propertyInfo.PropertyType == typeof(Guid)
            )
            .ToDictionary(
                propertyInfo => propertyInfo.Name,
                propertyInfo =>
                {
                    // A getter that throws gives null for that property instead of failing the
                    // whole conversion.
                    try
                    {
                        return propertyInfo.GetValue(user);
                    }
                    catch
                    {
                        return null;
                    }
                }
            );

        return JsonSerializer.Serialize(properties);
    }
}
