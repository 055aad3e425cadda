/*
 * Contract for sending a screen's configuration, selected by the screen name.
 */
using System.Threading.Tasks;

namespace Kiosk.Touchless.Share.Interfaces
{
    public interface IRemoteNavigationService : IService
    {
        Task SendScreenConfig(string screenName);
    }
}
