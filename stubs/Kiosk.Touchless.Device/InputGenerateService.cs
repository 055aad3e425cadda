// Stand-in for the kiosk's OS input injection: logs each input it would make instead of making it.
using System.Threading.Tasks;
using Kiosk.Touchless.Share.Enums;
using Kiosk.Touchless.Share.Interfaces;
using Kiosk.Touchless.Share.Models;
using NLog;

namespace Kiosk.Touchless.Device
{
    public class InputGenerateService : IInputGenerateService
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public Task Initialize() => Task.CompletedTask;

        public void SoftReset()
        {
            _logger.Info("Soft reset");
        }

        public Task ExecuteControlCommand(ControlCommand cmd)
        {
            switch (cmd.Type)
            {
                case CommandType.MouseMove:
                    var start = cmd.MouseMovement?.StartPoint;
                    var end = cmd.MouseMovement?.EndPoint;
                    _logger.Info($"Mouse move from ({start?.X}, {start?.Y}) to ({end?.X}, {end?.Y})");
                    break;
                case CommandType.Click:
                    _logger.Info("Click");
                    break;
                case CommandType.TextKeyIn:
                    _logger.Info($"Text key in: {cmd.InputText}");
                    break;
                case CommandType.ControlKeyIn:
                    _logger.Info($"Control key in: {cmd.KeyInCode}");
                    break;
                case CommandType.ClearAllText:
                    _logger.Info("Clear all text");
                    break;
                case CommandType.LocationClick:
                    _logger.Info($"Location click at ({cmd.ClickPoint?.X}, {cmd.ClickPoint?.Y})");
                    break;
            }

            return Task.CompletedTask;
        }
    }
}
