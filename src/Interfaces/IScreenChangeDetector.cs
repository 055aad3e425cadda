/*
 * Screen change detector contract: register named reference images, start and stop detection, and
 * receive screen-change and running-state events.
 */
using System;
using System.Threading.Tasks;
using Kiosk.Touchless.Share.Models;

namespace Kiosk.Touchless.Share.Interfaces
{
    public interface IScreenChangeDetector : IService
    {
        event EventHandler<ScreenChangedEventArgs> ScreenChanged;
        event EventHandler<RunningStateChangedEventArgs> StateChanged;
        void AddImageDataSet(string name, string imagePath);
        void ClearImageDataSets();
        Task Start();
        Task Stop();
    }
}
