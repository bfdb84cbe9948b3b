/*
 * Configuration read by the tree builder. SourceNode is the subtree to convert. BaseUrlHost has no
 * setter because HtmlTreeBuildSettings derives it from BaseUrl.
 */
using System.Collections.Generic;


namespace HtmlTree.Meta
{
    public interface IHtmlTreeBuildSettings
    {
        HtmlAgilityPack.HtmlNode SourceNode { get; set; }
        string BaseUrl { get; set; }
        string BaseUrlHost { get; }
        string[] RegexsToClean { get; set; }
        KeyValuePair<string, string>[] ReplaceSymbols { get; set; }
        string[] BlockElements { get; set; }
        string[] ImageExtensions { get; set; }
        int CountWordsBySentence { get; set; }
        HashSet<string> SkipElements { get; set; }
        char[] TrimSymbols { get; set; }
    }
}
