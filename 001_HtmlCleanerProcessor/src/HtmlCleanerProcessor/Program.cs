/*
 * Reads the first command-line argument and the app settings, sets image loading, AllowableError
 * and optional proxy on a new processor, then processes the argument as a URL or file path.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;

namespace HtmlCleaner
{
    class Program
    {
        static void Main(string[] args)
        {
            if (!args.Any())
            {
                Console.WriteLine("URL или путь до файла не указан");
                return;
            }
            NameValueCollection settings = ConfigurationManager.AppSettings;

            var cleanerProcessor = new HtmlCleanerProcessor();

            // Only the exact value "1" turns image loading on.
            cleanerProcessor.LoadImages = settings["LoadImages"] == "1";
            // When AllowableError is missing, ParseDecimal receives an empty string and
            // decimal.Parse throws.
            cleanerProcessor.AllowableError = Utils.ParseDecimal(settings["AllowableError"]);
            
            var httpUtils = cleanerProcessor.httpUtils;
            if (settings["UseProxy"] == "1")
            {
                httpUtils.ProxyUrl = settings["ProxyUrl"];
                httpUtils.ProxyPassword = settings["ProxyPassword"];
                httpUtils.ProxyLogin = settings["ProxyLogin"];
                httpUtils.UseProxy = true;
            }
            cleanerProcessor.ProcessByFilePathOrUrl(args[0]);
        }

    }
}
