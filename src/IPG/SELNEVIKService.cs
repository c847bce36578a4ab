/*
 * Builds signed requests for a remote card-payment gateway and turns its replies into
 * DPSIBaseResponse objects. Each operation serializes a request model to JSON, encodes it with
 * Utils.Base64Encode, and signs the encoded text with Utils.Get_HMACSHA256_Hash using a merchant
 * secret from the configuration. The add-card and 3DS payload methods stop there and hand the
 * payload and signature back to the caller. The other methods POST the payload to a path under
 * configuration.IPGAPI with an "hmac <signature>" Authorization header and map the reply into a
 * typed success object, an ErrorData taken from the gateway, or a local ErrorData coded 0x9300,
 * 0x9400 or 0x9500. Calls share only the configuration and one logger set up in the constructor,
 * and Get3DSSession reuses Get3DSPaymentPayload to build what it sends.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;
using System.Security.Cryptography;
using AlnoVio.Helpers;
using AlnoVio.Helpers.Responses;
using AlnoVio.Helpers.Responses.Models;
using AlnoVio.Helpers.Requests;
using AlnoVio.IPG.Models;

namespace AlnoVio.IPG
{
    /// <summary>
    /// Stateless between calls apart from its two fields, so each public method builds, signs and
    /// sends its own request and returns a DPSIBaseResponse instead of throwing; failures show up
    /// as a statusCode plus an ErrorData in data.
    /// </summary>
    public class SELNEVIKService
    {
        /// <summary>
        /// Source of every merchant ID, secret key, the gateway base URL and the 3DS callback and
        /// return URLs; it is read on each call and never changed here, so edits to the object
        /// after construction affect later requests.
        /// </summary>
        private SELNEVIKConfiguration configuration;
        /// <summary>
        /// One logger per service instance, shared by all methods for the START/END markers,
        /// request objects, raw response bodies and caught exceptions.
        /// </summary>
        private Logger_.NET_.Log log = new Logger_.NET_.Log();

        public SELNEVIKService(SELNEVIKConfiguration configuration)
        {
            this.configuration = configuration;

            // These metadata values are set once, before any method can log, so every entry from
            // this instance carries the same product, version and vendor.
            this.log.Product = "AlnoVio IPG Service";
            this.log.AppVersion = "1.0.0";
            this.log.Vendor = "AlnoVio";
            // The path is built from the process working directory at construction time, so the
            // log location moves if the service is created from a different current directory.
            this.log.LogPath = Environment.CurrentDirectory + "/Logs/" + "DPSI/IPG/";
        }

        /// <summary>
        /// Prepares, but does not send, a card-registration payload: the caller receives the
        /// encoded request and its signature in a SuccessCardGenerationData and posts them to the
        /// gateway itself, and the gateway later reports the outcome to data.callback_url.
        /// </summary>
        public DPSIBaseResponse GetAddCardPayload(InitialAddCardData data)
        {
            string msgBegin = "==== Get Add-Card Payload - START ====";
            string msgEnd = "==== Get Add-Card Payload - END ====";
            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), msgBegin, false);

            try
            {
                // Amount, currency, type, source and description are fixed here; only the order
                // ID, callback URL and customer details come from data, with sequence_no used as
                // order_id.
                AddCardRequest request = new AddCardRequest()
                {
                    merchant_id = configuration.IPGMerchantID,
                    amount = "1.00",
                    source = "custom-plugin",
                    type = "CARD_ADD",
                    order_id = data.sequence_no,
                    currency = "USD",
                    response_url = data.callback_url,
                    first_name = data.first_name,
                    last_name = data.last_name,
                    email = data.email,
                    phone = data.phone,
                    description = "test-payment",
                    logo = "",
                    do_initial_payment = "0" //nothing will be paid for now
                };

                // The request is logged before encoding, so the log shows readable fields rather
                // than the Base64 payload.
                log.Info("Add Card Request", request, false);

                // The signature below covers this encoded string, not the raw JSON, so the caller
                // must send exactly this text for the signature to match.
                string payloadEncoded = Utils.Base64Encode(JsonConvert.SerializeObject(request));

                // Signed with the main merchant secret; the pair returned below is meant to be
                // used together.
                string signature = Utils.Get_HMACSHA256_Hash(payloadEncoded, configuration.IPGMerchantSecretKey);

                // No network call happens in this method, so 200 here only means the payload was
                // built, not that the card was added.
                response.statusCode = 200;
                response.data = new SuccessCardGenerationData()
                {
                    base64EncodedPayload = payloadEncoded,
                    signature = signature
                };

                return response;
            }
            catch (Exception ex)
            {
                // Any exception while building or signing, for example a null data argument, is
                // logged and turned into a 500 with code 0x9500 instead of being rethrown.
                log.Error("Exception", ex, false);
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Get Add-Card Payload",
                    message = "Request exception"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
        }

        /// <summary>
        /// Asks the gateway for the cards stored under wallet_id, sending the request synchronously
        /// and mapping the reply by the status inside the JSON body rather than only by the HTTP
        /// status.
        /// </summary>
        public DPSIBaseResponse GetCardList(string wallet_id)
        {
            string msgBegin = "==== Get Card List - START ====";
            string msgEnd = "==== Get Card List - END ====";
            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), msgBegin, false);

            try
            {
                // The request object goes straight into the serializer without being logged; only
                // the response body is logged for this call.
                string payloadEncoded = Utils.Base64Encode(JsonConvert.SerializeObject(new GetCardListRequest()
                {
                    merchant_id = configuration.IPGMerchantID,
                    wallet_id = wallet_id
                }));

                // The hash is computed over the Base64 text, which is also the exact body sent
                // below, so the gateway can check the signature against the bytes it receives.
                string hash = Utils.Get_HMACSHA256_Hash(payloadEncoded, configuration.IPGMerchantSecretKey);

                HttpResponseMessage resMsg;

                // A new HttpClient is created and disposed on every call, and the response message
                // is kept in resMsg so it can be read after both using blocks end.
                using (var httpClient = new HttpClient())
                {
                    using (var request = new HttpRequestMessage(new HttpMethod("POST"), this.configuration.IPGAPI + "/listCard"))
                    {
                        // TryAddWithoutValidation is used because "hmac <hash>" is a custom scheme
                        // that is added as given rather than checked against a standard
                        // Authorization format.
                        request.Headers.TryAddWithoutValidation("Authorization", "hmac " + hash);
                        // The body is the Base64 string itself, not the JSON it encodes.
                        request.Content = new StringContent(payloadEncoded);
                        // This replaces the text/plain type StringContent sets by default, so the
                        // header says application/json while the body holds the Base64 text.
                        request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");

                        // HttpClient.Send blocks the calling thread until the response headers
                        // arrive; timeouts and connection failures throw and end up in the catch
                        // block.
                        resMsg = httpClient.Send(request);
                    }
                }

                // Blocking on .Result reads the whole body as text; the body is logged before any
                // parsing, so it is recorded even when parsing later fails.
                var res = resMsg.Content.ReadAsStringAsync().Result;
                log.Info("Response", res, false);

                // Only a 2xx HTTP status leads to parsing the body; the gateway's own status field
                // inside the JSON then picks the outcome.
                if (resMsg.IsSuccessStatusCode)
                {
                    APIBaseResponse apiResponse = JsonConvert.DeserializeObject<APIBaseResponse>(res);

                    // For body status 200 the body's data member is turned back into text and
                    // parsed again into the typed result, so its fields must match
                    // SuccessCardListData.
                    if (apiResponse.status == 200)
                    {
                        response.statusCode = apiResponse.status;
                        response.data = JsonConvert.DeserializeObject<SuccessCardListData>(apiResponse.data.ToString());
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }
                    else if (apiResponse.status == 400)
                    {
                        // For body status 400 the gateway's data member is expected to have the
                        // ErrorData shape and is passed through to the caller unchanged.
                        response.statusCode = apiResponse.status;
                        response.data = JsonConvert.DeserializeObject<ErrorData>(apiResponse.data.ToString());
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }

                    // Any other body status is copied as is with a local 0x9300 error; for example
                    // HTTP 200 carrying body status 500 gives statusCode 500 and code 0x9300.
                    response.statusCode = apiResponse.status;
                    response.data = new ErrorData()
                    {
                        code = "0x9300",
                        title = "Get Card List",
                        message = "Error response from DP"
                    };
                    log.Info(this.ToString(), msgEnd, false);
                    return response;
                }

                // A non-2xx HTTP reply keeps the real HTTP status, e.g. 404 gives statusCode 404
                // with code 0x9400, and the body is not parsed.
                response.statusCode = (int)resMsg.StatusCode;
                response.data = new ErrorData()
                {
                    code = "0x9400",
                    title = "Get Card List",
                    message = "Request error"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex, false);
                // Network errors, non-JSON bodies and a missing data member all land here and are
                // reported as 500 with code 0x9500.
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Get Card List",
                    message = "Request exception"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
        }
        /// <summary>
        /// Removes one stored card by ID through the gateway's /deleteCard path, following the same
        /// sign, send and three-way response mapping as GetCardList.
        /// </summary>
        public DPSIBaseResponse DeleteCard(string card_id)
        {
            string msgBegin = "==== Delete Card - START ====";
            string msgEnd = "==== Delete Card - END ====";
            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), msgBegin, false);

            try
            {
                // Only the main merchant ID and the card ID are sent; no wallet ID is included in
                // this request.
                CardDeleteRequest request = new CardDeleteRequest()
                {
                    merchant_id = configuration.IPGMerchantID,
                    card_id = card_id
                };

                log.Info("Request", request, false);

                // Serialized from the same object that was just logged, so the log matches the
                // signed payload field for field.
                string payloadEncoded = Utils.Base64Encode(JsonConvert.SerializeObject(request));

                string hash = Utils.Get_HMACSHA256_Hash(payloadEncoded, configuration.IPGMerchantSecretKey);

                HttpResponseMessage resMsg;

                using (var httpClient = new HttpClient())
                {
                    // Named request_msg because request already holds the CardDeleteRequest model.
                    using (var request_msg = new HttpRequestMessage(new HttpMethod("POST"), this.configuration.IPGAPI + "/deleteCard"))
                    {
                        request_msg.Headers.TryAddWithoutValidation("Authorization", "hmac " + hash);
                        request_msg.Content = new StringContent(payloadEncoded);
                        request_msg.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");

                        resMsg = httpClient.Send(request_msg);
                    }
                }

                var res = resMsg.Content.ReadAsStringAsync().Result;
                log.Info("Response", res, false);

                if (resMsg.IsSuccessStatusCode)
                {
                    APIBaseResponse apiResponse = JsonConvert.DeserializeObject<APIBaseResponse>(res);

                    // A successful delete is parsed into SuccessDeleteCardData; status 400 and
                    // other statuses are handled exactly as in GetCardList.
                    if (apiResponse.status == 200)
                    {
                        response.statusCode = apiResponse.status;
                        response.data = JsonConvert.DeserializeObject<SuccessDeleteCardData>(apiResponse.data.ToString());
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }
                    else if (apiResponse.status == 400)
                    {
                        response.statusCode = apiResponse.status;
                        response.data = JsonConvert.DeserializeObject<ErrorData>(apiResponse.data.ToString());
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }

                    response.statusCode = apiResponse.status;
                    response.data = new ErrorData()
                    {
                        code = "0x9300",
                        title = "Delete Card",
                        message = "Error response from DP"
                    };
                    log.Info(this.ToString(), msgEnd, false);
                    return response;
                }

                response.statusCode = (int)resMsg.StatusCode;
                response.data = new ErrorData()
                {
                    code = "0x9400",
                    title = "Delete Card",
                    message = "Request error"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex, false);
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Delete Card",
                    message = "Request exception"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
        }

        /// <summary>
        /// Charges a stored card through /cardPay, choosing the request shape from
        /// data.submerchant, and is always signed with the main merchant secret whichever
        /// submerchant is chosen.
        /// </summary>
        public DPSIBaseResponse DoCardPayment(InitialCardPaymentData data)
        {
            string msgBegin = "==== Card Payment - START ====";
            string msgEnd = "==== Card Payment - END ====";
            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), msgBegin, false);

            try
            {
                // Starts empty, but every branch of the switch below, including default, assigns
                // it before it is encoded.
                string payload = "";

                // The five named submerchants each build the same CardPaymentSubRequest and differ
                // only in which configured ID goes into sub_merchant_id; merchant_id stays the
                // main ID in all of them.
                switch (data.submerchant)
                {
                    case Submerchants.BILLER:
                        CardPaymentSubRequest billRequest = new CardPaymentSubRequest()
                        {
                            merchant_id = configuration.IPGMerchantID,
                            wallet_id = data.walletID,
                            card_id = data.cardID,
                            currency = data.currency,
                            amount = data.amount,
                            order_id = data.sequenceNo,
                            sub_merchant_id = configuration.IPGBillerMerchantID,
                        };

                        log.Info("Request", billRequest, false);
                        payload = JsonConvert.SerializeObject(billRequest);
                        break;
                    case Submerchants.RENDANO:
                        CardPaymentSubRequest rendanoRequest = new CardPaymentSubRequest()
                        {
                            merchant_id = configuration.IPGMerchantID,
                            wallet_id = data.walletID,
                            card_id = data.cardID,
                            currency = data.currency,
                            amount = data.amount,
                            order_id = data.sequenceNo,
                            sub_merchant_id = configuration.IPGRendanoMerchantID
                        };

                        log.Info("Request", rendanoRequest, false);
                        payload = JsonConvert.SerializeObject(rendanoRequest);
                        break;
                    case Submerchants.ECHANNELING:
                        CardPaymentSubRequest echannelingRequest = new CardPaymentSubRequest()
                        {
                            merchant_id = configuration.IPGMerchantID,
                            wallet_id = data.walletID,
                            card_id = data.cardID,
                            currency = data.currency,
                            amount = data.amount,
                            order_id = data.sequenceNo,
                            sub_merchant_id = configuration.IPGEchannellingMerchantID
                        };

                        log.Info("Request", echannelingRequest, false);
                        payload = JsonConvert.SerializeObject(echannelingRequest);
                        break;
                    case Submerchants.INSURANCE:
                        CardPaymentSubRequest insuranceRequest = new CardPaymentSubRequest()
                        {
                            merchant_id = configuration.IPGMerchantID,
                            wallet_id = data.walletID,
                            card_id = data.cardID,
                            currency = data.currency,
                            amount = data.amount,
                            order_id = data.sequenceNo,
                            sub_merchant_id = configuration.IPGInsuranceMerchantID
                        };

                        log.Info("Request", insuranceRequest, false);
                        payload = JsonConvert.SerializeObject(insuranceRequest);
                        break;
                    case Submerchants.INSTANT:
                        CardPaymentSubRequest instantRequest = new CardPaymentSubRequest()
                        {
                            merchant_id = configuration.IPGMerchantID,
                            wallet_id = data.walletID,
                            card_id = data.cardID,
                            currency = data.currency,
                            amount = data.amount,
                            order_id = data.sequenceNo,
                            sub_merchant_id = configuration.IPGInstantMerchantID
                        };

                        log.Info("Request", instantRequest, false);
                        payload = JsonConvert.SerializeObject(instantRequest);
                        break;
                    // Any other submerchant value sends a CardPaymentRequest, which carries no
                    // sub_merchant_id field.
                    default:
                        CardPaymentRequest baseRequest = new CardPaymentRequest()
                        {
                            merchant_id = configuration.IPGMerchantID,
                            wallet_id = data.walletID,
                            card_id = data.cardID,
                            currency = data.currency,
                            amount = data.amount,
                            order_id = data.sequenceNo
                        };

                        log.Info("Request", baseRequest, false);
                        payload = JsonConvert.SerializeObject(baseRequest);
                        break;
                }

                // Signed with the main secret key even when a sub_merchant_id is present, unlike
                // VoidPayment and RefundPayment, which switch keys by submerchant.
                string payloadEncoded = Utils.Base64Encode(payload);
                string hash = Utils.Get_HMACSHA256_Hash(payloadEncoded, configuration.IPGMerchantSecretKey);
                HttpResponseMessage resMsg;

                using (var httpClient = new HttpClient())
                {
                    // Posted to /cardPay, and the body is the Base64 text that was hashed.
                    using (var request = new HttpRequestMessage(new HttpMethod("POST"), this.configuration.IPGAPI + "/cardPay"))
                    {
                        request.Headers.TryAddWithoutValidation("Authorization", "hmac " + hash);
                        request.Content = new StringContent(payloadEncoded);
                        request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");

                        resMsg = httpClient.Send(request);
                    }
                }

                var res = resMsg.Content.ReadAsStringAsync().Result;
                log.Info("Response", res, false);

                if (resMsg.IsSuccessStatusCode)
                {
                    APIBaseResponse apiResponse = JsonConvert.DeserializeObject<APIBaseResponse>(res);

                    // Body status 200 yields SuccessCardPaymentData; 400 and other statuses follow
                    // the same mapping as the other gateway calls.
                    if (apiResponse.status == 200)
                    {
                        response.statusCode = apiResponse.status;
                        response.data = JsonConvert.DeserializeObject<SuccessCardPaymentData>(apiResponse.data.ToString());
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }
                    else if (apiResponse.status == 400)
                    {
                        response.statusCode = apiResponse.status;
                        response.data = JsonConvert.DeserializeObject<ErrorData>(apiResponse.data.ToString());
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }

                    response.statusCode = apiResponse.status;
                    response.data = new ErrorData()
                    {
                        code = "0x9300",
                        title = "Card Payment",
                        message = "Error response from DP"
                    };
                    log.Info(this.ToString(), msgEnd, false);
                    return response;
                }

                response.statusCode = (int)resMsg.StatusCode;
                response.data = new ErrorData()
                {
                    code = "0x9400",
                    title = "Card Payment",
                    message = "Request error"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex, false);
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Card Payment",
                    message = "Request exception"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
        }

        /// <summary>
        /// Looks up the state of an order by its order_id, using the submerchant only to choose
        /// which merchant ID the request is made under.
        /// </summary>
        public DPSIBaseResponse CheckPaymentStatus(string order_id, Submerchants submerchant)
        {
            string msgBegin = "==== Check Payment Status - START ====";
            string msgEnd = "==== Check Payment Status - END ====";
            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), msgBegin, false);

            try
            {
                // Filled by property assignment rather than an initializer because merchant_id
                // depends on the switch below.
                CheckPaymentStatusRequest request = new CheckPaymentStatusRequest();
                request.order_id = order_id;

                // Only BILLER, RENDANO and ECHANNELING have their own IDs here. INSURANCE,
                // INSTANT and any other value fall to the default and query under the main
                // merchant ID.
                switch (submerchant)
                {
                    case Submerchants.BILLER:
                        request.merchant_id = configuration.IPGBillerMerchantID;
                        break;
                    case Submerchants.RENDANO:
                        request.merchant_id = configuration.IPGRendanoMerchantID;
                        break;
                    case Submerchants.ECHANNELING:
                        request.merchant_id = configuration.IPGEchannellingMerchantID;
                        break;
                    default:
                        request.merchant_id = configuration.IPGMerchantID;
                        break;
                }

                log.Info("Request", request, false);
                string payloadEncoded = Utils.Base64Encode(JsonConvert.SerializeObject(request));
                // The merchant_id may be a submerchant ID, but the hash still uses the main
                // merchant secret.
                string hash = Utils.Get_HMACSHA256_Hash(payloadEncoded, configuration.IPGMerchantSecretKey);
                HttpResponseMessage resMsg;

                using (var httpClient = new HttpClient())
                {
                    // Posted to /checkPaymentStatus; a 200 body becomes SuccessCheckPaymentData,
                    // and other replies map as in the other gateway calls.
                    using (var request_msg = new HttpRequestMessage(new HttpMethod("POST"), this.configuration.IPGAPI + "/checkPaymentStatus"))
                    {
                        request_msg.Headers.TryAddWithoutValidation("Authorization", "hmac " + hash);
                        request_msg.Content = new StringContent(payloadEncoded);
                        request_msg.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");

                        resMsg = httpClient.Send(request_msg);
                    }
                }

                var res = resMsg.Content.ReadAsStringAsync().Result;
                log.Info("Response", res, false);

                if (resMsg.IsSuccessStatusCode)
                {
                    APIBaseResponse apiResponse = JsonConvert.DeserializeObject<APIBaseResponse>(res);

                    if (apiResponse.status == 200)
                    {
                        response.statusCode = apiResponse.status;
                        response.data = JsonConvert.DeserializeObject<SuccessCheckPaymentData>(apiResponse.data.ToString());
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }
                    else if (apiResponse.status == 400)
                    {
                        response.statusCode = apiResponse.status;
                        response.data = JsonConvert.DeserializeObject<ErrorData>(apiResponse.data.ToString());
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }

                    response.statusCode = apiResponse.status;
                    response.data = new ErrorData()
                    {
                        code = "0x9300",
                        title = "Check Payment Status",
                        message = "Error response from DP"
                    };
                    log.Info(this.ToString(), msgEnd, false);
                    return response;
                }

                response.statusCode = (int)resMsg.StatusCode;
                response.data = new ErrorData()
                {
                    code = "0x9400",
                    title = "Check Payment Status",
                    message = "Request error"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex, false);
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Check Payment Status",
                    message = "Request exception"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
        }

        /// <summary>
        /// Cancels a transaction by ID with a merchant note, signing with the secret key of the
        /// chosen submerchant instead of always using the main one.
        /// </summary>
        public DPSIBaseResponse VoidPayment(string transaction_id, string note, Submerchants submerchant)
        {
            string msgBegin = "==== Void Payment - START ====";
            string msgEnd = "==== Void Payment - END ====";
            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), msgBegin, false);

            try
            {
                VoidPaymentRequest request = new VoidPaymentRequest();

                request.transaction_id = transaction_id;
                request.merchant_note = note;

                // Starts empty, but every branch below, including default, replaces it before the
                // hash is computed.
                string merchantSecretKey = "";

                // The merchant ID and secret key are picked as a pair, so a request made under
                // BILLER, RENDANO or ECHANNELING is signed with that submerchant's own key;
                // INSURANCE, INSTANT and other values use the main ID and key.
                switch (submerchant)
                {
                    case Submerchants.BILLER:
                        request.merchant_id = configuration.IPGBillerMerchantID;
                        merchantSecretKey = configuration.IPGBillerSecretKey;
                        break;
                    case Submerchants.RENDANO:
                        request.merchant_id = configuration.IPGRendanoMerchantID;
                        merchantSecretKey = configuration.IPGRendanoSecretKey;
                        break;
                    case Submerchants.ECHANNELING:
                        request.merchant_id = configuration.IPGEchannellingMerchantID;
                        merchantSecretKey = configuration.IPGEchannellingSecretKey;
                        break;
                    default:
                        request.merchant_id = configuration.IPGMerchantID;
                        merchantSecretKey = configuration.IPGMerchantSecretKey;
                        break;
                }

                log.Info("Request", request, false);
                string payloadEncoded = Utils.Base64Encode(JsonConvert.SerializeObject(request));
                // Keyed with the secret chosen above, so a wrong pairing of submerchant and
                // transaction shows up as a gateway rejection, not as an exception here.
                string hash = Utils.Get_HMACSHA256_Hash(payloadEncoded, merchantSecretKey);
                HttpResponseMessage resMsg;

                using (var httpClient = new HttpClient())
                {
                    // Posted to /void-transaction; note that this path and the refund path use
                    // hyphens, unlike the camelCase paths above.
                    using (var request_msg = new HttpRequestMessage(new HttpMethod("POST"), this.configuration.IPGAPI + "/void-transaction"))
                    {
                        request_msg.Headers.TryAddWithoutValidation("Authorization", "hmac " + hash);
                        request_msg.Content = new StringContent(payloadEncoded);
                        request_msg.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");

                        resMsg = httpClient.Send(request_msg);
                    }
                }

                var res = resMsg.Content.ReadAsStringAsync().Result;
                log.Info("Response", res, false);

                if (resMsg.IsSuccessStatusCode)
                {
                    APIBaseResponse apiResponse = JsonConvert.DeserializeObject<APIBaseResponse>(res);

                    if (apiResponse.status == 200)
                    {
                        // On success the whole raw body is parsed a second time as
                        // VoidPaymentResponse to reach voidTrnId and description, which are copied
                        // into the shared SuccessVoidRefundData shape.
                        VoidPaymentResponse successResponse = JsonConvert.DeserializeObject<VoidPaymentResponse>(res);
                        response.statusCode = successResponse.status;
                        response.data = new SuccessVoidRefundData()
                        {
                            transactionId = successResponse.data.voidTrnId,
                            status = successResponse.data.description
                        };
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }
                    else if (apiResponse.status == 400)
                    {
                        response.statusCode = apiResponse.status;
                        response.data = JsonConvert.DeserializeObject<ErrorData>(apiResponse.data.ToString());
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }

                    response.statusCode = apiResponse.status;
                    response.data = new ErrorData()
                    {
                        code = "0x9300",
                        title = "Void Payment",
                        message = "Error response from DP"
                    };
                    log.Info(this.ToString(), msgEnd, false);
                    return response;
                }

                response.statusCode = (int)resMsg.StatusCode;
                response.data = new ErrorData()
                {
                    code = "0x9400",
                    title = "Void Payment",
                    message = "Request error"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex, false);
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Void Payment",
                    message = "Request exception"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
        }

        /// <summary>
        /// Refunds an amount against a transaction, choosing merchant ID and secret key by
        /// submerchant in the same way as VoidPayment.
        /// </summary>
        public DPSIBaseResponse RefundPayment(string transaction_id, string amount, string note, Submerchants submerchant)
        {
            string msgBegin = "==== Refund Payment - START ====";
            string msgEnd = "==== Refund Payment - END ====";
            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), msgBegin, false);

            try
            {
                RefundPaymentRequest request = new RefundPaymentRequest();

                request.transaction_id = transaction_id;
                // The amount is passed through as the caller's string with no parsing or range
                // check, so its format is whatever the gateway accepts.
                request.amount = amount;
                request.merchant_note = note;

                string merchantSecretKey = "";

                // Same pairing as VoidPayment: BILLER, RENDANO and ECHANNELING use their own ID
                // and key, and everything else uses the main ones.
                switch (submerchant)
                {
                    case Submerchants.BILLER:
                        request.merchant_id = configuration.IPGBillerMerchantID;
                        merchantSecretKey = configuration.IPGBillerSecretKey;
                        break;
                    case Submerchants.RENDANO:
                        request.merchant_id = configuration.IPGRendanoMerchantID;
                        merchantSecretKey = configuration.IPGRendanoSecretKey;
                        break;
                    case Submerchants.ECHANNELING:
                        request.merchant_id = configuration.IPGEchannellingMerchantID;
                        merchantSecretKey = configuration.IPGEchannellingSecretKey;
                        break;
                    default:
                        request.merchant_id = configuration.IPGMerchantID;
                        merchantSecretKey = configuration.IPGMerchantSecretKey;
                        break;
                }

                log.Info("Request", request, false);
                string payloadEncoded = Utils.Base64Encode(JsonConvert.SerializeObject(request));
                // Signed with the secret key selected by the switch, not always the main one.
                string hash = Utils.Get_HMACSHA256_Hash(payloadEncoded, merchantSecretKey);
                HttpResponseMessage resMsg;

                using (var httpClient = new HttpClient())
                {
                    using (var request_msg = new HttpRequestMessage(new HttpMethod("POST"), this.configuration.IPGAPI + "/refund-transaction"))
                    {
                        request_msg.Headers.TryAddWithoutValidation("Authorization", "hmac " + hash);
                        request_msg.Content = new StringContent(payloadEncoded);
                        request_msg.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");

                        resMsg = httpClient.Send(request_msg);
                    }
                }

                var res = resMsg.Content.ReadAsStringAsync().Result;
                log.Info("Response", res, false);

                if (resMsg.IsSuccessStatusCode)
                {
                    APIBaseResponse apiResponse = JsonConvert.DeserializeObject<APIBaseResponse>(res);

                    if (apiResponse.status == 200)
                    {
                        // The success body is parsed again as RefundPaymentResponse; refundTrnId
                        // is converted with ToString because SuccessVoidRefundData stores the
                        // transaction ID as text, as VoidPayment does with voidTrnId.
                        RefundPaymentResponse successResponse = JsonConvert.DeserializeObject<RefundPaymentResponse>(res);
                        response.statusCode = successResponse.status;
                        response.data = new SuccessVoidRefundData()
                        {
                            transactionId = successResponse.data.refundTrnId.ToString(),
                            status = successResponse.data.description
                        };
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }
                    else if (apiResponse.status == 400)
                    {
                        response.statusCode = apiResponse.status;
                        response.data = JsonConvert.DeserializeObject<ErrorData>(apiResponse.data.ToString());
                        log.Info(this.ToString(), msgEnd, false);
                        return response;
                    }

                    response.statusCode = apiResponse.status;
                    response.data = new ErrorData()
                    {
                        code = "0x9300",
                        title = "Refund Payment",
                        message = "Error response from DP"
                    };
                    log.Info(this.ToString(), msgEnd, false);
                    return response;
                }

                response.statusCode = (int)resMsg.StatusCode;
                response.data = new ErrorData()
                {
                    code = "0x9400",
                    title = "Refund Payment",
                    message = "Request error"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex, false);
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Refund Payment",
                    message = "Request exception"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
        }

        /// <summary>
        /// Builds, but does not send, a signed card-token payment payload for a 3DS flow;
        /// Get3DSSession posts it, and other callers can use the returned payload and signature
        /// directly.
        /// </summary>
        public DPSIBaseResponse Get3DSPaymentPayload(InitialGet3DSPaymentPayloadData data)
        {
            string msgBegin = "==== Get 3DS-Payment Payload - START ====";
            string msgEnd = "==== Get 3DS-Payment - END ====";
            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), msgBegin, false);

            try
            {
                // The same main merchant secret is used both to encrypt the CVV below and to sign
                // the payload.
                string encKey = this.configuration.IPGMerchantSecretKey;

                Get3DSPaymentPayloadRequest request = new Get3DSPaymentPayloadRequest();
                request.merchant_id = configuration.IPGMerchantID;
                request.amount = data.amount;
                request.type = "CARD_TOKEN_PAYMENT";
                request.order_id = data.trace_no;
                request.currency = "USD";
                // The callback URL gets a query string built by plain concatenation, e.g. a base
                // ending in /cb with tranType PAY, tranId 42 and uid u1 gives
                // /cb?type=PAY&id=42&uid=u1.
                request.response_url = configuration.CallbackURL3DS + "?type=" + data.tranType + "&id=" + data.tranId + "&uid=" + data.uid;
                // Both URLs come from configuration, so every 3DS payment from this instance
                // returns to the same ReturnURL.
                request.return_url = configuration.ReturnURL;
                request.wallet_id = data.wallet_id;
                request.card_id = data.card_id;

                // The request is logged before cvv is assigned, so the object passed to the log
                // has no CVV value at that point.
                log.Info("Get3DSPaymentPayload Request", request, false);

                // The CVV travels only in encrypted form, produced by Utils.EncryptStringAESCBC
                // with encKey, and is in place before serialization so that the signature covers
                // it.
                request.cvv = Utils.EncryptStringAESCBC(encKey, data.cvv);

                // Serialization and signing come after the CVV step so the encoded payload and its
                // hash include the encrypted value.
                string payloadEncoded = Utils.Base64Encode(JsonConvert.SerializeObject(request));
                string signature = Utils.Get_HMACSHA256_Hash(payloadEncoded, configuration.IPGMerchantSecretKey);

                // As in GetAddCardPayload, a 200 here only confirms the payload was built; nothing
                // has been sent yet.
                response.statusCode = 200;
                response.data = new SuccessCardGenerationData()
                {
                    base64EncodedPayload = payloadEncoded,
                    signature = signature
                };

                return response;

            }
            catch (Exception ex)
            {
                log.Error("Exception", ex, false);
                // A failure in building, encrypting or signing returns ErrorData instead of
                // SuccessCardGenerationData, which Get3DSSession relies on to detect a failed
                // build.
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Get Get3DSPaymentPayload Payload",
                    message = "Request exception"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;

            }
        }

        /// <summary>
        /// Opens a 3DS session by building the payload with Get3DSPaymentPayload and posting it to
        /// /create-session, reporting gateway failures as 422 instead of passing the gateway status
        /// through.
        /// </summary>
        public DPSIBaseResponse Get3DSSession(InitialGet3DSPaymentPayloadData data)
        {
            string msgBegin = "==== Get3DSSession - START ====";
            string msgEnd = "==== Get3DSSession - END ====";
            DPSIBaseResponse response = new DPSIBaseResponse();

            log.Info(this.ToString(), msgBegin, false);

            try
            {

                HttpResponseMessage resMsg;
                // If the payload build failed, data is an ErrorData, so this cast throws
                // InvalidCastException and the catch below returns 500 with code 0x9500 before any
                // request is sent.
                var get3DS = (SuccessCardGenerationData)this.Get3DSPaymentPayload(data).data;

                using (var httpClient = new HttpClient())
                {
                    using (var request_msg = new HttpRequestMessage(new HttpMethod("POST"), this.configuration.IPGAPI + "/create-session"))
                    {
                        // The signature and body are reused exactly as Get3DSPaymentPayload
                        // produced them, so the hash matches the sent text without being computed
                        // again.
                        request_msg.Headers.TryAddWithoutValidation("Authorization", "hmac " + get3DS.signature);
                        request_msg.Content = new StringContent(get3DS.base64EncodedPayload);
                        request_msg.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");

                        resMsg = httpClient.Send(request_msg);
                    }
                }

                var res = resMsg.Content.ReadAsStringAsync().Result;
                log.Info("Response", res, false);

                if (resMsg.IsSuccessStatusCode)
                {
                    APIBaseResponse apiResponse = JsonConvert.DeserializeObject<APIBaseResponse>(res);

                    if (apiResponse.status == 200)
                    {
                        // Unlike the other calls, the returned status comes from the HTTP response
                        // rather than the body's status field, and the body's data member is
                        // parsed into Get3DSSessionSuccessResponse.
                        response.statusCode = (int)resMsg.StatusCode;
                        response.data = JsonConvert.DeserializeObject<Get3DSSessionSuccessResponse>(apiResponse.data.ToString());

                    }
                    else
                    {
                        // Every non-200 body status, including 400, collapses to 422 with code
                        // 0x9300, and the gateway's own error details are not parsed.
                        response.statusCode = 422;
                        response.data = new ErrorData()
                        {
                            code = "0x9300",
                            title = "Get3DSSession",
                            message = "Request error"
                        };
                    }

                    log.Info(this.ToString(), msgEnd, false);
                    return response;
                }

                // A non-2xx HTTP reply is also reported as 422, with code 0x9400, instead of the
                // real HTTP status used by the other methods.
                response.statusCode = 422;
                response.data = new ErrorData()
                {
                    code = "0x9400",
                    title = "Get3DSSession",
                    message = "Request error"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
            catch (Exception ex)
            {
                log.Error("Exception", ex, false);
                // Cast failures, network errors and parsing errors all become 500 with code
                // 0x9500, the same code Get3DSPaymentPayload uses for its own build failures.
                response.statusCode = 500;
                response.data = new ErrorData()
                {
                    code = "0x9500",
                    title = "Get3DSSession",
                    message = "Request exception"
                };
                log.Info(this.ToString(), msgEnd, false);
                return response;
            }
        }
    }
}
