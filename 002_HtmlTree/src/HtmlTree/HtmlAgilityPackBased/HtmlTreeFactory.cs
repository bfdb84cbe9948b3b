/*
 * Builds a Node tree from the HtmlAgilityPack node in the settings and condenses it into readable
 * text for each node. ConstructTree walks the source iteratively and classifies each node as a
 * container, a text leaf or skipped. Create then runs a fixed series of HtmlNodeSearch.ProcessTree
 * passes: they mark images, links, levels, sentence counts and headers, skip link-heavy or
 * sentence-free parts, gather image references upward, and compose each node's Content bottom-up
 * from its kept children. Each pass depends on flags and counters set by earlier ones, and
 * Settings is only assigned when Create runs.
 */
using HtmlTree.Meta;
using HtmlTree.Utils;
using System;
using System.Linq;
using HtmlAgilityPack;
using System.Text.RegularExpressions;

namespace HtmlTree.HtmlAgilityPackBased
{
    public class HtmlTreeFactory: IHtmlTreeFactory
    {
        public HtmlTreeFactory()
        {
            Init();
        }              

        private HtmlUtils HtmlUtils {get;set;}
        private HtmlNodeSearch TreeUtils{get;set;}
        private IHtmlTreeBuildSettings Settings { get; set; }        

        /// <summary>
        /// Moves the construction walk forward to the next source sibling, creating and attaching
        /// its Node. When there are no more siblings it goes back to the parent, which is already
        /// classified, so ConstructTree moves on from there.
        /// </summary>
        private Node TreeViewGoNext(Node currNode)
        {
            var nextCurrNode = currNode;
            if (currNode.HtmlNodeSource.NextSibling != null)
            {
                nextCurrNode = CreateNode(currNode.HtmlNodeSource.NextSibling, currNode.Parent);
            }
            else
            {
                nextCurrNode = currNode.Parent;
            }

            return nextCurrNode;
        }



        /// <summary>
        /// Adds a synthetic text leaf holding content under parent. The new HtmlAgilityPack node is
        /// also appended to the parent's source node, so the source document changes. Setting Leaf
        /// clears any Skip or Node flag on the new node.
        /// </summary>
        private Node CreateNode(Node parent, string content)
        {
            var html =new HtmlNode(HtmlNodeType.Text, parent.HtmlNodeSource.OwnerDocument, 0);
            html.Name = "custom";            
            parent.HtmlNodeSource.AppendChild(html);
            html.InnerHtml = content;
            var node = CreateNode(html, parent);
            node.NodeType.Leaf = true;
            node.Content = content;
            return node;
        }

        private Node CreateNode(HtmlNode htmlNode, Node parent)
        {
            var node = new Node
            {
                Parent = parent,
                HtmlNodeSource = htmlNode,
                HtmlElementName = (htmlNode.Name ?? "").ToLower()
            };
            // Block comes only from BlockElements here; MarkHeaders sets it for headers later.
            node.NodeType.Block = Settings.BlockElements.Contains(node.HtmlElementName);
            if (parent != null)
            {
                parent.Children.Add(node);
                // A leaf that gains a child, such as the link text MarkURLs appends, becomes a
                // block.
                if (parent.NodeType.Leaf)
                {
                    parent.NodeType.Block = true;
                }
            }
            return node;
        }

        /// <summary>
        /// Example: "Hello ,&amp;nbsp;world .&lt;br&gt;" becomes "Hello, world." after the
        /// replacements and the removal of "&lt;br&gt;". Null or empty input returns "".
        /// </summary>
        private string ProcessHtmlContent(string content)
        {
            if (string.IsNullOrEmpty(content)) return "";

            var result = content.Trim(Settings.TrimSymbols);
            foreach (var x in Settings.ReplaceSymbols)
            {
                // Once the replacements have emptied the text, nothing is left to replace.
                if (string.IsNullOrEmpty(result))
                {
                    break;
                }
                result = result.Replace(x.Key, x.Value);
            }

            foreach (var x in Settings.RegexsToClean)
            {
                var regex = new Regex(x, RegexOptions.IgnoreCase);
                result = regex.Replace(result, "");
            }

            if (!string.IsNullOrEmpty(result))
            {
                result = result.Trim(Settings.TrimSymbols);
            }

            return result??"";
        }


        /// <summary>
        /// Pre-order walk of the source without recursion. Each unclassified node is skipped by
        /// name, made a container whose first child is visited next, or, if it has no children,
        /// made a leaf or skipped depending on its cleaned inner HTML. A classified node is one the
        /// walk returns to after its children, so the walk just moves past it.
        /// </summary>
        private Node ConstructTree(HtmlNode htmlNode)
        {
            var root = CreateNode(htmlNode, null);
            var currNode = root;

            while (currNode != null)
            {
                HtmlNode currHtmlNode = currNode.HtmlNodeSource;

                if (!currNode.NodeType.HasAnySet)
                {
                    if (Settings.SkipElements.Contains(currNode.HtmlElementName))
                    {
                        currNode.NodeType.Skip = true;
                        currNode = TreeViewGoNext(currNode);
                        continue;
                    }
                 
                    if (currHtmlNode.HasChildNodes)
                    {
                        currNode.NodeType.Node = true;
                        currNode = CreateNode(currHtmlNode.FirstChild, currNode);
                    }
                    else
                    {
                        // Childless elements such as an empty img also reach this branch and get
                        // Skip. MarkImages later turns img elements that have a src back into
                        // leaves.
                        var htmlContent = ProcessHtmlContent(currHtmlNode.InnerHtml);

                        if (string.IsNullOrEmpty(htmlContent))
                        {
                            currNode.NodeType.Skip = true;
                        }
                        else
                        {
                            currNode.Content = htmlContent;
                            currNode.NodeType.Leaf = true;
                            // CountOfLeaf counts only leaves below a node, never the node itself.
                            var tempNode = currNode.Parent;
                            while (tempNode != null)
                            {
                                tempNode.CountOfLeaf++;
                                tempNode = tempNode.Parent;
                            }                            
                        }

                        currNode = TreeViewGoNext(currNode);                        
                    }

                }
                else
                {
                    currNode = TreeViewGoNext(currNode);
                }
            }
            return root;
        }

        /// <summary>
        /// This runs before the children, so a parent's Level is ready when a child reads it. The
        /// root gets 0.
        /// </summary>
        private void CalcTreeAttributesBefore(IHtmlNodeInfo value)
        {
            var node = value as Node;

            if (node.Parent == null)
            {
                node.Level = 0;
                return;
            }

            node.Level = node.Parent.Level + 1;
        }


        /// <summary>
        /// This runs after the children. A container sums the counts of its non-skipped children.
        /// Other nodes are counted only if they have at least CountWordsBySentence space-separated
        /// words. For example, "One two three. Four five six." plus a space splits on ". " into 2
        /// sentences. Text without ". ", ".\n" or ".\r" gets 0. Nodes that return early keep their
        /// previous count.
        /// </summary>
        private void CalcCountOfSentences(Node node)
        {
            if (node.NodeType.Node)
            {
                node.CountOfSentences = node.Children.Where(x => !x.NodeType.Skip).Select(x => x.CountOfSentences).Sum();
                return;
            }

            var countOfWords = (node.Content ?? "").Split(' ').Count();
            if (countOfWords < Settings.CountWordsBySentence)
            {
                return;
            }

            var endSymbols = new string[] { ". ", ".\n", ".\r" };
            var hasEndSymbol = endSymbols.Where(x => (node.Content + " ").Contains(x)).Any();
            if (hasEndSymbol)
            {
                var sentences = (node.Content + " ").Split(endSymbols, StringSplitOptions.RemoveEmptyEntries);
                node.CountOfSentences = sentences.Count();
                node.CountOfSentences = node.CountOfSentences < 0 ? 0 : node.CountOfSentences;
            }
            else
            {
                node.CountOfSentences = 0;

            }

             
        }

        private void CalcTreeAttributesAfter(IHtmlNodeInfo value)        
        {
            var node = value as Node;
            CalcCountOfSentences(node);                        
        }

        /// <summary>
        /// Setting Leaf clears the Skip that ConstructTree gave the empty img, and clearing
        /// Children keeps the walk from descending below it. The GUID id later serves as a
        /// placeholder in the text.
        /// </summary>
        private void MarkImages(IHtmlNodeInfo value)
        {
            var node = value as Node;
            if (node.HtmlElementName == "img")
            {
                var url = HtmlUtils.GetHtmlAttribute(node.HtmlNodeSource.Attributes, "src");
                node.Content ="";
                if (string.IsNullOrEmpty(url))
                {
                    node.NodeType.Skip = true;
                    return;
                }
                node.NodeType.Leaf = true;
                node.Children.Clear();
                node.NodeType.Image = true;
                var image = new RelatedContent
                {
                    Id = Guid.NewGuid().ToString(),
                    Url = HtmlUtils.BuildUrl(url, Settings.BaseUrl, Settings.BaseUrlHost)
                };
                node.RelatedContent.Add(image);
            }
        }

        /// <summary>
        /// Rejects javascript, fragment and mailto addresses and those ending in an image
        /// extension, so a link to page.png adds no text.
        /// </summary>
        private bool IsImportantURL(string url)
        {
            return !string.IsNullOrEmpty(url)
                    && !url.StartsWith("javascript")
                    && !url.Contains("#")
                    && !url.Contains("mailto")
                    && !Settings.ImageExtensions.Where(x => url.EndsWith(x)).Any()
                    ;
        }

        /// <summary>
        /// Counts the link on itself and on every ancestor, then appends a "[url]" leaf for useful
        /// addresses. ProcessTree re-reads the child count, so that new leaf is visited too. Any
        /// exception marks the link node as skipped.
        /// </summary>
        private void MarkURLs(IHtmlNodeInfo value)
        {
            var node = value as Node;
            try
            {
                if (node.HtmlElementName != "a") return;

                var tempNode = node;
                while (tempNode != null)
                {
                    tempNode.CountOfLink++;
                    tempNode = tempNode.Parent;
                }


                var url = HtmlUtils.BuildUrl(HtmlUtils.GetHtmlAttribute(node.HtmlNodeSource.Attributes, "href"), Settings.BaseUrl, Settings.BaseUrlHost);
                if (IsImportantURL(url))
                {
                    CreateNode(node, "["+url+"]");
                    node.NodeType.Hyperlink = true;

                }
                else
                {
                    node.NodeType.Hyperlink = true;

                }
            }
            catch
            {
                node.NodeType.Skip = true;
            }
        }



        private void MarkHeaders(IHtmlNodeInfo value)
        {
            var node = value as Node;
            // Matches two-character names made of h and a digit, such as h1 or h6. Each header is
            // counted on itself and on every ancestor.
            if (node.HtmlElementName.StartsWith("h") && node.HtmlElementName.Length==2 && char.IsDigit(node.HtmlElementName[1]))
            {                
                node.NodeType.Block = true; 
                node.NodeType.Header = true;
                var tempNode = node;
                while (tempNode != null)
                {
                    tempNode.CountOfHeaders++;
                    tempNode = tempNode.Parent;
                }
            }
        }



        /// <summary>
        /// This runs after the children, so counts and child flags are final. Leaves only get their
        /// whitespace normalized.
        /// </summary>
        private void FilterContent(IHtmlNodeInfo value)
        {
            var node = value as Node;
            if (node.NodeType.Skip)
                return;

            var sb = new System.Text.StringBuilder(node.Content);

            if (node.NodeType.Leaf)
            {
                HtmlUtils.ClearHtml(sb);
                node.Content = sb.ToString();
                return;

            }

            if (node.NodeType.Hyperlink)
            {                
                // Climbs past single-child wrappers with no headers to the first ancestor that has
                // more than one child or contains a header.
                var nodeParent = node.Parent;
                while (nodeParent != null && 
                    nodeParent.Children.Count <= 1 && nodeParent.CountOfHeaders == 0)
                {
                    nodeParent = nodeParent.Parent;
                }
                if (nodeParent != null && nodeParent.CountOfLink>1 && nodeParent.CountOfHeaders==0)
                {
                    // A container with several links and no headers is dropped if it has no more
                    // leaves than links or has no sentences. For example, 3 links and 3 leaves
                    // drop it.
                    if (nodeParent.CountOfLeaf <= nodeParent.CountOfLink || nodeParent.CountOfSentences == 0)
                    {
                        nodeParent.NodeType.Skip = true;
                        return;
                    }
                }
            }

            // A block with no sentences and no headers inside is dropped, unless it is itself a
            // header.
            if (node.NodeType.Block && !node.NodeType.Header && node.CountOfHeaders == 0 && node.CountOfSentences==0)
            {
                node.NodeType.Skip = true;
            }
        }


        /// <summary>
        /// This runs after the children, so each kept child already has its final Content. Header
        /// children get the Node._Header marker before them. Block children go on their own lines.
        /// Inline children are joined with one space, unless the text already ends in a space or
        /// newline or the child starts with a space or carriage return.
        /// </summary>
        private void MarkContent(IHtmlNodeInfo value)
        {
            var node = value as Node;
            if (node.NodeType.Skip)
                return;

            var sb = new System.Text.StringBuilder(node.Content);

            if (node.NodeType.Leaf)
            {
                return;
            }

            var children = node.Children.Where(x => !x.NodeType.Skip).ToList();

            for (var i = 0; i < children.Count; i++)
            {
                var child = children[i];

                if (child.NodeType.Header)
                {
                    sb.Append(Node._Header);
                }

                if (child.NodeType.Block)
                {                    
                    sb.AppendLine();
                    sb.Append(child.Content);                    
                    sb.AppendLine();
                    continue;
                }

                // Running ClearHtml again leaves its result unchanged, so calling it for each
                // child does not pile up line breaks.
                HtmlUtils.ClearHtml(sb);
                if (sb.Length > 0 && 
                    child.Content.Any() && 
                    sb[sb.Length - 1] != ' ' 
                    && sb[sb.Length - 1] != '\n'
                    && child.Content[0]!=' ' 
                    && child.Content[0] != '\r'
                    )
                {
                    sb.Append(' ');
                }
                sb.Append(child.Content);
            }
            HtmlUtils.ClearHtml(sb);
            node.Content = sb.ToString();
        }

        /// <summary>
        /// This runs after the children and reads only the direct ones, which already hold their
        /// own descendants' items. As a result, each ancestor ends up with every item below it
        /// exactly once. Skipped children are included.
        /// </summary>
        private void LoadUrlToDownloadFromChildren(IHtmlNodeInfo value)
        {
            var node = value as Node;
            var childNodesWithRelContent = node.Children.Where(x => x.RelatedContent.Any());
            foreach (var rc in childNodesWithRelContent)
            {
                foreach (var rc1 in rc.RelatedContent)
                {
                    node.RelatedContent.Add(rc1);
                }
            }
        }

        private void TrimHtml(IHtmlNodeInfo node)
        {
            node.Content = (node.Content ?? "").Trim(Settings.TrimSymbols);
        }


        private void Init()
        {
            TreeUtils = new HtmlNodeSearch();
            HtmlUtils = new HtmlUtils();
        }

        /// <summary>
        /// Image leaves get " [id]" placeholders in their own text. A skipped node that carries
        /// image items adds the placeholders as new leaves under its parent, if that parent is
        /// kept, so the images still appear in MarkContent's output.
        /// </summary>
        private void MarkResultImages(IHtmlNodeInfo value)
        {
            var node = value as Node;
            if ((node.NodeType.Image && node.NodeType.Leaf) || node.NodeType.Skip) 
            {
                if (node.RelatedContent.Any())
                {
                    if (node.NodeType.Image && node.NodeType.Leaf)
                    {
                        var sb = new System.Text.StringBuilder(node.Content);
                        foreach (var rc in node.RelatedContent)
                        {
                            sb.AppendFormat(@" [{0}]", rc.Id);
                        }
                        node.Content = sb.ToString();
                    }
                    else if (node.NodeType.Skip && node.Parent != null && !node.Parent.NodeType.Skip)
                    {
                        foreach (var rc in node.RelatedContent)
                        {
                            CreateNode(node.Parent, " ["+ rc.Id + "]");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The passes must stay in this order. Sentence counts and headers feed FilterContent, and
        /// the placeholders from MarkResultImages must exist before MarkContent composes the text.
        /// </summary>
        public IHtmlNodeInfo Create(IHtmlTreeBuildSettings settings)
        {
            Settings = settings;
            // Создание дерева
            var root = ConstructTree(Settings.SourceNode);

            // Пометки элементов
            TreeUtils.ProcessTree(root, MarkImages, null);
            TreeUtils.ProcessTree(root, MarkURLs, null);
            TreeUtils.ProcessTree(root, CalcTreeAttributesBefore, CalcTreeAttributesAfter);
            TreeUtils.ProcessTree(root, MarkHeaders, null);

            // Исключение ненужного
            TreeUtils.ProcessTree(root, null, FilterContent);

            TreeUtils.ProcessTree(root, null, LoadUrlToDownloadFromChildren);
            TreeUtils.ProcessTree(root, null, MarkResultImages);

            // Получаем Контент
            TreeUtils.ProcessTree(root, null, MarkContent);

            // This pass also replaces any null Content with "", which FormatBeforeOutput relies
            // on.
            TreeUtils.ProcessTree(root, TrimHtml, null);
            
            return root;
        }


        public IHtmlTreeBuildSettings CreateSettings()
        {
            return new HtmlTreeBuildSettings();
        }

        /// <summary>
        /// Returns the same instance the passes use, so its walk state is shared.
        /// </summary>
        public IHtmlNodeSearch CreateSearchUtils()
        {
            return TreeUtils;
        }
    }
}
