/*
 * Supplies the user identity attached to Sentry reports: the current Windows user name with the
 * computer ID as its Id, built on the first Create call and reused afterwards.
 */
using SharpRaven.Data;

namespace Installer.Core.Helpers
{
    internal class SylaTixSentryUserFactory : ISentryUserFactory
    {
        private SentryUser _user;
        private readonly ComputerId.IComputerIdProvider _compIdProvider;

        public SylaTixSentryUserFactory(ComputerId.IComputerIdProvider compIdProvider)
        {
            _compIdProvider = compIdProvider;
        }

        public SentryUser Create() => _user ?? (_user = new SentryUser(System.Environment.UserName) { Id = _compIdProvider.GetComputerId() });
    }
}
