/*
 * Base contract that gives a service one asynchronous Initialize step.
 */
using System.Threading.Tasks;

namespace Kiosk.Touchless.Share.Interfaces
{
    public interface IService
    {
        Task Initialize();
    }
}
