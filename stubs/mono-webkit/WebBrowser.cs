// Stand-in for the mono-webkit HTML engine, which Mono's System.Windows.Forms.WebBrowser loads when
// MONO_BROWSER_ENGINE=webkit. Debian's Mono ships no engine, so this one renders nothing: it completes
// each navigation at once (LoadStarted, LoadCommited, LoadFinished), keeps the document body's HTML and
// style, and writes each new body HTML to standard output. Members WinForms never calls throw.
using System;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

#pragma warning disable 67 // events of the interfaces that this engine never raises

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private readonly Document _document = new Document();
        private bool _initialized;

        public bool Initialized { get { return _initialized; } }
        public IWindow Window { get { throw new NotSupportedException(); } }
        public IDocument Document { get { return _document; } }
        public INavigation Navigation { get { return this; } }
        public bool Offline { get; set; }

        public bool Load(IntPtr handle, int width, int height)
        {
            _initialized = true;
            return true;
        }

        public void Shutdown()
        {
            _initialized = false;
        }

        public void Resize(int width, int height) { }
        public void Activate() { }
        public void Deactivate() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }

        public void Render(byte[] data) { throw new NotSupportedException(); }
        public void Render(string html) { throw new NotSupportedException(); }
        public void Render(string html, string uri, string contentType) { throw new NotSupportedException(); }
        public void ExecuteScript(string script) { throw new NotSupportedException(); }

        /// <summary>
        /// Go completes a navigation at once without fetching the URL. A LoadStarted handler that
        /// sets Cancel stops it before the document is reset, and ProgressChanged is never raised.
        /// </summary>
        public void Go(string url)
        {
            LoadStartedEventArgs started = new LoadStartedEventArgs(url, "");
            if (LoadStarted != null)
            {
                LoadStarted(this, started);
            }
            if (started.Cancel)
            {
                return;
            }
            _document.Open(url);
            if (LoadCommited != null)
            {
                LoadCommited(this, new LoadCommitedEventArgs(url));
            }
            if (LoadFinished != null)
            {
                LoadFinished(this, new LoadFinishedEventArgs(url));
            }
        }

        public void Go(string url, LoadFlags flags) { Go(url); }
        public void Go(int index) { throw new NotSupportedException(); }
        public void Go(int index, bool relative) { throw new NotSupportedException(); }
        /// <summary>
        /// No history is kept, so Back and Forward always return false and Go by index throws.
        /// </summary>
        public bool Back() { return false; }
        public bool Forward() { return false; }
        public void Home() { Go("about:blank"); }
        public void Reload() { Go(_document.Url); }
        public void Reload(ReloadOption option) { Go(_document.Url); }
        public void Stop() { }
        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { return 0; } }

        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;
    }
}
