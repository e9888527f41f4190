// A plain stand-in for the browser engine of Mono's WebBrowser control, which Debian's Mono lacks.
// Mono loads it when MONO_BROWSER_ENGINE=webkit and mono-webkit.dll lies beside the program or in a
// folder on MONO_PATH. It fetches pages over HTTP, keeps their elements and forms, posts forms and
// shows the open page's text; it runs no script and lays out nothing. As an engine does, it starts
// each load at once (Loading) and shows its page on a later turn of the message loop; a newer load
// drops one that is still waiting, before its request goes out. When STANDIN_SITE is set
// (http://127.0.0.1:PORT), every request goes to that origin with the same path and query, and the
// page keeps the URL that was asked for.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        private readonly CookieContainer cookies = new CookieContainer();
        private IntPtr handle;
        private Label view;
        private Document page;
        private int loads;

        public bool Initialized { get; private set; }
        public IDocument Document => page;
        public INavigation Navigation => this;

        public bool Load(IntPtr handle, int width, int height)
        {
            this.handle = handle;
            Initialized = true;
            return true;
        }

        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }

        public void Go(string url)
        {
            Start(url, null);
        }

        /// <summary>
        /// WinForms reloads on every MessageBox. The open page is shown again, not fetched again,
        /// so a page that a form's POST returned stays.
        /// </summary>
        public void Reload(ReloadOption option)
        {
            if (page != null)
            {
                Show(page);
            }
        }

        /// <summary>Posts a urlencoded UTF-8 body; the answer becomes the open page.</summary>
        internal void Post(string url, string body)
        {
            Start(url, body);
        }

        private void Start(string url, string body)
        {
            int load = ++loads;
            LoadStarted?.Invoke(this, new LoadStartedEventArgs(url, ""));
            Control.FromHandle(handle).BeginInvoke((MethodInvoker)(() =>
            {
                if (load == loads)
                {
                    Show(Fetch(url, body));
                }
            }));
        }

        private Document Fetch(string url, string body)
        {
            string site = Environment.GetEnvironmentVariable("STANDIN_SITE");
            string target = string.IsNullOrEmpty(site) ? url : site.TrimEnd('/') + new Uri(url).PathAndQuery;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
            request.CookieContainer = cookies;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return new Document(this, url, reader.ReadToEnd());
            }
        }

        private void Show(Document document)
        {
            page = document;
            LoadCommited?.Invoke(this, new LoadCommitedEventArgs(page.Url));
            if (view == null)
            {
                view = new Label { Dock = DockStyle.Fill, BackColor = System.Drawing.Color.White };
                Control.FromHandle(handle).Controls.Add(view);
            }
            view.Text = page.Url + "\n\n" + page.Text;
            LoadFinished?.Invoke(this, new LoadFinishedEventArgs(page.Url));
        }

        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event LoadFinishedEventHandler LoadFinished;
        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event ProgressChangedEventHandler ProgressChanged;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;

        public IWindow Window => throw new NotImplementedException();
        public bool Offline { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void Render(byte[] data) => throw new NotImplementedException();
        public void Render(string html) => throw new NotImplementedException();
        public void Render(string html, string uri, string contentType) => throw new NotImplementedException();
        public void ExecuteScript(string script) => throw new NotImplementedException();
        public bool CanGoBack => throw new NotImplementedException();
        public bool CanGoForward => throw new NotImplementedException();
        public int HistoryCount => throw new NotImplementedException();
        public bool Back() => throw new NotImplementedException();
        public bool Forward() => throw new NotImplementedException();
        public void Home() => throw new NotImplementedException();
        public void Reload() => throw new NotImplementedException();
        public void Stop() => throw new NotImplementedException();
        public void Go(int index) => throw new NotImplementedException();
        public void Go(int index, bool relative) => throw new NotImplementedException();
        public void Go(string url, LoadFlags flags) => throw new NotImplementedException();
    }
}
