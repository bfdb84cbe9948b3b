/*
 * Holds a node's classification. Leaf, Node and Skip are mutually exclusive: setting one of them
 * to true first clears all three through UnsetAll, while setting one to false clears only that
 * one. Header, Image, Hyperlink and Block are independent marks that UnsetAll leaves alone, so a
 * skipped node can still be a Block or a Hyperlink. ConstructTree uses HasAnySet to tell whether a
 * node is already classified.
 */
using HtmlTree.Meta;



namespace HtmlTree.HtmlAgilityPackBased
{
    internal class NodeType : IHtmlNodeType, INodeType
    {
        public NodeType()
        {
            _leaf = false;
            _node = false;
            _skip = false;
            _header = false;
            _image = false;
            _hyperlink = false;
            _block = false;
        }

        bool _leaf;
        public bool Leaf
        {
            get
            {
                return _leaf;
            }

            set
            {
                // For example, setting Leaf on a skipped img clears its Skip.
                if (value)
                {
                    UnsetAll();
                }
                _leaf = value;
            }
        }

        bool _node;
        public bool Node
        {
            get
            {
                return _node;
            }

            set
            {
                if (value)
                {
                    UnsetAll();
                }
                _node = value;
            }
        }

        bool _skip;
        public bool Skip
        {
            get
            {
                return _skip;
            }

            set
            {
                if (value)
                {
                    UnsetAll();
                }
                _skip = value;
            }
        }

        #region Для Эвристики

        bool _header;
        public bool Header
        {
            get
            {
                return _header;
            }

            set
            {
                _header = value;
            }
        }

        bool _image;
        public bool Image
        {
            get
            {
                return _image;
            }

            set
            {
                _image = value;
            }
        }

        bool _hyperlink;
        public bool Hyperlink
        {
            get
            {
                return _hyperlink;
            }

            set
            {
                _hyperlink = value;
            }
        }

        bool _block;
        public bool Block
        {
            get
            {
                return _block;
            }

            set
            {
                _block = value;
            }
        }

        /// <summary>
        /// False only while none of Leaf, Node or Skip is set.
        /// </summary>
        public bool HasAnySet
        {
            get
            {
                return _leaf || _node || _skip;
            }
        }

        /// <summary>
        /// Public, so callers can clear the three exclusive flags without setting a new one.
        /// </summary>
        public void UnsetAll()
        {
            _leaf = false;
            _node = false;
            _skip = false;
        }
        #endregion


    }
}
