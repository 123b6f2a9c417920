// The phone stand-in (stubs/Phone): it plays the part of the native head project and the device.
// This file: the platform part that Xamarin.Forms needs before it builds a page — Device's
// platform services (Android), Device.Info, the system resources — and what a native platform
// does for the pages on screen: it marks them as shown (so DisplayAlert reaches the phone) and
// sends Appearing/Disappearing whenever the page on screen changes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public static class PhonePlatform
    {
        static readonly object gate = new();
        static readonly PropertyInfo isPlatformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static List<Page> shown = new();
        static int checkQueued;
        static int requests;

        /// <summary>The app's HTTP requests under way (a person sees the screen still loading).</summary>
        public static int RequestsInFlight => Volatile.Read(ref requests);

        /// <summary>Whether the app is still busy: an HTTP request or an animation under way.</summary>
        public static bool Busy => RequestsInFlight > 0 || PhoneTicker.Running;

        /// <summary>The phone's one UI thread.</summary>
        public static UiThread Ui { get; private set; }

        /// <summary>Sets up Xamarin.Forms as a native Android head project would; once per process.</summary>
        public static void Init()
        {
            lock (gate)
            {
                if (Ui != null) return;
                Ui = new UiThread();
                Ui.Invoke(() =>
                {
                    Device.PlatformServices = new PhoneServices(Ui);
                    Device.Info = new PhoneDeviceInfo();
                    Device.SetIdiom(TargetIdiom.Phone);
                    DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
                });
                ActivitySource.AddActivityListener(new ActivityListener
                {
                    ShouldListenTo = source => source.Name == "System.Net.Http",
                    Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.PropagationData,
                    ActivityStarted = _ => Interlocked.Increment(ref requests),
                    ActivityStopped = _ => Interlocked.Decrement(ref requests),
                });
                // Like a native platform, look at the screen often and tell pages when they show.
                new Timer(_ =>
                {
                    if (Interlocked.Exchange(ref checkQueued, 1) == 0)
                        Ui.Post(() => { checkQueued = 0; CheckScreen(); });
                }, null, 50, 50);
            }
        }

        /// <summary>
        /// On the UI thread: marks every page of the app as shown by the platform and sends
        /// Disappearing to the pages that left the screen and Appearing to those that came on it.
        /// </summary>
        public static void CheckScreen()
        {
            var app = Phone.Current?.App;
            var chain = app == null ? new List<Page>() : Screen.Chain(app);
            if (app != null)
                foreach (var page in Screen.AllPages(app))
                    if (!(bool)isPlatformEnabled.GetValue(page))
                        isPlatformEnabled.SetValue(page, true);
            if (chain.SequenceEqual(shown)) return;
            var before = shown;
            shown = chain;
            foreach (var page in Enumerable.Reverse(before))
                if (!chain.Contains(page)) page.SendDisappearing();
            foreach (var page in chain)
                if (!before.Contains(page)) page.SendAppearing();
        }

        /// <summary>Forgets the pages on screen (a new phone starts with none).</summary>
        internal static void ForgetScreen() => shown = new List<Page>();
    }

    sealed class PhoneServices : IPlatformServices
    {
        readonly UiThread ui;

        public PhoneServices(UiThread ui) { this.ui = ui; }

        public bool IsInvokeRequired => !ui.IsCurrent;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(action);
        public Ticker CreateTicker() => new PhoneTicker(ui);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input ?? ""))).ToLowerInvariant();

        // Android's sizes in device-independent units.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        // Pictures by address are not drawn here: an empty picture, and no traffic.
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            Task.FromResult<Stream>(new MemoryStream());

        public IIsolatedStorageFile GetUserStoreForApplication() => new PhoneStorage();

        public void OpenUriAction(Uri uri)
        {
            if (Phone.Current != null) Phone.Current.OpenUri(uri);
            else Console.WriteLine("[abrir] " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback) => ui.StartTimer(interval, callback);

        public void QuitApplication() => Phone.Current?.End("la app se cierra");

        // Nothing is drawn: a line of text's size is enough for layouts that ask.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(100, Math.Max(0, widthConstraint)), 20));
    }

    /// <summary>
    /// Drives Xamarin.Forms' animations from a timer on the UI thread, five times as fast as on a
    /// phone (nothing is drawn, and scripts need not wait for a two-second fade).
    /// </summary>
    sealed class PhoneTicker : Ticker
    {
        const int Speed = 5;
        static int running;
        readonly UiThread ui;
        readonly Stopwatch clock = new();
        Timer timer;
        int queued;

        public PhoneTicker(UiThread ui) { this.ui = ui; }

        /// <summary>Whether an animation is under way.</summary>
        public static bool Running => Volatile.Read(ref running) != 0;

        protected override void EnableTimer()
        {
            running = 1;
            clock.Restart();
            timer ??= new Timer(_ =>
            {
                if (Interlocked.Exchange(ref queued, 1) == 0)
                    ui.Post(() =>
                    {
                        queued = 0;
                        var step = clock.ElapsedMilliseconds * Speed;
                        clock.Restart();
                        if (timer != null) SendSignals((int)step);
                    });
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
            running = 0;
        }
    }

    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    public sealed class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                                        Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                resources[key] = new Style(typeof(Label));
            return resources;
        }
    }

    /// <summary>The app's private storage (Xamarin.Forms keeps its picture cache there): a temp folder.</summary>
    sealed class PhoneStorage : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "solteno-phone-storage");

        static string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
