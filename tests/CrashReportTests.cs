using System;
using System.Diagnostics;
using System.Linq;
using Installer.Core;
using Installer.Core.Helpers.ComputerId;
using Installer.Core.Helpers.Log;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Installer.Tests
{
    public class CrashReportTests
    {
        private const string StoreUrl = "http://sentry.adfilter.example/api/1/store/";

        public CrashReportTests()
        {
            TinyIoC.TinyIoCContainer.Current.Register<IComputerIdProvider>(new TestComputerIdProvider());
        }

        private static TestServer Sentry(int status = 200) => new TestServer((request, body) => (status, new byte[0]));

        [Fact]
        public void SendToSentryDeliversTheExceptionWithTheUser()
        {
            using (var server = Sentry())
            {
                new InvalidOperationException("state is wrong").SendToSentry("Failed to execute installer silent flow.");

                var sentEvent = JObject.Parse(server.Bodies.Single());
                Assert.Equal(StoreUrl, server.Urls.Single());
                Assert.Equal("System.InvalidOperationException", (string)sentEvent["exception"][0]["type"]);
                Assert.Equal("Failed to execute installer silent flow.", (string)sentEvent["message"]);
                Assert.Equal("test-computer", (string)sentEvent["user"]["id"]);
                Assert.Equal(Environment.UserName, (string)sentEvent["user"]["username"]);
            }
        }

        [Fact]
        public void LoggedErrorsAndOnlyErrorsGoToSentry()
        {
            var listener = new SentryTraceListener();
            Trace.Listeners.Add(listener);
            try
            {
                using (var server = Sentry())
                {
                    var logger = new Logger("CrashReportTests");
                    logger.Info("all is well");
                    logger.Error("it broke");

                    var sentEvent = JObject.Parse(server.Bodies.Single());
                    Assert.Equal("CrashReportTests|it broke", (string)sentEvent["message"]);
                    Assert.Equal("error", (string)sentEvent["level"]);
                }
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void RefusedSendReturnsQuietly()
        {
            using (var server = Sentry(500))
            {
                new Exception("lost").SendToSentry("Nobody hears this.");

                Assert.Single(server.Urls);
            }
        }
    }
}
