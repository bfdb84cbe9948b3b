/*
 * Runs the processor on local HTML files saved as windows-1251 bytes and checks what it writes
 * under results in the temporary folder that ResultsTest makes current. Each test writes a page,
 * calls Run, then reads the folder named after the path with the dot turned into an underscore, so
 * page.html gives page_html. Repeated runs on one path must go to page_html_0, page_html_1 in call
 * order, and failing runs must create no results folder.
 */
using System;
using System.IO;
using System.Linq;
using HtmlTree.HtmlAgilityPackBased;
using Xunit;

namespace HtmlCleaner.Tests
{
    public class FileJobTests : ResultsTest
    {
        /// <summary>
        /// Two paragraphs of several sentences; the anchor's text sits inside a sentence and must
        /// stay in the output, unlike the link list in Page.
        /// </summary>
        const string Article =
            "<p>Сегодня в городе была очень теплая погода для этого времени года. Жители вышли гулять в парки и скверы города. " +
            "<a name=\"weather\">Синоптики</a> обещают, что так будет всю неделю.</p>" +
            "<p>Вечером ожидается небольшой дождь на севере области. Ветер будет слабым весь день.</p>";

        const string Page =
            "<html><head><title>Погода</title><style>body { color: red; }</style></head><body>" +
            "<nav><a href=\"/\">Главная</a> <a href=\"/news\">Новости</a></nav>" +
            "<div><p>Реклама: купите новый телефон сегодня. Скидки действуют до конца недели.</p><hr></div>" +
            "<div><h1>Теплая неделя в городе</h1>" + Article +
            "<script>alert('реклама');</script>" +
            "<ul><li><a href=\"/one\">Первая ссылка</a></li><li><a href=\"/two\">Вторая ссылка</a></li></ul>" +
            "<form><input type=\"text\" value=\"Поиск\"/></form></div>" +
            "<div><p>Подвал сайта со сведениями о редакции. Все права защищены и охраняются законом.</p></div>" +
            "</body></html>";

        static void WritePage(string path, string html)
        {
            // Writes bytes instead of text, so the processor has to recognise the one-byte
            // encoding; source.txt is then expected to hold the decoded Page string.
            File.WriteAllBytes(path, Windows1251(html));
        }

        static string Index(string folder)
        {
            return File.ReadAllText(Path.Combine("results", folder, "index.txt"));
        }

        [Fact]
        public void LocalFileGivesArticleTextUrlAndSource()
        {
            WritePage("page.html", Page);

            Assert.Equal("", Run("page.html"));

            var text = Index("page_html");
            Assert.StartsWith("Теплая неделя в городе", text);
            Assert.Contains("Синоптики обещают, что так будет всю неделю.", text);
            Assert.Contains("Вечером ожидается небольшой дождь на севере области.", text);
            // One word from each part that must be dropped; both cases of the advert word cover
            // the advert paragraph and the script.
            foreach (var dropped in new[] { "Погода", "Реклама", "color", "Главная", "Новости", "реклама", "ссылка", "Поиск", "Подвал" })
            {
                Assert.DoesNotContain(dropped, text);
            }
            Assert.Equal("page.html", File.ReadAllText("results/page_html/url.txt"));
            Assert.Equal(Page, File.ReadAllText("results/page_html/source.txt"));

            // Later runs must not overwrite page_html; they add _0 and then _1, each with the same
            // text.
            Run("page.html");
            Run("page.html");
            Assert.Equal(text, Index("page_html_0"));
            Assert.Equal(text, Index("page_html_1"));
        }

        [Fact]
        public void WrongArgumentsWriteNoResults()
        {
            WritePage("nobody.html", "<html><head><title>Нет тела</title></head></html>");

            // An empty path and a page without a body throw, while a missing file only prints a
            // message.
            Assert.Throws<Exception>(() => Run(""));
            Assert.Equal("Ошибка. Путь к файлу или URL задан некорректно." + Environment.NewLine, Run("missing.html"));
            Assert.Throws<Exception>(() => Run("nobody.html"));
            Assert.False(Directory.Exists("results"));
        }

        [Fact]
        public void AllowableErrorSetsHowMuchOfThePageTheBlockHolds()
        {
            WritePage("page.html", Page);

            // With error 0 the chosen block holds only the heading, while 0.9 widens it to take in
            // the footer; the runs land in page_html and page_html_0.
            Run("page.html", 0m);
            Run("page.html", 0.9m);

            Assert.Equal("Теплая неделя в городе", Index("page_html").Trim());
            Assert.Contains("Подвал сайта", Index("page_html_0"));
        }

        [Fact]
        public void SearchFromABlockStaysInsideIt()
        {
            var factory = new HtmlTreeFactory();
            var settings = factory.CreateSettings();
            settings.SourceNode = new HtmlCleanerProcessor().GenerateSourceNode("<html><body><div>" + Article + "</div><div><h1>Первый</h1></div><div><h2>Второй</h2></div></body></html>");
            var tree = factory.Create(settings);
            var utils = factory.CreateSearchUtils();
            utils.FindFirstParentNodeWithHeader(tree, 0.5m);

            var block = tree.Children.First();
            // The article block has no heading of its own, and the headings sit in sibling divs,
            // yet a search started from it must return the block itself.
            Assert.Same(block, utils.FindFirstParentNodeWithHeader(block, 0.5m));
        }

        [Fact]
        public void PageWithoutHeaderGivesWholeBodyWrappedAt80()
        {
            // There is no heading anywhere, so the whole body is expected; the second paragraph
            // repeats a 27-character sentence ten times, 270 characters that must be wrapped.
            WritePage("plain.html", "<html><body><div>" + Article + "</div><div><p>" + string.Concat(Enumerable.Repeat("Очень длинное предложение. ", 10)) + "</p></div></body></html>");

            Run("plain.html");

            var lines = Index("plain_html").Split(Environment.NewLine);
            // Breaks fall between words: this line is 79 characters with its trailing space, and
            // the next six-letter word would push it past 80.
            Assert.Contains("Сегодня в городе была очень теплая погода для этого времени года. Жители вышли ", lines);
            Assert.Contains(lines, line => line.StartsWith("Очень длинное предложение."));
            Assert.All(lines, line => Assert.True(line.Length <= 80, line));
        }
    }
}
