/*
 * Wraps a remote fund-transfer HTTP API behind three synchronous calls: a plain transfer, an
 * instant transfer and a status lookup, each returning a DPSIBaseResponse. Each one first calls
 * FENVALIXLogin, which picks the normal or Instant credential pair from the configuration. The
 * returned access token is then sent as a Bearer header on a second POST, and no token is kept
 * between calls. Request bodies are JSON built with Newtonsoft.Json. Replies are read in two
 * layers: first the HTTP status, then a status and data field inside the JSON body. Failures do
 * not throw to the caller; they come back as a status code plus an ErrorData with a fixed code
 * string.
 */
using AlnoVio.Helpers.Requests;
using AlnoVio.Helpers.Responses;
using AlnoVio.Helpers.Responses.Models;
using Logger_.NET_;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace AlnoVio.FENVALIX
{
    /// <summary>
    /// Holds only the configuration and a logger, both set at construction, so one instance can
    /// serve many calls; each call creates and disposes its own HttpClient and request.
    /// </summary>
    public class CEFTAPIService
    {
        private readonly FENVALIXConfiguration configuration;
        /// <summary>
        /// Shared by every method of the instance; the constructor fills in its product fields and
        /// log folder.
        /// </summary>
        private readonly Log log = new Log();

        public CEFTAPIService(FENVALIXConfiguration configuration)
        {
            this.configuration = configuration;
            log.Product = "AlnoVio FENVALIX Service";
            log.AppVersion = "1.0.0";
            log.Vendor = "AlnoVio";
            // The folder is built from the process working directory as it is when the instance is
            // constructed, not when a message is written.
            log.LogPath = System.Environment.CurrentDirectory + "/Logs/DPSI/FENVALIX/";
        }

        /// <summary>
        /// Posts the chosen credentials to the login endpoint and returns the parsed reply only
        /// when the HTTP status is a success and the body's success flag is true. Every other
        /// outcome, whether a non-2xx status, success false or any exception, yields a new response
        /// with success false and a null accessToken, so callers need to check only success.
        /// </summary>
        public FENVALIXLoginSuccessResponse FENVALIXLogin( bool isInstant = false)
        {
            string START = "==== FENVALIX Login - START ====";
            string END = "==== FENVALIX Login - END ====";

            try
            {
                // ToString is not overridden in this class, so the logged source is the full type
                // name.
                log.Info(ToString(), START);

                // isInstant true selects the Instant username and password, false the normal pair;
                // the endpoint base is the same for both.
                FENVALIXLoginRequest data = new FENVALIXLoginRequest(isInstant ? configuration.InstantFENVALIXUsername : configuration.FENVALIXUsername, isInstant ? configuration.InstantFENVALIXPassword : configuration.FENVALIXPassword);

                HttpResponseMessage loginResponse;

                using (HttpClient client = new HttpClient())
                {
                    using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("POST"), configuration.FENVALIXApi + "/api-login"))
                    {
                        // StringContent defaults to a text/plain content type, so the next line
                        // replaces it so the body is read as JSON.
                        request.Content = new StringContent(JsonConvert.SerializeObject(data));
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                        // Send with its default completion option buffers the whole body before
                        // returning, which is why the content can still be read below after the
                        // client and request have been disposed.
                        loginResponse = client.Send(request);
                    }
                }

                string response = loginResponse.Content.ReadAsStringAsync().Result;

                // Only the numeric status is logged here, not the body, so the access token in a
                // successful reply is not written to the log by this method.
                log.Info("Response", (int)loginResponse.StatusCode);

                if (loginResponse.IsSuccessStatusCode)
                {
                    // Convert string to object
                    CEFTAPIBaseResponse fenvalixApiBaseResponse = JsonConvert.DeserializeObject<CEFTAPIBaseResponse>(response);

                    // The body is parsed twice: first into the base shape just to read success,
                    // then into the full login type. An empty body makes the first parse return
                    // null, and reading success then throws, which the catch turns into a failed
                    // login.
                    if (fenvalixApiBaseResponse.success)
                    {
                        FENVALIXLoginSuccessResponse fenvalixLoginSuccessResponse = JsonConvert.DeserializeObject<FENVALIXLoginSuccessResponse>(response);

                        log.Info(ToString(), END);

                        return fenvalixLoginSuccessResponse;
                    }
                }
                else
                {
                    log.Info(ToString(), END);

                    return new FENVALIXLoginSuccessResponse() { success = false, accessToken = null };
                }

                // Reached when the HTTP status was a success but the body's success flag was
                // false.
                return new FENVALIXLoginSuccessResponse() { success = false, accessToken = null };
            }
            catch (Exception e)
            {
                log.Error("Exception", e);
                log.Info(ToString(), END);

                return new FENVALIXLoginSuccessResponse() { success = false, accessToken = null };
            }
        }

        /// <summary>
        /// Logs in with the normal credentials, then posts the payee details and amount to the
        /// fund-transfer endpoint. statusCode comes from the body's status when the HTTP call
        /// succeeds, from the HTTP status when it does not, 400 when login fails and 500 on any
        /// exception. data is SuccessFundTransferData only for a body status of 200, and ErrorData
        /// otherwise.
        /// </summary>
        public DPSIBaseResponse FundTransfer(string email, string name, string bankCode, string accountNumber, string amount, string reference)
        {
            string START = "==== FENVALIX Fundtransfer - START ====";
            string END = "==== FENVALIX Fundtransfer - END ====";

            // Created outside the try so the catch can fill the same object; every exit sets both
            // statusCode and data.
            DPSIBaseResponse DPResponse = new DPSIBaseResponse();

            log.Info(ToString(), START);

            try
            {
                FENVALIXLoginSuccessResponse fenvalixLogin = FENVALIXLogin(false);

                if (fenvalixLogin.success)
                {
                    FENVALIXPaymentRequest fenvalixPaymentRequest = new FENVALIXPaymentRequest();
                    fenvalixPaymentRequest.email = email;
                    fenvalixPaymentRequest.name = name;
                    fenvalixPaymentRequest.account_number = accountNumber;
                    fenvalixPaymentRequest.bank_code = bankCode;
                    // The amount travels as the caller's string, with no parsing or range check
                    // here.
                    fenvalixPaymentRequest.amount = amount;
                    fenvalixPaymentRequest.reference = reference;

                    log.Info("Request", fenvalixPaymentRequest);

                    HttpResponseMessage fenvalixPaymentResponse;

                    using (HttpClient client = new HttpClient())
                    {
                        using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("POST"), configuration.FENVALIXApi + "/external/api/fund-transfer"))
                        {
                            // The token comes from the login made earlier in this same call and is
                            // added without header validation.
                            request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + fenvalixLogin.accessToken);
                            request.Content = new StringContent(JsonConvert.SerializeObject(fenvalixPaymentRequest));
                            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                            fenvalixPaymentResponse = client.Send(request);
                        }
                    }

                    string response = fenvalixPaymentResponse.Content.ReadAsStringAsync().Result;

                    log.Info("Response", response);

                    if (fenvalixPaymentResponse.IsSuccessStatusCode)
                    {
                        APIBaseResponse fenvalixApiBaseResponse = JsonConvert.DeserializeObject<APIBaseResponse>(response);

                        // The JSON body carries its own status, checked separately from the HTTP
                        // status; for example, an HTTP 200 whose body says 400 takes the error
                        // branch below.
                        if (fenvalixApiBaseResponse.status == 200)
                        {
                            DPResponse.statusCode = fenvalixApiBaseResponse.status;
                            // data is turned back into text with ToString, and that text is parsed
                            // again into the concrete success type; a null data field throws and
                            // ends in the 500 branch.
                            DPResponse.data = JsonConvert.DeserializeObject<SuccessFundTransferData>(fenvalixApiBaseResponse.data.ToString());

                            log.Info(ToString(), END);

                            return DPResponse;
                        }

                        if (fenvalixApiBaseResponse.status == 400)
                        {
                            DPResponse.statusCode = fenvalixApiBaseResponse.status;
                            DPResponse.data = JsonConvert.DeserializeObject<ErrorData>(fenvalixApiBaseResponse.data.ToString());

                            log.Info(ToString(), END);

                            return DPResponse;
                        }

                        // Any other body status is passed through as statusCode with a fixed
                        // error; for example, HTTP 200 with a body status of 202 returns
                        // statusCode 202 and code 0x9300.
                        DPResponse.statusCode = fenvalixApiBaseResponse.status;
                        DPResponse.data = new ErrorData()
                        {
                            code = "0x9300",
                            title = "FENVALIX Fund Transfer",
                            message = "Error response from DP"
                        };

                        log.Info(ToString(), END);

                        return DPResponse;
                    }

                    // Reached only for a non-2xx HTTP status, whose number is returned unchanged;
                    // an HTTP 401, for example, gives statusCode 401 with the Request error
                    // message. The body was logged above but is not parsed on this path.
                    log.Info(ToString(), END);

                    DPResponse.statusCode = (int)fenvalixPaymentResponse.StatusCode;
                    DPResponse.data = new ErrorData()
                    {
                        code = "0x9400",
                        title = "FENVALIX Fund Transfer",
                        message = "Request error"
                    };

                    return DPResponse;
                }

                log.Info(ToString(), END);

                // A failed login is reported as 400 with fixed ErrorData. A remote body status of
                // 400 also yields 400, but its ErrorData is parsed from the reply, so the two
                // cases differ only in data.
                DPResponse.statusCode = 400;
                DPResponse.data = new ErrorData()
                {
                    code = "0x9400",
                    title = "FENVALIX Fund Transfer",
                    message = "FENVALIX Login Failed"
                };

                return DPResponse;
            }
            catch (Exception e)
            {
                log.Error("Exception", e);

                // Any exception from login, sending, reading or parsing lands here and is reported
                // as 500 with a fixed error.
                DPResponse.statusCode = 500;
                DPResponse.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "FENVALIX Fund Transfer",
                    message = "Request exception"
                };

                log.Info(ToString(), END);

                return DPResponse;
            }
        }

        /// <summary>
        /// Same flow and result mapping as FundTransfer, posting to the same endpoint. The only
        /// differences are that login uses the Instant credential pair and the log markers differ,
        /// so a change to the mapping in one method has to be repeated in the other to keep them
        /// matching.
        /// </summary>
        public DPSIBaseResponse InstantFundTransfer(string email, string name, string bankCode, string accountNumber, string amount, string reference)
        {
            string START = "==== FENVALIX InstantFundTransfer - START ====";
            string END = "==== FENVALIX InstantFundTransfer - END ====";

            DPSIBaseResponse DPResponse = new DPSIBaseResponse();

            log.Info(ToString(), START);

            try
            {
                // true selects InstantFENVALIXUsername and InstantFENVALIXPassword for the token
                // used below.
                FENVALIXLoginSuccessResponse fenvalixLogin = FENVALIXLogin(true);

                if (fenvalixLogin.success)
                {
                    FENVALIXPaymentRequest fenvalixPaymentRequest = new FENVALIXPaymentRequest();
                    fenvalixPaymentRequest.email = email;
                    fenvalixPaymentRequest.name = name;
                    fenvalixPaymentRequest.account_number = accountNumber;
                    fenvalixPaymentRequest.bank_code = bankCode;
                    fenvalixPaymentRequest.amount = amount;
                    fenvalixPaymentRequest.reference = reference;

                    log.Info("Request", fenvalixPaymentRequest);

                    HttpResponseMessage fenvalixPaymentResponse;

                    using (HttpClient client = new HttpClient())
                    {
                        using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("POST"), configuration.FENVALIXApi + "/external/api/fund-transfer"))
                        {
                            request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + fenvalixLogin.accessToken);
                            request.Content = new StringContent(JsonConvert.SerializeObject(fenvalixPaymentRequest));
                            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                            fenvalixPaymentResponse = client.Send(request);
                        }
                    }

                    string response = fenvalixPaymentResponse.Content.ReadAsStringAsync().Result;

                    log.Info("Response", response);

                    if (fenvalixPaymentResponse.IsSuccessStatusCode)
                    {
                        APIBaseResponse fenvalixApiBaseResponse = JsonConvert.DeserializeObject<APIBaseResponse>(response);

                        if (fenvalixApiBaseResponse.status == 200)
                        {
                            DPResponse.statusCode = fenvalixApiBaseResponse.status;
                            DPResponse.data = JsonConvert.DeserializeObject<SuccessFundTransferData>(fenvalixApiBaseResponse.data.ToString());

                            log.Info(ToString(), END);

                            return DPResponse;
                        }

                        if (fenvalixApiBaseResponse.status == 400)
                        {
                            DPResponse.statusCode = fenvalixApiBaseResponse.status;
                            DPResponse.data = JsonConvert.DeserializeObject<ErrorData>(fenvalixApiBaseResponse.data.ToString());

                            log.Info(ToString(), END);

                            return DPResponse;
                        }

                        DPResponse.statusCode = fenvalixApiBaseResponse.status;
                        DPResponse.data = new ErrorData()
                        {
                            code = "0x9300",
                            title = "FENVALIX Fund Transfer",
                            message = "Error response from DP"
                        };

                        log.Info(ToString(), END);

                        return DPResponse;
                    }

                    log.Info(ToString(), END);

                    DPResponse.statusCode = (int)fenvalixPaymentResponse.StatusCode;
                    DPResponse.data = new ErrorData()
                    {
                        code = "0x9400",
                        title = "FENVALIX Fund Transfer",
                        message = "Request error"
                    };

                    return DPResponse;
                }

                log.Info(ToString(), END);

                DPResponse.statusCode = 400;
                DPResponse.data = new ErrorData()
                {
                    code = "0x9400",
                    title = "FENVALIX Fund Transfer",
                    message = "FENVALIX Login Failed"
                };

                return DPResponse;
            }
            catch (Exception e)
            {
                log.Error("Exception", e);

                DPResponse.statusCode = 500;
                DPResponse.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "FENVALIX Fund Transfer",
                    message = "Request exception"
                };

                log.Info(ToString(), END);

                return DPResponse;
            }
        }

        /// <summary>
        /// Looks up a transfer by its reference, logging in with the Instant pair when isInstant is
        /// true and the normal pair otherwise. It returns SuccessTransactionStatusData for a body
        /// status of 200, and ErrorData for everything else.
        /// </summary>
        public DPSIBaseResponse TransactionStatus(string reference, bool isInstant)
        {
            string START = "==== FENVALIX Transaction Status - START ====";
            string END = "==== FENVALIX Transaction Status - END ====";
           
            try
            {
                log.Info(ToString(), START);

                log.Info(ToString(), "Reference: " + reference);

                FENVALIXLoginSuccessResponse fenvalixLogin = FENVALIXLogin(isInstant);

                if (fenvalixLogin.success)
                {
                    // Only the reference is sent in the request body.
                    FENVALIXTransactionStatusRequest fenvalixTransactionStatusRequest = new FENVALIXTransactionStatusRequest(reference);

                    HttpResponseMessage fenvalixTransactionResponse;

                    using (HttpClient client = new HttpClient())
                    {
                        using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("POST"), configuration.FENVALIXApi + "/external/api/fund-transfer/status"))
                        {
                            request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + fenvalixLogin.accessToken);
                            request.Content = new StringContent(JsonConvert.SerializeObject(fenvalixTransactionStatusRequest));
                            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                            fenvalixTransactionResponse = client.Send(request);
                        }
                    }

                    string response = fenvalixTransactionResponse.Content.ReadAsStringAsync().Result;

                    log.Info("Response", response);

                    if (fenvalixTransactionResponse.IsSuccessStatusCode)
                    {
                        APIBaseResponse fenvalixApiBaseResponse = JsonConvert.DeserializeObject<APIBaseResponse>(response);

                        // Unlike the transfer methods, every body status other than 200 is parsed
                        // from data as ErrorData, so there is no fixed-code fallback for
                        // unexpected statuses here.
                        if (fenvalixApiBaseResponse.status == 200)
                        {
                            return new DPSIBaseResponse()
                            {
                                statusCode = fenvalixApiBaseResponse.status,
                                data = JsonConvert.DeserializeObject<SuccessTransactionStatusData>(fenvalixApiBaseResponse.data.ToString())
                            };
                        }

                        return new DPSIBaseResponse()
                        {
                            statusCode = fenvalixApiBaseResponse.status,
                            data = JsonConvert.DeserializeObject<ErrorData>(fenvalixApiBaseResponse.data.ToString())
                        };
                    }

                    // Non-2xx HTTP status: its number is returned with a fixed Request error, and
                    // the body is not parsed.
                    log.Info(ToString(), END);

                    return new DPSIBaseResponse()
                    {
                        statusCode = (int)fenvalixTransactionResponse.StatusCode,
                        data = new ErrorData()
                        {
                            code = "0x9400",
                            title = "FENVALIX transaction status",
                            message = "Request error"
                        }
                    };
                }

                log.Info(ToString(), END);

                // Login failure is reported as 422 here, whereas both transfer methods report it
                // as 400.
                return new DPSIBaseResponse() { 
                    statusCode = 422,
                    data = new ErrorData()
                    {
                        code = "0x9422",
                        title = "FENVALIX transaction status",
                        message = "API login failed"
                    }
                };
            }
            catch (Exception e)
            {
                // The exception is logged under the type name rather than the Exception label used
                // in the other methods, then mapped to a 500 result.
                log.Error(ToString(), e);

                log.Info(ToString(), END);

                return new DPSIBaseResponse()
                {
                    statusCode = 500,
                    data = new ErrorData()
                    {
                        code = "0x9500",
                        title = "FENVALIX transaction status",
                        message = "Request exception"
                    }
                };
            }
        }
    }
}
