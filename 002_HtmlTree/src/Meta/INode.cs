using HtmlAgilityPack;
using System.Collections.Generic;

namespace HtmlTree.Meta
{
    /// <summary>
    /// Opisuje cvor umstva tipa 'Adjencency List' u stablu HTML-a.
    /// </summary>
    public interface INode
    {
        /// <summary>
        /// Nivo u stablu ovog cvora. Relativo u odnosu na koren stabla.
        /// </summary>
        int Level { get; }
        /// <summary>
        /// Each node keeps both its Children and a Parent link.
        /// </summary>
        IEnumerable<INode> Children { get; }
        INode Parent { get; }
        INodeType NodeType { get; }
    }

    public interface INodeType
    {
        /// <summary>
        /// Leaf, Node and Skip are separate flags, so several can be true at once.
        /// </summary>
        bool Leaf { get; set; }
        bool Node { get; set; }
        bool Skip { get; set; }
        bool HasAnySet { get; }

        /// <summary>
        /// Clears every flag in one call.
        /// </summary>
        void UnsetAll();
    }
}
