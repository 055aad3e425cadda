/*
 * Config contract offering TouchLessConfig both through an async call and through a Reactive
 * Extensions subject.
 */
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Kiosk.Touchless.Share.Models;

namespace Kiosk.Touchless.Share.Interfaces
{
    public interface IConfigService : IService
    {
        public ISubject<TouchLessConfig> TouchLessConfigSubject { get; }

        Task<TouchLessConfig> GetTouchLessConfigAsync();
    }
}
