using System;

namespace ElraNo.net.obteren.arrow.data_objects
{
    public abstract class TagLocation : IComparable, IDisposable
    {
        public abstract global::net.obteren.tags.BaseTag Tag { get; }

        public abstract bool IsEitherShape { get; }

        public abstract long DocOffset { get; }

        public abstract void Select();

        /// <summary>
        /// Often desired given only partial information is returned by queries.
        /// </summary>
        public virtual void LoadFullTag()
        {
        }

        public abstract void Update(global::net.obteren.tags.BaseTag updatedTag);

        public abstract void Delete();

        public abstract int CompareTo(object obj);

        public abstract void Dispose();
    }

    /// <summary>
    /// Where a tag is located in a doc (allows it to be relocated. Represents a tag's position - either start/end (for all tags) or x/y/cx/cy (for graph tags).
    /// </summary>
    public class TagPosition
    {
        private readonly global::net.obteren.tags.BaseTag tag;
        private readonly global::net.obteren.tags.BaseTag[] stack;
        private readonly object position;

        public TagPosition(global::net.obteren.tags.BaseTag tag, object position)
        {
            this.tag = tag;
            this.position = position;
            stack = null;
        }

        public TagPosition(global::net.obteren.tags.BaseTag tag, global::net.obteren.tags.BaseTag[] stack, object position)
        {
            this.tag = tag;
            this.stack = stack;
            this.position = position;
        }

        public global::net.obteren.tags.BaseTag Tag { get { return tag; } }
        
        public global::net.obteren.tags.BaseTag[] Stack { get { return stack; } }

        /// <summary>
        /// For normal tags: The DX/DOCX StructuredDocumentTagRun/RunSdt/RowProperties or Runs to wrap - all slightly diff.
        /// For graphic tags: a float[] of coordinates and sizes.
        /// </summary>
        public object Position
        {
            get { return position; }
        }

        public TagPosition ApplyTag(global::net.obteren.tags.BaseTag tagValue) {  return new TagPosition(tagValue, stack, position);  }

        public override int GetHashCode()
        {
            int val = position == null ? 0 : position.GetHashCode();
            return tag == null ? val : val ^ tag.GetHashCode();
        }
    }
}
