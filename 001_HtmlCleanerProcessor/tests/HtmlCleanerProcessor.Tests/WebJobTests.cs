/*
 * Serves pages and images from an HttpListener on a loopback port, runs the processor on their
 * URLs and checks the results folder it writes. Each test picks a port with FreePort and starts
 * Serve with a handler that looks up the request path in a dictionary. It calls Run inside the
 * using block and reads the files only after the listener is closed. The tests cover image
 * download and numbering, charset detection from the response or the page, a proxy that asks for
 * Basic credentials, and a URL nobody answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace HtmlCleaner.Tests
{
    public class WebJobTests : ResultsTest
    {
        /// <summary>
        /// The first image src is relative, so it resolves under /article/, while the other two are
        /// rooted at the site; the page declares windows-1251 in a meta tag.
        /// </summary>
        static readonly byte[] Page = Windows1251(
            "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1251\"></head><body>" +
            "<div><h1>Новости с картинками</h1>" +
            "<p>Первое предложение статьи про город. Второе предложение статьи про город.</p><img src=\"img/a.png\">" +
            "<p>Третье предложение статьи про город. Четвертое предложение статьи про город.</p><img src=\"/img/b.gif\">" +
            "<img src=\"/img/small.png\"></div></body></html>");

        static int FreePort()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped before returning so
            // that Serve can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Отвечает на запросы, пока его не закроют
        /// </summary>
        static HttpListener Serve(string prefix, Action<HttpListenerContext> answer)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // Requests are handled one at a time on a background task, and each response is closed
            // after the handler returns, even when the handler only set a status.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    answer(context);
                    context.Response.Close();
                }
            });
            return listener;
        }

        static void Write(HttpListenerContext context, string contentType, byte[] body)
        {
            // The content type is set before any body bytes are written, because headers go out
            // first.
            context.Response.ContentType = contentType;
            context.Response.OutputStream.Write(body);
        }

        [Fact]
        public void WebPageGivesTextAndImagesOfTheArticle()
        {
            var url = string.Format("http://127.0.0.1:{0}/article/", FreePort());
            var files = new Dictionary<string, (string, byte[])>
            {
                ["/article/"] = ("text/html", Page),
                ["/article/img/a.png"] = ("image/png", new byte[12000]),
                ["/img/b.gif"] = ("image/gif", new byte[15000]),
                ["/img/small.png"] = ("image/png", new byte[100])
            };
            // The prefix is the site root, not /article/, so the root-based image paths /img/… are
            // served too.
            using (Serve(url.Replace("/article/", "/"), context =>
            {
                var (contentType, body) = files[context.Request.Url.AbsolutePath];
                Write(context, contentType, body);
            }))
            {
                Assert.Equal("", Run(url, loadImages: true));
            }

            var folder = Directory.GetDirectories("results").Single();
            var text = File.ReadAllText(Path.Combine(folder, "index.txt"));
            Assert.StartsWith("Новости с картинками", text);
            // Each marker must come after the sentence that precedes its image, so the markers
            // keep the images' places in the text.
            Assert.True(text.IndexOf("[1]") > text.IndexOf("Второе предложение") && text.IndexOf("[2]") > text.IndexOf("Четвертое предложение"), text);
            // The 100-byte image gets no marker and no file, while the 12000- and 15000-byte ones
            // are saved as 1.png and 2.gif in page order.
            Assert.DoesNotContain("[3]", text);
            Assert.Equal(12000, new FileInfo(Path.Combine(folder, "1.png")).Length);
            Assert.Equal(15000, new FileInfo(Path.Combine(folder, "2.gif")).Length);
            Assert.Equal(new[] { "1.png", "2.gif", "index.txt", "source.txt", "url.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x));
            Assert.Equal(url, File.ReadAllText(Path.Combine(folder, "url.txt")));
        }

        [Fact]
        public void PageCharsetComesFromTheResponseOrThePage()
        {
            var body = "<body><div><h1>Новости с картинками</h1><p>Первое предложение статьи про город. Второе предложение статьи про город.</p></div></body>";
            var pages = new Dictionary<string, (string, byte[])>
            {
                // The charset appears in single quotes, unquoted, in double quotes, as bare text
                // after the body, and not at all in a UTF-8 response; every variant must yield the
                // same heading.
                ["/single"] = ("text/html", Windows1251("<head><meta http-equiv='Content-Type' content='text/html; charset=windows-1251'></head>" + body)),
                ["/unquoted"] = ("text/html", Windows1251("<head><meta charset=windows-1251></head>" + body)),
                ["/quoted"] = ("text/html", Windows1251("<head><meta charset=\"windows-1251\"></head>" + body)),
                ["/last"] = ("text/html", Windows1251(body + "charset=windows-1251")),
                ["/nocharset"] = ("application/xhtml+xml", Encoding.UTF8.GetBytes(body))
            };
            var url = string.Format("http://127.0.0.1:{0}", FreePort());
            using (Serve(url + "/", context =>
            {
                var (contentType, page) = pages[context.Request.Url.AbsolutePath];
                Write(context, contentType, page);
            }))
            {
                foreach (var path in pages.Keys)
                {
                    Assert.Equal("", Run(url + path));
                }
            }

            Assert.All(Directory.GetDirectories("results"), folder => Assert.StartsWith("Новости с картинками", File.ReadAllText(Path.Combine(folder, "index.txt"))));
            // Each of the five paths gives its own folder.
            Assert.Equal(pages.Count, Directory.GetDirectories("results").Length);
        }

        [Fact]
        public void ProxyGetsThePageWithItsCredentials()
        {
            var port = FreePort();
            var requests = new List<string>();
            // The + host accepts any Host header, so proxied requests for article.invalid reach
            // this handler, and RawUrl holds the absolute URL a proxy receives.
            using (Serve(string.Format("http://+:{0}/", port), context =>
            {
                var credentials = context.Request.Headers["Proxy-Authorization"];
                requests.Add(context.Request.RawUrl + " " + credentials);
                if (credentials == null)
                {
                    // A 407 with a Basic challenge makes the client repeat the request with a
                    // Proxy-Authorization header; exactly these two requests are expected.
                    context.Response.StatusCode = 407;
                    context.Response.AddHeader("Proxy-Authenticate", "Basic realm=\"proxy\"");
                    return;
                }
                Write(context, "text/html", Page);
            }))
            {
                // The .invalid domain never resolves, so the page can only arrive through the
                // proxy.
                Run("http://article.invalid/news/", setUp: http =>
                {
                    http.UseProxy = true;
                    http.ProxyUrl = string.Format("http://127.0.0.1:{0}/", port);
                    http.ProxyLogin = "reader";
                    http.ProxyPassword = "secret";
                });
            }

            var login = Convert.ToBase64String(Encoding.ASCII.GetBytes("reader:secret"));
            Assert.Equal(new[] { "http://article.invalid/news/ ", "http://article.invalid/news/ Basic " + login }, requests);
            // The folder name comes from the URL without its scheme, with dots and slashes as
            // underscores: article.invalid/news/ gives article_invalid_news_.
            Assert.StartsWith("Новости с картинками", File.ReadAllText("results/article_invalid_news_/index.txt"));
        }

        [Fact]
        public void UrlThatDoesNotAnswerWritesNoResults()
        {
            // Nothing listens on a fresh port, so the download fails, a message is printed and no
            // results are written.
            var output = Run(string.Format("http://127.0.0.1:{0}/", FreePort()));

            Assert.StartsWith("Произошла ошибка при получении контента страницы. ", output);
            Assert.False(Directory.Exists("results"));
        }
    }
}
