using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Kiosk.Touchless.Share.Constants;
using Kiosk.Touchless.Share.Interfaces;
using Kiosk.Touchless.Share.Models.ScreenModels;
using Newtonsoft.Json;
using NLog;

namespace Kiosk.Touchless.Share.Services
{
    public class RemoteNavigationService : IRemoteNavigationService
    {
        private const string ScreenConfigName = "ScreenConfigs.json";

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private List<TouchLessScreenConfig> _screenConfigs;
        private ICommunicationService _communicationService;

        public Task Initialize()
        {
            _communicationService = Provider.IoCProvider.Instance.Resolve<ICommunicationService>();
            var path = Path.Combine(ConfigConstant.ConfigFolder, ScreenConfigName);
            // The file is read once, here. SendScreenConfig needs Initialize to have run first.
            _screenConfigs = JsonConvert.DeserializeObject<List<TouchLessScreenConfig>>(File.ReadAllText(path));
            return Task.CompletedTask;
        }

        public async Task SendScreenConfig(string screenName)
        {
            // Names are compared exactly and case-sensitively, and the first of any duplicates
            // wins. An unknown name, including empty or null, is logged and nothing is published.
            var screenConfig = _screenConfigs.FirstOrDefault(screen => screen.Name == screenName);
            if (screenConfig == null)
            {
                _logger.Error($"Screen config '{screenName}' not found");
                return;
            }

            await _communicationService.PublishMessage(screenConfig);
        }
    }
}
