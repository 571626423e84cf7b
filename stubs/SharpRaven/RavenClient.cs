// Stand-in for the SharpRaven Sentry client, which NuGet does not serve here. It posts each event
// as JSON to the store endpoint that the DSN names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using SharpRaven.Data;

namespace SharpRaven
{
    public class RavenClient
    {
        private readonly Uri _storeUri;
        private readonly string _publicKey;
        private readonly string _secretKey;
        private readonly ISentryUserFactory _userFactory;

        /// <param name="dsn">"scheme://public:secret@host[:port]/projectId"</param>
        public RavenClient(string dsn, ISentryUserFactory sentryUserFactory)
        {
            var uri = new Uri(dsn);
            var keys = uri.UserInfo.Split(':');
            _publicKey = keys[0];
            _secretKey = keys.Length > 1 ? keys[1] : string.Empty;
            var projectId = uri.AbsolutePath.Trim('/');
            _storeUri = new Uri($"{uri.Scheme}://{uri.Authority}/api/{projectId}/store/");
            _userFactory = sentryUserFactory;
        }

        /// <summary>
        /// Sends the event and gives its id. A failed send throws.
        /// </summary>
        public string Capture(SentryEvent @event)
        {
            var eventId = Guid.NewGuid().ToString("N");
            var user = _userFactory?.Create();
            var packet = new Dictionary<string, object>
            {
                ["event_id"] = eventId,
                ["timestamp"] = DateTime.UtcNow.ToString("s"),
                ["platform"] = "csharp",
                ["level"] = @event.Level.ToString().ToLowerInvariant(),
                ["message"] = @event.Message?.Message ?? @event.Exception?.Message,
                ["extra"] = @event.Extra,
                ["user"] = user == null ? null : new { id = user.Id, username = user.Username }
            };
            if (@event.Exception != null)
            {
                packet["exception"] = new[]
                {
                    new
                    {
                        type = @event.Exception.GetType().FullName,
                        value = @event.Exception.Message,
                        stacktrace = @event.Exception.StackTrace
                    }
                };
            }

            var request = (HttpWebRequest)WebRequest.Create(_storeUri);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers["X-Sentry-Auth"] =
                $"Sentry sentry_version=7, sentry_client=SharpRaven, sentry_key={_publicKey}, sentry_secret={_secretKey}";
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(packet));
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                reader.ReadToEnd();
            }
            return eventId;
        }
    }
}

namespace SharpRaven.Data
{
    public enum ErrorLevel
    {
        Fatal,
        Error,
        Warning,
        Info,
        Debug
    }

    public class SentryMessage
    {
        public SentryMessage(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public static implicit operator SentryMessage(string message) => new SentryMessage(message);
    }

    public class SentryEvent
    {
        public SentryEvent(Exception exception)
        {
            Exception = exception;
            Level = ErrorLevel.Error;
        }

        public SentryEvent(SentryMessage message)
        {
            Message = message;
            Level = ErrorLevel.Info;
        }

        public Exception Exception { get; }

        public SentryMessage Message { get; set; }

        public ErrorLevel Level { get; set; }

        /// <summary>
        /// Extra values, sent as one JSON object.
        /// </summary>
        public object Extra { get; set; }
    }

    public class SentryUser
    {
        public SentryUser(string username)
        {
            Username = username;
        }

        public string Id { get; set; }

        public string Username { get; }
    }

    public interface ISentryUserFactory
    {
        SentryUser Create();
    }
}
