/*
 * Wraps six POST calls to a remote biller API behind IBillerAPIService, each returning a
 * DPSIBaseResponse. Every method takes the same path. It builds a request body from the configured
 * MerchantID and any arguments, and signs a concatenation of those fields with SecretKey. It then
 * posts the body as JSON to BillerAPI plus an endpoint path, with an "hmac" Authorization header.
 * Finally it maps the HTTP status and the body's own status field onto statusCode and data. The
 * only state shared between calls is the configuration reference and one Log instance.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http;
using AlnoVio.Helpers;
using AlnoVio.Helpers.Requests;
using AlnoVio.Helpers.Responses;
using AlnoVio.Helpers.Responses.Models;
using Newtonsoft.Json;
using Logger_.NET_;

namespace AlnoVio.Biller
{
    /// <summary>
    /// Every public method returns a response object instead of throwing: failures in sending,
    /// reading or parsing are turned into a statusCode and an ErrorData payload.
    /// </summary>
    public class BillerAPIService : IBillerAPIService
    {
        /// <summary>
        /// Only a reference is kept, and MerchantID, SecretKey and BillerAPI are read at the start
        /// of each call. Changing the properties of the same BillerConfiguration object after
        /// construction therefore affects later calls.
        /// </summary>
        private readonly BillerConfiguration configuration;
        /// <summary>
        /// One logger per service instance, configured in the constructor and written to at the
        /// start and end of every call and on every caught exception.
        /// </summary>
        private readonly Log log = new Log();

        /// <summary>
        /// The configuration is stored without checks; a null or incomplete configuration only
        /// shows up when a call runs, where the resulting exception is caught and reported as
        /// status 500.
        /// </summary>
        public BillerAPIService(BillerConfiguration configuration)
        {
            this.configuration = configuration;
            log.Product = "AlnoVio Biller Service";
            log.AppVersion = "1.0.0";
            log.Vendor = "AlnoVio";
            // The log folder sits under the process's current working directory rather than under
            // the application's own folder, so it moves with wherever the process is started.
            log.LogPath = String.Concat(Environment.CurrentDirectory, "/Logs/DPSI/Bill/");
        }


        /// <summary>
        /// Signs MerchantID alone and posts to "/billCategories". On body status 200 the data is
        /// parsed as SuccessCategoryData.
        /// </summary>
        public DPSIBaseResponse GetBillCatogories()
        {
            string start = "==== Get Bill Categories - START ====";
            string end = "==== Get Bill Categories - END ====";

            DPSIBaseResponse response = new DPSIBaseResponse();

            // this.ToString() is not overridden, so the source tag is the class's full type name;
            // the same start and end markers bracket every exit path below.
            log.Info(this.ToString(), start);

            try
            {
                GetBillCategoriesRequest body = new GetBillCategoriesRequest();
                body.merchantId = configuration.MerchantID;

                log.Info("Request", body);

                // Signature input is MerchantID only, e.g. MerchantID "M1" signs the string "M1"
                // with SecretKey. It must cover the same fields as the body, or the signature and
                // payload will disagree.
                string hmac = Utils.Get_HMACSHA256_Hash(configuration.MerchantID, configuration.SecretKey);
                // Plain concatenation: BillerAPI "X" gives "X/billCategories". A trailing slash in
                // BillerAPI would produce a double slash in the path.
                string uri = String.Concat(configuration.BillerAPI, "/billCategories");

                // Send Request
                HttpResponseMessage res;
                string content;


                // Client and request are disposed when these blocks end, while the response object
                // is kept in res for reading below.
                using (var client = new HttpClient())
                {
                    using (var req = new HttpRequestMessage(HttpMethod.Post, uri))
                    {
                        // TryAddWithoutValidation skips header-format parsing, so the value goes
                        // out exactly as "hmac " followed by the signature.
                        req.Headers.TryAddWithoutValidation("Authorization", String.Concat("hmac ", hmac));

                        req.Content = new StringContent(JsonConvert.SerializeObject(body));
                        // StringContent defaults to text/plain, so the content type is replaced
                        // here; the server sees plain "application/json" with no charset
                        // parameter.
                        req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

                        // Synchronous send that blocks the calling thread; network failures and
                        // timeouts surface as exceptions and land in the catch block.
                        res = client.Send(req);
                    }
                }

                // The body is read whatever the status, so error responses are logged too; .Result
                // blocks until the read completes.
                content = res.Content.ReadAsStringAsync().Result;

                log.Info("Response", content);


                // First of two status levels: the HTTP status decides whether the body is parsed
                // at all.
                if (res.IsSuccessStatusCode)
                {
                    // Second level: the JSON body carries its own status field, which decides how
                    // its data member is interpreted.
                    APIBaseResponse success_response = JsonConvert.DeserializeObject<APIBaseResponse>(content);

                    if (success_response.status == 200)
                    {
                        response.statusCode = success_response.status;
                        // data is turned back into text and parsed again as the endpoint's own
                        // model. A missing data member makes ToString throw, which is reported as
                        // status 500.
                        response.data = JsonConvert.DeserializeObject<SuccessCategoryData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else if (success_response.status == 400)
                    {
                        response.statusCode = success_response.status;
                        // With body status 400 the server's own error object is passed through as
                        // ErrorData, keeping its code, title and message.
                        response.data = JsonConvert.DeserializeObject<ErrorData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else
                    {
                        // Unknown error

                        response.statusCode = success_response.status;
                        // Any other body status is kept as statusCode but the payload is built
                        // locally. For example, HTTP 200 with body status 401 returns statusCode
                        // 401 and this fixed ErrorData.
                        response.data = new ErrorData()
                        {
                            code = "0x9300",
                            title = "Get Bill Catogories",
                            message = "Error response from DP"
                        };

                        log.Info(this.ToString(), end);
                        return response;
                    }
                }
                else
                {
                    // A non-2xx HTTP status is copied as-is, e.g. 503 gives statusCode 503. The
                    // body is logged above but not parsed.
                    response.statusCode = (int)res.StatusCode;
                    response.data = new ErrorData()
                    {
                        code = "0x9400",
                        title = "Get Bill Catogories",
                        message = "Request error"
                    };

                    log.Info(this.ToString(), end);
                    return response;
                }
            }
            catch (Exception ex)
            {
                // Catches everything from building the body through deserialisation, including
                // invalid JSON and null members, so callers never see an exception from this
                // method.
                log.Error("Exception", ex);

                // 500 is set locally and does not come from the server, so callers cannot tell a
                // local failure from a server-side 500 by the status alone.
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Get Bill Catogories",
                    message = "Request exception"
                };

                log.Info(this.ToString(), end);
                return response;
            }
        }

        /// <summary>
        /// Posts to "/retrieveBillers" with the category ID. On body status 200 the data is parsed
        /// as SuccessBillerData.
        /// </summary>
        public DPSIBaseResponse GetBillers(string categoryId)
        {
            string start = "==== Get Billers - START ====";
            string end = "==== Get Billers - END ====";

            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), start);

            try
            {
                GetBillersRequest body = new GetBillersRequest();
                body.merchantId = configuration.MerchantID;
                // categoryId is copied unchecked; a null value is serialised as JSON null but
                // signs as an empty string.
                body.categoryId = categoryId;

                log.Info("Request", body);

                // Signed input is categoryId followed by MerchantID with no separator, e.g. "C7"
                // and "M1" sign "C7M1". Swapping the order changes the signature.
                string hmac = Utils.Get_HMACSHA256_Hash(categoryId + configuration.MerchantID, configuration.SecretKey);
                string uri = String.Concat(configuration.BillerAPI, "/retrieveBillers");

                // Send Request
                HttpResponseMessage res;
                string content;

                using (var client = new HttpClient())
                {
                    using (var req = new HttpRequestMessage(HttpMethod.Post, uri))
                    {
                        req.Headers.TryAddWithoutValidation("Authorization", String.Concat("hmac ", hmac));

                        req.Content = new StringContent(JsonConvert.SerializeObject(body));
                        req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

                        // Same blocking send as the other calls; any failure here is reported
                        // through the catch block as status 500.
                        res = client.Send(req);
                    }
                }

                content = res.Content.ReadAsStringAsync().Result;

                log.Info("Response", content);

                if (res.IsSuccessStatusCode)
                {
                    // The same two-level check as GetBillCatogories applies: HTTP 2xx first, then
                    // the body's status field.
                    APIBaseResponse success_response = JsonConvert.DeserializeObject<APIBaseResponse>(content);

                    if (success_response.status == 200)
                    {
                        response.statusCode = success_response.status;
                        // Only the success model differs from the other methods; the 400 and
                        // fallback branches are built the same way.
                        response.data = JsonConvert.DeserializeObject<SuccessBillerData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else if (success_response.status == 400)
                    {
                        response.statusCode = success_response.status;
                        response.data = JsonConvert.DeserializeObject<ErrorData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else
                    {
                        // Unknown error

                        response.statusCode = success_response.status;
                        // Local fallback for a body status other than 200 or 400, tagged with this
                        // operation's title.
                        response.data = new ErrorData()
                        {
                            code = "0x9300",
                            title = "Get Billers",
                            message = "Error response from DP"
                        };

                        log.Info(this.ToString(), end);
                        return response;
                    }
                }
                else
                {
                    // HTTP-level failure: the numeric HTTP status is returned and the body stays
                    // unparsed.
                    response.statusCode = (int)res.StatusCode;
                    response.data = new ErrorData()
                    {
                        code = "0x9400",
                        title = "Get Billers",
                        message = "Request error"
                    };

                    log.Info(this.ToString(), end);
                    return response;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex);

                // Local 500 for any exception, whether raised by the send or by parsing.
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Get Billers",
                    message = "Request exception"
                };

                log.Info(this.ToString(), end);
                return response;
            }
        }

        /// <summary>
        /// Posts to "/getWalletBalance" with a body holding only merchantId. On body status 200 the
        /// data is parsed as SuccessWalletBalanceData.
        /// </summary>
        public DPSIBaseResponse GetWalletBalance()
        {
            string start = "==== Get Wallet Balance - START ====";
            string end = "==== Get Wallet Balance - END ====";

            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), start);

            try
            {
                // GetBillCategoriesRequest is reused as the body type; only merchantId is set,
                // matching the signature input below.
                GetBillCategoriesRequest body = new GetBillCategoriesRequest();
                body.merchantId = configuration.MerchantID;

                // Same signature input as GetBillCatogories, MerchantID alone, so both calls carry
                // identical Authorization headers for a given configuration.
                string hmac = Utils.Get_HMACSHA256_Hash(configuration.MerchantID, configuration.SecretKey);
                // Endpoint path appended to BillerAPI with the same trailing-slash rule as the
                // other calls.
                string uri = String.Concat(configuration.BillerAPI, "/getWalletBalance");

                // Send Request
                HttpResponseMessage res;
                string content;

                using (var client = new HttpClient())
                {
                    using (var req = new HttpRequestMessage(HttpMethod.Post, uri))
                    {
                        req.Headers.TryAddWithoutValidation("Authorization", String.Concat("hmac ", hmac));

                        req.Content = new StringContent(JsonConvert.SerializeObject(body));
                        req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

                        res = client.Send(req);
                    }
                }

                content = res.Content.ReadAsStringAsync().Result;

                log.Info("Response", content);

                if (res.IsSuccessStatusCode)
                {
                    APIBaseResponse success_response = JsonConvert.DeserializeObject<APIBaseResponse>(content);

                    if (success_response.status == 200)
                    {
                        response.statusCode = success_response.status;
                        // Wallet balance success payload; the 400 and fallback branches below
                        // match the other methods.
                        response.data = JsonConvert.DeserializeObject<SuccessWalletBalanceData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else if (success_response.status == 400)
                    {
                        response.statusCode = success_response.status;
                        response.data = JsonConvert.DeserializeObject<ErrorData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else
                    {
                        // Unknown error

                        response.statusCode = success_response.status;
                        // Body status other than 200 or 400 keeps that status and gets a local
                        // ErrorData.
                        response.data = new ErrorData()
                        {
                            code = "0x9300",
                            title = "Get Wallet Balance",
                            message = "Error response from DP"
                        };

                        log.Info(this.ToString(), end);
                        return response;
                    }
                }
                else
                {
                    // A non-2xx HTTP status is copied directly into statusCode.
                    response.statusCode = (int)res.StatusCode;
                    response.data = new ErrorData()
                    {
                        code = "0x9400",
                        title = "Get Wallet Balance",
                        message = "Request error"
                    };

                    log.Info(this.ToString(), end);
                    return response;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex);

                // Exceptions, including a failed parse of the balance payload, are reported as
                // 500.
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Get Wallet Balance",
                    message = "Request exception"
                };

                log.Info(this.ToString(), end);
                return response;
            }
        }

        /// <summary>
        /// Posts to "/validateAccountAction" with biller code and account number. On body status
        /// 200 the data is parsed as SuccessValidateAccountData.
        /// </summary>
        public DPSIBaseResponse ValidateAccount(string billerCode, string accountNumber)
        {
            string start = "==== Valiadte Account - START ====";
            string end = "==== Valiadte Account - END ====";

            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), start);

            try
            {
                ValidateAccountRequest body = new ValidateAccountRequest();
                body.merchantId = configuration.MerchantID;
                body.accountNumber = accountNumber;
                // Body fields are set in an order unrelated to the signature order below; only the
                // signature input order affects the hash.
                body.billerCode = billerCode;


                log.Info("Request", body);

                // Signed input is accountNumber, billerCode, MerchantID in that order, e.g. "123",
                // "B9", "M1" sign "123B9M1". A null argument concatenates as empty.
                string hmac = Utils.Get_HMACSHA256_Hash(accountNumber + billerCode + configuration.MerchantID, configuration.SecretKey);
                string uri = String.Concat(configuration.BillerAPI, "/validateAccountAction");

                // Send Request
                HttpResponseMessage res;
                string content;

                using (var client = new HttpClient())
                {
                    using (var req = new HttpRequestMessage(HttpMethod.Post, uri))
                    {
                        req.Headers.TryAddWithoutValidation("Authorization", String.Concat("hmac ", hmac));

                        req.Content = new StringContent(JsonConvert.SerializeObject(body));
                        req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

                        // Blocking send; a timeout or connection failure is reported as status 500
                        // below.
                        res = client.Send(req);
                    }
                }

                content = res.Content.ReadAsStringAsync().Result;

                log.Info("Response", content);

                if (res.IsSuccessStatusCode)
                {
                    APIBaseResponse success_response = JsonConvert.DeserializeObject<APIBaseResponse>(content);

                    if (success_response.status == 200)
                    {
                        response.statusCode = success_response.status;
                        // Validation success payload; status 400 passes the server's ErrorData
                        // through unchanged.
                        response.data = JsonConvert.DeserializeObject<SuccessValidateAccountData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else if (success_response.status == 400)
                    {
                        response.statusCode = success_response.status;
                        response.data = JsonConvert.DeserializeObject<ErrorData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else
                    {
                        // Unknown error

                        response.statusCode = success_response.status;
                        // Fallback ErrorData for any other body status, with the body's status
                        // kept as statusCode.
                        response.data = new ErrorData()
                        {
                            code = "0x9300",
                            title = "Valiadte Account",
                            message = "Error response from DP"
                        };

                        log.Info(this.ToString(), end);
                        return response;
                    }
                }
                else
                {
                    // A non-2xx HTTP status is returned as-is, with a local ErrorData.
                    response.statusCode = (int)res.StatusCode;
                    response.data = new ErrorData()
                    {
                        code = "0x9400",
                        title = "Valiadte Account",
                        message = "Request error"
                    };

                    log.Info(this.ToString(), end);
                    return response;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex);

                // Local 500 for any exception during the call.
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Valiadte Account",
                    message = "Request exception"
                };

                log.Info(this.ToString(), end);
                return response;
            }
        }

        /// <summary>
        /// Posts to "/payBillAction" with biller code, account number, amount and caller reference.
        /// On body status 200 the data is parsed as SuccessBillPaymentData.
        /// </summary>
        public DPSIBaseResponse BillPayment(string billerCode, string accountNumber, string amount, string reference)
        {
            string start = "==== Bill Payment - START ====";
            string end = "==== Bill Payment - END ====";

            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), start);

            try
            {
                BillPaymentRequest body = new BillPaymentRequest();
                body.merchantId = configuration.MerchantID;
                body.accountNumber = accountNumber;
                body.billerCode = billerCode;
                // amount travels as the exact string passed in, so "50" and "50.00" produce
                // different bodies and different signatures.
                body.amount = amount;
                body.reference = reference;

                log.Info("Request", body);

                // Signed input is accountNumber, amount, billerCode, MerchantID, reference with no
                // separators. For example "123", "50.00", "B9", "M1", "R1" sign "12350.00B9M1R1";
                // adding or reordering fields changes the signature.
                string hmac = Utils.Get_HMACSHA256_Hash(accountNumber + amount + billerCode + configuration.MerchantID + reference, configuration.SecretKey);
                // Endpoint path for the payment itself; CheckPaymentStatus can later look up the
                // outcome by the same reference.
                string uri = String.Concat(configuration.BillerAPI, "/payBillAction");

                // Send Request
                HttpResponseMessage res;
                string content;

                using (var client = new HttpClient())
                {
                    using (var req = new HttpRequestMessage(HttpMethod.Post, uri))
                    {
                        req.Headers.TryAddWithoutValidation("Authorization", String.Concat("hmac ", hmac));

                        req.Content = new StringContent(JsonConvert.SerializeObject(body));
                        req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

                        // If this throws, the method returns 500 without knowing whether the
                        // server received the payment.
                        res = client.Send(req);
                    }
                }

                content = res.Content.ReadAsStringAsync().Result;

                log.Info("Response", content);

                if (res.IsSuccessStatusCode)
                {
                    APIBaseResponse success_response = JsonConvert.DeserializeObject<APIBaseResponse>(content);

                    if (success_response.status == 200)
                    {
                        response.statusCode = success_response.status;
                        // Payment success payload; the body status 400 branch returns the server's
                        // ErrorData unchanged.
                        response.data = JsonConvert.DeserializeObject<SuccessBillPaymentData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else if (success_response.status == 400)
                    {
                        response.statusCode = success_response.status;
                        response.data = JsonConvert.DeserializeObject<ErrorData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else
                    {
                        // Unknown error

                        response.statusCode = success_response.status;
                        // Any other body status is kept as statusCode and paired with a local
                        // ErrorData titled for this operation.
                        response.data = new ErrorData()
                        {
                            code = "0x9300",
                            title = "Bill Payment",
                            message = "Error response from DP"
                        };

                        log.Info(this.ToString(), end);
                        return response;
                    }
                }
                else
                {
                    // HTTP-level failure: the numeric status is returned and the body, though
                    // logged, is not parsed.
                    response.statusCode = (int)res.StatusCode;
                    response.data = new ErrorData()
                    {
                        code = "0x9400",
                        title = "Bill Payment",
                        message = "Request error"
                    };

                    log.Info(this.ToString(), end);
                    return response;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex);

                // Local 500 for any exception from the send, the body read or deserialisation.
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Bill Payment",
                    message = "Request exception"
                };

                log.Info(this.ToString(), end);
                return response;
            }
        }

        /// <summary>
        /// Posts to "/checkPayment" with the reference supplied to BillPayment. On body status 200
        /// the data is parsed as SuccessCheckPaymentData.
        /// </summary>
        public DPSIBaseResponse CheckPaymentStatus(string reference)
        {
            string start = "==== Check Payment Status - START ====";
            string end = "==== Check Payment Status - END ====";

            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), start);

            try
            {
                CheckPaymentRequest body = new CheckPaymentRequest();
                body.merchantId = configuration.MerchantID;
                body.reference = reference;

                log.Info("Request", body);

                // Signed input is MerchantID followed by reference, e.g. "M1" and "R1" sign
                // "M1R1". This is the reverse of the field order in GetBillers.
                string hmac = Utils.Get_HMACSHA256_Hash(configuration.MerchantID + reference, configuration.SecretKey);
                string uri = String.Concat(configuration.BillerAPI, "/checkPayment");

                // Send Request
                HttpResponseMessage res;
                string content;

                using (var client = new HttpClient())
                {
                    using (var req = new HttpRequestMessage(HttpMethod.Post, uri))
                    {
                        req.Headers.TryAddWithoutValidation("Authorization", String.Concat("hmac ", hmac));

                        req.Content = new StringContent(JsonConvert.SerializeObject(body));
                        req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");

                        // Blocking send; failures are reported through the catch block.
                        res = client.Send(req);
                    }
                }

                content = res.Content.ReadAsStringAsync().Result;

                log.Info("Response", content);

                if (res.IsSuccessStatusCode)
                {
                    APIBaseResponse success_response = JsonConvert.DeserializeObject<APIBaseResponse>(content);

                    if (success_response.status == 200)
                    {
                        response.statusCode = success_response.status;
                        // Payment-status success payload; the 400 and fallback branches follow the
                        // same pattern as the other methods.
                        response.data = JsonConvert.DeserializeObject<SuccessCheckPaymentData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else if (success_response.status == 400)
                    {
                        response.statusCode = success_response.status;
                        response.data = JsonConvert.DeserializeObject<ErrorData>(success_response.data.ToString());

                        log.Info(this.ToString(), end);
                        return response;
                    }
                    else
                    {
                        // Unknown error

                        response.statusCode = success_response.status;
                        // Body status other than 200 or 400 keeps that status with a local
                        // ErrorData.
                        response.data = new ErrorData()
                        {
                            code = "0x9300",
                            title = "Check Payment Status",
                            message = "Error response from DP"
                        };

                        log.Info(this.ToString(), end);
                        return response;
                    }
                }
                else
                {
                    // A non-2xx HTTP status is copied straight into statusCode.
                    response.statusCode = (int)res.StatusCode;
                    response.data = new ErrorData()
                    {
                        code = "0x9400",
                        title = "Check Payment Status",
                        message = "Request error"
                    };

                    log.Info(this.ToString(), end);
                    return response;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex);

                // Local 500 for any exception raised while checking the payment.
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Check Payment Status",
                    message = "Request exception"
                };

                log.Info(this.ToString(), end);
                return response;
            }
        }

    }
}
