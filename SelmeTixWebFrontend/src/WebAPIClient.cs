/*
 * Wraps an HttpClient to call a web API in JSON or XML, and tracks login state through cookies.
 * The ContentType property is shared state read by every serialize, deserialize, Accept-header and
 * error-parsing helper. Unless it is Json or Xml, those helpers throw InvalidOperationException,
 * which the request methods catch and report as a Connection error. The four Get/Post data methods
 * follow one pattern: set the Accept header, send the request, then either deserialize a success
 * body into the result's Object or fill Error and ErrorMessage. The API region methods build
 * endpoint paths and payloads on top of them, and Dispose releases the client and the handler
 * together.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

using Newtonsoft.Json;

namespace SelmeTix.WebFrontend
{
    public class WebAPIClient : IDisposable
    {
        /// <summary>
        /// IsLoginCookieName matches only these two names, with an exact case-sensitive comparison,
        /// so FindLoginCookie and IsLoggedIn recognise no other cookie.
        /// </summary>
        public const string ApplicationLoginCookieName = ".AspNet.ApplicationCookie";
        public const string ExternalLoginCookieName = ".AspNet.ExternalCookie";
        /// <summary>
        /// DefaultBaseUri reads this environment variable on every access; when it is set, its
        /// value replaces the built-in default address.
        /// </summary>
        public const string DefaultBaseUriEnvironmentVariable = "SELMETIX_BASEURI_OVERRIDE";
        // API
        public const string ApiBasePath = "api/v1/";
        /// <summary>
        /// The handler owns the CookieContainer that response cookies are stored in and that
        /// FindLoginCookie reads. It is passed to HttpClient with disposeHandler false, so
        /// Dispose(bool) must release it separately.
        /// </summary>
        private HttpClientHandler m_httpHandler;
        private HttpClient m_httpClient;
        /// <summary>
        /// Created lazily by the Products property and then reused.
        /// </summary>
        private WebClientProducts m_products;

        /// <summary>
        /// Chooses both the request body format and how response bodies are parsed; only Json and
        /// Xml are handled, and any other value makes the helpers throw.
        /// </summary>
        public WebApiContentType ContentType { get; set; }

        /// <summary>
        /// Relative paths passed to the request methods resolve against this address, and
        /// FindLoginCookie asks the cookie container for the cookies that match it.
        /// </summary>
        public Uri BaseUri
        {
            get { return m_httpClient.BaseAddress; }
        }

        public bool IsLoggedIn
        {
            get
            {
                // Only the first matching login cookie is checked. For example, a cookie that is
                // present but has an empty value, or one past its expiry, yields false.
                Cookie loginCookie = FindLoginCookie();
                return loginCookie != null && loginCookie.Expired == false && string.IsNullOrWhiteSpace(loginCookie.Value) == false;
            }
        }

        public CookieContainer Cookies
        {
            get { return m_httpHandler.CookieContainer; }
        }

        /// <summary>
        /// Built on first access with this client as its argument, and the same instance is
        /// returned afterwards.
        /// </summary>
        public WebClientProducts Products { get { if (m_products == null) { m_products = new WebClientProducts(this); } return m_products; } }

        public static Uri DefaultBaseUri
        {
            get
            {
                // A new Uri is built on each access; an environment value that is not an absolute
                // URI makes the Uri constructor throw UriFormatException.
                return new Uri(Environment.GetEnvironmentVariable(DefaultBaseUriEnvironmentVariable) ?? "https://game-portal.example/");
            }
        }

        /// <summary>
        /// A fresh HttpClientHandler gets its own CookieContainer, so cookies from this client are
        /// not shared with other instances.
        /// </summary>
        public WebAPIClient()
        {
            m_httpHandler = new HttpClientHandler();
            // false keeps HttpClient from disposing the handler, which is why Dispose(bool)
            // disposes both objects itself.
            m_httpClient = new HttpClient(m_httpHandler, false);
            m_httpClient.BaseAddress = DefaultBaseUri;
        }

        public WebAPIClient(Uri baseUri)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }

            m_httpHandler = new HttpClientHandler();
            m_httpClient = new HttpClient(m_httpHandler, false);
            m_httpClient.BaseAddress = baseUri;
        }

        /// <summary>
        /// The given container is used as is, so cookies set by responses, including login cookies,
        /// become visible to every other holder of the same container.
        /// </summary>
        public WebAPIClient(Uri baseUri, CookieContainer cookies)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }

            if (cookies == null)
            {
                throw new ArgumentNullException("cookies");
            }

            m_httpHandler = new HttpClientHandler();
            m_httpHandler.CookieContainer = cookies;
            m_httpClient = new HttpClient(m_httpHandler, false);
            m_httpClient.BaseAddress = baseUri;
        }

        public Cookie FindLoginCookie()
        {
            // GetCookies returns only the cookies whose domain and path match BaseUri; cookies
            // stored for other hosts are ignored.
            CookieCollection cookies = m_httpHandler.CookieContainer.GetCookies(BaseUri);
            foreach (Cookie cookie in cookies)
            {
                if (IsLoginCookieName(cookie.Name) == true)
                {
                    // The first match in collection order wins. When both login cookies exist,
                    // which one is returned depends on that order.
                    return cookie;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses ordinal string equality, so a name differing only in case does not count as a login
        /// cookie.
        /// </summary>
        public static bool IsLoginCookieName(string cookieName)
        {
            return cookieName == ApplicationLoginCookieName || cookieName == ExternalLoginCookieName;
        }

        /// <summary>
        /// Typed XML parsing uses DataContractSerializer, which requires the XML to match T's data
        /// contract, including its element names and namespace.
        /// </summary>
        private static T XmlDeserializeFromString<T>(string objectData)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var sr = new StringReader(objectData))
            using (var reader = new XmlTextReader(sr))
            {
                // With DTD processing prohibited, any document containing a DOCTYPE declaration
                // makes ReadObject throw an XmlException.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                return (T)serializer.ReadObject(reader);
            }
        }

        /// <summary>
        /// Untyped XML is handed to DynamicXml.Parse rather than to DataContractSerializer, because
        /// no target type is known.
        /// </summary>
        private static object XmlDeserializeFromString(string objectData)
        {
            return DynamicXml.Parse(objectData);
        }

        private static string XmlSerializeFromObject(object objectData)
        {
            // The serializer is built from the runtime type, so a derived object is written with
            // its own contract rather than a base type's.
            var serializer = new DataContractSerializer(objectData.GetType());
            using (var sw = new StringWriter())
            using (var writer = new XmlTextWriter(sw))
            {
                serializer.WriteObject(writer, objectData);
                return sw.GetStringBuilder().ToString();
            }
        }

        private static T JsonDeserializeFromString<T>(string objectData)
        {
            return JsonConvert.DeserializeObject<T>(objectData);
        }

        /// <summary>
        /// Without a target type, Newtonsoft returns a JToken-based object, such as a JObject for a
        /// JSON object, or a plain value for a JSON primitive.
        /// </summary>
        private static object JsonDeserializeFromString(string objectData)
        {
            return JsonConvert.DeserializeObject(objectData);
        }

        private static string JsonSerializeFromObject(object objectData)
        {
            // Formatting.None produces compact JSON with no indentation or line breaks.
            return JsonConvert.SerializeObject(objectData, Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Any parsing exception reaches the calling request method, whose catch block records it
        /// as a Connection error even though the HTTP call itself succeeded.
        /// </summary>
        private T DeserializeFromString<T>(string objectData)
        {
            switch (ContentType)
            {
                case WebApiContentType.Json:
                    try
                    {
                        return JsonDeserializeFromString<T>(objectData);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                case WebApiContentType.Xml:
                    try
                    {
                        return XmlDeserializeFromString<T>(objectData);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
            }

            // Reached only when ContentType matches neither case above.
            throw new InvalidOperationException(String.Format("ContentType ({0}) is invalid or unsupported.", ContentType));
        }

        private object DeserializeFromString(string objectData)
        {
            switch (ContentType)
            {
                case WebApiContentType.Json:
                    try
                    {
                        return JsonDeserializeFromString(objectData);
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                case WebApiContentType.Xml:
                    try
                    {
                        return XmlDeserializeFromString(objectData);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
            }

            throw new InvalidOperationException(String.Format("ContentType ({0}) is invalid or unsupported.", ContentType));
        }

        /// <summary>
        /// Used only by the Post methods, for request bodies that are not already strings.
        /// </summary>
        private string SerializeFromObject(object objectData)
        {
            switch (ContentType)
            {
                case WebApiContentType.Json:
                    return JsonSerializeFromObject(objectData);

                case WebApiContentType.Xml:
                    return XmlSerializeFromObject(objectData);
            }

            throw new InvalidOperationException(String.Format("ContentType ({0}) is invalid or unsupported.", ContentType));
        }

        /// <summary>
        /// The same media type string serves as the Accept header and as the request body's
        /// Content-Type.
        /// </summary>
        private string GetApplicationContentType()
        {
            switch (ContentType)
            {
                case WebApiContentType.Json:
                    return "application/json";

                case WebApiContentType.Xml:
                    return "application/xml";
            }

            throw new InvalidOperationException(String.Format("ContentType ({0}) is invalid or unsupported.", ContentType));
        }

        /// <summary>
        /// Builds a readable message from a failed response body, starting from "Request failed.",
        /// which remains whenever the body cannot be read. For example, the JSON body
        /// {"Message":"Bad id","MessageDetail":"x"} gives "Server returned error: Bad id(x)"; a
        /// body with only MessageDetail "x" gives "Request failed.(x)".
        /// </summary>
        private string GetErrorFromContent(string errorData)
        {
            string error = "Request failed.";
            switch (ContentType)
            {
                case WebApiContentType.Json:
                    try
                    {
                        dynamic jsonResult = null;
                        // A parse failure is swallowed here so that it produces the invalid-JSON
                        // message below; an empty body deserializes to null and gets the same
                        // message.
                        try { jsonResult = JsonConvert.DeserializeObject(errorData); }
                        catch (Exception) { }
                        if (jsonResult == null)
                        {
                            error = "Server returned invalid JSON object.";
                        }
                        else
                        {
                            // If reading Message or MessageDetail throws, the outer catch keeps
                            // whatever message has been built so far.
                            if (jsonResult.Message != null)
                            {
                                error = "Server returned error: " + jsonResult.Message.ToString();
                            }
                            if (jsonResult.MessageDetail != null)
                            {
                                error = error + String.Format("({0})", jsonResult.MessageDetail.ToString());
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    break;

                case WebApiContentType.Xml:
                    try
                    {
                        var errorDatasDocument = new System.Xml.XmlDocument();
                        errorDatasDocument.LoadXml(errorData);

                        // Only a root element named Error is inspected; a body that is not
                        // well-formed XML makes LoadXml throw, and the catch keeps "Request
                        // failed.".
                        var errorElement = errorDatasDocument["Error"];
                        if (errorElement != null)
                        {
                            var messageElement = errorElement["Message"];
                            if (messageElement != null)
                            {
                                error = "Server returned error: " + messageElement.InnerText;
                            }
                            var messageDetailElement = errorElement["MessageDetail"];
                            if (messageDetailElement != null)
                            {
                                error = error + "(" + messageDetailElement.InnerText + ")";
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    break;

                default:
                    // In the request methods, GetApplicationContentType has already thrown for the
                    // same ContentType before this point is reached.
                    throw new InvalidOperationException(String.Format("ContentType ({0}) is invalid or unsupported.", ContentType));
            }

            return error;
        }

        /// <summary>
        /// Never throws for request failures. A 401 status gives Unauthorized, any other
        /// non-success status gives InvalidData with a message parsed from the body, and any
        /// exception gives Connection. Exceptions include network errors, timeouts, parse failures
        /// and an unsupported ContentType.
        /// </summary>
        public async Task<WebAPIResult> GetDataAsync(string urlPath)
        {
            WebAPIResult result = new WebAPIResult();
            try
            {
                // Accept is a default header shared by all requests on this client, so it is
                // cleared and set again on every call to reflect the current ContentType.
                m_httpClient.DefaultRequestHeaders.Accept.Clear();
                m_httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(GetApplicationContentType()));
                // A relative urlPath is resolved against BaseAddress. If the base ends with a
                // slash, the path is appended after it; if not, its last segment is replaced.
                using (HttpResponseMessage resp = await m_httpClient.GetAsync(urlPath).ConfigureAwait(false))
                {
                    if (resp.IsSuccessStatusCode == true)
                    {
                        string parsedResult = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                        result.Object = DeserializeFromString(parsedResult);
                    }
                    else
                    {
                        if (resp.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            result.Error = WebAPIError.Unauthorized;
                            result.ErrorMessage = "Unauthorized";
                        }
                        else
                        {
                            result.Error = WebAPIError.InvalidData;
                            // This placeholder is replaced on the next lines; if reading the body
                            // throws, the catch below overwrites Error with Connection instead.
                            result.ErrorMessage = "Web API failure";

                            string errorDatasString = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                            result.ErrorMessage = GetErrorFromContent(errorDatasString);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // ToString includes the exception type, message, stack trace and inner exceptions,
                // so ErrorMessage can be long.
                string exceptionMessage = ex.ToString();
                result.Error = WebAPIError.Connection;
                result.ErrorMessage = exceptionMessage;
            }

            return result;
        }

        /// <summary>
        /// Same flow as the untyped overload, but a success body is converted to T with
        /// DeserializeFromString&lt;T&gt;.
        /// </summary>
        public async Task<WebAPIResult<T>> GetDataAsync<T>(string urlPath)
        {
            var result = new WebAPIResult<T>();
            try
            {
                m_httpClient.DefaultRequestHeaders.Accept.Clear();
                m_httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(GetApplicationContentType()));
                using (HttpResponseMessage resp = await m_httpClient.GetAsync(urlPath).ConfigureAwait(false))
                {
                    if (resp.IsSuccessStatusCode == true)
                    {
                        string parsedResult = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                        result.Object = this.DeserializeFromString<T>(parsedResult);
                    }
                    else
                    {
                        if (resp.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            result.Error = WebAPIError.Unauthorized;
                            result.ErrorMessage = "Unauthorized";
                        }
                        else
                        {
                            result.Error = WebAPIError.InvalidData;
                            result.ErrorMessage = "Web API failure";

                            string errorDatasString = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                            result.ErrorMessage = GetErrorFromContent(errorDatasString);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = ex.ToString();
                result.Error = WebAPIError.Connection;
                result.ErrorMessage = exceptionMessage;
            }

            return result;
        }

        /// <summary>
        /// A string inData is sent unchanged, so it must already be in the format ContentType
        /// names. Null sends an empty body, and any other object is serialized. For example,
        /// "{\"a\":1}" goes out verbatim even when ContentType is Xml.
        /// </summary>
        public async Task<WebAPIResult> PostDataAsync(string urlPath, object inData)
        {
            WebAPIResult result = new WebAPIResult();
            try
            {
                m_httpClient.DefaultRequestHeaders.Accept.Clear();
                m_httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(GetApplicationContentType()));
                string strData;
                if (inData != null && inData is string)
                {
                    strData = (string)inData;
                }
                else
                {
                    strData = inData != null ? SerializeFromObject(inData) : "";
                }
                // Giving the encoding and media type makes the Content-Type header read, for
                // instance, "application/json; charset=utf-8".
                using (HttpContent httpContent = new StringContent(strData, Encoding.UTF8, GetApplicationContentType()))
                {
                    using (HttpResponseMessage resp = await m_httpClient.PostAsync(urlPath, httpContent).ConfigureAwait(false))
                    {
                        if (resp.IsSuccessStatusCode == true)
                        {
                            string parsedResult = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                            result.Object = DeserializeFromString(parsedResult);
                        }
                        else
                        {
                            if (resp.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                result.Error = WebAPIError.Unauthorized;
                                result.ErrorMessage = "Unauthorized";
                            }
                            else
                            {
                                result.Error = WebAPIError.InvalidData;
                                result.ErrorMessage = "Web API failure";

                                string errorDatasString = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                                result.ErrorMessage = GetErrorFromContent(errorDatasString);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = ex.ToString();
                result.Error = WebAPIError.Connection;
                result.ErrorMessage = exceptionMessage;
            }

            return result;
        }

        /// <summary>
        /// Same body rules and error mapping as the untyped PostDataAsync, with the response
        /// converted to T.
        /// </summary>
        public async Task<WebAPIResult<T>> PostDataAsync<T>(string urlPath, object inData)
        {
            var result = new WebAPIResult<T>();
            try
            {
                m_httpClient.DefaultRequestHeaders.Accept.Clear();
                m_httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(GetApplicationContentType()));
                string strData;
                if (inData != null && inData is string)
                {
                    strData = (string)inData;
                }
                else
                {
                    strData = inData != null ? SerializeFromObject(inData) : "";
                }
                using (HttpContent httpContent = new StringContent(strData, Encoding.UTF8, GetApplicationContentType()))
                {
                    using (HttpResponseMessage resp = await m_httpClient.PostAsync(urlPath, httpContent).ConfigureAwait(false))
                    {
                        if (resp.IsSuccessStatusCode == true)
                        {
                            string parsedResult = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                            result.Object = this.DeserializeFromString<T>(parsedResult);
                        }
                        else
                        {
                            if (resp.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                result.Error = WebAPIError.Unauthorized;
                                result.ErrorMessage = "Unauthorized";
                            }
                            else
                            {
                                result.Error = WebAPIError.InvalidData;
                                result.ErrorMessage = "Web API failure";

                                string errorDatasString = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                                result.ErrorMessage = GetErrorFromContent(errorDatasString);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = ex.ToString();
                result.Error = WebAPIError.Connection;
                result.ErrorMessage = exceptionMessage;
            }

            return result;
        }

        /// <summary>
        /// Unlike the data methods, this does not wrap errors: a non-success status throws
        /// HttpRequestException to the caller, and the caller must dispose the returned stream.
        /// </summary>
        public async Task<Stream> GetStreamAsync(string urlPath)
        {
            // Clearing Accept lets the server send any media type; the data methods set it again
            // on their next call.
            m_httpClient.DefaultRequestHeaders.Accept.Clear();
            return await m_httpClient.GetStreamAsync(urlPath).ConfigureAwait(false);
        }

        #region API methods
        /// <summary>
        /// Posts the credentials to a path outside ApiBasePath. If the server sets a login cookie
        /// in its reply, the handler stores it in Cookies, and IsLoggedIn then reports it.
        /// </summary>
        public async Task<WebAPIResult<Models.AccountResult>> LoginAsync(string userName, string password, bool rememberMe)
        {
            // The anonymous object's property names become the field names in the serialized body.
            object inData = new { UserName = userName, Password = password };

            return await PostDataAsync<Models.AccountResult>("Account/Login", inData).ConfigureAwait(false);
        }

        public async Task<WebAPIResult<Models.AccountInfo>> GetIdentityAsync()
        {
            string urlPath = "api/v1/Launcher/Identity";

            return await GetDataAsync<Models.AccountInfo>(urlPath).ConfigureAwait(false);
        }

        public async Task<WebAPIResult<ServerUserTokenIdentity>> AuthenticateServerUserAsync()
        {
            string urlPath = "api/v1/Servers/AuthenticateUser";

            // A null body goes out as empty content with the current ContentType's media type.
            return await this.PostDataAsync<ServerUserTokenIdentity>(urlPath, null).ConfigureAwait(false);
        }

        public async Task<WebAPIResult<Models.AccountResult>> PostBugReportAsync(Models.BugReportRequest report)
        {
            // The report is serialized according to ContentType, while the reply is read as an
            // AccountResult.
            object inData = report;

            return await PostDataAsync<Models.AccountResult>("api/v1/Launcher/ReportBug", inData).ConfigureAwait(false);
        }

        public async Task<WebAPIResult<ServerSession[]>> GetServersIndexAsync(int productID)
        {
            // For example, productID 7 gives "api/v1/Servers/Index?productID=7".
            string urlPath = "api/v1/Servers/Index" + String.Format("?productID={0}", productID);

            return await GetDataAsync<ServerSession[]>(urlPath).ConfigureAwait(false);
        }
        #endregion

        /// <summary>
        /// When disposing is true, the client and then the handler are disposed; the handler needs
        /// its own call because the client was created with disposeHandler false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_httpClient.Dispose();
                m_httpHandler.Dispose();
            }
        }

        /// <summary>
        /// Forwards to Dispose(true), which releases both HTTP objects.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
