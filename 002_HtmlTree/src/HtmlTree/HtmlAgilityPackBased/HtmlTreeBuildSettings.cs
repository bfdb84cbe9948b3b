/*
 * Supplies the default build configuration that HtmlTreeFactory reads while turning an
 * HtmlAgilityPack subtree into a Node tree. It sets which elements are dropped, which count as
 * blocks, how leaf text is cleaned and how relative link and image addresses are resolved. The
 * constructor fills every list, so a new object only needs SourceNode and BaseUrl before it is
 * passed to Create.
 */
using HtmlTree.Meta;
using System;
using System.Linq;
using System.Collections.Generic;
using HtmlAgilityPack;

namespace HtmlTree.HtmlAgilityPackBased
{
    internal class HtmlTreeBuildSettings : IHtmlTreeBuildSettings
    {
        private string _baseUrl = "";

        public HtmlTreeBuildSettings()
        {
            // Leaves with fewer space-separated words than this keep a sentence count of zero.
            CountWordsBySentence = 5;
            SkipElements = new HashSet<string>(new string[] { "script", "link", "comment", "#comment", "nav", "style", "#style","form","#form" });

            ReplaceSymbols = new KeyValuePair<string, string>[]
           {
                new KeyValuePair<string, string>("&nbsp;", " "),
                new KeyValuePair<string, string>(" ,", ","),
                new KeyValuePair<string, string>(" .", ".")

           };

            // These patterns are removed case-insensitively from leaf text after ReplaceSymbols.
            // The first matches tags such as <div> but not <b>, whose name has only one character.
            // The last matches entities such as &quot;.
            RegexsToClean = new string[] { @"[<]\w{2,5}[>]", @"[<]\w{2,5}[/][>]", @"[<][/]\w{2,5}[>]", @"[&]\w{3,4}[;]\w{5,6}[;]", @"[\&]\w{3,5}[;]" };

            ImageExtensions = new string[] { "jpeg", "jpg", "gif", "png" };

            BlockElements = new string[] { "div", "p", "li","ol" };

            TrimSymbols = new char[] { ' ', '\n', '\t','\r' };
        }

        public HtmlAgilityPack.HtmlNode SourceNode { get; set; }        

        public string BaseUrl
        {
            get
            {
                return _baseUrl;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    BaseUrlHost = "";
                    _baseUrl = "";
                    return;
                }
                // The trailing slash lets BuildUrl append a relative path directly. BaseUrlHost
                // keeps only the scheme, host and port. A value the Uri constructor cannot read as
                // absolute makes it throw.
                _baseUrl = value.Last() == '/' ? value : (value + '/');

                var uri = new Uri(_baseUrl);
                BaseUrlHost = uri.GetLeftPart(UriPartial.Authority);
            }
        }

        public string BaseUrlHost { get; private set; }

        public string[] RegexsToClean { get; set; }

        public KeyValuePair<string, string>[] ReplaceSymbols { get; set; }

        public string[] BlockElements { get; set; }

        public string[] ImageExtensions { get; set; }

        public int CountWordsBySentence { get; set; }

        public HashSet<string> SkipElements { get; set; }


        public char[] TrimSymbols { get; set; }
    }
}
