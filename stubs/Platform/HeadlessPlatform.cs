// Stand-in for the phone's Xamarin.Forms platform (renderers): Forms.Init, the activity that loads the
// application, and what the renderers do towards Xamarin.Forms.Core (platform-enabling elements, sending
// appearing and disappearing, owning the modal stack, showing dialogs, the back button, sleep and resume).

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace KnowYourCustomer.Stubs.Platform
{
    /// <summary>
    /// The headless phone. <see cref="Init"/> installs it (the platform's Forms.Init), <see cref="LoadApplication"/>
    /// shows an app; its <see cref="Dispatcher"/> is the UI thread. Read-outs tell what the user would see.
    /// </summary>
    public sealed partial class HeadlessPlatform : INavigation, IDisposable
    {
        private readonly List<Page> _modals = new List<Page>();
        private readonly List<Page> _appeared = new List<Page>();
        private readonly HashSet<Page> _watched = new HashSet<Page>();
        private readonly List<Dialog> _dialogs = new List<Dialog>();
        private readonly List<Dialog> _pending = new List<Dialog>();
        private readonly List<Uri> _openedUris = new List<Uri>();
        private bool _syncing;
        private bool _syncAgain;
        private bool _asleep;

        private HeadlessPlatform()
        {
            Dispatcher = new HeadlessDispatcher { DescribeState = DescribeState };
        }

        /// <summary>The platform installed by the last <see cref="Init"/>.</summary>
        public static HeadlessPlatform Current { get; private set; }

        /// <summary>The UI thread; do UI work inside its Run, Invoke or RunUntil.</summary>
        public HeadlessDispatcher Dispatcher { get; }

        /// <summary>The application loaded by <see cref="LoadApplication"/>.</summary>
        public Application Application { get; private set; }

        /// <summary>
        /// Answers each dialog when it opens; by default it dismisses (alert false).
        /// Set a responder that leaves a dialog unanswered (or null) to keep dialogs pending.
        /// </summary>
        public Action<Dialog> Responder { get; set; } = dialog => dialog.Dismiss();

        /// <summary>Raised after a page was sent appearing (containers such as NavigationPage included).</summary>
        public event Action<Page> PageShown;

        /// <summary>Raised when a page opens a dialog, before the responder is asked.</summary>
        public event Action<Dialog> DialogShown;

        /// <summary>Raised when a dialog is answered.</summary>
        public event Action<Dialog> DialogAnswered;

        /// <summary>The modal pages, bottom first.</summary>
        public IReadOnlyList<Page> ModalStack => _modals.ToList();

        /// <summary>The visible page chain, outermost first: the top modal or MainPage, then down through CurrentPage.</summary>
        public IReadOnlyList<Page> VisiblePages
        {
            get
            {
                var chain = new List<Page>();
                for (Page page = _modals.LastOrDefault() ?? Application?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                {
                    chain.Add(page);
                }
                return chain;
            }
        }

        /// <summary>The innermost visible page of the top modal or MainPage; null before anything is shown.</summary>
        public Page CurrentPage => VisiblePages.LastOrDefault();

        /// <summary>Every dialog opened, oldest first.</summary>
        public IReadOnlyList<Dialog> Dialogs => _dialogs.ToList();

        /// <summary>The URIs handed to Device.OpenUri, oldest first.</summary>
        public IReadOnlyList<Uri> OpenedUris
        {
            get
            {
                lock (_openedUris)
                {
                    return _openedUris.ToList();
                }
            }
        }

        /// <summary>
        /// Installs a fresh headless platform (disposing the previous one): platform services, device info, idiom,
        /// flow direction, ticker, system styles, the Properties store, and the registrar over <paramref name="appAssemblies"/>
        /// (so their [assembly: Dependency] and [assembly: ExportFont] are found). Call it before touching any Xamarin.Forms type.
        /// </summary>
        public static HeadlessPlatform Init(params Assembly[] appAssemblies)
        {
            Current?.Dispose();
            var platform = new HeadlessPlatform();
            Device.PlatformServices = new HeadlessPlatformServices(platform);
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.SetFlags(Array.Empty<string>());
            Ticker.SetDefault(null);
            Registrar.ExtraAssemblies = appAssemblies;
            Registrar.RegisterAll(new[] { typeof(ExportFontAttribute) });
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
            DependencyService.Register<IDeserializer, HeadlessDeserializer>();
            DeviceServices.Register();
            MessagingCenter.Subscribe<Page, AlertArguments>(platform, Page.AlertSignalName, (page, a) =>
                platform.Open(new Dialog(page, a.Title, a.Message,
                    new[] { a.Accept, a.Cancel }, (d, answer) => platform.Answer(d, () => a.SetResult(answer)))));
            Current = platform;
            return platform;
        }

        /// <summary>Shows <paramref name="app"/> as the activity does: current application, navigation, start, then appearing.</summary>
        public void LoadApplication(Application app)
        {
            OnMain(() =>
            {
                Application = app;
                Application.SetCurrentApplication(app);
                app.NavigationProxy.Inner = this;
                app.PropertyChanged += OnAppPropertyChanged;
                app.DescendantAdded += OnDescendantAdded;
                app.SendStart();
                Sync();
            });
        }

        /// <summary>The app goes to the background: disappearing (innermost first), then OnSleep.</summary>
        public void Sleep()
        {
            OnMain(() =>
            {
                _asleep = true;
                foreach (Page page in Enumerable.Reverse(_appeared.ToList()))
                {
                    _appeared.Remove(page);
                    page.SendDisappearing();
                }
                Application.SendSleep();
            });
        }

        /// <summary>The app comes back: OnResume, then appearing.</summary>
        public void Resume()
        {
            OnMain(() =>
            {
                Application.SendResume();
                _asleep = false;
                Sync();
            });
        }

        /// <summary>
        /// The Android back key: the top modal (or MainPage) gets OnBackButtonPressed, which asks the current page
        /// first and pops if it is not handled. False means unhandled at the root (Android would close the activity).
        /// </summary>
        public bool SendBackButtonPressed()
        {
            bool handled = false;
            OnMain(() => handled = (_modals.LastOrDefault() ?? Application.MainPage)?.SendBackButtonPressed() ?? false);
            return handled;
        }

        /// <summary>Stops answering dialogs (MessagingCenter unsubscribe) and detaches from the application.</summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            if (Application != null)
            {
                Application.PropertyChanged -= OnAppPropertyChanged;
                Application.DescendantAdded -= OnDescendantAdded;
            }
            foreach (Page page in _watched)
            {
                page.PropertyChanged -= OnPagePropertyChanged;
            }
            if (Current == this)
            {
                Current = null;
            }
        }

        internal void RecordOpenedUri(Uri uri)
        {
            lock (_openedUris)
            {
                _openedUris.Add(uri);
            }
        }

        /// <summary>Runs app-facing work on the UI thread: directly when already pumping, else through Invoke.</summary>
        private void OnMain(Action action)
        {
            if (Dispatcher.IsPumping)
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Brings appearing in line with what is visible: pages that left get disappearing (innermost first),
        /// new ones appearing (outermost first). Re-entrant: navigation from those handlers goes round again.
        /// </summary>
        private void Sync()
        {
            if (_syncing)
            {
                _syncAgain = true;
                return;
            }
            _syncing = true;
            try
            {
                do
                {
                    _syncAgain = false;
                    if (_asleep || Application == null)
                    {
                        return;
                    }
                    IReadOnlyList<Page> visible = VisiblePages;
                    foreach (Page page in visible)
                    {
                        Realize(page);
                    }
                    foreach (Page page in Enumerable.Reverse(_appeared.ToList()).Where(p => !visible.Contains(p)))
                    {
                        _appeared.Remove(page);
                        page.SendDisappearing();
                        if (_syncAgain)
                        {
                            break;
                        }
                    }
                    foreach (Page page in visible.Where(p => !_appeared.Contains(p)))
                    {
                        if (_syncAgain)
                        {
                            break;
                        }
                        _appeared.Add(page);
                        page.SendAppearing();
                        PageShown?.Invoke(page);
                    }
                }
                while (_syncAgain);
            }
            finally
            {
                _syncing = false;
            }
        }

        /// <summary>Platform-enables an element and its descendants, and watches pages for CurrentPage changes.</summary>
        private void Realize(Element root)
        {
            foreach (Element element in new[] { root }.Concat(((IElementController)root).Descendants()).ToList())
            {
                if (element is VisualElement visual && !visual.IsPlatformEnabled)
                {
                    visual.IsPlatformEnabled = true;
                }
                if (element is Page page && _watched.Add(page))
                {
                    page.PropertyChanged += OnPagePropertyChanged;
                }
            }
        }

        private void OnDescendantAdded(object sender, ElementEventArgs e) => Realize(e.Element);

        private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NavigationPage.CurrentPage))
            {
                Sync();
            }
        }

        /// <summary>A new MainPage replaces the whole window, modals included, as on Android.</summary>
        private void OnAppPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                _modals.Clear();
                Sync();
            }
        }

        private void Open(Dialog dialog)
        {
            _dialogs.Add(dialog);
            _pending.Add(dialog);
            DialogShown?.Invoke(dialog);
            Responder?.Invoke(dialog);
        }

        /// <summary>Records an answer and hands it to the awaiting page on the next turn of the queue.</summary>
        private void Answer(Dialog dialog, Action setResult)
        {
            _pending.Remove(dialog);
            DialogAnswered?.Invoke(dialog);
            Dispatcher.Post(setResult);
        }

        private static string Describe(Page page) => $"{page.GetType().Name} '{page.Title}'";

        private string DescribeState()
        {
            string pending = _pending.Count == 0 ? "none" : string.Join("; ", _pending);
            return $"visible pages: {string.Join(" > ", VisiblePages.Select(Describe))}; pending dialogs: {pending}";
        }

        IReadOnlyList<Page> INavigation.ModalStack => _modals;

        IReadOnlyList<Page> INavigation.NavigationStack => Array.Empty<Page>();

        Task INavigation.PushModalAsync(Page page) => ((INavigation)this).PushModalAsync(page, true);

        Task INavigation.PushModalAsync(Page page, bool animated)
        {
            Realize(page);
            _modals.Add(page);
            Sync();
            return Task.CompletedTask;
        }

        Task<Page> INavigation.PopModalAsync() => ((INavigation)this).PopModalAsync(true);

        Task<Page> INavigation.PopModalAsync(bool animated)
        {
            if (_modals.Count == 0)
            {
                throw new InvalidOperationException("PopModalAsync failed because the modal stack is empty.");
            }
            Page page = _modals[_modals.Count - 1];
            _modals.RemoveAt(_modals.Count - 1);
            Sync();
            return Task.FromResult(page);
        }

        Task INavigation.PushAsync(Page page) => throw NotGlobal("PushAsync");

        Task INavigation.PushAsync(Page page, bool animated) => throw NotGlobal("PushAsync");

        Task<Page> INavigation.PopAsync() => throw NotGlobal("PopAsync");

        Task<Page> INavigation.PopAsync(bool animated) => throw NotGlobal("PopAsync");

        Task INavigation.PopToRootAsync() => throw NotGlobal("PopToRootAsync");

        Task INavigation.PopToRootAsync(bool animated) => throw NotGlobal("PopToRootAsync");

        void INavigation.InsertPageBefore(Page page, Page before) => throw NotGlobal("InsertPageBefore");

        void INavigation.RemovePage(Page page) => throw NotGlobal("RemovePage");

        private static InvalidOperationException NotGlobal(string what) =>
            new InvalidOperationException($"{what} is not supported globally on {Device.RuntimePlatform}, please use a NavigationPage.");
    }
}
