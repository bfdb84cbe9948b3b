/*
 * Renders a tree of T as a string.
 */
namespace HtmlTree.Meta
{
    public interface IHtmlTreeView<T> where T:IHtmlNode<T>
    {
        string ToString();
    }
}
