/*
 * Hashing, base64 and AES-CBC helpers for card data. Encrypt and EncryptStringAES take a hex key
 * and a text and return base64(IV) + "." + base64 of the base64 ciphertext, with a fresh random IV
 * on every call. DecryptStringAESCBC splits that form back apart. EncryptStringAESCBC writes the
 * same IV prefix but only one base64 layer. Every key must be an even-length hex string, and 64
 * characters give AES-256. The class keeps no state between calls.
 */
using AlnoVio.IPG;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AlnoVio.Helpers;

public static class Utils
{
    /// <summary>
    /// Returns the HMAC-SHA256 of text under key as 64 lowercase hex characters. Both strings are
    /// read as ASCII, so any non-ASCII character becomes '?' before hashing.
    /// </summary>
    public static string Get_HMACSHA256_Hash(string text, string key)
    {
        ASCIIEncoding encoding = new ASCIIEncoding();
        byte[] textBytes = encoding.GetBytes(text);
        byte[] keyBytes = encoding.GetBytes(key);
        byte[] hashBytes;
        using (HMACSHA256 hash = new HMACSHA256(keyBytes))
            hashBytes = hash.ComputeHash(textBytes);

        // BitConverter gives "AB-01-...", so the dashes are stripped and the result is lowercased.
        return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
    }

    public static string Base64Encode(string plainText)
    {
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        return System.Convert.ToBase64String(plainTextBytes);
    }
    /// <summary>
    /// This reverses Base64Encode and throws FormatException on input that is not valid base64.
    /// </summary>
    public static string Base64Decode(string base64)
    {
        var base64EncodedBytes = System.Convert.FromBase64String(base64);
        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
    }

    /// <summary>
    /// Encrypts cvv with AES-CBC and PKCS7 under a hex key. For example, "123" pads to one 16-byte
    /// block, which is 24 base64 characters, re-encoded to 32; with the 24-character IV and the
    /// dot, the result is 57 characters.
    /// </summary>
    public static string Encrypt(string key, string cvv)
    {
        // generate iv
        using var aes = Aes.Create();
        aes.Key = HexToByteArray(key);
        aes.Padding = PaddingMode.PKCS7;
        // A new random IV is made on every call, sized from the 16-byte block, so equal inputs
        // give different outputs. The IV travels as the prefix of the result.
        var iv = RandomNumberGenerator.GetBytes(aes.IV.Length);

        // encrypt
        var encrypted = aes.EncryptCbc(System.Text.Encoding.UTF8.GetBytes(cvv), iv, PaddingMode.PKCS7);
        // Encoding to string base 64
        string encStr = Convert.ToBase64String(encrypted);


        // The ciphertext is base64-encoded twice, the form that DecryptStringAESCBC undoes.
        return Convert.ToBase64String(iv) + "." + Base64Encode(encStr);
    }
    /// <summary>
    /// Uses the same IV-dot layout as Encrypt, but the ciphertext after the dot is base64-encoded
    /// only once. Convert.FromHexString throws on odd-length or non-hex keys.
    /// </summary>
    public static string EncryptStringAESCBC(string aesKey, string plainText)
    {
        byte[] keyBytes = Convert.FromHexString(aesKey);

        byte[] iv = new byte[16];

        RandomNumberGenerator.Fill(iv);

        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = keyBytes;
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;
            aesAlg.IV = iv;

            using (ICryptoTransform encrypt = aesAlg.CreateEncryptor())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                string base64Text = Convert.ToBase64String(encrypt.TransformFinalBlock(plainBytes, 0, plainBytes.Length));

                return Convert.ToBase64String(iv) + "." + base64Text;
            }
        }
    }

    /// <summary>
    /// Expects "base64(IV).base64(base64(ciphertext))". A missing dot throws
    /// IndexOutOfRangeException, and a wrong key or damaged data usually throws
    /// CryptographicException at the padding check.
    /// </summary>
    public static string DecryptStringAESCBC(string aesKey, string encryptedData)
    {
        byte[] keyBytes = Convert.FromHexString(aesKey);

        string[] dataSplit = encryptedData.Split('.');
        byte[] iv = Convert.FromBase64String(dataSplit[0]);
        byte[] base64Buffer = Convert.FromBase64String(Base64Decode(dataSplit[1]));

        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = keyBytes;
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;
            aesAlg.IV = iv;

            using (ICryptoTransform decrypt = aesAlg.CreateDecryptor())
            {
                byte[] plainTextBytes = decrypt.TransformFinalBlock(base64Buffer, 0, base64Buffer.Length);

                return System.Text.Encoding.UTF8.GetString(plainTextBytes);
            }
        }
    }

    /// <summary>
    /// Extension method that returns a copy of length elements starting at index; for example,
    /// {1,2,3,4}.SubArray(1,2) gives {2,3}. Array.Copy throws if the range runs past the end.
    /// </summary>
    public static T[] SubArray<T>(this T[] data, int index, int length)
    {
        T[] result = new T[length];
        Array.Copy(data, index, result, 0, length);
        return result;
    }

    private static byte[] StringToByteArray(string hex)
    {
        int NumberChars = hex.Length;
        byte[] bytes = new byte[NumberChars / 2];
        for (int i = 0; i < NumberChars; i += 2)
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        return bytes;
    }

    public static string EncryptStringAES(string key, string plainText)
    {
        var iv = new byte[16];
        byte[] array;

        using (Aes rijAlg = Aes.Create())
        {
            rijAlg.KeySize = 256;
            // Setting Key resets KeySize to the key's own length, so the key must be 16, 24 or 32
            // bytes.
            rijAlg.Key = HexToByteArray(key);
            rijAlg.Mode = CipherMode.CBC;
            rijAlg.Padding = PaddingMode.PKCS7;

            rijAlg.GenerateIV();
            iv = rijAlg.IV;

            var encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    // The writer encodes plainText as UTF-8. Disposing it closes the CryptoStream,
                    // which writes the final padded block.
                    using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                    {
                        streamWriter.Write(plainText);
                    }
                    // The array is read only after the writer has closed, so the last block is
                    // included. MemoryStream.ToArray still works on a closed stream.
                    array = memoryStream.ToArray();
                }
            }
        }

        var base64 = Convert.ToBase64String(array);
        // This second base64 layer matches the output of Encrypt.
        string encStr = Base64Encode(base64);


        return Convert.ToBase64String(iv) + "." + encStr;
    }

    /// <summary>
    /// Reads the hex two characters at a time, so "0aFF" gives {0x0A, 0xFF}. An odd length throws
    /// from Substring, and a 64-character key yields 32 bytes.
    /// </summary>
    public static byte[] HexToByteArray(string hex)
    {
        return Enumerable.Range(0, hex.Length)
                         .Where(x => x % 2 == 0)
                         .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                         .ToArray();
    }
}
