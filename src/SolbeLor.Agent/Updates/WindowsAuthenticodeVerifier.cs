/*
 * Checks that a file has a valid Authenticode signature from the expected organization, returning
 * null on success or a one-line failure reason. Verify first runs the WinVerifyTrust policy check
 * through P/Invoke, with no UI, whole-chain revocation and cache-only URL retrieval. Only if that
 * passes does it read the signer certificate from the file and compare its organization with the
 * configured value. VerifyTrust allocates and frees the unmanaged file-info buffer itself and
 * follows each verify call with a close call.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Options;

namespace SolbeLor.Agent.Updates;

/// <summary>
/// The real Authenticode verifier (Windows-only, the same platform as the MSI):
/// WinVerifyTrust with whole-chain revocation checking, URL retrieval from the cache only
/// and no UI; then the leaf carries the expected signer organization exactly.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public sealed class WindowsAuthenticodeVerifier : IAuthenticodeVerifier
{
    /// <summary>
    /// Flag values for WINTRUST_DATA, named after the WinTrust constants; the two provider flags
    /// are OR-ed together into dwProvFlags.
    /// </summary>
    private const uint WtdUiNone = 2u;
    private const uint WtdRevokeWholeChain = 1u;
    private const uint WtdChoiceFile = 1u;
    private const uint WtdStateActionVerify = 1u;
    private const uint WtdStateActionClose = 2u;
    private const uint WtdCacheOnlyUrlRetrieval = 0x1000u;
    private const uint WtdRevocationCheckChain = 0x40u;

    private static readonly Guid GenericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    private readonly AgentOptions _options;
    private readonly ILogger<WindowsAuthenticodeVerifier> _logger;

    public WindowsAuthenticodeVerifier(IOptions<AgentOptions> options, ILogger<WindowsAuthenticodeVerifier> logger)
    {
        _options = options.Value;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// A non-null result is the rejection reason, and the organization check runs only after the
    /// trust check returned null.
    /// </summary>
    public string? Verify(string filePath)
    {
        string? trustFailure = VerifyTrust(filePath);
        if (trustFailure is not null)
            return trustFailure;

        try
        {
            using X509Certificate signer = X509Certificate.CreateFromSignedFile(filePath);
            using X509Certificate2 leaf = X509CertificateLoader.LoadCertificate(signer.GetRawCertData());
            if (!AuthenticodeSubject.HasOrganization(leaf, _options.ExpectedSignerOrganization))
                return $"Signer organization is not '{_options.ExpectedSignerOrganization}'.";
        }
        catch (Exception ex)
        {
            // Any failure while extracting or loading the signer certificate is logged with its
            // exception and returned as a reason rather than thrown.
            UpdateLog.SignerCertificateUnreadable(_logger, filePath, ex);
            return "Could not read the Authenticode signer certificate.";
        }

        return null;
    }

    private string? VerifyTrust(string filePath)
    {
        var fileInfo = new WINTRUST_FILE_INFO
        {
            cbStruct = (uint)Marshal.SizeOf<WINTRUST_FILE_INFO>(),
            pcwszFilePath = filePath
        };

        // WINTRUST_DATA refers to the file info by pointer, so the struct is copied into unmanaged
        // memory sized from its cbStruct.
        IntPtr fileInfoPtr = Marshal.AllocHGlobal((int)fileInfo.cbStruct);
        try
        {
            Marshal.StructureToPtr(fileInfo, fileInfoPtr, fDeleteOld: false);
            var data = new WINTRUST_DATA
            {
                cbStruct = (uint)Marshal.SizeOf<WINTRUST_DATA>(),
                dwUIChoice = WtdUiNone,
                fdwRevocationChecks = WtdRevokeWholeChain,
                dwUnionChoice = WtdChoiceFile,
                dwStateAction = WtdStateActionVerify,
                dwProvFlags = WtdCacheOnlyUrlRetrieval | WtdRevocationCheckChain,
                pFile = fileInfoPtr
            };

            Guid action = GenericVerifyV2;
            int result = WinVerifyTrust(IntPtr.Zero, ref action, ref data);

            // Release the verifier's state.
            data.dwStateAction = WtdStateActionClose;
            WinVerifyTrust(IntPtr.Zero, ref action, ref data);

            // Zero is the only success code; any other result is shown as eight hex digits, so -1
            // becomes 0xFFFFFFFF.
            return result == 0 ? null : $"Authenticode trust check failed (0x{result:X8}).";
        }
        finally
        {
            // Frees the native path string marshaled by StructureToPtr before freeing the buffer,
            // and runs even if a call above throws.
            Marshal.DestroyStructure<WINTRUST_FILE_INFO>(fileInfoPtr);
            Marshal.FreeHGlobal(fileInfoPtr);
        }
    }

    [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", SetLastError = true)]
    private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid actionId, ref WINTRUST_DATA data);

    /// <summary>
    /// Field order and types must match the native layout, because cbStruct is taken from this
    /// struct's marshaled size and the whole struct is passed by reference.
    /// </summary>
    private struct WINTRUST_DATA
    {
        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public uint dwUIChoice;
        public uint fdwRevocationChecks;
        public uint dwUnionChoice;
        public IntPtr pFile;
        public uint dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public uint dwProvFlags;
        public uint dwUIContext;
        public IntPtr pSignatureSettings;
    }

    private struct WINTRUST_FILE_INFO
    {
        public uint cbStruct;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;
    }
}
