/*
 * Public search over a built tree that finds the part of a node's subtree holding a header.
 */
namespace HtmlTree.Meta
{
    public interface IHtmlNodeSearch
    {
        IHtmlNodeInfo FindFirstParentNodeWithHeader(IHtmlNodeInfo node, decimal minPartOfMaxSentencesCount);
    }
}
