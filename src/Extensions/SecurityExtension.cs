/*
 * Symmetric encryption helpers over strings: both public AES methods go through AesCalculate,
 * which derives the key from the SHA-256 hash and the IV from the MD5 hash of the passphrase, so
 * one passphrase always gives the same key and IV. Ciphertext travels as Base64 text.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Kiosk.Touchless.Share.Extensions;

public static class SecurityExtension
{
    private enum ProcessType
    {
        Encrypt,
        Decrypt
    }

    public static string AesEncrypt(this string input, string key)
    {
        return AesCalculate(input, key, ProcessType.Encrypt);
    }

    public static string AesDecrypt(this string input, string key)
    {
        return AesCalculate(input, key, ProcessType.Decrypt);
    }

    /// <summary>
    /// Copies the SecureString into an unmanaged BSTR, reads it back as a managed string, then
    /// zeroes and frees the BSTR.
    /// </summary>
    public static string ToNormalString(this SecureString input)
    {
        var valuePtr = Marshal.SecureStringToBSTR(input);
        var result = Marshal.PtrToStringBSTR(valuePtr);
        Marshal.ZeroFreeBSTR(valuePtr);

        return result;
    }

    /// <summary>
    /// Any exception is caught, so a failure in either direction returns an empty string.
    /// </summary>
    private static string AesCalculate(string content, string encryptKey, ProcessType type)
    {
        string result = "";
        try
        {
            var aes = new AesCryptoServiceProvider();
            var md5 = new MD5CryptoServiceProvider();
            var sha256 = new SHA256CryptoServiceProvider();
            // SHA-256 yields 32 bytes, which selects AES-256; MD5 yields 16 bytes, the AES block
            // size the IV needs.
            var key = sha256.ComputeHash(Encoding.UTF8.GetBytes(encryptKey));
            var iv = md5.ComputeHash(Encoding.UTF8.GetBytes(encryptKey));
            aes.Key = key;
            aes.IV = iv;
            var dataStream = new MemoryStream();
            byte[] dataByteArray;
            switch (type)
            {
                case ProcessType.Encrypt:
                    dataByteArray = Encoding.UTF8.GetBytes(content);
                    var encryptStream = new CryptoStream(dataStream, aes.CreateEncryptor(),
                        CryptoStreamMode.Write);
                    encryptStream.Write(dataByteArray, 0, dataByteArray.Length);
                    // Writes the last padded block; for example, 5 UTF-8 bytes pad to one 16-byte
                    // block, which Base64 encodes as 24 characters.
                    encryptStream.FlushFinalBlock();
                    result = Convert.ToBase64String(dataStream.ToArray());
                    break;

                case ProcessType.Decrypt:
                    // Invalid Base64 throws FormatException here, which the catch below absorbs.
                    dataByteArray = Convert.FromBase64String(content);
                    var decryptStream = new CryptoStream(dataStream, aes.CreateDecryptor(),
                        CryptoStreamMode.Write);
                    decryptStream.Write(dataByteArray, 0, dataByteArray.Length);
                    decryptStream.FlushFinalBlock();
                    result = Encoding.UTF8.GetString(dataStream.ToArray());
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        catch (Exception)
        {
        }

        return result;
    }
}
