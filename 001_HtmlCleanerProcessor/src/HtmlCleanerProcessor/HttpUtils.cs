/*
 * Fetches web pages and images through WebRequest, routing each request through a proxy when
 * UseProxy is set. GetHtmlContentFromWeb buffers the whole body and decodes it with the response
 * charset, or UTF-8 when none is given. It decodes the body again if the HTML itself names a
 * different charset. SaveImageFromWeb downloads up to 10 MB and throws for bodies shorter than the
 * minimum, which callers treat as a failed image. It writes the rest under the given name plus an
 * extension taken from the content type. Proxy properties must be set before a call, since
 * GetWebRequestByUrl reads them for every request.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace HtmlCleaner
{
    public class HttpUtils
    {
        public string ProxyUrl { get; set; }

        public string ProxyLogin { get; set; }

        public string ProxyPassword { get; set; }

        /// <summary>
        /// While false, the three proxy properties are ignored.
        /// </summary>
        public bool UseProxy = false;

        /// <summary>
        /// Returns everything after the "image/" prefix, so "image/png" gives "png". A content type
        /// shorter than six characters makes Substring throw.
        /// </summary>
        string GetImageExtensionFromContentType(string contentType)
        {
            return contentType.Substring("image/".Length, contentType.Length - "image/".Length);
        }

        public void SaveImageFromWeb(string url, string imagePathWithoutExtension, int minFileSize)
        {
            WebRequest request = GetWebRequestByUrl(url);
            request.Credentials = CredentialCache.DefaultCredentials;
            // The timeout is 1000 milliseconds, which is one second per image request.
            request.Timeout = 1000;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                //Тип изображения
                string imageExtension = Path.GetFileName(GetImageExtensionFromContentType(response.ContentType));
                Stream dataStream = response.GetResponseStream();

                //читаем файл в массив
                using (BinaryReader br = new BinaryReader(dataStream))
                {
                    // Reads at most 10,485,760 bytes; a longer body is cut off, and a shorter
                    // stream returns fewer bytes.
                    byte[] bytes = br.ReadBytes(1024 * 1024 * 10);

                    // размер мало о чем говорит, вероятно, лучше сравнивать размер самого обрабатываемого изображения и т.д.
                    if (bytes.Length < minFileSize)
                    {
                        // The exception is thrown before any file is created, and
                        // SaveImagesFromWeb uses it to mark the image as not loaded.
                        throw new Exception("MinFileSize");
                    }

                    //Реально записать все в файл
                    using (FileStream fs = new FileStream(imagePathWithoutExtension + '.' + imageExtension, FileMode.Create))
                    {
                        fs.Write(bytes, 0, bytes.Length);
                    }
                }

                response.Close();
            }
        }

        WebRequest GetWebRequestByUrl(string url)
        {
            var request = WebRequest.Create(url);
            if (UseProxy)
            {
                request.Proxy = new WebProxy(ProxyUrl);
                request.Proxy.Credentials = new System.Net.NetworkCredential(ProxyLogin, ProxyPassword);
            }
            return request;
        }

        public string GetHtmlContentFromWeb(string url)
        {
            string result = "";

            WebRequest request = GetWebRequestByUrl(url);
            var response = (HttpWebResponse)request.GetResponse();

            string encodingString = response.CharacterSet;

            Encoding encoding = string.IsNullOrEmpty(encodingString) ? Encoding.UTF8 : Encoding.GetEncoding(encodingString);

            // The body is copied into memory so it can be decoded a second time with another
            // encoding.
            MemoryStream responseStream;
            using (var stream1 = response.GetResponseStream())
            {
                responseStream = new MemoryStream();
                var buffer = new byte[1024];
                int readBytes;
                do
                {
                    readBytes = stream1.Read(buffer, 0, buffer.Length);
                    // The last Read returns 0, writes nothing, and ends the loop.
                    responseStream.Write(buffer, 0, readBytes);

                } while (readBytes > 0);
            }

            responseStream.Seek(0, SeekOrigin.Begin);

            using (StreamReader responseStreamReader = new StreamReader(responseStream, encoding))
            {
                result = responseStreamReader.ReadToEnd();

                // This finds the first "charset=" anywhere in the decoded text. A match at index 0
                // is ignored because the check is greater than zero.
                int charsetIndex = result.IndexOf("charset=");

                if (charsetIndex > 0)
                {
                    //Переопредялем кодировку если нужно
                    charsetIndex += 8;
                    // The index first moves past "charset=" and then past an optional quote. For
                    // <meta charset="windows-1251"> the name runs to the closing quote and becomes
                    // "windows-1251".
                    if (charsetIndex < result.Length && (result[charsetIndex] == '"' || result[charsetIndex] == '\''))
                    {
                        charsetIndex++;
                    }
                    int index = result.IndexOfAny(new char[] { ' ', '"', ';', '\'', '>' }, charsetIndex);
                    var realEncodingString = result.Substring(charsetIndex, (index < 0 ? result.Length : index) - charsetIndex);
                    // When no name follows "charset=", the header charset is kept.
                    realEncodingString = string.IsNullOrEmpty(realEncodingString) ? encodingString : realEncodingString;

                    // The comparison is exact, so "UTF-8" against "utf-8" decodes again with the
                    // same encoding. An unknown name makes GetEncoding throw, and ProcessByUrl
                    // reports that error.
                    if (realEncodingString != encodingString)
                    {
                        var realEncoding = Encoding.GetEncoding(realEncodingString);
                        responseStream.Seek(0, SeekOrigin.Begin);
                        var responseStreamReader1 = new StreamReader(responseStream, realEncoding);
                        result = responseStreamReader1.ReadToEnd();
                        responseStreamReader1.Close();
                    }
                }

                responseStreamReader.Close();
                return result;
            }
        }
    }
}
