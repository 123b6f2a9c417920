// Test helper: a fresh phone (stubs/Phone) with the app, in this process, driven with the phone's
// own commands as a user drives it. Each start is like a new process on a phone: fresh settings
// file in a folder of this test run, emptied at its start (unless one is passed to start again), fresh dialogs, no message subscribers and the app's
// static fields as they were before the first start.
using System.Reflection;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using PhoneStandIn;
using Xamarin.Forms;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolteNo.Tests
{
    public sealed class TestPhone : IDisposable
    {
        /// <summary>A loopback address where no server listens: the app's calls fail at once.</summary>
        public const string NoServer = "http://127.0.0.1:9/apirestqualityapp";

        static List<(FieldInfo Field, object Value)> initialStatics;
        static readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "solteno-tests", Environment.ProcessId.ToString());

        public Phone Phone { get; }
        public string SettingsFile { get; }

        TestPhone(Phone phone, string settingsFile) { Phone = phone; SettingsFile = settingsFile; }

        /// <summary>Starts the company's server (stubs/Backend) with a fresh seed on a free loopback port; apiUrl is what the app calls.</summary>
        public static Microsoft.AspNetCore.Builder.WebApplication StartServer(out string apiUrl)
        {
            var server = Backend.Servidor.Iniciar("http://127.0.0.1:0");
            apiUrl = server.Urls.First() + Backend.Servidor.PathBase;
            return server;
        }

        /// <summary>Starts the app; pass the settingsFile of an earlier phone to start again with its saved session.</summary>
        public static TestPhone Start(string apiUrl = NoServer, bool notificacion = false, string settingsFile = null)
        {
            if (initialStatics == null && Directory.Exists(settingsFolder)) Directory.Delete(settingsFolder, true);
            Directory.CreateDirectory(settingsFolder);
            settingsFile ??= Path.Combine(settingsFolder, $"{Guid.NewGuid():N}.json");
            Environment.SetEnvironmentVariable("SOLTENO_SETTINGS", settingsFile);
            PhonePlatform.Init();
            PhonePlatform.Ui.Invoke(() =>
            {
                Phone.Current?.Stop();
                typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                    .Invoke(null, null);
                ResetStatics();
            });
            UserDialogs.Instance = new UserDialogsImpl();
            return new TestPhone(Phone.StartApp(notificacion, apiUrl, TextWriter.Null), settingsFile);
        }

        static void ResetStatics()
        {
            initialStatics ??= typeof(App).Assembly.GetTypes()
                .Where(t => !t.ContainsGenericParameters && t.GetCustomAttribute<CompilerGeneratedAttribute>() == null)
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && !f.IsLiteral)
                .Select(f => (f, f.GetValue(null))).ToList();
            foreach (var (field, value) in initialStatics) field.SetValue(null, value);
        }

        /// <summary>Runs the commands one after another (as lines of the phone's input); returns what the phone printed.</summary>
        public string Do(params string[] commands) => string.Concat(commands.Select(Phone.Run));

        /// <summary>The screen as "show" prints it.</summary>
        public string Screen => Phone.Show();

        /// <summary>Waits up to 20 s for the text on screen (or printed since the previous command); fails the test with the screen if it never shows.</summary>
        public void WaitFor(string text)
        {
            if (!Phone.Wait(text)) Assert.Fail($"\"{text}\" did not show. Screen:\n{Screen}\nPrinted:\n{Transcript}");
        }

        /// <summary>What the dialogs stand-in showed: [alerta], [toast], [cargando], [confirmar].</summary>
        public IReadOnlyList<string> Dialogs => OnUi(() => ((UserDialogsImpl)UserDialogs.Instance).Shown.ToList());

        /// <summary>The phone's own lines: Page.DisplayAlert's [alerta]/[confirmar], [abrir], [fin], [error], [?].</summary>
        public string Transcript => string.Join("\n", Phone.Printed);
        public IReadOnlyList<string> Opened => Phone.Opened;
        public App App => (App)Phone.App;
        public Page CurrentPage => Phone.CurrentPage;

        /// <summary>Runs code on the phone's UI thread (where the app's pages live).</summary>
        public T OnUi<T>(Func<T> function) => PhonePlatform.Ui.Invoke(function);

        /// <summary>Turns the phone off; its settings file stays for a later start in this run.</summary>
        public void Dispose() => Phone.Stop();
    }
}
