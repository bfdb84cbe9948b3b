/*
 * Static helpers for the processor: word wrapping, writing and reading files, creating folders,
 * turning a source into a folder name, and parsing decimals with the ru-RU culture. The culture is
 * created once in the static constructor.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace HtmlCleaner
{
    static class Utils
    {
        static Utils()
        {
            // In ru-RU the comma is the decimal separator, which ParseDecimal relies on.
            ruCultureInfo = new CultureInfo("ru-RU");
        }
        public static CultureInfo ruCultureInfo { get; set; }

        /// <summary>
        /// Разделяем текст на строки и расставляем переносы согласно кол-ву символов в строке
        /// </summary>
        /// <param name="s">Текст</param>
        /// <param name="countOfCharOnLine">Кол-во символов в строке</param>
        public static string FormatText(string s, int countOfCharOnLine)
        {
            // Only "\r\n" splits lines, and empty lines are dropped.
            var originalLines = s.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            for (int l = 0; l < originalLines.Length; l++)
            {
                var s1 = originalLines[l];
                var words = s1.Split(' ');
                var result = new StringBuilder();
                int j = 0;
                int newLength = 0;
                while (j != words.Length)
                {
                    var currentLength = words[j].Length;

                    // The check is strict, so a word plus its trailing space must fit. With width
                    // 10, "abcd" brings the length to 5 and "efgh" to 10. After that no further
                    // word fits, not even an empty one.
                    if (newLength + currentLength < countOfCharOnLine)
                    {
                        result.Append(words[j]);
                        result.Append(' ');
                        newLength += currentLength + 1;
                    }
                    else
                    {
                        result.AppendLine();

                        // A word shorter than the width gives 0 full pieces, so the loop runs once
                        // and puts the whole word on the new line.
                        var otherSymbol = currentLength % countOfCharOnLine;
                        for (int k = 0; k <= currentLength / countOfCharOnLine; k++)
                        {
                            if (k != currentLength / countOfCharOnLine)
                            {
                                result.AppendLine(words[j].Substring(k * countOfCharOnLine, countOfCharOnLine) + ' ');
                            }
                            else
                            {
                                result.Append(words[j].Substring(k * countOfCharOnLine, otherSymbol) + ' ');
                            }
                        }
                        // The current line now holds the last piece and its space.
                        newLength = otherSymbol + 1;
                    }
                    j++;
                }
                originalLines[l] = result.ToString();
            }
            var sb = new StringBuilder();
            foreach (var line in originalLines)
            {
                sb.AppendLine(line);
                sb.AppendLine();
            }
            return sb.ToString();


        }
        /// <summary>
        /// Overwrites any existing file; the writer uses StreamWriter's default encoding.
        /// </summary>
        public static void SaveToFile(string content, string file)
        {
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(file))
            {
                writer.Write(content);
                writer.Close();
            }
        }

        public static void TryCreateDirectory(string path)
        {
            if (!Directory.Exists(path))
            { Directory.CreateDirectory(path); }
        }


        /// <summary>
        /// Always decodes as code page 1251, whatever the file declares. That encoding is available
        /// because the HtmlCleanerProcessor constructor registers the code-page provider.
        /// </summary>
        public static string GetHtmlContentFromFile(string filePath)
        {
            using (var reader = new StreamReader(filePath, Encoding.GetEncoding(1251)))
            {
                var res = reader.ReadToEnd();
                reader.Close();
                return res;
            }

        }

        /// <summary>
        /// Переводит строку в корректное имя файла или папки, удаляя некорректные символы
        /// </summary>
        /// <param name="sourcePath">Строка</param>
        /// <param name="maxLength">Макс. длина итоговой строки</param>
        public static string CleanPath(string sourcePath, int maxLength)
        {
            sourcePath = (sourcePath ?? "").Replace("http://", "");
            sourcePath = (sourcePath ?? "").Replace("www.", "");
            var rg = new Regex(@"\W", RegexOptions.IgnoreCase);
            var newString = rg.Replace(sourcePath, "_");

            if (newString.Length >= maxLength)
                return newString.Substring(0, maxLength);

            return newString;
        }

        /// <summary>
        /// Dots become commas before parsing, so both "0.05" and "0,05" give 0.05 under ru-RU.
        /// </summary>
        public static decimal ParseDecimal(string s)
        {
            return decimal.Parse((s ?? "").Replace('.', ','), ruCultureInfo);
        }
    }
}
