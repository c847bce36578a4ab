/*
 * The jobs that need no network: the add-card and 3-D Secure payloads and the Utils helpers.
 * Signatures and the CVV are checked with System.Security.Cryptography, not with Utils.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using AlnoVio.Helpers;
using AlnoVio.Helpers.Responses.Models;
using AlnoVio.IPG;
using AlnoVio.IPG.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlnoVio.Tests;

/// <summary>
/// Checks the SELNEVIKService payload builders and the Utils helpers with no gateway at all; the
/// service here is given no API URL. Each payload is base64-decoded and parsed as JSON, its
/// signature is recomputed with HMACSHA256 over the base64 text, and the CVV is decrypted with Aes
/// directly. The Utils tests compare against the framework's own HMAC and base64, and check that a
/// different key never gives back the original text.
/// </summary>
public class OfflineJobTests
{
    /// <summary>
    /// Sixty-four hex characters, which make 32 bytes when hex-decoded, so the 3-D Secure test uses
    /// it as an AES-256 key.
    /// </summary>
    private const string Key = "00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff";

    /// <summary>
    /// The HMAC is keyed with the ASCII bytes of the key string, not its hex-decoded bytes, and the
    /// result is lowercase hex, 64 characters long.
    /// </summary>
    private static string Hmac(string text, string key)
    {
        using var hmac = new HMACSHA256(Encoding.ASCII.GetBytes(key));
        return Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes(text))).ToLowerInvariant();
    }

    /// <summary>
    /// Reverses the payload encoding: base64 text back to UTF-8 JSON.
    /// </summary>
    private static JObject Decoded(SuccessCardGenerationData data) => JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data.base64EncodedPayload)));

    private static SELNEVIKService Ipg(string key) => new SELNEVIKService(new SELNEVIKConfiguration
    {
        IPGMerchantID = "IPGMAIN", IPGMerchantSecretKey = key, CallbackURL3DS = "http://127.0.0.1/3ds", ReturnURL = "http://127.0.0.1/return"
    });

    [Fact]
    public void AddCardPayloadIsTheSignedCardAddRequest()
    {
        var result = Ipg(Key).GetAddCardPayload(new InitialAddCardData
        {
            callback_url = "http://127.0.0.1/cb", first_name = "Ann", last_name = "Lee",
            email = "ann@example.test", phone = "0770000000", sequence_no = "SEQ-1"
        });

        Assert.Equal(200, result.statusCode);
        var data = Assert.IsType<SuccessCardGenerationData>(result.data);
        var payload = Decoded(data);
        Assert.Equal("CARD_ADD", (string)payload["type"]);
        Assert.Equal("IPGMAIN", (string)payload["merchant_id"]);
        Assert.Equal("SEQ-1", (string)payload["order_id"]);
        Assert.Equal("http://127.0.0.1/cb", (string)payload["response_url"]);
        Assert.Equal("ann@example.test", (string)payload["email"]);
        Assert.Equal("Lee", (string)payload["last_name"]);
        // The signature is computed over the base64 string, not over the decoded JSON.
        Assert.Equal(Hmac(data.base64EncodedPayload, Key), data.signature);
    }

    // A 32-character key is AES-128, a 64-character one AES-256; both must encrypt the cvv.
    [Theory]
    [InlineData(Key)]
    [InlineData("00112233445566778899aabbccddeeff")]
    public void ThreeDSPayloadCarriesTheUrlsAndTheCvvEncryptedUnderTheMainKey(string key)
    {
        var result = Ipg(key).Get3DSPaymentPayload(new InitialGet3DSPaymentPayloadData
        {
            tranId = 42, tranType = "TICKET", uid = "U1", amount = "75.00", trace_no = "T-1", currency = "USD", wallet_id = "W1", card_id = "9", cvv = "321"
        });

        Assert.Equal(200, result.statusCode);
        var data = Assert.IsType<SuccessCardGenerationData>(result.data);
        var payload = Decoded(data);
        Assert.Equal("CARD_TOKEN_PAYMENT", (string)payload["type"]);
        Assert.Equal("T-1", (string)payload["order_id"]);
        // The 3-D Secure callback URL is followed by type, id and uid taken from tranType, tranId
        // and uid.
        Assert.Equal("http://127.0.0.1/3ds?type=TICKET&id=42&uid=U1", (string)payload["response_url"]);
        Assert.Equal("http://127.0.0.1/return", (string)payload["return_url"]);
        Assert.Equal(Hmac(data.base64EncodedPayload, key), data.signature);

        // The cvv field has the form "iv.ciphertext", both base64: index 0 is the IV and index 1
        // the ciphertext.
        string[] cvv = ((string)payload["cvv"]).Split('.');
        using var aes = Aes.Create();
        // Here the key is hex-decoded, unlike the HMAC key: 32 characters give 16 bytes and 64
        // give 32.
        aes.Key = Convert.FromHexString(key);
        // DecryptCbc uses PKCS7 padding by default and throws if the padding does not check out.
        Assert.Equal("321", Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cvv[1]), Convert.FromBase64String(cvv[0]))));
    }

    [Fact]
    public void ThreeDSPayloadUnderAKeyThatIsNotHexGives500With0x9500()
    {
        // 'z' is not a hex digit, so decoding the key fails; the service reports that as data
        // rather than throwing. Only cvv is set, because the failure comes from the key.
        var result = Ipg(new string('z', 64)).Get3DSPaymentPayload(new InitialGet3DSPaymentPayloadData { cvv = "123" });

        Assert.Equal(500, result.statusCode);
        Assert.Equal("0x9500", Assert.IsType<ErrorData>(result.data).code);
    }

    [Fact]
    public void SignatureIsHmacSha256HexAndBase64RoundTrips()
    {
        Assert.Equal(Hmac("A9100B2M1R7", "secret"), Utils.Get_HMACSHA256_Hash("A9100B2M1R7", "secret"));

        // The non-ASCII letter checks that Base64Encode works on UTF-8 bytes.
        string text = "{\"name\":\"Zoë\"}";
        string encoded = Utils.Base64Encode(text);
        Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)), encoded);
        Assert.Equal(text, Utils.Base64Decode(encoded));
    }

    [Fact]
    public void DecryptGivesBackWhatWasEncryptedUnderTheSameKeyOnly()
    {
        // Replacing every '0' gives a different key of the same length.
        string otherKey = Key.Replace('0', '1');

        // The text from both encrypt helpers must decrypt with DecryptStringAESCBC under the same
        // key.
        var encryptedByText = new[] { ("123", Utils.Encrypt(Key, "123")), ("4567", Utils.EncryptStringAES(Key, "4567")) };

        foreach (var (text, encrypted) in encryptedByText)
        {
            Assert.Equal(text, Utils.DecryptStringAESCBC(Key, encrypted));

            // A wrong key mostly fails the padding check; where it passes, the text differs.
            string wrong;
            try { wrong = Utils.DecryptStringAESCBC(otherKey, encrypted); }
            catch (CryptographicException) { wrong = null; }
            // The test passes whether the wrong key fails the padding (null) or produces different
            // text.
            Assert.NotEqual(text, wrong);
        }
    }
}
