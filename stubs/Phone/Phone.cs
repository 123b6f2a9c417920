// The phone stand-in (stubs/Phone): it plays the part of the native head project and the device.
// This file: one start of the phone. It shows the app's dialogs (Page.DisplayAlert through the
// message Xamarin.Forms sends to the platform; the Acr.UserDialogs stand-in prints its own), opens
// addresses by printing them, and runs the user's commands — the same ones for standard input and
// for the tests:
//   show | tap TEXT [N] | type N TEXT | enter N | pick N INDEX | toggle N | menu | back | ok | cancel
//   wait TEXT | quit
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public sealed partial class Phone
    {
        static readonly BindablePropertyKey isFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(null);

        readonly object gate = new();
        readonly TextWriter output;
        readonly List<string> printed = new(), opened = new();
        readonly List<Exception> errors = new();
        StringBuilder capture;
        AlertArguments openAlert;
        string openAlertText;
        (int Printed, int Shown) previousMark;

        /// <summary>The phone that is on; at most one at a time.</summary>
        public static Phone Current { get; private set; }

        public Application App { get; private set; }

        /// <summary>Whether the app has ended ("salir", back at the root, quit).</summary>
        public bool Ended { get; private set; }

        /// <summary>Called once when the app ends; the program ends the process here.</summary>
        public Action WhenEnded;

        /// <summary>Every line the phone itself printed but the screens: alerts, opened addresses, errors, answers to commands.</summary>
        public IReadOnlyList<string> Printed { get { lock (gate) return printed.ToList(); } }

        /// <summary>Every address the app opened.</summary>
        public IReadOnlyList<string> Opened { get { lock (gate) return opened.ToList(); } }

        /// <summary>Exceptions that the app let through to the UI thread.</summary>
        public IReadOnlyList<Exception> Errors { get { lock (gate) return errors.ToList(); } }

        public static UiThread Ui => PhonePlatform.Ui;

        public UserDialogsImpl Dialogs => UserDialogs.Instance as UserDialogsImpl;

        public Phone(TextWriter output = null)
        {
            this.output = output ?? Console.Out;
        }

        /// <summary>
        /// Turns the phone on and starts the app that createApp makes (on the UI thread): the
        /// platform, the dialogs, then the app's start (OnStart), as a head project does.
        /// </summary>
        public void Start(Func<Application> createApp)
        {
            PhonePlatform.Init();
            Current?.Stop();
            Current = this;
            Ui.Unhandled = e =>
            {
                var inner = e is System.Reflection.TargetInvocationException { InnerException: { } x } ? x : e;
                lock (gate) errors.Add(inner);
                Print($"[error] {inner.GetType().Name}: {inner.Message}");
                Console.Error.WriteLine(inner);
            };
            Ui.Invoke(() =>
            {
                PhonePlatform.ForgetScreen();
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => ShowAlert(alert));
                App = createApp();
                Application.Current = App;
                App.SendStart();
                PhonePlatform.CheckScreen();
            });
            Settle();
        }

        /// <summary>Turns the phone off without ending the process: its timers stop, its subscriptions go.</summary>
        public void Stop()
        {
            if (Current != this) return;
            Ui.Invoke(() =>
            {
                Ui.Generation++;
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                PhonePlatform.ForgetScreen();
                Current = null;
            });
        }

        /// <summary>Prints a line of the phone's; remember: keep it in Printed (screens are not kept).</summary>
        public void Print(string line, bool remember = true)
        {
            lock (gate)
            {
                if (remember) printed.Add(line);
                capture?.AppendLine(line);
                output.WriteLine(line);
                output.Flush();
            }
        }

        internal void OpenUri(Uri uri)
        {
            lock (gate) opened.Add(uri.ToString());
            Print("[abrir] " + uri);
        }

        /// <summary>Ends the app, as its process ends on a phone.</summary>
        public void End(string why)
        {
            if (Ended) return;
            Ended = true;
            Print("[fin] " + why);
            WhenEnded?.Invoke();
        }

        void ShowAlert(AlertArguments alert)
        {
            if (alert.Accept == null)
            {
                // One button: shown and, here, dismissed at once.
                Print($"[alerta] {alert.Title}: {alert.Message} [{alert.Cancel}]");
                alert.SetResult(false);
                return;
            }
            openAlert?.SetResult(false);
            openAlert = alert;
            openAlertText = $"[confirmar] {alert.Title}: {alert.Message} [ok: {alert.Accept}] [cancel: {alert.Cancel}]";
            Print(openAlertText);
        }

        /// <summary>The open confirmation (or awaited alert), or null.</summary>
        public string Pending => openAlertText ?? Dialogs?.Pending;

        /// <summary>The screen as the show command prints it.</summary>
        public string Show() => ReadScreen().Text;

        public Screen ReadScreen() => Ui.Invoke(() =>
        {
            if (Ended) return ScreenOf("(la app está cerrada)");
            PhonePlatform.CheckScreen();
            var screen = Screen.Read(App);
            if (Pending != null) screen.Lines.Add("[pendiente] " + Pending);
            return screen;
        });

        static Screen ScreenOf(string line)
        {
            var screen = new Screen();
            screen.Lines.Add(line);
            return screen;
        }

        /// <summary>The page on screen.</summary>
        public Page CurrentPage => Ui.Invoke(() => App == null ? null : Screen.Chain(App).LastOrDefault());

        /// <summary>Waits up to the timeout until the screen shows the text (or the phone printed it, since the previous command began).</summary>
        public bool Wait(string text, TimeSpan? timeout = null)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                if (Show().Contains(text, StringComparison.OrdinalIgnoreCase) || ShownSince(previousMark, text)) return true;
                if (clock.Elapsed > (timeout ?? TimeSpan.FromSeconds(20))) return false;
                Thread.Sleep(100);
            }
        }

        (int Printed, int Shown) Mark() => Ui.Invoke(() =>
        {
            lock (gate) return (printed.Count, Dialogs?.Shown.Count ?? 0);
        });

        bool ShownSince((int Printed, int Shown) mark, string text) => Ui.Invoke(() =>
        {
            List<string> lines;
            lock (gate) lines = printed.Skip(mark.Printed).ToList();
            if (Dialogs != null) lines.AddRange(Dialogs.Shown.Skip(mark.Shown));
            return lines.Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase));
        });

        /// <summary>
        /// Lets the app finish what the last command started, as a person waits for the screen to
        /// settle: until the UI thread is idle and no HTTP request or animation is under way
        /// (at most 10 s).
        /// </summary>
        public void Settle()
        {
            var clock = Stopwatch.StartNew();
            for (int quiet = 0; quiet < 3 && clock.Elapsed < TimeSpan.FromSeconds(10);)
            {
                Ui.Invoke(PhonePlatform.CheckScreen);
                Thread.Sleep(30);
                Ui.Drain();
                quiet = PhonePlatform.Busy ? 0 : quiet + 1;
            }
        }

        /// <summary>Runs one command line; returns what the phone printed meanwhile.</summary>
        public string Run(string line)
        {
            var capture = new StringBuilder();
            lock (gate) this.capture = capture;
            try
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) return "";
                var mark = Mark();
                if (Ended && line != "quit") Print("[?] la app está cerrada");
                else Execute(line);
                if (!line.StartsWith("wait ")) previousMark = mark;
            }
            catch (Exception e)
            {
                var inner = e is System.Reflection.TargetInvocationException { InnerException: { } x } ? x : e;
                Print($"[error] {inner.GetType().Name}: {inner.Message}");
                Console.Error.WriteLine(inner);
            }
            finally
            {
                lock (gate) this.capture = null;
            }
            return capture.ToString();
        }

        void Execute(string line)
        {
            var space = line.IndexOf(' ');
            var command = (space < 0 ? line : line[..space]).ToLowerInvariant();
            var rest = space < 0 ? "" : line[(space + 1)..].Trim();
            switch (command)
            {
                case "show":
                    Print(Show(), remember: false);
                    return;
                case "tap":
                    Tap(rest);
                    break;
                case "type":
                    {
                        var (n, text) = Split(rest);
                        OnField(n, field =>
                        {
                            field.SetValueFromRenderer(isFocusedKey, true);
                            field.Text = text;
                            field.SetValueFromRenderer(isFocusedKey, false);
                        });
                        break;
                    }
                case "enter":
                    OnField(rest, field =>
                    {
                        switch (field)
                        {
                            case Entry entry: entry.SendCompleted(); break;
                            case Editor editor: editor.SendCompleted(); break;
                            case SearchBar search: search.OnSearchButtonPressed(); break;
                        }
                    });
                    break;
                case "pick":
                    {
                        var (n, index) = Split(rest);
                        Ui.Invoke(() =>
                        {
                            var pickers = ReadScreen().Pickers;
                            if (!int.TryParse(n, out var k) || k < 1 || k > pickers.Count) { Print($"[?] no hay selector {n}"); return; }
                            var picker = pickers[k - 1];
                            var count = picker.ItemsSource?.Count ?? picker.Items.Count;
                            if (!int.TryParse(index, out var i) || i < 0 || i >= count) { Print($"[?] el selector {n} no tiene la opción {index}"); return; }
                            picker.SelectedIndex = i;
                        });
                        break;
                    }
                case "toggle":
                    Ui.Invoke(() =>
                    {
                        var switches = ReadScreen().Switches;
                        if (!int.TryParse(rest, out var k) || k < 1 || k > switches.Count) { Print($"[?] no hay interruptor {rest}"); return; }
                        switches[k - 1].IsToggled = !switches[k - 1].IsToggled;
                    });
                    break;
                case "menu":
                    Ui.Invoke(() =>
                    {
                        if (Screen.Chain(App).OfType<MasterDetailPage>().FirstOrDefault() is MasterDetailPage md) md.IsPresented = true;
                        else Print("[?] esta pantalla no tiene menú");
                    });
                    break;
                case "back":
                    Ui.Invoke(Back);
                    break;
                case "ok":
                case "cancel":
                    Ui.Invoke(() => Answer(command == "ok"));
                    break;
                case "wait":
                    if (rest.Length == 0) Print("[?] wait necesita un texto");
                    else if (!Wait(rest)) Print($"[?] no apareció \"{rest}\" en 20 s");
                    break;
                case "quit":
                    End("quit");
                    return;
                default:
                    Print($"[?] orden desconocida: {line} (show, tap, type, enter, pick, toggle, menu, back, ok, cancel, wait, quit)");
                    return;
            }
            Settle();
        }

        static (string, string) Split(string rest)
        {
            var space = rest.IndexOf(' ');
            return space < 0 ? (rest, "") : (rest[..space], rest[(space + 1)..]);
        }

        void OnField(string n, Action<InputView> action) => Ui.Invoke(() =>
        {
            var fields = ReadScreen().Fields;
            if (!int.TryParse(n, out var k) || k < 1 || k > fields.Count) { Print($"[?] no hay campo {n}"); return; }
            action(fields[k - 1]);
        });

        /// <summary>tap TEXT [N]: the N-th thing on screen that shows TEXT (exactly, else within a longer text).</summary>
        void Tap(string rest)
        {
            var n = 1;
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 1 && int.TryParse(words[^1], out var k) && k > 0)
            {
                n = k;
                rest = string.Join(' ', words[..^1]);
            }
            Ui.Invoke(() =>
            {
                var targets = ReadScreen().Targets;
                var matches = targets.Where(t => string.Equals(t.Text, rest, StringComparison.OrdinalIgnoreCase)).ToList();
                if (matches.Count == 0)
                    matches = targets.Where(t => t.Text.Contains(rest, StringComparison.OrdinalIgnoreCase)).ToList();
                if (rest.Length == 0 || matches.Count < n) { Print($"[?] no hay nada que tocar con \"{rest}\"" + (n > 1 ? $" ({n}º)" : "")); return; }
                matches[n - 1].Tap();
            });
        }

        void Answer(bool ok)
        {
            if (openAlert != null)
            {
                var alert = openAlert;
                openAlert = null;
                openAlertText = null;
                alert.SetResult(ok);
            }
            else if (Dialogs?.Pending != null)
                Dialogs.Answer(ok);
            else
                Print("[?] no hay ninguna pregunta abierta");
        }

        /// <summary>The back button: the page on top may handle it; else its modal or navigation stack pops; at the root the app ends.</summary>
        void Back()
        {
            var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
            var target = modal ?? App.MainPage;
            if (target.SendBackButtonPressed()) return;
            if (modal != null)
            {
                App.MainPage.Navigation.PopModalAsync();
                return;
            }
            var navigation = Enumerable.Reverse(Screen.Chain(App)).OfType<NavigationPage>().FirstOrDefault(p => p.Navigation.NavigationStack.Count > 1);
            if (navigation != null) navigation.PopAsync();
            else
            {
                try { App.SendSleep(); } catch (Exception) { }
                End("atrás en la pantalla inicial: la app se cierra");
            }
        }
    }
}
