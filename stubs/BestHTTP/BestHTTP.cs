// Stand-in for the BestHTTP library: a request sent for real over System.Net.Http when Send() is
// called, synchronously, its finished callback given the response, or null when no connection
// could be made. Headers reach the wire through EnumerateHeaders. The environment variable
// HTTP_STANDIN_ORIGIN (e.g. http://127.0.0.1:5123) replaces scheme, host and port of every request.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace BestHTTP
{
    public enum HTTPMethods { Get }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnHeaderEnumerationDelegate(string header, List<string> values);

    public static class HTTPManager
    {
        private static bool _isCachingDisabled = true;

        /// <summary>The game's setting: caching is off.</summary>
        public static bool IsCachingDisabled
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get => _isCachingDisabled;
            set => _isCachingDisabled = value;
        }
    }

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public string DataAsText { get; internal set; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
    }

    public class HTTPRequest
    {
        private static readonly HttpClient Client = new();
        private readonly Dictionary<string, List<string>> _headers = new();
        private readonly OnRequestFinishedDelegate _callback;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

        /// <summary>
        /// methodType is ignored, and Send always issues a GET; BestHTTP sends with the method it
        /// is given.
        /// </summary>
        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            _callback = callback;
        }

        public Uri Uri { get; }
        public bool DisableCache { get; set; }

        public void AddHeader(string name, string value)
        {
            if (!_headers.TryGetValue(name, out var values)) _headers[name] = values = new List<string>();
            values.Add(value);
        }

        public void SetHeader(string name, string value) => _headers[name] = new List<string> { value };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EnumerateHeaders(OnHeaderEnumerationDelegate callback, bool callBeforeSendCallback)
        {
            foreach (var header in _headers) callback(header.Key, header.Value);
        }

        /// <summary>
        /// Blocks until the reply arrives and calls the callback on the calling thread; BestHTTP
        /// sends in the background and delivers the callback later on Unity's main thread.
        /// </summary>
        public HTTPRequest Send()
        {
            var uri = Uri;
            var origin = Environment.GetEnvironmentVariable("HTTP_STANDIN_ORIGIN");
            if (!string.IsNullOrEmpty(origin))
            {
                var target = new Uri(origin);
                uri = new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
            }

            var message = new HttpRequestMessage(HttpMethod.Get, uri);
            EnumerateHeaders((name, values) => message.Headers.TryAddWithoutValidation(name, values), true);

            HTTPResponse response = null;
            try
            {
                using var reply = Client.Send(message);
                response = new HTTPResponse
                {
                    StatusCode = (int)reply.StatusCode,
                    Message = reply.ReasonPhrase,
                    DataAsText = reply.Content.ReadAsStringAsync().GetAwaiter().GetResult()
                };
            }
            catch (HttpRequestException)
            {
            }

            _callback?.Invoke(this, response);
            return this;
        }
    }
}
