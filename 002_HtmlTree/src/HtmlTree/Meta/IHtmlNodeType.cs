/*
 * Public, settable view of the four independent marks of a node's classification.
 */
namespace HtmlTree.Meta
{
    public interface IHtmlNodeType
    {
        bool Header { get; set; }
        bool Image { get; set; }
        bool Hyperlink { get; set; }
        bool Block { get; set; }

    }
}
