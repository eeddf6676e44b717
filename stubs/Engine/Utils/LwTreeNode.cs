// Stand-in for the reporting engine's Kailua utility types, as this library calls them.
using System.Collections.Generic;

namespace Kailua.net.obteren.utils
{
    /// <summary>A lightweight tree: a value and its child nodes.</summary>
    public partial class LwTreeNode<T>
    {
        public LwTreeNode(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public List<LwTreeNode<T>> Children { get; } = new List<LwTreeNode<T>>();

        public LwTreeNode<T> AddChild(T value)
        {
            var child = new LwTreeNode<T>(value);
            Children.Add(child);
            return child;
        }
    }
}
