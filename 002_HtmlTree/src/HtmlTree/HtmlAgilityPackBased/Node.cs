/*
 * Node is the mutable tree element that HtmlTreeFactory builds. It keeps its source
 * HtmlAgilityPack node, its parent and children, its classification flags, the counters the passes
 * gather, the composed Content and the image items found beneath it. The explicit interface
 * members expose the same fields through the read-only INode, IHtmlNodeInfo and IHtmlNode<Node>
 * views, so outside callers get Children and Parent without setters. FormatBeforeOutput works on a
 * finished tree and turns placeholders into paths.
 */
using System;
using HtmlTree.Meta;
using HtmlTree.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using System.Collections.ObjectModel;


namespace HtmlTree.HtmlAgilityPackBased
{
    internal class Node : IHtmlNode<Node>
    {
        /// <summary>
        /// MarkContent places this marker before header children, and FormatBeforeOutput consumes
        /// it.
        /// </summary>
        internal const string _Header ="<h>";
        public Node()
        {
            NodeType = new NodeType();            
            Children = new List<Node>();            
            Level = 0;
            RelatedContent = new Collection<RelatedContent>();
            CountOfLink = 0;
            CountOfLeaf = 0;
            CountOfHeaders = 0;
        }
        /// <summary>
        /// Depth from the root, where the root is 0. It is set in a pre-order pass.
        /// </summary>
        private int _level;
        public int Level
        {
            get
            {
                return _level;
            }

            set
            {
                _level = value;
            }
        }        

        private List<Node> _children;
        public List<Node> Children
        {
            get
            {
                return _children;
            }

            set
            {
                _children = value;
            }
        }        

        
        private NodeType _nodeType;

        public NodeType NodeType
        {
            get
            {
                return _nodeType;
            }

            set
            {
                _nodeType = value;
            }
        }
        
        private Collection<RelatedContent>  _relatedContent;

        public Collection<RelatedContent> RelatedContent
        {
            get
            {
                return _relatedContent;
            }

            set
            {
                _relatedContent = value;
            }
        }
        

        /// <summary>
        /// Link back to the source element. CreateNode(Node, string) appends synthetic children to
        /// it.
        /// </summary>
        public HtmlAgilityPack.HtmlNode HtmlNodeSource { get;  set; }

        /// <summary>
        /// Walk cursor written by HtmlNodeSearch. Because it is stored on the node, two walks of
        /// the same tree cannot run interleaved.
        /// </summary>
        public int CurrChildIndex { get; set; }



        private Node _parent;
        public Node Parent
        {
            get
            {
                return _parent;
            }

            set
            {
                _parent = value;
            }
        }


        
        /// <summary>
        /// Set by CalcCountOfSentences. For containers it is the sum over non-skipped children.
        /// </summary>
        private int _countOfSentences;
        public int CountOfSentences
        {
            get
            {
                return _countOfSentences;
            }

            set
            {
                _countOfSentences = value;
            }
        }


        private string _content;
        public string Content
        {
            get
            {
                return _content;
            }

            set
            {
                _content = value;
            }
        }

        private string _htmlElementName;
        public string HtmlElementName
        {
            get
            {
                return _htmlElementName;
            }

            set
            {
                _htmlElementName = value;
            }
        }

        IEnumerable<IRelatedContent> IHtmlNodeInfo.RelatedContent
        {
            get
            {
                return _relatedContent;
            }
        }

        IHtmlNodeType IHtmlNodeInfo.NodeType
        {
            get
            {
                return _nodeType;
            }
        }

        IEnumerable<Node> IHtmlNode<Node>.Children
        {
            get
            {
                return _children;
            }
        }


        IEnumerable<IHtmlNodeInfo> IHtmlNodeInfo.Children
        {
            get
            {
                return _children;
            }
        }




        IHtmlNodeInfo IHtmlNodeInfo.Parent
        {
            get
            {
                return _parent;
            }
        }

        

        IEnumerable<INode> INode.Children
        {
            get
            {
                return _children;
            }
        }



        INode INode.Parent
        {
            get
            {
                return _parent;
            }
        }

        INodeType INode.NodeType
        {
            get
            {
                return _nodeType;
            }
        }


        /// <summary>
        /// Links at or below this node, including the node itself when it is an anchor.
        /// </summary>
        public int CountOfLink { get; set; }

        /// <summary>
        /// Text leaves strictly below this node.
        /// </summary>
        public int CountOfLeaf { get; set; }

        /// <summary>
        /// Header elements at or below this node, including the node itself.
        /// </summary>
        public int CountOfHeaders { get; set; }

        /// <summary>
        /// Drops all text before the first header marker and removes the remaining markers, so
        /// "intro&lt;h&gt;Title&lt;h&gt;More" becomes "TitleMore". Then each "[id]" placeholder
        /// becomes "[path]" for loaded items and disappears otherwise. Content must not be null;
        /// TrimHtml in HtmlTreeFactory.Create replaces null with "".
        /// </summary>
        public void FormatBeforeOutput()
        {
            var index = Content.IndexOf(_Header);
            if (index >= 0)
            {
                Content = Content.Substring(index + _Header.Length).Replace(_Header,"");
            }

            var sb = new System.Text.StringBuilder(Content);

            foreach (var res in RelatedContent)
            {
                if (res.IsLoaded)
                {
                    sb.Replace(@"[" + res.Id + "]", @"[" + res.Path + "]");
                }
                else
                {
                    sb.Replace(@"[" + res.Id + "]", @"");
                }
            }
            var htmlUtils = new HtmlUtils();
            htmlUtils.ClearHtml(sb);
            Content = sb.ToString();
        }

    }
}
