/*
 * Text and address helpers shared by HtmlTreeFactory and Node: whitespace normalization on a
 * StringBuilder, attribute lookup, and resolution of relative addresses against the base settings.
 */
using System;
using System.Linq;
using System.Text;

namespace HtmlTree.Utils
{
    internal class HtmlUtils
    {
        /// <summary>
        /// Converts line breaks to CRLF, strips spaces around breaks, collapses blank lines, then
        /// doubles every break so paragraphs are separated by one empty line. For example, "a \n\n
        /// b" ends as "a\r\n\r\nb". The single space pass halves runs of spaces, so four spaces
        /// become two.
        /// </summary>
        public void ClearHtml(StringBuilder sb)
        {

            sb.Replace("  ", " ");
            sb.Replace("\r", "");
            sb.Replace("\n", "\r\n");

            while (sb.ToString().Contains("\r\n "))
            {
                sb.Replace("\r\n ", "\r\n");
            }

            while (sb.ToString().Contains(" \r\n"))
            {
                sb.Replace(" \r\n", "\r\n");
            }

            while (sb.ToString().Contains("\r\n\r\n"))
            {
                sb.Replace("\r\n\r\n", "\r\n");
            }

            sb.Replace("\r\n", "\r\n\r\n");


        }

        /// <summary>
        /// Returns the value of the first attribute with that name, or "" if there is none or its
        /// value is null.
        /// </summary>
        public string GetHtmlAttribute(HtmlAgilityPack.HtmlAttributeCollection collection, string attributeName)
        {
            var attr = collection.AttributesWithName(attributeName);
            if (attr.Any())
            {
                return attr.First().Value ?? "";
            }
            return "";
        }

        /// <summary>
        /// Absolute http or https addresses are returned unchanged. Addresses starting with "/" get
        /// the host in front, and all others get the base path. A null url is treated as "".
        /// </summary>
        public string BuildUrl(string url, string baseUrl, string baseUrlHost)
        {
            url = url ?? "";
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                return url;
            }
            else
            {
                if (url.StartsWith("/"))
                {
                    return  baseUrlHost + url;
                }
                else
                {
                    return  baseUrl + url;
                }
            }
        }

    }
}
