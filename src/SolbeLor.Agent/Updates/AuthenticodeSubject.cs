using System.Security.Cryptography.X509Certificates;

namespace SolbeLor.Agent.Updates;

internal static class AuthenticodeSubject
{
    private const string OrganizationOid = "2.5.4.10";

    /// <summary>
    /// True when the certificate's subject has an O= whose value equals the organization exactly.
    /// </summary>
    public static bool HasOrganization(X509Certificate2 certificate, string organization) =>
        certificate.SubjectName.EnumerateRelativeDistinguishedNames().Any(name =>
            !name.HasMultipleElements
            && name.GetSingleElementType().Value == OrganizationOid
            && string.Equals(name.GetSingleElementValue(), organization, StringComparison.Ordinal));
}
