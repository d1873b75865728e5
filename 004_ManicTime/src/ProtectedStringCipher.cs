/*
 * Protects and restores strings with Windows DPAPI in current-user scope plus fixed extra entropy;
 * the protected form is the Base64 of the encrypted UTF-16 bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

internal class ProtectedStringCipher : ISettingsTarget
{
    private readonly byte[] entropy;
    private readonly string entropyAsString = "Wdfvb234efasd(&^s9ashd*$@$#QWESD";

    public ProtectedStringCipher()
    {
        // Protect and Unprotect use the same entropy bytes, which a round trip requires.
        this.entropy = Encoding.Unicode.GetBytes(this.entropyAsString);
    }

    public string Protect(string password)
    {
        return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(password), this.entropy, DataProtectionScope.CurrentUser));
    }

    public string Unprotect(string password)
    {
        return Encoding.Unicode.GetString(ProtectedData.Unprotect(Convert.FromBase64String(password), this.entropy, DataProtectionScope.CurrentUser));
    }

    /// <summary>
    /// Returns null when DPAPI rejects the data, for example data protected by another user; input
    /// that is not Base64 still throws FormatException.
    /// </summary>
    public string TryUnprotect(string password)
    {
        try
        {
            return this.Unprotect(password);
        }
        catch (CryptographicException)
        {
            return null;
        }
    }
}
