using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Content;
using ApiServer;
using Firebase.Messaging;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xunit.Abstractions;
using Xunit.Sdk;
using ZendeRio.Droid;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZendeRio.Tests
{
    /// <summary>
    /// Starts the API stand-in on 127.0.0.1:5080 and launches the app as examples/AndroidHost does,
    /// with a data folder of its own. Everything the tests read from the console is kept.
    /// </summary>
    public class AppFixture : IDisposable
    {
        private readonly WebApplication _Server;
        private readonly StringBuilder _Output = new StringBuilder();

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("STANDIN_DATA_DIR", Path.Combine(Path.GetTempPath(), "zenderio-tests-" + Guid.NewGuid().ToString("N")));
            Console.SetOut(new TeeWriter(Console.Out, _Output));

            _Server = ApiServerApp.Build(new[] { "--Logging:LogLevel:Default=Warning" });
            _Server.StartAsync().GetAwaiter().GetResult();
            Store = _Server.Services.GetRequiredService<Store>();

            Activity = new MainActivity { Intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher) };
            Activity.PerformCreate(null);
            Activity.PerformStart();
            Activity.PerformResume();
        }

        public Store Store { get; }

        public MainActivity Activity { get; }

        public string Output
        {
            get
            {
                lock (_Output)
                    return _Output.ToString();
            }
        }

        public MasterDetailPage MainPage => (MasterDetailPage)Application.Current.MainPage;

        /// <summary>
        /// The page the app shows: the top of the current section.
        /// </summary>
        public Page Shown => ((NavigationPage)MainPage.Detail).CurrentPage;

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new XunitException("Timed out waiting for the app");
                Thread.Sleep(50);
            }
        }

        public static T WaitFor<T>(Func<T> get, int seconds = 10) where T : class
        {
            T value = null;
            WaitFor(() => (value = get()) != null, seconds);
            return value;
        }

        /// <summary>
        /// The SMS last delivered to the device, as its user reads it on the phone.
        /// </summary>
        public SmsMessage LastSms(string deviceId)
        {
            lock (Store)
                return Store.SmsOutbox.Last(m => m.DeviceId == deviceId);
        }

        public ApiServer.Device ServerDevice(string id)
        {
            lock (Store)
                return Store.Devices.SingleOrDefault(d => d.Id == id);
        }

        /// <summary>
        /// Hands a push message to the app's messaging service, as Firebase does; with no text it
        /// is a data-only message.
        /// </summary>
        public static void Push(IDictionary<string, string> data, string messageId = null, string text = "A request is waiting")
        {
            var builder = new RemoteMessage.Builder("app").SetMessageId(messageId ?? Guid.NewGuid().ToString());
            if (text != null)
                builder.SetNotification("Allelio", text);
            foreach (var pair in data)
                builder.AddData(pair.Key, pair.Value);
            new AllelioFirebaseMessagingService().OnMessageReceived(builder.Build());
        }

        public void Dispose()
        {
            _Server.StopAsync().GetAwaiter().GetResult();
        }

        private class TeeWriter : TextWriter
        {
            private readonly TextWriter _Console;
            private readonly StringBuilder _Copy;

            public TeeWriter(TextWriter console, StringBuilder copy)
            {
                _Console = console;
                _Copy = copy;
            }

            public override Encoding Encoding => _Console.Encoding;

            public override void Write(char value)
            {
                lock (_Copy)
                    _Copy.Append(value);
                _Console.Write(value);
            }

            public override void Write(string value)
            {
                lock (_Copy)
                    _Copy.Append(value);
                _Console.Write(value);
            }
        }
    }

    /// <summary>
    /// Runs a class's tests in the order of their names, so the steps of the app's life run in turn.
    /// </summary>
    public class StepOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
        }
    }
}
