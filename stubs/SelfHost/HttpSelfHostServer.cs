// Stand-in for Microsoft.AspNet.WebApi.SelfHost (not served here): an HttpServer over
// HttpListener that passes each request's method, URL, headers and body to Web API and writes
// its status, headers and body back.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace System.Web.Http.SelfHost
{
    public class HttpSelfHostConfiguration : HttpConfiguration
    {
        public HttpSelfHostConfiguration(string baseAddress) : this(new Uri(baseAddress))
        {
        }

        public HttpSelfHostConfiguration(Uri baseAddress)
        {
            BaseAddress = baseAddress;
        }

        /// <summary>
        /// Only the base address is kept here, while the real HttpSelfHostConfiguration also
        /// carries settings such as MaxReceivedMessageSize and TransferMode.
        /// </summary>
        public Uri BaseAddress { get; }
    }

    public class HttpSelfHostServer : HttpServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly HttpMessageInvoker _invoker;

        public HttpSelfHostServer(HttpSelfHostConfiguration configuration) : base(configuration)
        {
            string prefix = configuration.BaseAddress.ToString();
            _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            _invoker = new HttpMessageInvoker(this, false);
        }

        public Task OpenAsync()
        {
            _listener.Start();
            Task.Run(Listen);
            return Task.FromResult(0);
        }

        public Task CloseAsync()
        {
            _listener.Stop();
            return Task.FromResult(0);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Reply(context));
            }
        }

        private async Task Reply(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                if (context.Request.HasEntityBody)
                {
                    request.Content = new StreamContent(context.Request.InputStream);
                }
                foreach (string name in context.Request.Headers)
                {
                    string[] values = context.Request.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values) && request.Content != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation(name, values);
                    }
                }

                using (HttpResponseMessage reply = await _invoker.SendAsync(request, CancellationToken.None))
                {
                    response.StatusCode = (int)reply.StatusCode;
                    foreach (var header in reply.Headers)
                    {
                        response.Headers.Add(header.Key, string.Join(",", header.Value));
                    }
                    if (reply.Content != null)
                    {
                        byte[] body = await reply.Content.ReadAsByteArrayAsync();
                        foreach (var header in reply.Content.Headers.Where(h => h.Key != "Content-Length"))
                        {
                            response.Headers.Add(header.Key, string.Join(",", header.Value));
                        }
                        response.ContentLength64 = body.Length;
                        await response.OutputStream.WriteAsync(body, 0, body.Length);
                    }
                }
            }
            catch (Exception)
            {
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                response.Close();
            }
        }
    }
}
