/*
 * Turns one HTML page, taken from a URL or a local file, into a folder of cleaned text under
 * "results/". ProcessByFilePathOrUrl or ProcessByUrl obtains the raw HTML as a string and hands it
 * to ProcessByContent. That method fills the tree settings, parses the body element, builds a tree
 * through the injected factory and picks the node that has a header. It then makes a unique result
 * folder, writes the source and the raw HTML, and has SaveResults store optional images and
 * word-wrapped text. The constructor must run first: it registers code-page encodings and resolves
 * the factory through Ninject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HtmlAgilityPack;
using HtmlTree.Meta;
using HtmlTree.HtmlAgilityPackBased;
using Ninject;

namespace HtmlCleaner
{
    public class HtmlCleanerProcessor
    {
        public enum SourceType
        {
            Web,
            File
        }

        /// <summary>
        /// Создавать экземпляр через конструктор
        /// </summary>
        IHtmlTreeFactory HtmlTreeFactory { get; set; }

        /// <summary>
        /// Создавать экземпляр вручную, задав настройки
        /// </summary>
        public HttpUtils httpUtils { get; set; }

        /// <summary>
        /// Мин. размер картинки для сохранения
        /// </summary>
        public int MinImageFileSize { get; set; }

        /// <summary>
        /// Загружать картинки
        /// </summary>
        public bool LoadImages { get; set; }
        /// <summary>
        /// Допустимая погрешность для поиска заголовка
        /// </summary>
        public decimal AllowableError { get; set; }
        /// <summary>
        /// Макс длина имени папки
        /// </summary>
        public int MaxDirectoryNameLength { get; set; }

        public HtmlCleanerProcessor()
        {
            this.MinImageFileSize = 10000; //10 kb
            this.MaxDirectoryNameLength = 40;

            // Makes code pages such as 1251, used by Utils.GetHtmlContentFromFile, and charsets
            // named by web pages available to Encoding.GetEncoding.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            httpUtils = new HttpUtils();
            var kernel = new StandardKernel(new ConfigModule());
            this.HtmlTreeFactory = kernel.Get<IHtmlTreeFactory>();
        }

        /// <summary>
        /// File numbers advance only on success, so saved images are numbered 1, 2, 3 with no gaps.
        /// With three URLs where the second fails, the first is saved as "1". The second gets Path
        /// "2" and IsLoaded false. The third reuses "2" and is saved as 2.&lt;ext&gt;. The path
        /// must end with a separator because the number is appended directly.
        /// </summary>
        void SaveImagesFromWeb(List<IRelatedContent> urls, string path)
        {
            if (!Directory.Exists(path))
            { Directory.CreateDirectory(path); }

            int picNumber = 1;
            for (int i = 0; i < urls.Count; i++)
            {
                var url = urls[i];

                try
                {
                    // Path is set before the download, so a failed item still carries the number
                    // it was given.
                    url.Path = picNumber.ToString();

                    httpUtils.SaveImageFromWeb(url.Url, path + picNumber.ToString(), MinImageFileSize);
                    picNumber++;
                    url.IsLoaded = true;
                }
                catch
                {
                    url.IsLoaded = false;
                }
            }
        }

        /// <summary>
        /// Each key names a subfolder of the path, and an empty key writes straight into the path.
        /// A node value that already appeared under an earlier key is skipped, so it is written
        /// only once.
        /// </summary>
        void SaveResults(string path, int countOfCharOnLine, params KeyValuePair<string, IHtmlNodeInfo>[] nodes)
        {
            var uniqNodes = new HashSet<IHtmlNodeInfo>();

            for (int i = 0; i < nodes.Length; i++)
            {
                var node = nodes[i];

                if (uniqNodes.Contains(node.Value))
                    continue;

                uniqNodes.Add(node.Value);
                // With path "results/x/", key "" gives "results/x/" and key "a" gives
                // "results/x/a/".
                var valuePath = path + node.Key + (string.IsNullOrEmpty(node.Key) ? "" : "/");
                Utils.TryCreateDirectory(valuePath);

                //Загружаем картинки
                if (LoadImages)
                    SaveImagesFromWeb(node.Value.RelatedContent.ToList(), valuePath);

                // Разметка Текста
                node.Value.FormatBeforeOutput();

                // Перенос слов и сохранение
                var r = Utils.FormatText(node.Value.Content, countOfCharOnLine);

                // Holds the text wrapped to countOfCharOnLine characters by Utils.FormatText.
                Utils.SaveToFile(r, valuePath + "index.txt");
            }
        }

        #region ProccessByContent

        /// <summary>
        /// Download errors are printed and end the call quietly. Exceptions from ProcessByContent,
        /// such as a missing body element, still propagate.
        /// </summary>
        public void ProcessByUrl(string url)
        {
            var res = "";
            try
            {
                res = httpUtils.GetHtmlContentFromWeb(url);
            }
            catch (Exception e)
            {
                Console.WriteLine("Произошла ошибка при получении контента страницы. " + e.Message);
                return;
            }
            ProcessByContent(res, url, SourceType.Web);
        }

        public void ProcessByFilePathOrUrl(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new Exception("Путь не указан");

            if (path.StartsWith("http://") || path.StartsWith("https://"))
            {
                ProcessByUrl(path);
                return;
            }

            var res = "";
            if (!File.Exists(path))
            {
                Console.WriteLine("Ошибка. Путь к файлу или URL задан некорректно.");
                return;
            }

            try
            {
                res = Utils.GetHtmlContentFromFile(path);
            }
            catch (Exception e)
            {
                Console.WriteLine("Произошла ошибка при получении контента из файла. " + e.Message);
                return;
            }
            ProcessByContent(res, path, SourceType.File);
        }

        /// <summary>
        /// The folder name comes from Utils.CleanPath, under "results/" relative to the working
        /// directory. If "results/abc" exists, "_0", "_1" and so on are tried in turn. With
        /// "results/abc" and "results/abc_0" taken, the result is "results/abc_1/". The trailing
        /// slash lets callers append file names directly.
        /// </summary>
        string CreateDirectoryForResult(string sourcePath)
        {
            var newPath = Utils.CleanPath(sourcePath, MaxDirectoryNameLength);
            string fullPath = string.Format("results/{0}", newPath);
            if (Directory.Exists(fullPath))
            {
                int number = 0;
                var newPath1 = fullPath + "_" + number.ToString();
                while (Directory.Exists(newPath1))
                {
                    number++;
                    newPath1 = fullPath + "_" + number.ToString();
                }
                fullPath = newPath1;
            }

            fullPath += '/';
            Utils.TryCreateDirectory(fullPath);
            return fullPath;
        }
        /// <summary>
        /// OptionFixNestedTags is set before LoadHtml so the parser repairs nesting while it loads.
        /// The first body element found anywhere in the document is returned, and a page without
        /// one throws.
        /// </summary>
        public HtmlNode GenerateSourceNode(string htmlContent)
        {
            var doc = new HtmlDocument();
            doc.OptionFixNestedTags = true;
            doc.LoadHtml(htmlContent);
            if (doc.DocumentNode == null)
                throw new Exception("Ошибка обработки документа.");

            var node = doc.DocumentNode.SelectSingleNode("//body");
            if (node == null)
                throw new Exception("Ошибка обработки документа: Body не найден.");
            return node;
        }

        public void ProcessByContent(string content, string source, SourceType sourceType)
        {
            var s = HtmlTreeFactory.CreateSettings();
            s.CountWordsBySentence = 5;
            // HtmlAgilityPack names comment nodes "#comment", so both spellings are listed.
            s.SkipElements = new HashSet<string>(new[] { "script", "link", "comment", "#comment", "nav", "style", "#style", "form", "#form" });
            s.ReplaceSymbols = new KeyValuePair<string, string>[] 
            { 
                new KeyValuePair<string, string>("&nbsp;", " "),
                new KeyValuePair<string, string>(" ,", ","),
                new KeyValuePair<string, string>(" .", ".") };
            // The first pattern matches "<div>" and "<span>" but not "<b>", because it needs 2 to
            // 5 word characters. The last matches entities such as "&amp;".
            s.RegexsToClean = new[] 
            { 
                @"[<]\w{2,5}[>]", //Теги без аргументов
                @"[<]\w{2,5}[/][>]", //Теги <br /> 
                @"[<][/]\w{2,5}[>]",  //Закрывающиеся теги
                @"[&]\w{3,4}[;]\w{5,6}[;]" , // &#192;a
                @"[\&]\w{3,5}[;]" //&q
            };
            s.ImageExtensions = new[] { "jpeg", "jpg", "gif", "png" };
            s.BlockElements = new[] { "div", "p", "li", "ol" };
            s.TrimSymbols = new[] { ' ', '\n', '\t', '\r' };
            // Only web sources get a BaseUrl; file sources leave it unset.
            if (sourceType == SourceType.Web)
                s.BaseUrl = source;

            s.SourceNode = GenerateSourceNode(content);
            var tree = HtmlTreeFactory.Create(s);

            var utils = HtmlTreeFactory.CreateSearchUtils();

            // This node is the only one whose content and images are saved.
            var headerNode = utils.FindFirstParentNodeWithHeader(tree, AllowableError);

            var pathResult = CreateDirectoryForResult(source);

            // url.txt and source.txt are written before the results, and source.txt holds the HTML
            // exactly as it was received.
            Utils.SaveToFile(source, pathResult + "url.txt");
            Utils.SaveToFile(content, pathResult + "source.txt");

            // A single entry with an empty key writes index.txt directly into the result folder,
            // wrapped at 80 characters.
            SaveResults(pathResult, 80,
                new KeyValuePair<string, IHtmlNodeInfo>("", headerNode));
        }
        #endregion
    }
}
