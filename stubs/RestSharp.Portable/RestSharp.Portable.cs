// Stand-in for the RestSharp.Portable REST client library, which cannot be had here. It holds only the members that
// the app's ApiClient and the reporting library's AloomaReporter and IronSource call, written from those callers, and hands every request on
// to System.Net.Http.HttpClient. GetOrPost parameters go in the query on GET, in a form body otherwise, or in a
// multipart body when files are added; a RequestBody is sent as JSON (Newtonsoft) and JSON replies fill Data. A status
// outside 2xx throws an HttpRequestException whose message holds the 3-digit code (ApiClient reads it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RestSharp.Portable
{
    public enum ParameterType
    {
        GetOrPost,
        UrlSegment,
        HttpHeader,
        RequestBody,
    }

    public enum ContentCollectionMode
    {
        MultiPartForFileParameters,
    }

    public class FileParameter
    {
        internal string Name;
        internal byte[] Data;
        internal string FileName;

        public static FileParameter Create(string name, byte[] data, string fileName)
        {
            return new FileParameter { Name = name, Data = data, FileName = fileName };
        }
    }

    internal class Parameter
    {
        internal string Name;
        internal object Value;
        internal ParameterType Type;

        // Values go out as text the same on every machine: 0.5 stays "0.5", true is "True", an enum is its name.
        internal string Text
        {
            get { return Value == null ? string.Empty : string.Format(CultureInfo.InvariantCulture, "{0}", Value); }
        }
    }

    public interface IRestRequest
    {
    }

    public class RestRequest : IRestRequest
    {
        private readonly string _resource;
        private readonly HttpMethod _method;
        private readonly List<Parameter> _parameters = new List<Parameter>();
        private readonly List<FileParameter> _files = new List<FileParameter>();

        public RestRequest(string resource, HttpMethod method)
        {
            _resource = resource;
            _method = method;
        }

        /// <summary>
        /// In this stub the mode is stored but never read: CreateMessage picks the body from the
        /// method, the added files and the parameters alone. In RestSharp.Portable, this setting
        /// decides how the parameters and files are packed into the body.
        /// </summary>
        public ContentCollectionMode ContentCollectionMode { get; set; }

        public void AddParameter(string name, object value)
        {
            AddParameter(name, value, ParameterType.GetOrPost);
        }

        public void AddParameter(string name, object value, ParameterType type)
        {
            _parameters.Add(new Parameter { Name = name, Value = value, Type = type });
        }

        public void AddFile(FileParameter file)
        {
            _files.Add(file);
        }

        internal HttpRequestMessage CreateMessage(string baseUrl, IEnumerable<Parameter> defaults)
        {
            var all = defaults.Concat(_parameters).ToList();
            // The resource is taken relative to the base folder; "/x" is relative to the host, an absolute URL replaces the base.
            if (!baseUrl.EndsWith("/"))
                baseUrl += "/";
            var url = new Uri(new Uri(baseUrl), _resource ?? string.Empty).ToString();
            foreach (var p in all.Where(p => p.Type == ParameterType.UrlSegment))
                url = url.Replace("{" + p.Name + "}", Uri.EscapeDataString(p.Text));

            var fields = all.Where(p => p.Type == ParameterType.GetOrPost).ToList();
            var body = all.FirstOrDefault(p => p.Type == ParameterType.RequestBody);
            HttpContent content = null;
            if (_method == HttpMethod.Get)
            {
                if (fields.Count > 0)
                    url += (url.Contains("?") ? "&" : "?") + string.Join("&", fields.Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(p.Text)));
            }
            else if (_files.Count > 0)
            {
                var multipart = new MultipartFormDataContent();
                foreach (var p in fields)
                    multipart.Add(new StringContent(p.Text), "\"" + p.Name + "\"");
                foreach (var f in _files)
                {
                    var part = new ByteArrayContent(f.Data);
                    part.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + f.Name + "\"", FileName = "\"" + f.FileName + "\"" };
                    multipart.Add(part);
                }
                content = multipart;
            }
            else if (body != null)
            {
                var bytes = body.Value as byte[];
                content = bytes != null
                    ? (HttpContent)new ByteArrayContent(bytes)
                    : new StringContent(JsonConvert.SerializeObject(body.Value), Encoding.UTF8, "application/json");
            }
            else if (fields.Count > 0)
            {
                content = new FormUrlEncodedContent(fields.Select(p => new KeyValuePair<string, string>(p.Name, p.Text)));
            }

            var message = new HttpRequestMessage(_method, url) { Content = content };
            foreach (var p in all.Where(p => p.Type == ParameterType.HttpHeader))
                message.Headers.TryAddWithoutValidation(p.Name, p.Text);
            return message;
        }
    }

    public interface IRestResponse
    {
        HttpStatusCode StatusCode { get; }
        string StatusDescription { get; }
        Uri ResponseUri { get; }
        bool IsSuccess { get; }
    }

    public interface IRestResponse<T> : IRestResponse
    {
        T Data { get; }
    }

    internal class RestResponse<T> : IRestResponse<T>
    {
        public HttpStatusCode StatusCode { get; internal set; }
        public string StatusDescription { get; internal set; }
        public Uri ResponseUri { get; internal set; }
        public bool IsSuccess { get; internal set; }
        public T Data { get; internal set; }
    }

    public interface IRestClient
    {
        CookieContainer CookieContainer { get; set; }
        IWebProxy Proxy { get; set; }
        void AddDefaultParameter(string name, object value, ParameterType type);
        Task<IRestResponse> Execute(IRestRequest request);
        Task<IRestResponse<T>> Execute<T>(IRestRequest request);
    }

    public class RestClient : IRestClient
    {
        private static readonly string[] JsonTypes = { "application/json", "text/json", "text/x-json", "text/javascript" };
        private readonly string _baseUrl;
        private readonly List<Parameter> _defaults = new List<Parameter>();

        public RestClient(string baseUrl)
        {
            _baseUrl = baseUrl;
        }

        public RestClient(Uri baseUrl)
            : this(baseUrl.ToString())
        {
        }

        /// <summary>
        /// The jar that receives the server's cookies and sends them back; each request uses the one assigned last,
        /// and null sends and keeps none.
        /// </summary>
        public CookieContainer CookieContainer { get; set; }

        /// <summary>
        /// Null leaves the system's default proxy in use.
        /// </summary>
        public IWebProxy Proxy { get; set; }

        public void AddDefaultParameter(string name, object value, ParameterType type)
        {
            _defaults.Add(new Parameter { Name = name, Value = value, Type = type });
        }

        public async Task<IRestResponse> Execute(IRestRequest request)
        {
            return await Execute<object>(request, false).ConfigureAwait(false);
        }

        public Task<IRestResponse<T>> Execute<T>(IRestRequest request)
        {
            return Execute<T>(request, true);
        }

        private async Task<IRestResponse<T>> Execute<T>(IRestRequest request, bool readData)
        {
            var handler = new HttpClientHandler { UseCookies = CookieContainer != null };
            if (CookieContainer != null)
                handler.CookieContainer = CookieContainer;
            if (Proxy != null)
                handler.Proxy = Proxy;
            using (var client = new HttpClient(handler))
            using (var message = ((RestRequest)request).CreateMessage(_baseUrl, _defaults))
            using (var response = await client.SendAsync(message).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException(string.Format("Response status code does not indicate success: {0} ({1}).", (int)response.StatusCode, response.ReasonPhrase));
                var result = new RestResponse<T>
                {
                    StatusCode = response.StatusCode,
                    StatusDescription = response.ReasonPhrase,
                    ResponseUri = response.RequestMessage.RequestUri,
                    IsSuccess = true,
                };
                var mediaType = response.Content.Headers.ContentType == null ? null : response.Content.Headers.ContentType.MediaType;
                if (readData && JsonTypes.Contains(mediaType))
                    result.Data = JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                return result;
            }
        }
    }
}
