using System;
using System.Threading.Tasks;
using Autofac;
using EmbedIO;
using EmbedIO.WebApi;
using Kiosk.Touchless.Share.Interfaces;
using Kiosk.Touchless.Share.Services.WebApiRoutes;
using NLog;

namespace Kiosk.Touchless.Share.Services
{
    public class RestServer : IRestServer, IService, IDisposable
    {
        public bool IsRunning { get; private set; } = false;

        private WebServer _webServer;
        private const string DefaultHostingUrl = "http://*:8800/";
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        public async Task Initialize()
        {
            await StartServer();
            _logger.Info("Rest Server is initialized");
        }

        public Task<bool> StartServer(string url = null)
        {
            if (IsRunning && _webServer != null)
            {
                _webServer.Dispose();
                _webServer = null;
            }

            url = url ?? DefaultHostingUrl;
            _webServer = new WebServer(o => o
                    .WithMode(HttpListenerMode.EmbedIO)
                    .WithUrlPrefix(url))
                .WithWebApi(
               "/",
                m => m.RegisterController<DefaultWebApiRoutes>());
            _webServer.RunAsync();
            IsRunning = true;
            return Task.FromResult(true);
        }

        public void StopServer()
        {
            _webServer.Dispose();
            IsRunning = false;
            _logger.Info("Rest Server is stopped");
        }

        public void Dispose()
        {
            _webServer?.Dispose();
            _webServer = null;
            _logger.Info("Rest Server is disposed");
        }

    }
}
