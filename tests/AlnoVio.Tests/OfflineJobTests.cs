/*
 * The jobs that need no network: the add-card payload and the Utils helpers.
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

public class OfflineJobTests
{
    private const string Key = "00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff";

    [Fact]
    public void AddCardPayloadIsTheSignedCardAddRequest()
    {
        var service = new SELNEVIKService(new SELNEVIKConfiguration { IPGMerchantID = "IPGMAIN", IPGMerchantSecretKey = Key });

        var result = service.GetAddCardPayload(new InitialAddCardData
        {
            callback_url = "http://127.0.0.1/cb", first_name = "Ann", last_name = "Lee",
            email = "ann@example.test", phone = "0770000000", sequence_no = "SEQ-1"
        });

        Assert.Equal(200, result.statusCode);
        var data = Assert.IsType<SuccessCardGenerationData>(result.data);
        var payload = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data.base64EncodedPayload)));
        Assert.Equal("CARD_ADD", (string)payload["type"]);
        Assert.Equal("IPGMAIN", (string)payload["merchant_id"]);
        Assert.Equal("SEQ-1", (string)payload["order_id"]);
        Assert.Equal("http://127.0.0.1/cb", (string)payload["response_url"]);
        Assert.Equal("ann@example.test", (string)payload["email"]);
        Assert.Equal("Lee", (string)payload["last_name"]);

        using var hmac = new HMACSHA256(Encoding.ASCII.GetBytes(Key));
        string expected = Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes(data.base64EncodedPayload))).ToLowerInvariant();
        Assert.Equal(expected, data.signature);
    }

    [Fact]
    public void DecryptGivesBackWhatWasEncryptedUnderTheSameKeyOnly()
    {
        string otherKey = Key.Replace('0', '1');

        var encryptedByText = new[] { ("123", Utils.Encrypt(Key, "123")), ("4567", Utils.EncryptStringAES(Key, "4567")) };

        foreach (var (text, encrypted) in encryptedByText)
        {
            Assert.Equal(text, Utils.DecryptStringAESCBC(Key, encrypted));

            // A wrong key mostly fails the padding check; where it passes, the text differs.
            string wrong;
            try { wrong = Utils.DecryptStringAESCBC(otherKey, encrypted); }
            catch (CryptographicException) { wrong = null; }
            Assert.NotEqual(text, wrong);
        }
    }
}
