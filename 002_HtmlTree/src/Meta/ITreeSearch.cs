/*
 * Carries one settable child index that callers can read and update.
 */
namespace HtmlTree.Meta
{
    public interface ITreeSearch
    {
        int CurrChildIndex { get; set; }
    }
}
