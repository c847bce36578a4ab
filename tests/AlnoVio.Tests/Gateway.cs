/*
 * Starts the gateway stand-in once, in this process, on a free loopback port, and builds the
 * services pointed at it with the merchants, keys and users of the gateway.json it ships with.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using AlnoVio.Biller;
using AlnoVio.FENVALIX;
using AlnoVio.Gateway;
using AlnoVio.Helpers.Responses.Models;
using AlnoVio.IPG;
using AlnoVio.IPG.Models;
using Newtonsoft.Json;

namespace AlnoVio.Tests;

/// <summary>
/// Shared test helper that starts GatewayHost at most once per test process and builds services
/// pointed at it, configured from gateway.json. Settings is parsed when the class is first used,
/// but the host starts only on the first read of Url; Biller and Fenvalix given a baseUrl never
/// read it, because ?? short-circuits. Biller, Fenvalix and Ipg return a new service on every call,
/// with optional overrides for the key, password or base URL. AddCard drives the whole card-save
/// flow: it gets a signed payload from an Ipg service and posts it with the card to the host's card
/// page.
/// </summary>
internal static class Gateway
{
    /// <summary>
    /// The file is read from the output directory, so it must be copied there at build. If reading
    /// or parsing fails, the first use of any member throws TypeInitializationException.
    /// </summary>
    public static readonly JsonNode Settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gateway.json")));

    /// <summary>
    /// Lazy's default thread-safe mode runs this factory once even when parallel test classes read
    /// Url together. The host is never stopped and lives as long as the process.
    /// </summary>
    private static readonly Lazy<string> url = new(() =>
    {
        var app = GatewayHost.Build(["--port", "0"]);
        // Blocks until the host has started, then takes its first listening address as the base
        // for every service URL.
        app.StartAsync().Wait();
        return app.Urls.First();
    });

    public static string Url => url.Value;

    /// <summary>
    /// A loopback address that nothing listens on.
    /// </summary>
    public static string ClosedUrl()
    {
        // Binding port 0 lets the OS choose a free port. Stopping the listener releases it, so a
        // connection to that port finds nothing listening.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return String.Concat("http://127.0.0.1:", port);
    }

    /// <summary>
    /// Adds the first 12 hex digits of a dash-free GUID to the prefix, so Unique("B") gives 13
    /// characters.
    /// </summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

    public static IBillerAPIService Biller(string secretKey = null, string baseUrl = null) => new BillerAPIService(new BillerConfiguration
    {
        BillerAPI = (baseUrl ?? Url) + "/biller",
        MerchantID = (string)Settings["biller"]["merchantId"],
        SecretKey = secretKey ?? (string)Settings["biller"]["secretKey"]
    });

    public static CEFTAPIService Fenvalix(string password = null, string baseUrl = null)
    {
        JsonNode users = Settings["fenvalix"]["users"];
        // A password override applies to both the regular and the instant pair.
        return new(new FENVALIXConfiguration
        {
            FENVALIXApi = (baseUrl ?? Url) + "/fenvalix",
            FENVALIXUsername = (string)users["regular"]["username"],
            FENVALIXPassword = password ?? (string)users["regular"]["password"],
            InstantFENVALIXUsername = (string)users["instant"]["username"],
            InstantFENVALIXPassword = password ?? (string)users["instant"]["password"]
        });
    }

    public static string MainKey => (string)Settings["ipg"]["secretKey"];

    public static SELNEVIKService Ipg(string mainKey = null)
    {
        // The ids passed to Key must match the keys of ipg.subMerchants in gateway.json.
        string Key(string id) => (string)Settings["ipg"]["subMerchants"][id];
        return new(new SELNEVIKConfiguration
        {
            IPGAPI = Url + "/ipg",
            IPGMerchantID = (string)Settings["ipg"]["merchantId"],
            IPGMerchantSecretKey = mainKey ?? MainKey,
            CallbackURL3DS = "http://127.0.0.1/3ds",
            ReturnURL = "http://127.0.0.1/return",
            IPGBillerMerchantID = "IPGBILL01", IPGBillerSecretKey = Key("IPGBILL01"),
            IPGRendanoMerchantID = "IPGREND01", IPGRendanoSecretKey = Key("IPGREND01"),
            IPGEchannellingMerchantID = "IPGECH01", IPGEchannellingSecretKey = Key("IPGECH01"),
            IPGInsuranceMerchantID = "IPGINS01", IPGInsuranceSecretKey = Key("IPGINS01"),
            IPGInstantMerchantID = "IPGINST01", IPGInstantSecretKey = Key("IPGINST01")
        });
    }

    /// <summary>
    /// Saves a card as a customer would: the add-card payload and the card posted to the card page.
    /// </summary>
    public static AddCardServerResponse AddCard(SELNEVIKService ipg, string email, string number = "4111111111111111")
    {
        // A direct cast rather than IsType, so a failed payload request throws
        // InvalidCastException here.
        var payload = (SuccessCardGenerationData)ipg.GetAddCardPayload(new InitialAddCardData
        {
            callback_url = "http://127.0.0.1/added", first_name = "Ann", last_name = "Lee", email = email, phone = "0770000000", sequence_no = Unique("C")
        }).data;
        // The anonymous type's property names become the JSON field names; payload.signature is
        // serialized as "signature".
        string form = JsonConvert.SerializeObject(new { payload = payload.base64EncodedPayload, payload.signature, number, expiry = "12/30" });

        using var client = new HttpClient();
        // The blocking .Result calls keep this helper synchronous for the synchronous tests.
        var reply = client.PostAsync(Url + "/ipg/card-page", new StringContent(form, Encoding.UTF8, "application/json")).Result;
        // The body is mapped to AddCardServerResponse whatever the reply's status code.
        return JsonConvert.DeserializeObject<AddCardServerResponse>(reply.Content.ReadAsStringAsync().Result);
    }
}
