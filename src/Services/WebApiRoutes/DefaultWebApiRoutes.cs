using System.Threading.Tasks;
using Autofac;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using Kiosk.Touchless.Share.Interfaces;

namespace Kiosk.Touchless.Share.Services.WebApiRoutes
{
    public class DefaultWebApiRoutes : WebApiController
    {
        private IRemoteNavigationService _remoteNavigationService;

        public DefaultWebApiRoutes()
        {
            _remoteNavigationService = Provider.IoCProvider.Instance.Resolve<IRemoteNavigationService>();
        }

        [Route(HttpVerbs.Get, "/sendScreenConfig")]
        public async Task SendScreenConfig([QueryField] string screenName)
        {
            if (string.IsNullOrEmpty(screenName))
                return;
            await _remoteNavigationService.SendScreenConfig(screenName);
        }

    }
}
