// Stand-in for the phone: starts the Xamarin.Forms app on the stand-in platform, shows its pages
// as a phone does (the main page first, then the top modal; pushes, pops and tab changes make
// pages appear and disappear), answers alerts and scroll requests, and takes touch as text
// commands, one a line, each run once the app is idle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TextDevice
{
    public static class Phone
    {
        static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(120);
        static readonly List<Page> modals = new();
        static readonly HashSet<ScrollView> scrollViews = new();
        static List<Page> shown = new();
        static UiThread ui;
        static Application app;

        /// <summary>
        /// Starts the device, runs the app that createApp makes on its UI thread, then runs the
        /// commands of input until quit or the end of input.
        /// </summary>
        public static void Run(Func<Application> createApp, TextReader input)
        {
            // An app's home on a phone is its own folder, with a Documents folder in it.
            string home = Xamarin.Essentials.FileSystem.AppDataDirectory;
            Environment.SetEnvironmentVariable("DEVICE_HOME", home);
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            ui = new UiThread();
            Device.PlatformServices = new PlatformServices(ui);
            Device.Info = new ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            ui.Drained = Reconcile;
            ui.Send(_ =>
            {
                app = createApp();
                app.NavigationProxy.Inner = new ModalNavigation();
                app.PropertyChanged += (sender, e) =>
                {
                    // A new main page gets a new platform, which starts with no modal pages.
                    if (e.PropertyName == nameof(Application.MainPage))
                        modals.Clear();
                };
                MessagingCenter.Subscribe<Page, AlertArguments>(app, Page.AlertSignalName, (page, alert) =>
                {
                    Console.WriteLine("ALERT " + alert.Title + " | " + alert.Message + " | " + (alert.Accept ?? alert.Cancel));
                    // In this stub the alert is answered without input on the next UI turn: true
                    // when it has an accept button, otherwise false. On a real device, the result
                    // waits until the user taps a button.
                    ui.Post(__ => alert.SetResult(alert.Accept != null), null);
                });
                app.SendStart();
                shown = Chain(app.MainPage);
                foreach (var page in shown)
                    page.IsPlatformEnabled = true;
                app.MainPage.SendAppearing();
                Reconcile();
            }, null);

            while (true)
            {
                if (!ui.WaitIdle(IdleTimeout))
                    Console.WriteLine("BUSY: the app did not become idle");
                string line = input.ReadLine();
                if (line == null)
                    break;
                line = line.TrimEnd('\r');
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                if (line.StartsWith("wait ", StringComparison.Ordinal))
                    Thread.Sleep(int.Parse(line.Substring(5), CultureInfo.InvariantCulture));
                else
                    ui.Send(_ => Execute(line), null);
            }
            Console.Out.Flush();
        }

        static void Execute(string line)
        {
            var words = line.Split(' ', 2);
            var argument = words.Length > 1 ? words[1] : "";
            var page = shown.Last();
            switch (words[0])
            {
                case "screen":
                    Screen.Print(shown);
                    break;
                case "tap":
                    if (!Screen.Tap(shown, argument))
                        Console.WriteLine("NOT FOUND " + argument);
                    break;
                case "type":
                    {
                        var parts = argument.Split(' ', 2);
                        if (Screen.Find(page, parts[0]) is InputView view)
                            view.Text = parts.Length > 1 ? parts[1] : "";
                        else
                            Console.WriteLine("NOT FOUND " + parts[0]);
                        break;
                    }
                case "pick":
                    {
                        var parts = argument.Split(' ');
                        int index = int.Parse(parts[1], CultureInfo.InvariantCulture);
                        var target = Screen.Find(page, parts[0]);
                        if (target is ListView list)
                            list.SelectedItem = list.ItemsSource.Cast<object>().ElementAt(index);
                        else if (target is Picker picker)
                            picker.SelectedIndex = index;
                        else
                            Console.WriteLine("NOT FOUND " + parts[0]);
                        break;
                    }
                case "date":
                    {
                        var parts = argument.Split(' ');
                        if (Screen.Find(page, parts[0]) is DatePicker picker)
                            picker.Date = DateTime.ParseExact(parts[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        else
                            Console.WriteLine("NOT FOUND " + parts[0]);
                        break;
                    }
                case "back":
                    if (modals.Count > 0)
                    {
                        if (!modals.Last().SendBackButtonPressed())
                            app.NavigationProxy.PopModalAsync();
                    }
                    else if (!app.MainPage.SendBackButtonPressed())
                    {
                        Console.WriteLine("EXIT");
                        Console.Out.Flush();
                        Environment.Exit(0);
                    }
                    break;
                default:
                    Console.WriteLine("UNKNOWN COMMAND " + line);
                    break;
            }
            Reconcile();
        }

        /// <summary>
        /// Makes the pages that are no longer shown disappear and the newly shown ones appear,
        /// until what is shown stays the same; completes the scroll requests of the shown page.
        /// </summary>
        static void Reconcile()
        {
            while (true)
            {
                var chain = Chain(modals.Count > 0 ? modals.Last() : app.MainPage);
                if (chain.SequenceEqual(shown))
                    break;
                var before = shown;
                shown = chain;
                foreach (var page in chain)
                    page.IsPlatformEnabled = true;
                foreach (var page in before.Where(page => !chain.Contains(page)).Reverse())
                    page.SendDisappearing();
                foreach (var page in chain.Where(page => !before.Contains(page)))
                    page.SendAppearing();
            }
            // Each scroll request is finished on the next UI turn, and the scroll position is left
            // unchanged. On a device, Xamarin.Forms finishes a request only once the platform has
            // actually scrolled.
            foreach (var scrollView in Screen.Descendants(shown.Last()).OfType<ScrollView>().Where(scrollViews.Add))
                scrollView.ScrollToRequested += (sender, e) => ui.Post(_ => ((IScrollViewController)sender).SendScrollFinished(), null);
        }

        static List<Page> Chain(Page page)
        {
            var chain = new List<Page>();
            for (; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            return chain;
        }

        /// <summary>The platform's modal stack; a phone has no navigation outside a NavigationPage.</summary>
        sealed class ModalNavigation : INavigation
        {
            public IReadOnlyList<Page> ModalStack => modals.ToList();

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            /// <summary>
            /// animated is ignored in this stub, so no transition plays, unlike the platform's
            /// animated modal push.
            /// </summary>
            public Task PushModalAsync(Page page, bool animated)
            {
                modals.Add(page);
                page.IsPlatformEnabled = true;
                return Completed(page);
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = modals.Last();
                modals.RemoveAt(modals.Count - 1);
                return Completed(page);
            }

            /// <summary>As on a phone, the stack changes at once and the task completes afterwards.</summary>
            static Task<Page> Completed(Page page)
            {
                var completion = new TaskCompletionSource<Page>();
                ui.Post(_ => completion.SetResult(page), null);
                return completion.Task;
            }

            public void InsertPageBefore(Page page, Page before) => throw NoNavigationPage();

            public Task<Page> PopAsync() => throw NoNavigationPage();

            public Task<Page> PopAsync(bool animated) => throw NoNavigationPage();

            public Task PopToRootAsync() => throw NoNavigationPage();

            public Task PopToRootAsync(bool animated) => throw NoNavigationPage();

            public Task PushAsync(Page page) => throw NoNavigationPage();

            public Task PushAsync(Page page, bool animated) => throw NoNavigationPage();

            public void RemovePage(Page page) => throw NoNavigationPage();

            static InvalidOperationException NoNavigationPage() =>
                new InvalidOperationException("This navigation needs a NavigationPage.");
        }
    }
}
