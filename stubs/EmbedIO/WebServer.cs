// Stand-in for the EmbedIO web server library (not served here): only the members that
// RestServer and DefaultWebApiRoutes call, serving real requests over System.Net.HttpListener.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using EmbedIO.WebApi;

namespace EmbedIO
{
    public enum HttpListenerMode
    {
        EmbedIO
    }

    public enum HttpVerbs
    {
        Get
    }

    public class WebServerOptions
    {
        internal string UrlPrefix { get; private set; }

        public WebServerOptions WithMode(HttpListenerMode mode) => this;

        public WebServerOptions WithUrlPrefix(string urlPrefix)
        {
            UrlPrefix = urlPrefix;
            return this;
        }
    }

    public class WebServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        internal List<WebApiModule> Modules { get; } = new List<WebApiModule>();

        public WebServer(Func<WebServerOptions, WebServerOptions> configure)
        {
            _listener.Prefixes.Add(configure(new WebServerOptions()).UrlPrefix);
        }

        public async Task RunAsync()
        {
            _listener.Start();
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                await HandleAsync(context);
            }
        }

        private async Task HandleAsync(HttpListenerContext context)
        {
            context.Response.StatusCode = 404;
            try
            {
                foreach (var module in Modules)
                {
                    if (await module.TryHandleAsync(context.Request))
                    {
                        // A handled request answers 200 with an empty body. This stub discards a
                        // controller's return value, which EmbedIO serializes into the response.
                        context.Response.StatusCode = 200;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                context.Response.StatusCode = 500;
            }

            context.Response.Close();
        }

        public void Dispose() => _listener.Close();
    }

    public static class WebServerExtensions
    {
        public static WebServer WithWebApi(this WebServer server, string baseRoute, Action<WebApiModule> configure)
        {
            var module = new WebApiModule(baseRoute);
            configure(module);
            server.Modules.Add(module);
            return server;
        }
    }
}

namespace EmbedIO.Routing
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(HttpVerbs verb, string route)
        {
            Verb = verb;
            Route = route;
        }

        public HttpVerbs Verb { get; }
        public string Route { get; }
    }
}
