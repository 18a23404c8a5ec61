// Stand-in for the phone that hosts the app: a console program that draws nothing. It is the
// host's part and no more: the platform, one UI thread, alerts, toasts, what a phone's platform
// project registers for the app, the screen as text and the commands a user types.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TOWNSHIP_APP;
using TOWNSHIP_APP.Helpers;
using TOWNSHIP_APP.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CheckBox = XLabs.Forms.Controls.CheckBox;

namespace TownshipPhone
{
    public sealed class Phone : IDisposable
    {
        static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(60);

        readonly TextWriter output;
        readonly object outputLock = new object();
        readonly UiThread ui;
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        Screen screen;

        Phone(bool tablet, TextWriter output)
        {
            this.output = output;
            ui = new UiThread(e => Print("exception: " + e.GetType().Name + ": " + e.Message));
            ui.Invoke(() =>
            {
                Device.PlatformServices = new PhonePlatform(ui, Print);
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new PhoneSystemResources());
                DependencyService.RegisterSingleton<IMessage>(new PhoneMessage(Print));
                DependencyService.RegisterSingleton<Compare>(new PhoneStoreVersion());
                DependencyService.RegisterSingleton<IFiles>(new PhoneFiles());
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => alerts.Add(alert));
                if (Settings.DEVICE_ID == "")
                    Settings.DEVICE_ID = Guid.NewGuid().ToString("N");

                App = new App();
                App.SendStart();
                return true;
            });
        }

        /// <summary>The application the phone hosts.</summary>
        public App App { get; private set; }

        /// <summary>The page shown: the top popup, else the menu if it is open, else the current page.</summary>
        public Page Page
        {
            get { return ui.Invoke(CurrentPage); }
        }

        /// <summary>The screen last printed.</summary>
        public string ScreenText
        {
            get { return screen?.Text ?? ""; }
        }

        /// <summary>
        /// Starts the app as a phone's host does (a tablet with tablet set) and prints its first
        /// screen once it is idle.
        /// </summary>
        public static Phone Start(bool tablet, TextWriter output)
        {
            var phone = new Phone(tablet, output);
            phone.Show();
            return phone;
        }

        public void Dispose()
        {
            ui.Invoke(() =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                return true;
            });
            ui.Stop();
        }

        void Print(string line)
        {
            lock (outputLock)
                output.WriteLine(line);
        }

        /// <summary>Runs one command line, waits until the app is idle and prints the screen.</summary>
        public string Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return ScreenText;
            try
            {
                ui.Invoke(() =>
                {
                    Run(words);
                    return true;
                });
            }
            catch (Exception e)
            {
                Print("error: " + e.Message);
            }
            return Show();
        }

        /// <summary>Runs an action on the UI thread and waits until the app is idle again.</summary>
        public void Do(Action action)
        {
            ui.Invoke(() =>
            {
                action();
                return true;
            });
            WaitIdle();
        }

        /// <summary>Reads from the app on the UI thread.</summary>
        public T Get<T>(Func<T> read)
        {
            return ui.Invoke(read);
        }

        /// <summary>The element of that name on the page shown, visible or not.</summary>
        public Element Find(string name)
        {
            return ui.Invoke(() => Screen.Find(CurrentPage(), name));
        }

        public string Show()
        {
            WaitIdle();
            string text = ui.Invoke(() =>
            {
                Page page = CurrentPage();
                string title = page == (App.MainPage as MasterDetailPage)?.Master ? "Menu" : (string.IsNullOrEmpty(page.Title) ? "" : page.Title + " ") + "[" + page.GetType().Name + "]";
                screen = new Screen(page, title, alerts);
                return screen.Text;
            });
            lock (outputLock)
                output.Write(text);
            return text;
        }

        /// <summary>
        /// Waits until no work is queued on the UI thread and every running handler is waiting on
        /// an open alert.
        /// </summary>
        void WaitIdle()
        {
            var watch = Stopwatch.StartNew();
            int quiet = 0;
            while (quiet < 3 && watch.Elapsed < IdleTimeout)
            {
                bool idle = ui.Invoke(() => !EnableShownPages() && ui.Queued == 0 && ui.Operations <= alerts.Count);
                quiet = idle ? quiet + 1 : 0;
                Thread.Sleep(15);
            }
        }

        /// <summary>
        /// Marks the pages shown as enabled on the platform, so that their alerts reach the phone;
        /// true when one was not yet.
        /// </summary>
        bool EnableShownPages()
        {
            bool changed = false;
            for (Page page = CurrentPage(); page != null; page = page.Parent as Page)
            {
                changed |= !page.IsPlatformEnabled;
                page.IsPlatformEnabled = true;
            }
            return changed;
        }

        Page CurrentPage()
        {
            Page main = App.MainPage;
            IReadOnlyList<Page> modal = main.Navigation.ModalStack;
            if (modal.Count > 0)
                return modal[modal.Count - 1];
            if (main is MasterDetailPage master)
                return master.IsPresented ? master.Master : Shown(master.Detail);
            return Shown(main);
        }

        static Page Shown(Page page)
        {
            return page is NavigationPage navigation ? navigation.CurrentPage : page;
        }

        ScreenItem Item(string number)
        {
            if (screen == null || !int.TryParse(number, out int n) || n < 1 || n > screen.Items.Count)
                throw new ArgumentException("no element " + number + " on the screen");
            return screen.Items[n - 1];
        }

        static string Rest(string[] words)
        {
            return words.Length > 2 ? words[2] : "";
        }

        void Run(string[] words)
        {
            switch (words[0])
            {
                case "type":
                    Type(Item(words[1]).Element, Rest(words));
                    break;
                case "tap":
                    Tap(Item(words[1]));
                    break;
                case "pick":
                    ((Picker)Item(words[1]).Element).SelectedIndex = int.Parse(Rest(words));
                    break;
                case "toggle":
                    Toggle(Item(words[1]).Element);
                    break;
                case "date":
                    ((DatePicker)Item(words[1]).Element).Date = DateTime.ParseExact(Rest(words), "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    break;
                case "time":
                    ((TimePicker)Item(words[1]).Element).Time = TimeSpan.ParseExact(Rest(words), @"hh\:mm", CultureInfo.InvariantCulture);
                    break;
                case "back":
                    Back();
                    break;
                case "menu":
                    ((MasterDetailPage)App.MainPage).IsPresented = true;
                    break;
                case "answer":
                    Answer(words.Length > 1 && words[1] == "yes");
                    break;
                case "sms":
                    SmsReceiver.Receive(string.Join(" ", words.Skip(1)));
                    break;
                case "show":
                    break;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        }

        public static void Type(Element element, string text)
        {
            if (element is InputView input && input.IsEnabled)
                input.Text = text;
            else
                throw new ArgumentException("can't type into that");
        }

        public static void Toggle(Element element)
        {
            if (element is Switch toggle && toggle.IsEnabled)
                toggle.IsToggled = !toggle.IsToggled;
            else if (element is CheckBox checkBox && checkBox.IsEnabled)
                checkBox.Checked = !checkBox.Checked;
            else
                throw new ArgumentException("can't toggle that");
        }

        /// <summary>A button's click, a list row's tap, or the tap gestures of an element.</summary>
        public static void Tap(Element element)
        {
            Tap(new ScreenItem { Element = element });
        }

        static void Tap(ScreenItem item)
        {
            if (item.List != null)
            {
                item.List.NotifyRowTapped(item.Row, item.Cell);
                return;
            }
            if (item.Element is VisualElement visual && !visual.IsEnabled)
                throw new ArgumentException("that is disabled");
            if (item.Element is Button button)
            {
                button.SendClicked();
                return;
            }
            var view = item.Element as View;
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps == null || taps.Count == 0)
            {
                Toggle(item.Element);
                return;
            }
            foreach (TapGestureRecognizer tap in taps)
                tap.SendTapped(view);
        }

        void Answer(bool yes)
        {
            if (alerts.Count == 0)
                throw new ArgumentException("no alert is open");
            AlertArguments alert = alerts[alerts.Count - 1];
            alerts.Remove(alert);
            alert.SetResult(yes && alert.Accept != null);
        }

        /// <summary>
        /// The phone's back button: the page may handle it, else the top popup closes, the menu
        /// closes or the page shown is popped.
        /// </summary>
        void Back()
        {
            Page main = App.MainPage;
            if (CurrentPage().SendBackButtonPressed())
                return;
            if (main.Navigation.ModalStack.Count > 0)
                main.Navigation.PopModalAsync();
            else if (main is MasterDetailPage master && master.IsPresented)
                master.IsPresented = false;
            else if (main is MasterDetailPage detail && detail.Detail.Navigation.NavigationStack.Count > 1)
                detail.Detail.Navigation.PopAsync();
        }
    }
}
