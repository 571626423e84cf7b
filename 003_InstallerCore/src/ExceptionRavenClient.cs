using System;
using System.Collections.Generic;
using Installer.Core.Helpers;
using Installer.Core.Helpers.ComputerId;
using Installer.Core.Helpers.Log;
using SharpRaven;
using SharpRaven.Data;

namespace Installer.Core
{
    /// <summary>
    /// The installer's one Sentry client. Its user is this computer, as SylaTixSentryUserFactory
    /// makes it. A send that fails is logged as a warning, which no Sentry listener picks up, and
    /// never reaches the code that reports.
    /// </summary>
    public class ExceptionRavenClient
    {
        private static readonly Lazy<ExceptionRavenClient> _instance = new Lazy<ExceptionRavenClient>(
            () => new ExceptionRavenClient(DomainsAndConstants.SentryDsn, new SylaTixSentryUserFactory(new RegisteredComputerIdProvider())));

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly RavenClient _client;

        private ExceptionRavenClient(string dsn, ISentryUserFactory userFactory)
        {
            _client = new RavenClient(dsn, userFactory);
        }

        public static ExceptionRavenClient Instance => _instance.Value;

        public void Send(Exception exception, string message, IDictionary<string, object> extra = null)
        {
            Send(new SentryEvent(exception) { Message = message, Extra = extra });
        }

        public void Send(string message, ErrorLevel level, IDictionary<string, object> extra = null)
        {
            Send(new SentryEvent(new SentryMessage(message)) { Level = level, Extra = extra });
        }

        private void Send(SentryEvent sentryEvent)
        {
            try
            {
                _client.Capture(sentryEvent);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Failed to send an event to Sentry.");
            }
        }

        /// <summary>
        /// The id of the computer provider that the bootstrapper registered, looked up when the
        /// first event is sent, since the client exists before the bootstrap.
        /// </summary>
        private sealed class RegisteredComputerIdProvider : IComputerIdProvider
        {
            public string GetComputerId()
            {
                return TinyIoC.TinyIoCContainer.Current.Resolve<IComputerIdProvider>().GetComputerId();
            }
        }
    }

    public static class ExceptionSentryExtensions
    {
        /// <summary>
        /// Sends the exception with that message through <see cref="ExceptionRavenClient.Instance"/>.
        /// </summary>
        public static void SendToSentry(this Exception exception, string message)
        {
            ExceptionRavenClient.Instance.Send(exception, message);
        }
    }
}
