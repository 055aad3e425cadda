using System;
using System.IO;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Kiosk.Touchless.Share.Constants;
using Kiosk.Touchless.Share.Interfaces;
using Kiosk.Touchless.Share.Models;
using Newtonsoft.Json;
using NLog;

namespace Kiosk.Touchless.Share.Services
{
    public class ConfigService : IConfigService
    {
        public ISubject<TouchLessConfig> TouchLessConfigSubject { get; } = new ReplaySubject<TouchLessConfig>(1);

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly Lazy<TouchLessConfig> _touchLessConfig;

        public ConfigService()
        {
            // Every service asks for the config during Initialize, all at once, so the file is
            // read by the first call and the others wait for that same object.
            _touchLessConfig = new Lazy<TouchLessConfig>(LoadConfig);
        }

        public async Task Initialize()
        {
            await GetTouchLessConfigAsync();
        }

        public Task<TouchLessConfig> GetTouchLessConfigAsync()
        {
            return Task.FromResult(_touchLessConfig.Value);
        }

        private TouchLessConfig LoadConfig()
        {
            var config = JsonConvert.DeserializeObject<TouchLessConfig>(File.ReadAllText(ConfigConstant.ConfigPath()));
            _logger.Info($"Config loaded from {ConfigConstant.ConfigPath()}");
            TouchLessConfigSubject.OnNext(config);
            return config;
        }
    }
}
