// A small stand-in for the social network site that FrmList's browser jobs talk to: an HTTP server
// on 127.0.0.1 with one account, holding its sessions and sent messages in memory. It serves only
// the pages that FrmList reaches, each built from the request. Every stored message is printed as
// one line on standard output.
// Usage: mono site.exe PORT EMAIL PASSWORD
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Site
{
    static class Program
    {
        private static string email;
        private static string password;
        private static readonly HashSet<string> sessions = new HashSet<string>();
        /// <summary>Sent messages: the friend's ID, the subject and the body.</summary>
        private static readonly List<string[]> messages = new List<string[]>();

        static void Main(string[] args)
        {
            email = args[1];
            password = args[2];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("site stand-in on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] data = Encoding.UTF8.GetBytes(Answer(context.Request, context.Response));
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }

        private static string Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(
                new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd(), Encoding.UTF8);
            string path = request.Url.AbsolutePath;
            string friend = request.QueryString["id"];
            string id = Html(friend);
            if (path == "/login.pl" && request.HttpMethod == "POST")
            {
                if (form["email"] != email || form["password"] != password)
                {
                    return LoginPage();
                }
                string session = Guid.NewGuid().ToString("N");
                sessions.Add(session);
                response.SetCookie(new Cookie("session", session, "/"));
                return HomePage();
            }
            Cookie cookie = request.Cookies["session"];
            if (cookie == null || !sessions.Contains(cookie.Value))
            {
                return LoginPage();
            }
            if (path == "/home.pl")
            {
                return HomePage();
            }
            if (path == "/show_friend.pl")
            {
                return Page("友人のページ", "<p id=\"friend\">" + id + "</p><ul>"
                    + string.Concat(messages.Where(m => m[0] == friend)
                        .Select(m => "<li>" + Html(m[1]) + ": " + Html(m[2]) + "</li>")) + "</ul>");
            }
            if (path == "/send_message.pl" && request.HttpMethod == "GET")
            {
                return Page("メッセージを送る",
                    "<form action=\"/show_friend.pl\" method=\"get\"><input type=\"hidden\" name=\"id\" value=\"" + id + "\">"
                    + "<input type=\"submit\" value=\"友人のページへ戻る\"></form>"
                    + "<form action=\"/send_message.pl?id=" + id + "\" method=\"post\"><input type=\"hidden\" name=\"step\" value=\"confirm\">"
                    + "<input type=\"text\" id=\"subject\" name=\"subject\"><textarea id=\"body\" name=\"body\"></textarea>"
                    + "<input type=\"submit\" value=\"確認\"></form>");
            }
            if (path == "/send_message.pl" && form["step"] == "confirm")
            {
                return Page("送信内容の確認", "<p>件名: " + Html(form["subject"]) + "</p><p>本文: " + Html(form["body"]) + "</p>"
                    + "<form action=\"/send_message.pl?id=" + id + "\" method=\"post\"><input type=\"hidden\" name=\"step\" value=\"send\">"
                    + "<input type=\"hidden\" name=\"subject\" value=\"" + Html(form["subject"]) + "\">"
                    + "<input type=\"hidden\" name=\"body\" value=\"" + Html(form["body"]) + "\">"
                    + "<input type=\"submit\" id=\"yes\" value=\"送信する\"></form>");
            }
            if (path == "/send_message.pl" && form["step"] == "send")
            {
                messages.Add(new[] { friend, form["subject"], form["body"] });
                Console.WriteLine("message to " + friend + "\t" + form["subject"] + "\t"
                    + form["body"].Replace("\r", "").Replace("\n", "\\n"));
                return Page("送信完了", "<p>" + id + " さんにメッセージを送信しました。</p>");
            }
            response.StatusCode = 404;
            return Page("見つかりません", "");
        }

        private static string LoginPage()
        {
            return Page("ログイン", "<form action=\"/login.pl\" method=\"post\">"
                + "<input type=\"text\" id=\"email\" name=\"email\"><input type=\"password\" id=\"password\" name=\"password\">"
                + "<input type=\"submit\" value=\"ログイン\"></form>");
        }

        private static string HomePage()
        {
            return Page("ホーム", "<p>" + Html(email) + " でログインしています。</p>");
        }

        private static string Page(string title, string body)
        {
            return "<html><head><meta charset=\"utf-8\"><title>" + title + "</title></head><body><h1>" + title + "</h1>"
                + body + "</body></html>\n";
        }

        private static string Html(string text)
        {
            return WebUtility.HtmlEncode(text);
        }
    }
}
