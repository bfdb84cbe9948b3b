namespace HtmlTree.Meta
{
    /// <summary>
    /// Every member is settable, so one instance can be filled in first and marked loaded later.
    /// </summary>
    public interface IRelatedContent
    {
        /// <summary>
        /// URL povezanog sadržaja.
        /// </summary>
        string Url { get; set; }
        /// <summary>
        /// Id povezanog sadržaja.
        /// </summary>
        string Id { get; set; }
        /// <summary>
        /// Putanja folder-a sa povezanim sadržajem.
        /// </summary>
        string Path { get; set; }
        /// <summary>
        /// Indikator da li je povezani sadržaj učitan.
        /// </summary>
        bool IsLoaded { get; set; }
    }
}
