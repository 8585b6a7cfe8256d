/*
 * Keeps XNA framework services working inside a Silverlight-style app by calling
 * FrameworkDispatcher.Update on every DispatcherTimer tick. As an application service, its timer
 * starts and stops with the host's StartService and StopService calls.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using Microsoft.Xna.Framework;

namespace BeatBox
{
    public class XNAAsyncDispatcher : IApplicationService
    {
        private DispatcherTimer frameworkDispatcherTimer;

        /// <summary>
        /// Only sets up the timer here; ticks begin when StartService is called.
        /// </summary>
        public XNAAsyncDispatcher(TimeSpan dispatchInterval)
        {
            frameworkDispatcherTimer = new DispatcherTimer();
            frameworkDispatcherTimer.Tick += new
                    EventHandler(frameworkDispatcherTimer_Tick);
            frameworkDispatcherTimer.Interval = dispatchInterval;
        }

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            frameworkDispatcherTimer.Start();
        }

        void IApplicationService.StopService()
        {
            frameworkDispatcherTimer.Stop();
        }

        void frameworkDispatcherTimer_Tick(object sender, EventArgs e)
        {
            FrameworkDispatcher.Update();
        }
    }
}
