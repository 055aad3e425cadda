/*
 * REST server contract; StartServer takes an optional URL, null by default, and reports success.
 */
using System.Threading.Tasks;

namespace Kiosk.Touchless.Share.Interfaces
{
    public interface IRestServer : IService
    {
        public bool IsRunning { get; }
        Task<bool> StartServer(string url = null);
        void StopServer();
    }
}
