// Stand-in for Xamarin.Forms' Android platform: Forms.Init sets up Xamarin.Forms' platform services,
// and FormsAppCompatActivity shows the application's pages and sends Appearing and Disappearing as
// Android's renderers do. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            if (IsInitialized)
                return;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            IsInitialized = true;
        }
    }

    public static class FormsMaterial
    {
        /// <summary>
        /// Does nothing in this stub; Xamarin.Forms' FormsMaterial.Init sets up the renderers used
        /// when a page asks for the Material visual.
        /// </summary>
        public static void Init(global::Android.Content.Context context, global::Android.OS.Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private readonly HashSet<Page> _Watched = new HashSet<Page>();

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init() before LoadApplication");
            Application.SetCurrentApplication(application);
            Appear(application.MainPage);
        }

        private void Appear(Page page)
        {
            if (page == null)
                return;
            Watch(page);
            page.SendAppearing();
            if (page is MasterDetailPage md)
            {
                Appear(md.Master);
                Appear(md.Detail);
            }
            else if (page is NavigationPage nav)
            {
                Appear(nav.CurrentPage);
            }
        }

        private void Disappear(Page page)
        {
            if (page == null)
                return;
            page.SendDisappearing();
            if (page is NavigationPage nav)
                Disappear(nav.CurrentPage);
        }

        /// <summary>
        /// A Detail that changes, and a NavigationPage that pushes or pops, hide the page left and
        /// show the page that takes its place.
        /// </summary>
        private void Watch(Page page)
        {
            if (!_Watched.Add(page))
                return;
            if (page is MasterDetailPage md)
            {
                md.PropertyChanging += (s, e) =>
                {
                    if (e.PropertyName == nameof(MasterDetailPage.Detail))
                        Disappear(md.Detail);
                };
                md.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(MasterDetailPage.Detail))
                        Appear(md.Detail);
                };
            }
            else if (page is NavigationPage nav)
            {
                nav.Pushed += (s, e) =>
                {
                    IReadOnlyList<Page> stack = nav.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        Disappear(stack[stack.Count - 2]);
                    Appear(e.Page);
                };
                nav.Popped += (s, e) =>
                {
                    Disappear(e.Page);
                    Appear(nav.CurrentPage);
                };
            }
        }
    }

    /// <summary>
    /// Xamarin.Forms' platform services. There is no UI thread: work meant for the main thread runs
    /// at once on the calling thread, and timers tick on the thread pool.
    /// </summary>
    internal class AndroidPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;

        /// <summary>
        /// Fixed at Light in this stub, while Xamarin.Forms on Android follows the device's
        /// night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new StandInTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (HttpClient client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();

        /// <summary>
        /// Only prints the URI in this stub; Xamarin.Forms on Android starts an activity to open
        /// it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("Open: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Run(async () =>
            {
                do
                {
                    await Task.Delay(interval);
                }
                while (callback());
            });
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Always 0 by 0 in this stub, whereas Xamarin.Forms on Android measures the native
            // view against the constraints.
            return new SizeRequest(new Size(0, 0));
        }
    }

    /// <summary>
    /// Sends animation frames every 16 ms while animations run.
    /// </summary>
    internal class StandInTicker : Ticker
    {
        private Timer _Timer;

        protected override void EnableTimer() => _Timer = new Timer(_ => SendSignals(-1), null, 16, 16);

        protected override void DisableTimer()
        {
            _Timer?.Dispose();
            _Timer = null;
        }
    }

    /// <summary>
    /// The app's isolated storage (used for the image cache): a folder in its data folder.
    /// </summary>
    internal class FolderStorage : IIsolatedStorageFile
    {
        private static string PathOf(string path) => Path.Combine(global::Android.App.Application.Context.FilesDir, "isolated", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(PathOf(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
        }
    }

    internal class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty in this stub, so the Device.Styles entries that Xamarin.Forms on Android provides,
        /// such as TitleStyle, cannot be found.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
