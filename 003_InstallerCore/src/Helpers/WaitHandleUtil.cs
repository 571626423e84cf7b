/*
 * Creates or opens named manual-reset events for signalling between processes. The Global variants
 * prefix the name so it lives in the kernel namespace shared by all sessions. Failures are logged
 * and reach callers as a null return rather than an exception.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Installer.Core.Helpers.Log;


namespace Installer.Core.Helpers
{
    public static class WaitHandleUtil
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public static EventWaitHandle CreateGlobal(string name)
        {
            return Create(@"Global\" + name);
        }

        public static EventWaitHandle OpenGlobal(string name)
        {
            return Open(@"Global\" + name);
        }

        public static EventWaitHandle Create(string name)
        {
            EventWaitHandle eventWaitHandle = null;

            try
            {
                eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, name);

                // Allow everyone to access the handle
                var everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                var securitySettings = new EventWaitHandleSecurity();
                // Granting the World SID full control lets processes running under other accounts
                // open and signal the event.
                securitySettings.AddAccessRule(
                    new EventWaitHandleAccessRule(
                        everyoneSid,
                        EventWaitHandleRights.FullControl,
                        AccessControlType.Allow
                        ));

                eventWaitHandle.SetAccessControl(securitySettings);

                // The constructor attaches to an existing event of the same name if there is one,
                // and that event may be signaled, so Reset leaves it nonsignaled either way; if
                // this or the access change throws, the handle already created is still returned.
                eventWaitHandle.Reset();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"WaitHandleUtil.Create() error, name: {name}");
            }

            return eventWaitHandle;
        }

        public static EventWaitHandle Open(string name)
        {
            EventWaitHandle eventWaitHandle = null;

            try
            {
                // Throws, and so yields null, when no event of that name exists or access is
                // denied.
                eventWaitHandle = EventWaitHandle.OpenExisting(name);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"WaitHandleUtil.Open() error, name: {name}");
            }

            return eventWaitHandle;
        }
    }
}
