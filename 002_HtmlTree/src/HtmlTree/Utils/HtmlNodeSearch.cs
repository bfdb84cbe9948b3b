/*
 * Walks node trees without recursion, using each node's CurrChildIndex as the cursor for the next
 * child to visit. ProcessTree calls one callback when a node is entered and another once all its
 * children are done. ProcessTreeWhileTrue works the same way but stops at the first callback that
 * returns true and records that node in LastNodeByProcess. FindFirstParentNodeWithHeader builds on
 * the second walk. The cursor is stored on the nodes and LastNodeByProcess on this instance, so
 * walks must not overlap.
 */
using HtmlTree.Meta;
using System;
using System.Linq;
using System.Collections.Generic;

namespace HtmlTree.Utils
{
    internal class HtmlNodeSearch: IHtmlNodeSearch
    {
        public delegate void ProcessNode(IHtmlNodeInfo node);

        public delegate bool ProcessNodeWhileTrue(IHtmlNodeInfo node);
        
        #region Обычный обход дерева
        /// <summary>
        /// Walks breadth-first with a queue before a walk starts, zeroing CurrChildIndex on the
        /// nodes it reaches.
        /// </summary>
        private void PrepareForProcess(IHtmlNodeInfo root)
        {
            var nodeQueue = new Queue<IHtmlNodeInfo>();
            var node = root;
            do
            {
                node.CurrChildIndex = 0;
                var children = node.Children;
                foreach (var child in children)
                {
                    nodeQueue.Enqueue(child);
                }
                if (nodeQueue.Count>0)
                {
                    node = nodeQueue.Dequeue();
                }

            }
            while (nodeQueue.Count > 0);

            

        }

        /// <summary>
        /// Depth-first walk: funcBefore runs when a node is entered and funcAfter once every child
        /// is done, so after-callbacks see finished children. The child count is re-read at each
        /// step, so children a callback appends are visited too. After root is finished, the walk
        /// keeps climbing through Parent until it reaches null; Create passes roots that have no
        /// parent.
        /// </summary>
        public void ProcessTree(IHtmlNodeInfo root, ProcessNode funcBefore, ProcessNode funcAfter)
        {            
            PrepareForProcess(root);
            var currNode = root;
            var addToParent = true;
            while (currNode !=null)
            {
                // A node reached from its parent starts at child 0. A node the walk returns to
                // from a child keeps its cursor.
                if (!addToParent)
                {                    
                    currNode.CurrChildIndex = 0;                    
                }
                else
                {
                    addToParent = false;
                }

                if (currNode.CurrChildIndex==0 && funcBefore!=null)
                {
                    funcBefore(currNode);
                }

                if (currNode.CurrChildIndex==currNode.Children.Count())
                {
                    if (funcAfter != null)
                    {
                        funcAfter(currNode);
                    }

                    currNode = currNode.Parent;
                    addToParent = true;
                }
                else
                {
                    
                    currNode.CurrChildIndex++;                    
                    // The cursor moves forward before the walk descends, so on return it already
                    // points past the finished child.
                    currNode = currNode.Children.ElementAt(currNode.CurrChildIndex - 1);
                }
            }

        }
        #endregion



        #region Обход дерева пока предикат выполняется  
        // Применяется для поиска родительских тегов, которые содержат определенный тег.
        
        private IHtmlNodeInfo LastNodeByProcess;
        public void ProcessTreeWhileTrue(IHtmlNodeInfo root, ProcessNodeWhileTrue funcBefore, ProcessNodeWhileTrue funcAfter)
        {
            LastNodeByProcess = root;
            PrepareForProcess(root);
            var currNode = root;
            var addToParent = true;
            while (currNode != null)
            {
                if (!addToParent)
                {
                    currNode.CurrChildIndex = 0;
                }
                else
                {
                    addToParent = false;
                }

                if (currNode.CurrChildIndex == 0 && funcBefore != null && funcBefore(currNode))
                {
                    LastNodeByProcess = currNode;
                    return;
                }

                if (currNode.CurrChildIndex == currNode.Children.Count())
                {
                    if (funcAfter != null && funcAfter(currNode))
                    {
                        LastNodeByProcess = currNode;
                        return;
                    }

                    // Unlike ProcessTree, this walk stops at root, so it can run on any subtree.
                    currNode = currNode == root ? null : currNode.Parent;
                    addToParent = true;
                }
                else
                {

                    currNode.CurrChildIndex++;
                    currNode = currNode.Children.ElementAt(currNode.CurrChildIndex - 1);
                }
            }
        }

        #endregion



        #region Частные случаи

        /* Находим первого родителя с заголовком
        */
        private bool FindFirstParentNodeWithHeader(IHtmlNodeInfo node)
        {
            return node.NodeType.Header;
        }

        //Если заголовка нет, находим родителя, в котором найдено не меньше заданной доли предложений от тех что найдены в родительском блоке
        private IHtmlNodeInfo FindParentWithMinSentencesCount(IHtmlNodeInfo node, IHtmlNodeInfo root, decimal minPartOfMaxSentencesCount)
        {
            var currNode = node;
            while (currNode!=root && currNode.CountOfSentences < root.CountOfSentences * minPartOfMaxSentencesCount)
            {
                currNode = currNode.Parent;
            }
            return currNode;
        }

        /// <summary>
        /// Finds the first header in pre-order at or below node; if there is none, or node itself
        /// is the header, node is returned. Otherwise it climbs from that header toward node until
        /// a node holds at least the given fraction of node's sentences. For example, with 20
        /// sentences and 0.5, the header or the first ancestor with 10 or more is returned, and
        /// node itself at worst.
        /// </summary>
        public IHtmlNodeInfo FindFirstParentNodeWithHeader(IHtmlNodeInfo node, decimal minPartOfMaxSentencesCount)
        {
            ProcessTreeWhileTrue(node, FindFirstParentNodeWithHeader, FindFirstParentNodeWithHeader);
            if (LastNodeByProcess.Equals(node))
            {
                return node;
            }

            return FindParentWithMinSentencesCount(LastNodeByProcess, node, minPartOfMaxSentencesCount);

        }
        #endregion
    }
}
