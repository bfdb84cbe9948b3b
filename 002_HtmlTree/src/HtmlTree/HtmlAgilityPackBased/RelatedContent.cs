/*
 * An image found in the page. Id is the placeholder put into text and Url is where to fetch it.
 * IsLoaded and Path decide what FormatBeforeOutput puts in place of the placeholder.
 */
using HtmlTree.Meta;


namespace HtmlTree.HtmlAgilityPackBased
{
    internal class RelatedContent : IRelatedContent
    {        
        private string _url;

        public string Url
        {
            get
            {
                return _url;
            }

            set
            {
                _url = value;
            }
        }

        public string Id { get; set; }

        public bool IsLoaded { get; set; }
        
        public string Path { get; set; }
    }
}
