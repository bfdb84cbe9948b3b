using System;
using System.IO;
using System.Linq;
using Xunit;

// results/ пишется в текущую папку, а она одна на процесс
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HtmlCleaner.Tests
{
    /// <summary>
    /// Каждый тест работает в своей временной папке, как пользователь, запустивший программу из неё
    /// </summary>
    public abstract class ResultsTest : IDisposable
    {
        readonly string oldDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// The field initializers run before the constructor, so each test object gets a fresh
        /// folder before it switches into it.
        /// </summary>
        readonly string workDirectory = Directory.CreateTempSubdirectory("htmlcleaner").FullName;

        protected ResultsTest()
        {
            Directory.SetCurrentDirectory(workDirectory);
        }

        /// <summary>
        /// Настраивает обработчик так же, как Program по App.config, и возвращает вывод консоли
        /// </summary>
        protected static string Run(string pathOrUrl, decimal allowableError = 0.5m, bool loadImages = false, Action<HttpUtils> setUp = null)
        {
            var processor = new HtmlCleanerProcessor { AllowableError = allowableError, LoadImages = loadImages };
            // This runs before processing, so tests can set the proxy fields on httpUtils.
            setUp?.Invoke(processor.httpUtils);
            var output = new StringWriter();
            var console = Console.Out;
            // Console.Out belongs to the whole process. The finally block restores it even when
            // the run throws, and the exception still reaches Assert.Throws.
            Console.SetOut(output);
            try
            {
                processor.ProcessByFilePathOrUrl(pathOrUrl);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Текст в windows-1251 (А..я идут подряд с 0xC0), без регистрации кодировок самим тестом
        /// </summary>
        protected static byte[] Windows1251(string text)
        {
            // Only ASCII and А..я map correctly. For example, 'Б' gives 0xC1. Any other character
            // is cut to its low byte.
            return text.Select(c => c >= 'А' && c <= 'я' ? (byte)(c - 'А' + 0xC0) : (byte)c).ToArray();
        }

        public void Dispose()
        {
            // Leave the work folder first so that it is not the current folder when it is deleted.
            Directory.SetCurrentDirectory(oldDirectory);
            Directory.Delete(workDirectory, true);
        }
    }
}
