/*
 * Coordinates application shutdown through a cancellation token, request and notify calls, and an
 * OnAppShutdown event.
 */
using System;
using System.Threading;

namespace Installer.Core.UIManager
{
    public interface IUIManager
    {
        event Action OnAppShutdown;
        CancellationToken CancellationToken { get; }

        void RequestAppShutdown();
        void NotifyAppShutdown();
    }
}
