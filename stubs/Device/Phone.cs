// The phone stand-in: what an Android phone and Xamarin.Forms' platform part do for the app
// (platform services, one UI thread, the app's platform classes, push, dialogs) and a text
// screen with typed commands. Program.Main and the tests drive it through this class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using Local;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LocalDevice
{
    public static class Phone
    {
        /// <summary>Gets every line the device prints, as it prints it (the console for Program).</summary>
        public static Action<string> Echo;

        public static bool Running { get; private set; }

        static UiLoop Loop;
        static ScreenWalker Walker;
        static PhoneServices Services;
        static Application App0;
        static Dictionary<FieldInfo, object> AppStatics;
        static CancellationTokenSource PushStop;
        static readonly List<Dialog> Dialogs = new List<Dialog>();
        static readonly List<IDictionary<string, object>> Pushes = new List<IDictionary<string, object>>();
        static readonly StringBuilder Output = new StringBuilder();
        static readonly object DialogSubscriber = new object();
        static bool SubscribedF;

        class Dialog
        {
            public string Line;
            public Func<string, bool> Answer;
        }

        /// <summary>
        /// Switches the phone on with a fresh app: platform init, registrations, settings from the
        /// environment, new App() and OnStart on the UI thread, then waits until it is idle.
        /// </summary>
        public static void Start()
        {
            if (Running)
                Stop();

            string Server = (Environment.GetEnvironmentVariable("LOCAL_SERVER") ?? "").TrimEnd('/');
            if (Server == "")
                Server = "http://127.0.0.1:5080";

            lock (Dialogs)
                Dialogs.Clear();
            Pushes.Clear();
            Plugin.Media.CrossMedia.NextPhoto = null;
            Plugin.Geolocator.CrossGeolocator.Reset();
            CrossFirebasePushNotification.Reset();
            // Contacts permission starts out granted, whereas Android asks the user at run time.
            Plugin.Contacts.CrossContacts.GrantedF = true;
            Xamarin.Essentials.PhoneScreen.Show = Print;

            Loop = new UiLoop { Error = PrintError };
            Walker = new ScreenWalker();
            Loop.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(Loop);
                Device.Info = new PhoneInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Ticker.SetDefault(null);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new Properties());
                Services = new PhoneServices();
                DependencyService.RegisterSingleton<Interface0>(Services);
                DependencyService.RegisterSingleton<Interfaces.IMedia>(new PhoneMedia());
                Subscribe();

                // Every endpoint the app keeps in Constants, and the S3 endpoint set through
                // AWS_ENDPOINT_URL_S3, is placed under the one Server.
                Constants.UrlRest = Server + "/italkservice.asmx";
                Constants.UrlRestLive = Server + "/live_server_0/liveservice.asmx";
                Constants.UrlAws = Server + "/app-bucket1";
                Constants.UrlAwsFile = Constants.UrlAws + "/file";
                Constants.UrlAwsSettings = Constants.UrlAws + "/settings";
                Constants.UrlGooglePlace = Server + "/maps/api/place";
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", Server);

                // A second start in the same process gets the app's static state fresh: a static
                // constructor runs once, so App's first values are kept and put back.
                if (AppStatics == null)
                    AppStatics = typeof(App).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                        .Where(x => !x.IsLiteral && !x.IsInitOnly).ToDictionary(x => x, x => x.GetValue(null) is Array A ? A.Clone() : x.GetValue(null));
                else
                    foreach (var Pair in AppStatics)
                        Pair.Key.SetValue(null, Pair.Value is Array A ? A.Clone() : Pair.Value);
                App0 = new App();
                Loop.Drained = Walker.Track;
                App0.SendStart();
            });
            Running = true;

            PushStop = new CancellationTokenSource();
            var PushThread = new Thread(() => PushPoll(Server, Loop, PushStop.Token)) { IsBackground = true, Name = "Push" };
            PushThread.Start();
            Loop.WaitIdle(Waiting);
        }

        /// <summary>Switches the phone off: the app goes to sleep (OnSleep), then the UI thread stops.</summary>
        public static void Stop()
        {
            if (!Running)
                return;
            try
            {
                Loop.Invoke(() => App0.SendSleep());
                Loop.WaitIdle(Waiting, 10000);
            }
            finally
            {
                Running = false;
                PushStop.Cancel();
                Loop.Stop();
            }
        }

        /// <summary>Runs Action0 on the UI thread, then waits until the app is idle.</summary>
        public static void Run(Action Action0)
        {
            Loop.Invoke(Action0);
            Loop.WaitIdle(Waiting);
        }

        /// <summary>Runs Func0 on the UI thread, waits until the app is idle and gives Func0's result.</summary>
        public static T Run<T>(Func<T> Func0)
        {
            T Result = default;
            Run(() => { Result = Func0(); });
            return Result;
        }

        /// <summary>Polls Condition on the UI thread until it holds or TimeoutMs pass.</summary>
        public static bool WaitFor(Func<bool> Condition, int TimeoutMs)
        {
            long Start0 = Environment.TickCount64;
            while (true)
            {
                bool Done = false;
                Loop.Invoke(() => Done = Condition());
                if (Done)
                    return true;
                if (Environment.TickCount64 - Start0 > TimeoutMs)
                    return false;
                Thread.Sleep(50);
            }
        }

        /// <summary>The screen now, once the app is idle.</summary>
        public static string Screen()
        {
            Loop.WaitIdle(Waiting);
            return Render();
        }

        /// <summary>Runs one command, waits until idle and returns what was printed since the last call, the screen last.</summary>
        public static string Do(string Command)
        {
            if (!Running)
                Print("[device] the phone is off");
            else
            {
                try
                {
                    Execute(Command.Trim());
                }
                catch (CommandException X)
                {
                    Print("[device] " + X.Message);
                }
                catch (Exception X)
                {
                    PrintError(X);
                }
                if (Running)
                {
                    Loop.WaitIdle(Waiting);
                    try
                    {
                        Print(Render());
                    }
                    catch (Exception X)
                    {
                        PrintError(X);
                    }
                }
            }
            lock (Output)
            {
                string Text0 = Output.ToString();
                Output.Clear();
                return Text0;
            }
        }

        /// <summary>An exception the app did not catch (on a phone the app would crash).</summary>
        static void PrintError(Exception X) =>
            Print("[error] " + X.GetType().Name + ": " + X.Message + " " + X.StackTrace?.Split('\n').FirstOrDefault()?.Trim());

        internal static void Print(string Line)
        {
            lock (Output)
                Output.AppendLine(Line);
            Echo?.Invoke(Line);
        }

        static string Render()
        {
            string Text0 = null;
            Loop.Invoke(() =>
            {
                List<string> Lines;
                lock (Dialogs)
                    Lines = Dialogs.Select(x => x.Line).Reverse().ToList();
                Text0 = Walker.Render(Lines, Pushes);
            });
            return Text0;
        }

        static bool Waiting()
        {
            lock (Dialogs)
                return Dialogs.Count > 0;
        }

        class CommandException : Exception
        {
            public CommandException(string Message) : base(Message)
            {
            }
        }

        static void Execute(string Command)
        {
            string[] Part = Command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string Verb = Part.Length > 0 ? Part[0].ToLowerInvariant() : "show";
            string Rest = Part.Length > 1 ? Part[1].Trim() : "";

            // On a phone, a modal dialog keeps touches from reaching the page beneath it, so these
            // verbs are refused while a dialog waits. Answer, photo, move, grant, revoke, show and
            // quit still run.
            if (Waiting() && new[] { "tap", "type", "pick", "toggle", "row", "scroll", "pull", "menu" }.Contains(Verb))
                throw new CommandException("a dialog is open: answer it first");

            switch (Verb)
            {
                case "show":
                    break;
                case "quit":
                    Stop();
                    Print("[device] off");
                    break;
                case "tap":
                    Loop.Invoke(() => Tap(Item(Rest)));
                    break;
                case "type":
                {
                    string[] Part1 = Rest.Split(' ', 2);
                    var Item0 = Item(Part1[0]);
                    if (!(Item0.Target is InputView))
                        throw new CommandException(Part1[0] + " is no entry");
                    var View0 = (VisualElement)Item0.Target;
                    if (!View0.IsEnabled || ((InputView)View0).IsReadOnly)
                        throw new CommandException(Part1[0] + " is disabled");
                    Loop.Invoke(() => Walker.Focus(View0, true));
                    Loop.WaitIdle(Waiting);
                    // The whole text is set in one assignment, so the entry raises a single
                    // TextChanged, whereas typing on a phone changes the text once per key. A
                    // literal \n in the command becomes a line break.
                    Loop.Invoke(() => ((InputView)View0).Text = Part1.Length > 1 ? Part1[1].Replace("\\n", "\n") : "");
                    break;
                }
                case "pick":
                {
                    string[] Part1 = Rest.Split(' ', 2);
                    if (!(Item(Part1[0]).Target is Picker Picker0))
                        throw new CommandException(Part1[0] + " is no picker");
                    if (Part1.Length < 2 || !int.TryParse(Part1[1], out int Index) || Index < -1 || Index >= Picker0.Items.Count)
                        throw new CommandException("pick N INDEX: INDEX from 0 to " + (Picker0.Items.Count - 1));
                    Loop.Invoke(() => Picker0.SelectedIndex = Index);
                    break;
                }
                case "toggle":
                {
                    var Target = Item(Rest).Target;
                    if (Target is Switch Switch0)
                        Loop.Invoke(() => Switch0.IsToggled = !Switch0.IsToggled);
                    else if (Target is CheckBox Check0)
                        Loop.Invoke(() => Check0.IsChecked = !Check0.IsChecked);
                    else
                        throw new CommandException(Rest + " is no switch");
                    break;
                }
                case "row":
                {
                    var Item0 = Item(Rest);
                    if (Item0.Kind != "row")
                        throw new CommandException(Rest + " is no list row");
                    Loop.Invoke(() => RowTap(Item0.List, Item0.Row));
                    break;
                }
                case "scroll":
                {
                    var List0 = Item(Rest).List ?? throw new CommandException(Rest + " is no list");
                    bool Moved = false;
                    Loop.Invoke(() => Moved = Walker.Scroll(List0));
                    if (!Moved)
                        Print("[device] the end of the list");
                    break;
                }
                case "pull":
                {
                    var List0 = Item(Rest).List ?? throw new CommandException(Rest + " is no list");
                    if (!List0.IsPullToRefreshEnabled)
                        throw new CommandException("this list has no pull to refresh");
                    Loop.Invoke(() => List0.SendRefreshing());
                    break;
                }
                case "answer":
                    Loop.Invoke(() => Answer(Rest));
                    break;
                case "photo":
                {
                    string Path0 = Path.GetFullPath(Rest);
                    if (!File.Exists(Path0))
                        throw new CommandException("no such file: " + Path0);
                    Plugin.Media.CrossMedia.NextPhoto = Path0;
                    Print("[device] the next gallery pick or camera shot gives " + Path0);
                    break;
                }
                case "move":
                {
                    string[] Part1 = Rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (Part1.Length != 2 || !double.TryParse(Part1[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double Latitude)
                        || !double.TryParse(Part1[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double Longitude))
                        throw new CommandException("move LAT LON");
                    Loop.Invoke(() => Plugin.Geolocator.CrossGeolocator.Move(Latitude, Longitude));
                    Print("[device] at " + Latitude.ToString(CultureInfo.InvariantCulture) + " " + Longitude.ToString(CultureInfo.InvariantCulture));
                    break;
                }
                case "revoke":
                case "grant":
                {
                    string Name = Rest.ToLowerInvariant();
                    if (!PhoneServices.Names.Contains(Name))
                        throw new CommandException(Verb + " NAME: one of " + string.Join(", ", PhoneServices.Names));
                    Loop.Invoke(() => Services.Set(Name, Verb == "grant"));
                    Print("[device] " + Name + " " + (Verb == "grant" ? "granted" : "revoked"));
                    break;
                }
                case "menu":
                    Loop.Invoke(() =>
                    {
                        if (!(Application.Current.MainPage is FlyoutPage Flyout))
                            throw new CommandException("this app has no side menu");
                        Flyout.IsPresented = !Flyout.IsPresented;
                    });
                    break;
                default:
                    throw new CommandException("unknown command; commands: show, tap N, type N TEXT, pick N INDEX, toggle N, row N, scroll N, pull N, "
                        + "answer TEXT, photo PATH, move LAT LON, revoke NAME, grant NAME, menu, quit");
            }
        }

        static ScreenItem Item(string Number)
        {
            if (!int.TryParse(Number, out int N) || N < 1 || N > Walker.Items.Count)
                throw new CommandException("no element " + Number + " on the screen");
            return Walker.Items[N - 1];
        }

        static void Tap(ScreenItem Item0)
        {
            switch (Item0.Target)
            {
                case IDictionary<string, object> Push:
                    Pushes.Remove(Push);
                    CrossFirebasePushNotification.Open(Push);
                    return;
                case Cell _:
                    RowTap(Item0.List, Item0.Row);
                    return;
                case MenuItem Action0:
                    ((IMenuItemController)Action0).Activate();
                    return;
                case ListView _:
                    throw new CommandException("a list: use row N, scroll N or pull N");
            }

            var View0 = (VisualElement)Item0.Target;
            if (!View0.IsEnabled)
                throw new CommandException("disabled");
            switch (View0)
            {
                case Button Button0 when !Button0.GestureRecognizers.Any():
                    Button0.SendClicked();
                    return;
                case InputView _:
                    Walker.Focus(View0, true);
                    return;
                case Switch Switch0:
                    Switch0.IsToggled = !Switch0.IsToggled;
                    return;
                case CheckBox Check0:
                    Check0.IsChecked = !Check0.IsChecked;
                    return;
                case Picker _:
                    throw new CommandException("a picker: use pick N INDEX");
            }

            // A tap goes to the nearest view that takes taps, else to the list row it lies in.
            for (Element Element0 = View0; Element0 != null; Element0 = Element0.Parent)
            {
                if (Element0 is Page)
                    break;
                if (Element0 is View Tapped && Tapped.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    var Taps = Tapped.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    // Only recognizers that need one tap fire. When every recognizer needs more
                    // taps, one tap fires them all, whereas on a phone a double-tap recognizer
                    // waits for its second tap.
                    foreach (var Tap0 in Taps.Any(x => x.NumberOfTapsRequired <= 1) ? Taps.Where(x => x.NumberOfTapsRequired <= 1) : Taps)
                        Tap0.SendTapped(Tapped);
                    return;
                }
                if (Element0 is Cell && Item0.List != null)
                {
                    RowTap(Item0.List, Item0.Row);
                    return;
                }
            }
            Print("[device] nothing happens");
        }

        static void RowTap(ListView List0, int Row)
        {
            var Cell0 = ((ITemplatedItemsView<Cell>)List0).TemplatedItems[Row];
            if (!Cell0.IsEnabled)
                throw new CommandException("the row is disabled");
            List0.NotifyRowTapped(Row, Cell0);
        }

        static void AddDialog(string Line, Func<string, bool> Answer0)
        {
            lock (Dialogs)
                Dialogs.Add(new Dialog { Line = Line, Answer = Answer0 });
            Print(Line);
        }

        static bool Same(string A, string B) => A != null && string.Equals(A.Trim(), B.Trim(), StringComparison.OrdinalIgnoreCase);

        static string Join(params string[] Texts) => string.Join(": ", Texts.Where(x => !string.IsNullOrEmpty(x)));

        static string Buttons(params string[] Names) => "  {" + string.Join(" | ", Names.Where(x => !string.IsNullOrEmpty(x))) + "}";

        /// <summary>Shows the app's alerts, action sheets and prompts, as the platform does.</summary>
        static void Subscribe()
        {
            if (SubscribedF)
                return;
            SubscribedF = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(DialogSubscriber, Page.AlertSignalName, (Page0, A) =>
                AddDialog("[alert] " + Join(A.Title, A.Message) + Buttons(A.Accept, A.Cancel), Text0 =>
                {
                    if (Same(A.Accept, Text0))
                        A.SetResult(true);
                    else if (Same(A.Cancel, Text0))
                        A.SetResult(false);
                    else
                        return false;
                    return true;
                }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(DialogSubscriber, Page.ActionSheetSignalName, (Page0, A) =>
            {
                var Choices = (A.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { A.Destruction, A.Cancel }).Where(x => !string.IsNullOrEmpty(x)).ToList();
                AddDialog("[sheet] " + A.Title + Buttons(Choices.ToArray()), Text0 =>
                {
                    string Choice = Choices.FirstOrDefault(x => Same(x, Text0));
                    if (Choice == null)
                        return false;
                    A.SetResult(Choice);
                    return true;
                });
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(DialogSubscriber, Page.PromptSignalName, (Page0, A) =>
                AddDialog("[prompt] " + Join(A.Title, A.Message) + " (" + (A.InitialValue ?? A.Placeholder) + ")"
                    + "  {answer the text, or " + A.Cancel + "}", Text0 =>
                {
                    // Accept is neither shown nor matched. Any answer other than the Cancel text,
                    // even the accept word itself, becomes the entered text.
                    A.SetResult(Same(A.Cancel, Text0) ? null : Text0);
                    return true;
                }));
        }

        /// <summary>
        /// The newest dialog is answered first. A choice that matches nothing puts the dialog back
        /// at the end of the list, where it is still the newest.
        /// </summary>
        static void Answer(string Text0)
        {
            Dialog Dialog0;
            lock (Dialogs)
                Dialog0 = Dialogs.LastOrDefault();
            if (Dialog0 == null)
                throw new CommandException("no dialog is open");
            lock (Dialogs)
                Dialogs.Remove(Dialog0);
            if (!Dialog0.Answer(Text0))
            {
                lock (Dialogs)
                    Dialogs.Add(Dialog0);
                throw new CommandException("no such choice: " + Text0);
            }
        }

        /// <summary>The push service: about once a second takes the server's queue for this device's token.</summary>
        static void PushPoll(string Server, UiLoop Loop0, CancellationToken Token)
        {
            // Pushes arrive by polling the server about once a second, not through a push channel,
            // so a note can reach the app a second or more late. A missing token or server only
            // makes one poll fail, and the next poll tries again.
            using (var Client = new HttpClient { Timeout = TimeSpan.FromSeconds(3) })
                while (!Token.WaitHandle.WaitOne(1000))
                {
                    try
                    {
                        string Url = Server + "/push/" + Uri.EscapeDataString(CrossFirebasePushNotification.Current.Token);
                        using (var Json = JsonDocument.Parse(Client.GetStringAsync(Url, Token).GetAwaiter().GetResult()))
                            foreach (var Note in Json.RootElement.EnumerateArray())
                            {
                                // String values are kept as text and every other JSON value as its
                                // raw JSON. So numbers and booleans reach the app as strings such
                                // as 42 or true.
                                IDictionary<string, object> Data = Note.EnumerateObject().ToDictionary(x => x.Name,
                                    x => (object)(x.Value.ValueKind == JsonValueKind.String ? x.Value.GetString() : x.Value.GetRawText()));
                                Loop0.Post(_ =>
                                {
                                    // A note queued before Stop is dropped, so a phone that has
                                    // been switched off shows no late pushes.
                                    if (Token.IsCancellationRequested)
                                        return;
                                    Pushes.Add(Data);
                                    Print("[push] " + ScreenWalker.Value(Data, "Title") + ": " + ScreenWalker.Value(Data, "Body"));
                                    CrossFirebasePushNotification.Receive(Data);
                                }, null);
                            }
                    }
                    catch (Exception)
                    {
                        // No server, or it is starting: the next poll tries again.
                    }
                }
        }
    }
}
