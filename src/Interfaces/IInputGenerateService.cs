/*
 * Input service contract that runs control commands and offers a soft reset.
 */
using System.Threading.Tasks;
using Kiosk.Touchless.Share.Models;

namespace Kiosk.Touchless.Share.Interfaces
{
    public interface IInputGenerateService : IService
    {
        void SoftReset();
        Task ExecuteControlCommand(ControlCommand cmd);
    }
}
