/*
 * Entry point: get default settings, build a tree from them, and get the search helper for that
 * tree.
 */
using HtmlAgilityPack;
using HtmlTree.HtmlAgilityPackBased;


namespace HtmlTree.Meta
{
    public interface IHtmlTreeFactory
    {
        IHtmlNodeInfo Create(IHtmlTreeBuildSettings settings);
        IHtmlTreeBuildSettings CreateSettings();
        IHtmlNodeSearch CreateSearchUtils();
    }
}
