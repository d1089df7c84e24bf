// Stand-in for the phone's Xamarin.Forms platform (renderers): the services Forms.Init installs on a device
// (IPlatformServices, DeviceInfo, the animation ticker, system styles and the Application.Properties store).

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace KnowYourCustomer.Stubs.Platform
{
    /// <summary>The headless answers to Xamarin.Forms' <see cref="IPlatformServices"/> (headless.md 3.2).</summary>
    internal sealed class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly Dictionary<NamedSize, double> NamedSizes = new Dictionary<NamedSize, double>
        {
            [NamedSize.Default] = 14, [NamedSize.Micro] = 10, [NamedSize.Small] = 14, [NamedSize.Medium] = 17,
            [NamedSize.Large] = 22, [NamedSize.Body] = 16, [NamedSize.Header] = 96, [NamedSize.Title] = 24,
            [NamedSize.Subtitle] = 16, [NamedSize.Caption] = 12,
        };

        private readonly HeadlessPlatform _platform;
        private readonly MemoryStorage _storage = new MemoryStorage();

        public HeadlessPlatformServices(HeadlessPlatform platform)
        {
            _platform = platform;
        }

        public bool IsInvokeRequired => !_platform.Dispatcher.IsMainThread;

        /// <summary>
        /// Always Light here, whatever the device theme; on Android it follows the system's night
        /// mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _platform.Dispatcher.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _platform.Dispatcher.StartTimer(interval, callback);

        public Ticker CreateTicker() => new HeadlessTicker(_platform.Dispatcher);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => NamedSizes[size];

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            // Only file URIs are opened here; any other scheme throws, whereas Android downloads
            // the stream over HTTP.
            if (uri.IsFile)
            {
                return Task.FromResult<Stream>(File.OpenRead(uri.LocalPath));
            }
            throw new NotSupportedException($"The headless platform does not download {uri}.");
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => _storage;

        /// <summary>
        /// Only recorded for OpenedUris; nothing is launched, whereas Android starts an activity
        /// for the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => _platform.RecordOpenedUri(uri);

        public void QuitApplication()
        {
        }

        /// <summary>A crude size: text at about half the font size per character, else 40x40.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = view is Label label ? label.Text : view is Button button ? button.Text : (view as InputView)?.Text;
            if (text == null)
            {
                return new SizeRequest(new Size(40, 40));
            }
            double font = view.GetValue(Label.FontSizeProperty) is double f && f > 0 ? f : 14;
            double width = Math.Max(1, text.Length) * font * 0.55;
            // Nothing is measured natively: for the text Hello at font 14 the width is 5 × 14 ×
            // 0.55 = 38.5, and under a width constraint of 20 that wraps to Ceiling(38.5 / 20) = 2
            // lines, giving 20 by 2 × 14 × 1.3 = 36.4.
            double lines = double.IsInfinity(widthConstraint) || width <= widthConstraint ? 1 : Math.Ceiling(width / widthConstraint);
            return new SizeRequest(new Size(Math.Min(width, widthConstraint), lines * font * 1.3));
        }
    }

    /// <summary>A 400x800 phone at scale 2, in portrait.</summary>
    internal sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public HeadlessDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(800, 1600);

        public override Size ScaledScreenSize => new Size(400, 800);

        public override double ScalingFactor => 2;
    }

    /// <summary>Animation frames: a 16 ms dispatcher timer sending fixed 16 ms steps while enabled.</summary>
    internal sealed class HeadlessTicker : Ticker
    {
        private readonly HeadlessDispatcher _dispatcher;
        private int _generation;

        public HeadlessTicker(HeadlessDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        protected override void EnableTimer()
        {
            int generation = ++_generation;
            _dispatcher.AddTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (generation != _generation)
                {
                    return false;
                }
                // Each frame reports a fixed 16 ms step, not the time actually elapsed as a
                // device's ticker would.
                SendSignals(16);
                return generation == _generation;
            }, true);
        }

        protected override void DisableTimer() => _generation++;
    }

    /// <summary>The device's system styles (Device.Styles keys) as Label styles.</summary>
    internal sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, double size) => resources[key] = new Style(typeof(Label))
            {
                Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } },
            };
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 16);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return resources;
        }
    }

    /// <summary>Application.Properties kept in memory for the life of one <see cref="HeadlessPlatform.Init"/>.</summary>
    internal sealed class HeadlessDeserializer : IDeserializer
    {
        private Dictionary<string, object> _saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
            Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(_saved));

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            _saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }

    /// <summary>An in-memory application store (what UriImageSource caches into).</summary>
    internal sealed class MemoryStorage : IIsolatedStorageFile
    {
        /// <summary>A file's bytes, written back when its stream is disposed.</summary>
        private sealed class FileStream : MemoryStream
        {
            private readonly Action<byte[]> _save;

            public FileStream(byte[] content, Action<byte[]> save)
            {
                Write(content, 0, content.Length);
                Position = 0;
                _save = save;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && _save != null)
                {
                    _save(ToArray());
                }
                base.Dispose(disposing);
            }
        }

        private readonly Dictionary<string, (byte[] Content, DateTimeOffset Written)> _files = new Dictionary<string, (byte[], DateTimeOffset)>();
        private readonly HashSet<string> _directories = new HashSet<string> { "" };

        public Task CreateDirectoryAsync(string path)
        {
            lock (_files)
            {
                _directories.Add(path);
            }
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            lock (_files)
            {
                return Task.FromResult(_directories.Contains(path));
            }
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            lock (_files)
            {
                return Task.FromResult(_files.ContainsKey(path));
            }
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            lock (_files)
            {
                return Task.FromResult(_files.TryGetValue(path, out var file) ? file.Written : DateTimeOffset.MinValue);
            }
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.None);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            lock (_files)
            {
                bool exists = _files.TryGetValue(path, out var file);
                // Unlike System.IO, CreateNew on an existing file does not throw here and the
                // share argument is ignored; written bytes reach the store only when a writable
                // stream is disposed.
                if (!exists && (mode == FileMode.Open || mode == FileMode.Truncate))
                {
                    throw new FileNotFoundException("No such file in the headless store.", path);
                }
                byte[] content = exists && mode != FileMode.Create && mode != FileMode.Truncate ? file.Content : Array.Empty<byte>();
                Action<byte[]> save = access == FileAccess.Read ? null : bytes =>
                {
                    lock (_files)
                    {
                        _files[path] = (bytes, DateTimeOffset.Now);
                    }
                };
                var stream = new FileStream(content, save);
                stream.Position = mode == FileMode.Append ? stream.Length : 0;
                return Task.FromResult<Stream>(stream);
            }
        }
    }
}
