/*
 * Narrows the tree links of IHtmlNodeInfo to a concrete node type T.
 */
using System.Collections.Generic;


namespace HtmlTree.Meta
{
    public interface IHtmlNode<T> : IHtmlNodeInfo where T:IHtmlNodeInfo
    {
        IEnumerable<T> Children { get; }
        T Parent { get; }
        
    }
}
