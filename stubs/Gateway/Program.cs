/*
 * Stand-in for the three outside payment gateways the library calls: the bill-payment API under
 * /biller, the FENVALIX transfer API under /fenvalix and the IPG card API under /ipg, plus the
 * IPG card page that saves a card from an add-card payload. It listens on 127.0.0.1 only and keeps
 * everything in memory. The merchants, keys, users and billers come from gateway.json beside it.
 *
 * Outcomes: a bad or missing signature or token is HTTP 401; a request refused on its merits is
 * body status 400 and a lookup of something it does not hold is body status 404, both with an
 * ErrorData; everything else is body status 200 with the data the clients parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace AlnoVio.Gateway;

/// <summary>
/// Every route goes through Post, which reads the whole body and then runs the handler under one
/// lock. Most routes also pass through their API class's own Route, which checks the HMAC or Bearer
/// token before the handler sees the fields. The three API classes keep their state in their own
/// dictionaries and lists but share the nextId counter, so payment, transfer, card and wallet
/// numbers all come from one rising sequence that starts at 100001. Build only reads the settings,
/// sets the URL and maps the routes; Main then starts the app and blocks until shutdown.
/// </summary>
public static class GatewayHost
{
    public static void Main(string[] args)
    {
        var app = Build(args);
        app.Start();
        Console.WriteLine(String.Concat("Gateway stand-in listening on ", app.Urls.First()));
        app.WaitForShutdown();
    }

    /// <summary>
    /// Builds the stand-in on 127.0.0.1, at the port given as --port or else the one in
    /// gateway.json; port 0 takes a free one, which app.Urls tells once started.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        JsonNode settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gateway.json")));

        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.Urls.Add(String.Concat("http://127.0.0.1:", builder.Configuration["port"] ?? settings["port"].ToString()));

        new Biller(settings["biller"]).Map(app);
        new Fenvalix(settings["fenvalix"]).Map(app);
        new Ipg(settings["ipg"]).Map(app);
        return app;
    }

    private static readonly object gate = new object();

    internal static int nextId = 100000;

    /// <summary>
    /// Maps a POST route whose handler gets the request and its body text. Handlers run one at a
    /// time, so the state of the three APIs needs no other locking.
    /// </summary>
    internal static void Post(WebApplication app, string path, Func<HttpRequest, string, IResult> handle)
    {
        app.MapPost(path, async (HttpRequest req) =>
        {
            string text = await new StreamReader(req.Body).ReadToEndAsync();
            lock (gate)
            {
                return handle(req, text);
            }
        });
    }

    /// <summary>
    /// True when the Authorization value is "hmac " and the HMAC-SHA256 hex of text under key.
    /// </summary>
    internal static bool Signed(string authorization, string text, string key)
    {
        using var hmac = new HMACSHA256(Encoding.ASCII.GetBytes(key));
        string expected = Convert.ToHexString(hmac.ComputeHash(Encoding.ASCII.GetBytes(text))).ToLowerInvariant();
        return authorization == String.Concat("hmac ", expected);
    }

    internal static Dictionary<string, string> Fields(string json) => JsonSerializer.Deserialize<Dictionary<string, string>>(json);

    internal static IResult Ok(object data) => Results.Json(new { status = 200, data });

    internal static IResult Fail(int status, string title, string message) =>
        Results.Json(new { status, data = new { title, message, code = status.ToString() } });

    /// <summary>
    /// The amount as a number when it is one and above zero, else null.
    /// </summary>
    internal static decimal? Positive(string amount) =>
        decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) && value > 0 ? value : null;
}

/// <summary>
/// The bill-payment API: one merchant, its wallet, the billers of gateway.json and the payments
/// made, by reference.
/// </summary>
internal class Biller(JsonNode settings)
{
    private readonly string merchantId = (string)settings["merchantId"];
    private readonly string secretKey = (string)settings["secretKey"];
    private readonly JsonArray categories = settings["categories"].AsArray();
    private decimal balance = decimal.Parse((string)settings["walletBalance"], CultureInfo.InvariantCulture);
    private readonly Dictionary<string, int> payments = new();

    public void Map(WebApplication app)
    {
        // Each route names the body fields its HMAC covers, in the order the client joins them.
        Route(app, "billCategories", ["merchantId"], body => GatewayHost.Ok(new
        {
            success = true,
            categoryData = categories.Select(c => new { id = c["id"], category = c["category"], isOther = c["isOther"], type = c["type"], logo = c["logo"] })
        }));

        Route(app, "retrieveBillers", ["categoryId", "merchantId"], body =>
        {
            JsonNode category = categories.FirstOrDefault(c => c["id"].ToString() == body["categoryId"]);
            return category == null ? GatewayHost.Fail(400, "Get Billers", "Unknown category") : GatewayHost.Ok(new { billerData = category["billers"] });
        });

        Route(app, "getWalletBalance", ["merchantId"], body => GatewayHost.Ok(new { success = true, balance = balance.ToString("0.00", CultureInfo.InvariantCulture) }));

        Route(app, "validateAccountAction", ["accountNumber", "billerCode", "merchantId"], body =>
        {
            string error = AccountError(body["billerCode"], body["accountNumber"]);
            return error == null ? GatewayHost.Ok(new { success = true }) : GatewayHost.Fail(400, "Validate Account", error);
        });

        Route(app, "payBillAction", ["accountNumber", "amount", "billerCode", "merchantId", "reference"], body =>
        {
            string reference = body["reference"];
            decimal? amount = GatewayHost.Positive(body["amount"]);
            string error = AccountError(body["billerCode"], body["accountNumber"])
                ?? (amount == null ? "Amount must be a number above zero" : null)
                ?? (String.IsNullOrEmpty(reference) || payments.ContainsKey(reference) ? "Reference missing or already used" : null)
                ?? (amount > balance ? "Not enough wallet balance" : null);

            if (error != null)
            {
                return GatewayHost.Fail(400, "Bill Payment", error);
            }

            balance -= amount.Value;
            payments[reference] = ++GatewayHost.nextId;
            return GatewayHost.Ok(new { success = true, transactionId = payments[reference], amount = body["amount"], reference });
        });

        Route(app, "checkPayment", ["merchantId", "reference"], body => payments.TryGetValue(body["reference"] ?? "", out int id)
            ? GatewayHost.Ok(new { success = true, transactionId = id, reference = body["reference"], transactionStatus = "SUCCESS" })
            : GatewayHost.Fail(404, "Check Payment", "No payment with that reference"));
    }

    private void Route(WebApplication app, string path, string[] signed, Func<Dictionary<string, string>, IResult> handle)
    {
        GatewayHost.Post(app, "/biller/" + path, (req, text) =>
        {
            var body = GatewayHost.Fields(text);
            string signedText = String.Concat(signed.Select(field => body.GetValueOrDefault(field)));

            if (body.GetValueOrDefault("merchantId") != merchantId || !GatewayHost.Signed(req.Headers.Authorization, signedText, secretKey))
            {
                return Results.StatusCode(401);
            }

            return handle(body);
        });
    }

    /// <summary>
    /// Why the account breaks the biller's rules, or null when it keeps them all.
    /// </summary>
    private string AccountError(string billerCode, string account)
    {
        JsonNode biller = categories.SelectMany(c => c["billers"].AsArray()).FirstOrDefault(b => (string)b["billerCode"] == billerCode);

        if (biller == null)
        {
            return "Unknown biller";
        }

        account ??= "";

        foreach (JsonNode rule in biller["validations"].AsArray())
        {
            if (account.Length < (int)rule["minLength"] || account.Length > (int)rule["maxLength"])
            {
                return String.Concat("Account number must be ", rule["minLength"], " to ", rule["maxLength"], " characters");
            }
            if ((int)rule["isNum"] == 1 && !account.All(char.IsAsciiDigit))
            {
                return "Account number must be digits only";
            }
            if ((int)rule["isMobile"] == 1 && !Regex.IsMatch(account, @"^(\+|0)[0-9]+$"))
            {
                return "Account number must be a mobile number";
            }
        }

        return null;
    }
}

/// <summary>
/// The FENVALIX transfer API: logins from gateway.json, the tokens issued and the transfers made,
/// by user and reference.
/// </summary>
internal class Fenvalix(JsonNode settings)
{
    private readonly Dictionary<string, string> passwords = settings["users"].AsObject().ToDictionary(u => (string)u.Value["username"], u => (string)u.Value["password"]);
    private readonly Dictionary<string, string> userByToken = new();
    private readonly Dictionary<(string user, string reference), int> transfers = new();

    public void Map(WebApplication app)
    {
        GatewayHost.Post(app, "/fenvalix/api-login", (req, text) =>
        {
            var body = GatewayHost.Fields(text);
            string user = body.GetValueOrDefault("username") ?? "";

            if (!passwords.TryGetValue(user, out string password) || password != body.GetValueOrDefault("password"))
            {
                return Results.Json(new { success = false, error = new { errorCode = "INVALID_LOGIN", errorMessage = "Wrong user name or password" } });
            }

            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            userByToken[token] = user;
            return Results.Json(new { success = true, accessToken = token });
        });

        Route(app, "/external/api/fund-transfer", (user, body) =>
        {
            string reference = body.GetValueOrDefault("reference") ?? "";
            var key = (user, reference);
            string error = GatewayHost.Positive(body.GetValueOrDefault("amount")) == null ? "Amount must be a number above zero"
                : String.IsNullOrEmpty(body.GetValueOrDefault("account_number")) || String.IsNullOrEmpty(body.GetValueOrDefault("bank_code")) ? "Account number and bank code are needed"
                : reference == "" || transfers.ContainsKey(key) ? "Reference missing or already used"
                : null;

            if (error != null)
            {
                return GatewayHost.Fail(400, "Fund Transfer", error);
            }

            transfers[key] = ++GatewayHost.nextId;
            return GatewayHost.Ok(new
            {
                success = true,
                transactionId = transfers[key].ToString(),
                resultDescription = String.Concat("Sent ", body["amount"], " to ", body["account_number"], " at bank ", body["bank_code"])
            });
        });

        Route(app, "/external/api/fund-transfer/status", (user, body) =>
            transfers.TryGetValue((user, body.GetValueOrDefault("reference") ?? ""), out int id)
                ? GatewayHost.Ok(new { success = true, transactionId = id, transactionStatus = "SUCCESS" })
                : GatewayHost.Fail(404, "Transaction Status", "No transfer with that reference for this login"));
    }

    /// <summary>
    /// A route that needs a Bearer token issued by /api-login; the handler gets its user.
    /// </summary>
    private void Route(WebApplication app, string path, Func<string, Dictionary<string, string>, IResult> handle)
    {
        GatewayHost.Post(app, "/fenvalix" + path, (req, text) =>
        {
            string auth = req.Headers.Authorization.ToString();

            if (!auth.StartsWith("Bearer ") || !userByToken.TryGetValue(auth.Substring(7), out string user))
            {
                return Results.StatusCode(401);
            }

            return handle(user, GatewayHost.Fields(text));
        });
    }
}

/// <summary>
/// The IPG card API: the main merchant and its sub-merchants, the wallets (one per e-mail) with
/// their cards, and the card payments.
/// </summary>
internal class Ipg(JsonNode settings)
{
    private class Card
    {
        public int id;
        public string mask, brand, expiry, created_at;
    }

    private class Wallet
    {
        public string id;
        public Dictionary<string, string> owner;
        public List<Card> cards = new();
    }

    private class Payment
    {
        public int id;
        public string merchant, sub, order;
        public decimal amount, refunded;
        public bool voided;
    }

    private readonly string mainId = (string)settings["merchantId"];
    private readonly string mainKey = (string)settings["secretKey"];
    /// <summary>
    /// The key of every merchant id, the main merchant's among them.
    /// </summary>
    private readonly Dictionary<string, string> keys = settings["subMerchants"].AsObject()
        .Select(m => (m.Key, (string)m.Value))
        .Append(((string)settings["merchantId"], (string)settings["secretKey"]))
        .ToDictionary(m => m.Item1, m => m.Item2);
    private readonly Dictionary<string, Wallet> wallets = new();
    private readonly List<Payment> payments = new();

    public void Map(WebApplication app)
    {
        // The card page: the payload and signature GetAddCardPayload handed out, with the card.
        GatewayHost.Post(app, "/ipg/card-page", (req, text) =>
        {
            var form = GatewayHost.Fields(text);
            var payload = Verify(form.GetValueOrDefault("payload") ?? "", String.Concat("hmac ", form.GetValueOrDefault("signature")));
            string number = form.GetValueOrDefault("number") ?? "";
            var expiry = Regex.Match(form.GetValueOrDefault("expiry") ?? "", @"^(0[1-9]|1[0-2])/([0-9]{2})$");

            if (payload == null)
            {
                return Results.StatusCode(401);
            }
            if (payload.GetValueOrDefault("type") != "CARD_ADD" || String.IsNullOrEmpty(payload.GetValueOrDefault("email")))
            {
                return GatewayHost.Fail(400, "Add Card", "Not a CARD_ADD payload with an e-mail");
            }
            if (!Regex.IsMatch(number, "^[0-9]{12,19}$") || !expiry.Success)
            {
                return GatewayHost.Fail(400, "Add Card", "Card number must be 12 to 19 digits and expiry MM/YY");
            }

            Wallet wallet = wallets.Values.FirstOrDefault(w => w.owner["email"] == payload["email"]);
            if (wallet == null)
            {
                wallet = new Wallet { id = String.Concat("W", ++GatewayHost.nextId), owner = payload };
                wallets[wallet.id] = wallet;
            }

            var card = new Card
            {
                id = ++GatewayHost.nextId,
                mask = String.Concat(number.Substring(0, 6), new string('*', number.Length - 10), number.Substring(number.Length - 4)),
                brand = number[0] == '4' ? "VISA" : number[0] == '5' ? "MASTERCARD" : "OTHER",
                expiry = expiry.Value,
                created_at = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
            };
            wallet.cards.Add(card);

            return Results.Json(new
            {
                status = 200,
                walletId = wallet.id,
                card = new
                {
                    card.id, number = card.mask, card.brand, walletId = wallet.id, status = "ACTIVE",
                    expiry = new { year = expiry.Groups[2].Value, month = expiry.Groups[1].Value }
                }
            });
        });

        Route(app, "/listCard", (req, body) => wallets.TryGetValue(body.GetValueOrDefault("wallet_id") ?? "", out Wallet wallet)
            ? GatewayHost.Ok(new
            {
                wallet_id = wallet.id,
                card_list = wallet.cards.Select(c => new { card_id = c.id.ToString(), c.mask, c.brand, c.expiry, c.created_at })
            })
            : GatewayHost.Fail(404, "List Cards", "No such wallet"));

        Route(app, "/deleteCard", (req, body) =>
        {
            Wallet wallet = wallets.Values.FirstOrDefault(w => w.cards.RemoveAll(c => c.id.ToString() == body.GetValueOrDefault("card_id")) > 0);
            return wallet == null ? GatewayHost.Fail(404, "Delete Card", "No such card") : GatewayHost.Ok(new { card_id = body["card_id"] });
        });

        Route(app, "/cardPay", (req, body) =>
        {
            Card card = FindCard(body);
            string sub = body.GetValueOrDefault("sub_merchant_id");
            decimal? amount = GatewayHost.Positive(body.GetValueOrDefault("amount"));
            string order = body.GetValueOrDefault("order_id") ?? "";

            if (card == null)
            {
                return GatewayHost.Fail(404, "Card Payment", "No such card in that wallet");
            }

            string error = sub != null && (sub == mainId || !keys.ContainsKey(sub)) ? "Unknown sub-merchant"
                : amount == null ? "Amount must be a number above zero"
                : order == "" || payments.Any(p => p.order == order) ? "Order missing or already paid"
                : null;

            if (error != null)
            {
                return GatewayHost.Fail(400, "Card Payment", error);
            }

            var payment = new Payment { id = ++GatewayHost.nextId, merchant = body["merchant_id"], sub = sub, order = order, amount = amount.Value };
            payments.Add(payment);

            return GatewayHost.Ok(new
            {
                transaction = new
                {
                    status = "SUCCESS",
                    message = "Approved",
                    id = payment.id.ToString(),
                    description = String.Concat("Payment for order ", order),
                    channel = "WALLET",
                    dateTime = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                    amount = (double)payment.amount,
                    promotion_amount = "0.00"
                },
                card = new { number = card.mask }
            });
        });

        Route(app, "/checkPaymentStatus", (req, body) =>
        {
            Payment payment = Find(body, p => p.order == body.GetValueOrDefault("order_id"));
            string state = payment == null ? null : payment.voided ? "VOIDED" : payment.refunded == payment.amount ? "REFUNDED" : payment.refunded > 0 ? "PARTIALLY_REFUNDED" : "SUCCESS";

            return payment == null
                ? GatewayHost.Fail(404, "Check Payment Status", "No such order for this merchant")
                : GatewayHost.Ok(new { success = true, transactionId = payment.id, reference = payment.order, transactionStatus = state });
        });

        Route(app, "/void-transaction", (req, body) =>
        {
            Payment payment = Find(body, p => p.id.ToString() == body.GetValueOrDefault("transaction_id"));

            if (payment == null)
            {
                return GatewayHost.Fail(404, "Void", "No such transaction for this merchant");
            }
            if (payment.voided || payment.refunded > 0)
            {
                return GatewayHost.Fail(400, "Void", "Transaction already voided or refunded");
            }

            payment.voided = true;
            return Results.Json(new
            {
                status = 200, type = "VOID", paymentCategory = "CARD",
                data = new { voidTrnId = (++GatewayHost.nextId).ToString(), description = String.Concat("Voided: ", body.GetValueOrDefault("merchant_note")) }
            });
        });

        Route(app, "/refund-transaction", (req, body) =>
        {
            Payment payment = Find(body, p => p.id.ToString() == body.GetValueOrDefault("transaction_id"));
            decimal? amount = GatewayHost.Positive(body.GetValueOrDefault("amount"));

            if (payment == null)
            {
                return GatewayHost.Fail(404, "Refund", "No such transaction for this merchant");
            }
            if (payment.voided || amount == null || amount > payment.amount - payment.refunded)
            {
                return GatewayHost.Fail(400, "Refund", "Voided, or the amount is not above zero and within what is left");
            }

            payment.refunded += amount.Value;
            return Results.Json(new
            {
                status = 200, type = "REFUND", paymentCategory = "CARD",
                data = new { refundTrnId = ++GatewayHost.nextId, description = String.Concat("Refunded ", body["amount"], ": ", body.GetValueOrDefault("merchant_note")) }
            });
        });

        Route(app, "/create-session", (req, body) =>
        {
            Card card = FindCard(body);

            if (body.GetValueOrDefault("type") != "CARD_TOKEN_PAYMENT" || card == null)
            {
                return GatewayHost.Fail(400, "Create Session", "Not a CARD_TOKEN_PAYMENT of a card in that wallet");
            }
            if (!Regex.IsMatch(Cvv(body.GetValueOrDefault("cvv")) ?? "", "^[0-9]{3,4}$") || GatewayHost.Positive(body.GetValueOrDefault("amount")) == null)
            {
                return GatewayHost.Fail(400, "Create Session", "The CVV or the amount is not valid");
            }

            var owner = wallets[body["wallet_id"]].owner;
            string Sent(string contact) => String.IsNullOrEmpty(owner.GetValueOrDefault(contact)) ? "NOT_SENT" : "SENT";
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            return GatewayHost.Ok(new
            {
                link = String.Concat(req.Scheme, "://", req.Host, "/ipg/3ds/", token, "?order_id=", Uri.EscapeDataString(body.GetValueOrDefault("order_id") ?? "")),
                token,
                sms_status = Sent("phone"),
                email_status = Sent("email")
            });
        });
    }

    /// <summary>
    /// A route whose base64 body must be signed under its merchant_id's key or the main key.
    /// </summary>
    private void Route(WebApplication app, string path, Func<HttpRequest, Dictionary<string, string>, IResult> handle)
    {
        GatewayHost.Post(app, "/ipg" + path, (req, text) =>
        {
            var body = Verify(text, req.Headers.Authorization);
            return body == null ? Results.StatusCode(401) : handle(req, body);
        });
    }

    /// <summary>
    /// The decoded payload when the signature in authorization ("hmac <hex>") is valid, else null.
    /// </summary>
    private Dictionary<string, string> Verify(string payloadText, string authorization)
    {
        Dictionary<string, string> payload;
        try
        {
            payload = GatewayHost.Fields(Encoding.UTF8.GetString(Convert.FromBase64String(payloadText)));
        }
        catch (Exception e) when (e is FormatException || e is JsonException)
        {
            return null;
        }

        bool known = keys.TryGetValue(payload.GetValueOrDefault("merchant_id") ?? "", out string key);
        return known && (GatewayHost.Signed(authorization, payloadText, key) || GatewayHost.Signed(authorization, payloadText, mainKey)) ? payload : null;
    }

    private Card FindCard(Dictionary<string, string> body) =>
        wallets.GetValueOrDefault(body.GetValueOrDefault("wallet_id") ?? "")?.cards.FirstOrDefault(c => c.id.ToString() == body.GetValueOrDefault("card_id"));

    /// <summary>
    /// A payment that matches and was made by the merchant_id sent, as merchant or sub-merchant.
    /// </summary>
    private Payment Find(Dictionary<string, string> body, Func<Payment, bool> match) =>
        payments.FirstOrDefault(p => match(p) && (p.merchant == body["merchant_id"] || p.sub == body["merchant_id"]));

    /// <summary>
    /// The CVV decrypted under the main key from base64(IV) "." base64(ciphertext), or null.
    /// </summary>
    private string Cvv(string encrypted)
    {
        try
        {
            string[] parts = encrypted.Split('.');
            using var aes = Aes.Create();
            aes.Key = Convert.FromHexString(mainKey);
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(parts[1]), Convert.FromBase64String(parts[0])));
        }
        catch (Exception)
        {
            return null;
        }
    }
}
