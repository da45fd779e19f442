using System;
using System.Collections.Generic;
using System.Linq;


namespace Valrator.Libraries.CoreFramework.Helpers
{
    /// <summary>
    ///  Class that provides helper methods for tree traversal
    ///  
    /// <see cref="http://stackoverflow.com/questions/278488/treeview-preorder-and-postorder-traversal-in-c-sharp"/>.
    /// </summary>
    public static class TreeHelper
    {
        /// <summary>
        /// Traverses the tree pre-order.
        /// </summary>
        /// 
        /// <typeparam name="T">The type of the tree data.</typeparam>
        /// <param name="item">The root item to traverse.</param>
        /// <param name="childSelector">Function to retrieve the child items of the given item.</param>
        /// 
        /// <returns>The collection of items in the order visited.</returns>
        public static IEnumerable<T> TraversePreOrder<T>(T item, Func<T, IEnumerable<T>> childSelector) where T : class
        {
            // Because this is an iterator, the childSelector check only runs on the first
            // MoveNext, not when the method is called. A null root gives an empty sequence.
            if (item == null)
                yield break;

            if (childSelector == null)
                throw new ArgumentNullException("childSelector");

            var stack = new Stack<T>();

            stack.Push(item);

            while (stack.Any())
            {
                T current = stack.Pop();

                yield return current;

                // Children are pushed in reverse so the first child pops first. Example: children
                // A, B, C are pushed C, B, A, and A is visited next.
                foreach (var child in childSelector(current).Reverse())
                {
                    stack.Push(child);
                }
            }
        }

        /// <summary>
        /// Traverses the tree post-order.
        /// </summary>
        /// 
        /// <typeparam name="T">The type of the tree data.</typeparam>
        /// <param name="item">The root item to traverse.</param>
        /// <param name="childSelector">Function to retrieve the child items of the given item.</param>
        /// 
        /// <returns>The collection of items in the order visited.</returns>
        public static IEnumerable<T> TraversePostOrder<T>(T item, Func<T, IEnumerable<T>> childSelector) where T : class
        {
            if (item == null)
                yield break;

            if (childSelector == null)
                throw new ArgumentNullException("childSelector");

            // toVisitStack holds nodes still to handle. visitedStack holds nodes whose children
            // are already pushed and which wait to be emitted after them.
            var toVisitStack = new Stack<T>();
            var visitedStack = new Stack<T>();

            toVisitStack.Push(item);

            while (toVisitStack.Count > 0)
            {
                T current = toVisitStack.Peek();

                // childSelector is called again on each peek, so it must return the same children
                // every time it is called for a node.
                if (childSelector(current).Any())
                {
                    // Compared by reference. When the top of visitedStack is this node, all its
                    // children have been emitted and it is taken off and emitted too.
                    if ((visitedStack.Count == 0 ? default(T) : visitedStack.Peek()) != current)
                    {
                        visitedStack.Push(current);

                        foreach (var child in childSelector(current).Reverse())
                        {
                            toVisitStack.Push(child);
                        }

                        continue;
                    }
                    else
                    {
                        visitedStack.Pop();
                    }
                }

                // A leaf or finished node is yielded before it is popped, so the stack still holds
                // it while the caller runs.
                yield return current;

                toVisitStack.Pop();
            }
        }
    }
}
