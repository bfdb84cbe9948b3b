/*
 * Read view of a built node: its composed text, flags, sentence count and related items, plus
 * FormatBeforeOutput for the final text.
 */
using System.Collections.Generic;


namespace HtmlTree.Meta
{
    public interface IHtmlNodeInfo : INode, ITreeSearch
    {
        int CountOfSentences { get; set; }
        string Content { get; set; }
        string HtmlElementName { get; set; }
        IEnumerable<IRelatedContent> RelatedContent { get; }
        IHtmlNodeType NodeType { get; }
        IEnumerable<IHtmlNodeInfo> Children { get; }
        IHtmlNodeInfo Parent { get; }
        void FormatBeforeOutput();
    }
}
