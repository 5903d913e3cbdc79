// Stand-in for the phone and its Xamarin.Forms platform: the headless platform (main thread, timers, sizes, modal stack).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Civic.Phone
{
    /// <summary>
    /// The phone's main thread: one queue of work run by whichever thread pumps it, so page code,
    /// BeginInvokeOnMainThread and awaited continuations never run concurrently.
    /// </summary>
    sealed class MainLoop : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback callback, object state)> queue = new Queue<(SendOrPostCallback, object)>();
        int operations;
        public Thread Thread;
        public Action<Exception> OnError;

        /// <summary>Async void methods (event handlers, OnAppearing) that have not finished yet.</summary>
        public int Operations => Volatile.Read(ref operations);
        public bool IsMainThread => Thread.CurrentThread == Thread;

        /// <summary>Makes the calling thread the main thread.</summary>
        public void Enter()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) { queue.Enqueue((d, state)); Monitor.PulseAll(queue); }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>Runs the queued work until the queue is empty; returns whether anything ran.</summary>
        public bool RunPending()
        {
            bool ran = false;
            while (true)
            {
                (SendOrPostCallback callback, object state) item;
                lock (queue) { if (queue.Count == 0) return ran; item = queue.Dequeue(); }
                ran = true;
                try { item.callback(item.state); }
                catch (Exception ex) { OnError?.Invoke(ex); }
            }
        }

        public void WaitForWork(int milliseconds)
        {
            lock (queue) { if (queue.Count == 0) Monitor.Wait(queue, milliseconds); }
        }
    }

    /// <summary>
    /// Counts the HTTP requests in flight, so Settle waits for them: from HttpClient's start of a request until its
    /// response has been read (System.Net.Http's RequestStart / RequestStop events; the handler's Response event
    /// comes before the body is read, which left a gap in which the app looked idle).
    /// </summary>
    sealed class HttpWatch : EventListener
    {
        static int inFlight;
        static readonly Lazy<HttpWatch> listener = new Lazy<HttpWatch>(() => new HttpWatch());

        public static int InFlight { get { _ = listener.Value; return Volatile.Read(ref inFlight); } }

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http") EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart") Interlocked.Increment(ref inFlight);
            else if (e.EventName == "RequestStop") Interlocked.Decrement(ref inFlight);
        }
    }

    /// <summary>Xamarin.Forms' platform services, with no screen: work goes to the main loop.</summary>
    sealed class HeadlessPlatform : IPlatformServices
    {
        readonly MainLoop loop;
        readonly Action<string> print;
        public HeadlessPlatform(MainLoop loop, Action<string> print) { this.loop = loop; this.print = print; }

        public bool IsInvokeRequired => !loop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here, unlike Xamarin.Forms on Android, which reports whether the phone is
        /// set to light or dark.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() =>
            AppDomain.CurrentDomain.GetAssemblies().Append(typeof(Civic.App).Assembly).Distinct().ToArray();

        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Header: return 19;
                case NamedSize.Title: return 24;
                case NamedSize.Body: case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        /// <summary>
        /// Throws here, whereas Xamarin.Forms on Android returns the app's isolated storage for its
        /// files.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the stand-in phone");
        /// <summary>
        /// Only prints the address here, whereas Xamarin.Forms on Android starts an activity that
        /// opens it.
        /// </summary>
        public void OpenUriAction(Uri uri) => print("[open] " + uri);
        public void QuitApplication() => print("[quit] the app closes itself");
        /// <summary>
        /// Every view measures 0 by 0 here, whereas a real platform returns the native view's
        /// measured size, so layouts that depend on native sizes get no room.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    /// <summary>A ticker with animations switched off: Xamarin.Forms then finishes each animation at once.</summary>
    sealed class HeadlessTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    /// <summary>The platform's modal stack (Application.NavigationProxy.Inner), cleared when MainPage changes.</summary>
    sealed class ModalNavigation : INavigation
    {
        public readonly List<Page> Modals = new List<Page>();

        public IReadOnlyList<Page> ModalStack => Modals.ToList();
        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        /// <summary>
        /// Only records the page here: unlike the Android platform, nothing is shown and the
        /// animated flag is ignored.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated) { Modals.Add(page); return Task.CompletedTask; }
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated)
        {
            if (Modals.Count == 0) throw new InvalidOperationException("No modal page to pop.");
            var page = Modals[Modals.Count - 1];
            Modals.RemoveAt(Modals.Count - 1);
            return Task.FromResult(page);
        }

        const string NoStack = "PushAsync is not supported globally on Android, please use a NavigationPage.";
        public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException(NoStack);
        public Task<Page> PopAsync() => throw new InvalidOperationException(NoStack);
        public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException(NoStack);
        public Task PopToRootAsync() => throw new InvalidOperationException(NoStack);
        public Task PopToRootAsync(bool animated) => throw new InvalidOperationException(NoStack);
        public Task PushAsync(Page page) => throw new InvalidOperationException(NoStack);
        public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException(NoStack);
        public void RemovePage(Page page) => throw new InvalidOperationException(NoStack);
    }
}
