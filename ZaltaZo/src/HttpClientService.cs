/*
 * Sends JSON POST requests to a REST base URL and manages the JWT bearer token they need. The
 * token is kept in Xamarin.Essentials Preferences, and its expiry is read from the token itself
 * and cached in _dateExpiredCert. Before an authenticated call, an expired or unknown expiry
 * triggers a login with the stored user credentials, and a 401 response triggers one more login
 * and a single retry. PostAsyncObj builds on PostAsyncSimple and turns the response body into the
 * requested type.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xamarin.Essentials;
using System.Threading.Tasks;
using ZaltaZo.Common;
using System.IdentityModel.Tokens.Jwt;
using Xamarin.Forms;

namespace ZaltaZo
{
    public class HttpClientService
    {
        /// <summary>
        /// Base URL; relative paths such as auth/login2 are appended to it as plain text.
        /// </summary>
        private readonly string _urlServiceREST = string.Empty;

        private readonly HttpClient _client;
        /// <summary>
        /// Shared deserializer for the login and PostAsyncObj responses.
        /// </summary>
        JsonSerializer _serializer = new JsonSerializer();
        IDataService _dataService;
        /// <summary>
        /// Expiry of the stored token, read from its claims; null until a token has been read.
        /// </summary>
        DateTime? _dateExpiredCert = null;

        /// <summary>
        /// Handler that accepts gzip and deflate responses and decompresses them.
        /// </summary>
        public HttpClientHandler GetInsecureHandler()
        {
            HttpClientHandler handler = new HttpClientHandler();
            handler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return handler;
        }

        /// <summary>
        /// One HttpClient per service; every request asks for JSON and offers gzip.
        /// </summary>
        public HttpClientService(string urlServiceRest, IDataService dataService)
        {
            _urlServiceREST = urlServiceRest;
            _dataService = dataService;
            HttpClientHandler insecureHandler = GetInsecureHandler();
            _client = new HttpClient(insecureHandler);
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
        }

        /// <summary>
        /// Falls back to GetUserNotValid when no current user is set, so login can still use that
        /// user's credentials.
        /// </summary>
        User GetUser()
        {
            User userCurrent = _dataService.CurrentUser;
            if (userCurrent == null)
                userCurrent = _dataService.GetUserNotValid();
            return userCurrent;
        }

        /// <summary>
        /// Posts the user's key, install code and password to auth/login2, and on 200 stores the
        /// returned token and refreshes the cached expiry. Any other status, a missing user, or an
        /// exception (which is logged) gives false.
        /// </summary>
        async Task<bool> GetNewTokenJWT()
        {
            try
            {
                User userCurrent = GetUser();
                if (userCurrent == null)
                    return false;

                UserLogin2 userLogin2 = new UserLogin2 { KeyUser = userCurrent.KeyUser, CodeInstall = userCurrent.CodeInstall, Password = userCurrent.Password, Token = string.Empty };

                var contentPost = new StringContent(JsonConvert.SerializeObject(userLogin2), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await _client.PostAsync(_urlServiceREST + "auth/login2", contentPost);
                if (response.StatusCode != HttpStatusCode.OK)
                    return false;

                using (StringReader stringReader = new StringReader(await response.Content.ReadAsStringAsync()))
                using (JsonTextReader reader = new JsonTextReader(stringReader))
                {
                    UserLogin userLogin = _serializer.Deserialize<UserLogin>(reader);
                    UpdateUserTokenJWT(userLogin.Token);
                }
                return true;
            }
            catch (Exception ex)
            {
                _dataService.AddException("GetNewTokenJWT", "error: " + ex.Message);
                return false;
            }
        }

        public string GetTokenJWT()
        {
            // Empty string when no token has been stored.
            return Preferences.Get("jwt_token", string.Empty);
        }

        /// <summary>
        /// Storing the token and re-reading its expiry together keeps IsTokenExpired in step with
        /// the new token.
        /// </summary>
        void UpdateUserTokenJWT(string token)
        {
            Preferences.Set("jwt_token", token);
            SetDateExpiredCert();
        }

        /// <summary>
        /// Returns the response with an empty string on success. On failure it returns null with
        /// "4" when no token could be obtained, "2" on a server error or any other unexpected
        /// status, or the bad request body with quotes stripped.
        /// </summary>
        public async Task<(HttpResponseMessage, string)> PostAsyncSimple(Object postData, string uri, bool isAnonymous)
        {
            try
            {
                if (!isAnonymous)
                {
                    // Checked before the request is built, so a stale token is replaced first;
                    // failing to get one returns "4" without sending anything.
                    if (IsTokenExpired())
                    {
                        if (!await GetNewTokenJWT())
                            return (null, "4");
                    }
                }

                string jsonSerializerObjet = JsonConvert.SerializeObject(postData);
                StringContent contentPost = new StringContent(jsonSerializerObjet, Encoding.UTF8, "application/json");

                // Set on the shared client's default headers; anonymous calls leave the header as
                // an earlier authenticated call set it.
                if (!isAnonymous)
                    _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GetTokenJWT());

                HttpResponseMessage response = await _client.PostAsync(_urlServiceREST + uri, contentPost);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    bool isBadRequest = false;
                    // A 401 on an authenticated call gets one new token and one retry with the
                    // same content; a non-200 retry is handled like a bad request.
                    if (response.StatusCode == HttpStatusCode.Unauthorized && !isAnonymous)
                    {
                        if (await GetNewTokenJWT())
                        {
                            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", GetTokenJWT());
                            response = await _client.PostAsync(_urlServiceREST + uri, contentPost);
                            if (response.StatusCode != HttpStatusCode.OK)
                                isBadRequest = true;
                        }
                        else
                        {
                            return (null, "4");
                        }
                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest)
                        isBadRequest = true;
                    else
                        return (null, "2");


                    if (isBadRequest)
                    {
                        string message = string.Empty;
                        if (response.Content != null)
                        {
                            message = await response.Content.ReadAsStringAsync();
                            if (!string.IsNullOrEmpty(message))
                                message = message.Replace("'", string.Empty).Replace("\"", string.Empty);
                        }
                        return (null, message);
                    }
                }

                return (response, string.Empty);
            }
            catch (Exception ex)
            {
                _dataService.AddException("PostAsyncSimple", "error: " + ex.Message);
                // After logging, callers receive a plain Exception that carries only the original
                // message.
                throw new System.Exception(ex.Message);
            }
        }

        /// <summary>
        /// A non-empty status string from PostAsyncSimple is passed through with default(T);
        /// otherwise the body is deserialized into T. Errors while reading are logged and rethrown
        /// as in PostAsyncSimple.
        /// </summary>
        public async Task<(T, string)> PostAsyncObj<T>(Object postData, string uri, bool isAnonymous) where T : new()
        {
            (HttpResponseMessage response, string stResult) = await PostAsyncSimple(postData, uri, isAnonymous);
            if (!string.IsNullOrEmpty(stResult))
                return (default(T), stResult);

            try
            {
                using (StringReader stringReader = new StringReader(await response.Content.ReadAsStringAsync()))
                using (JsonTextReader reader = new JsonTextReader(stringReader))
                {
                    return (_serializer.Deserialize<T>(reader), string.Empty);
                }
            }
            catch (Exception ex)
            {
                _dataService.AddException("PostAsyncObj", "error: " + ex.Message);
                throw new System.Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads the expiry from the stored token when none is cached, and with no token counts as
        /// expired. Otherwise the token stays valid until two minutes after its expiry: with an
        /// expiry of 10:00 UTC, 10:01 is still valid and 10:03 is expired.
        /// </summary>
        public bool IsTokenExpired()
        {
            if (_dateExpiredCert == null)
                SetDateExpiredCert();

            if (_dateExpiredCert == null)
                return true;

            DateTime expireUTC = DateTime.UtcNow;
            if (_dateExpiredCert.Value.AddMinutes(2) < expireUTC)
                return true;
            return false;
        }

        /// <summary>
        /// ReadJwtToken only parses the token and does not check its signature, so a malformed
        /// token throws. An empty token leaves the cached expiry unchanged.
        /// </summary>
        void SetDateExpiredCert()
        {
            string token = GetTokenJWT();
            if (string.IsNullOrEmpty(token))
                return;
            var jsonToken = new JwtSecurityTokenHandler().ReadJwtToken(token);
            var expiration = jsonToken.ValidTo;
            _dateExpiredCert = expiration;
        }
    }
}
