/*
 * Minimal tree shape used by the walks: children, parent, flags and the CurrChildIndex cursor.
 * INode<T> redeclares the links with a concrete type.
 */
using System.Collections.Generic;


namespace HtmlTree.Meta
{
    public interface INode
    {
        IEnumerable<INode> Children { get; }
        INode Parent { get; }
        INodeType NodeType { get; }
        int CurrChildIndex { get; set; }
    }

    public interface INode<T> : INode
    {
        IEnumerable<T> Children { get; }
        T Parent { get; }
        INodeType NodeType { get; }
    }
}
