/*
 * Runs TripleDES with a fixed key and IV built from the low byte of each string character.
 * EncryptTripleDes takes Base64 input and returns the cipher bytes read as UTF-16 text, and
 * DecryptTripleDes goes the other way, turning such text back into bytes and returning the
 * plaintext as Base64.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal static class TripleDesHelper
{
    internal static string EncryptTripleDes(string plainText)
    {
        TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
        string strkey = "Nfg345Afs99Activity2d628920Cf43";
        // Casting each char to byte keeps only its low eight bits.
        byte[] key = strkey.Select<char, byte>(c => (byte)c).ToArray<byte>();
        string strIV = "Tu88cLcA1b36";
        ICryptoTransform encryptor = tripleDes.CreateEncryptor(key, strIV.Select<char, byte>(c => (byte)c).ToArray<byte>());
        byte[] plainBytes = Convert.FromBase64String(plainText);
        byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
        // With the provider's default CBC mode and PKCS7 padding, the output length rounds up to
        // the next multiple of 8, so 5 plaintext bytes become 8 and 8 become 16.
        return Encoding.Unicode.GetString(cipherBytes);
    }

    internal static string DecryptTripleDes(string cipherText)
    {
        TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
        string strkey = "Nfg345Afs99Activity2d628920Cf43";
        byte[] key = strkey.Select<char, byte>(c => (byte)c).ToArray<byte>();
        string strIV = "Tu88cLcA1b36";
        ICryptoTransform encryptor = tripleDes.CreateDecryptor(key, strIV.Select<char, byte>(c => (byte)c).ToArray<byte>());
        // Mirrors encryption: the text is turned back into UTF-16 bytes, decrypted with the same
        // key and IV, and the plaintext is returned as Base64.
        byte[] plainBytes = Encoding.Unicode.GetBytes(cipherText);
        return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
    }
}
