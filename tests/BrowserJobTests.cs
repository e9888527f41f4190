using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static mixiRaku.Tests.Driver;

namespace mixiRaku.Tests
{
    /// <summary>
    /// The browser jobs, run through the browser-engine stand-in against the site stand-in, both
    /// from stubs/.
    /// </summary>
    public class BrowserJobTests : IDisposable
    {
        /// <summary>
        /// Three members in list order 11, 33, 22, of which only 11 and 22 carry ○, so sending to
        /// all expects messages to those two in that order and none to 33.
        /// </summary>
        private static readonly string Members = "<Members>" + Member("Taro", "11", "Tokyo", "○")
            + Member("Hanako", "33", "Osaka", "×") + Member("Jiro", "22", "Kyoto", "○") + "</Members>";
        private readonly Process site;
        private readonly List<string> output = new List<string>();

        public BrowserJobTests()
        {
            // Binding port 0 lets the system pick a free port, which is released again and handed
            // to the site on its command line.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            site = new Process { StartInfo = new ProcessStartInfo("mono",
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.exe") + "\" " + port + " me@example.com secret")
                { UseShellExecute = false, RedirectStandardOutput = true } };
            site.OutputDataReceived += (sender, e) => { lock (output) if (e.Data != null) output.Add(e.Data); };
            site.Start();
            site.BeginOutputReadLine();
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
            Environment.SetEnvironmentVariable("STANDIN_SITE", "http://127.0.0.1:" + port);
            // Waits for the banner, which the site prints only after its listener has started, so
            // the site is listening before the first request.
            Sent(0);
        }

        /// <summary>The messages that the site printed, once it printed as many as expected (or after 10 s).</summary>
        private string[] Sent(int expected)
        {
            // The + 1 counts the banner line; 200 rounds of 50 ms give the 10 s limit, and
            // DoEvents keeps the form's message loop running meanwhile.
            for (int i = 0; i < 200 && output.Count < expected + 1; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            lock (output) return output.Skip(1).ToArray();
        }

        /// <summary>Opens the members and views the friend page of the ID, logging in on the way.</summary>
        private static void View(Driver d, string id)
        {
            File.Delete(d.Open(Members));
            d.Get<TextBox>("TxtId").Text = id;
            d.Click("BtnViewMsgtoolStrip");
            while (d.Get<WebBrowser>("webBrowser").ReadyState != WebBrowserReadyState.Complete)
            {
                Application.DoEvents();
            }
        }

        [Fact]
        public void ViewLogsInAndOpensTheFriendPageOfTheId()
        {
            using (Driver d = new Driver("me@example.com", "secret"))
            {
                View(d, "22");
                WebBrowser browser = d.Get<WebBrowser>("webBrowser");
                // The request went to the local site through STANDIN_SITE, yet the page keeps the
                // address that was asked for.
                Assert.Equal("https://mixi.jp/show_friend.pl?id=22", browser.Url.ToString());
                Assert.Equal("22", browser.Document.GetElementById("friend").InnerText);
            }
        }

        [Fact]
        public void ViewWithAWrongPasswordEndsOnTheLoginPage()
        {
            using (Driver d = new Driver("me@example.com", "wrong"))
            {
                View(d, "22");
                // A wrong password gets the login page back, and only that page holds an element
                // with the id email.
                Assert.NotNull(d.Get<WebBrowser>("webBrowser").Document.GetElementById("email"));
            }
        }

        [Fact]
        public void SendStoresOneMessageToTheId()
        {
            using (Driver d = new Driver("me@example.com", "secret"))
            {
                // Before the login the site shows its login page, which has no message form and
                // no "yes" button, so nothing is sent.
                File.Delete(d.Open(Members));
                d.Get<TextBox>("TxtId").Text = "33";
                d.Answer(DialogResult.Yes, DialogResult.Yes);
                d.Click("BtnSendMsgtoolStrip");

                View(d, "33");
                d.Get<TextBox>("TxtSubject").Text = "Hello";
                d.Get<TextBox>("TxtMsg").Text = "How are you?";
                d.Answer(DialogResult.Yes, DialogResult.Yes);
                d.Click("BtnSendMsgtoolStrip");
                // Exactly one line is expected, which shows that the attempt before the login sent
                // nothing.
                Assert.Equal(new[] { "message to 33\tHello\tHow are you?" }, Sent(1));
            }
        }

        [Fact]
        public void SendToAllStoresOneMessageForEachMemberMarkedO()
        {
            using (Driver d = new Driver("me@example.com", "secret"))
            {
                View(d, "11");
                d.Get<TextBox>("TxtSubject").Text = "News";
                d.Get<TextBox>("TxtMsg").Text = "Line 1\r\nLine 2";
                d.Answer(DialogResult.Yes, DialogResult.Yes, DialogResult.Yes, DialogResult.Yes);
                d.Click("BtnAllSendtoolStrip");
                Assert.Equal(new[] { "message to 11\tNews\tLine 1\\nLine 2", "message to 22\tNews\tLine 1\\nLine 2" }, Sent(2));
            }
        }

        public void Dispose()
        {
            site.Kill();
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", null);
        }
    }
}
