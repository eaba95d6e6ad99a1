using System.Collections.Generic;
using Containers;

namespace App.Boxes
{
    /// <summary>
    /// An ISO base media box: its type, its children, and how it writes itself
    /// (32-bit size, four-character code, the content the derived box hands in, then each child).
    /// </summary>
    internal class Box
    {
        public List<Box> Children = new List<Box>();

        public BoxTypes Type { get; set; }

        public Box()
        {
        }

        public Box(BoxTypes type)
        {
            Type = type;
        }

        public void AddChild(Box child)
        {
            Children.Add(child);
        }

        /// <summary>
        /// Sets the type from its four-character name.
        /// </summary>
        public void SetName(string name)
        {
            uint code = 0;
            foreach (char c in name)
            {
                code = (code << 8) | (byte)c;
            }
            Type = (BoxTypes)code;
        }

        public virtual bool Prepare()
        {
            foreach (Box child in Children)
            {
                if (!child.Prepare())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The first child of type T (or derived from it).
        /// </summary>
        public T GetChild<T>() where T : Box
        {
            foreach (Box child in Children)
            {
                if (child is T)
                    return (T)child;
            }
            return null;
        }

        /// <summary>
        /// The first box of exactly type T below this one, depth first.
        /// </summary>
        public T FindBox<T>() where T : Box
        {
            foreach (Box child in Children)
            {
                if (child.GetType() == typeof(T))
                    return (T)child;
                T found = child.FindBox<T>();
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The first box of type T or derived from it below this one, depth first.
        /// </summary>
        public T FindDerivedBox<T>() where T : Box
        {
            foreach (Box child in Children)
            {
                if (child is T)
                    return (T)child;
                T found = child.FindDerivedBox<T>();
                if (found != null)
                    return found;
            }
            return null;
        }

        public virtual BoxWriter Write(BoxWriter content)
        {
            BoxWriter body = new BoxWriter();
            body.AppendTo(content);
            foreach (Box child in Children)
            {
                body.AppendTo(child.Write(null));
            }
            BoxWriter writer = new BoxWriter();
            writer.WriteUInt32((uint)(8 + body.BytesWritten));
            writer.WriteUInt32((uint)Type);
            writer.AppendTo(body);
            return writer;
        }
    }
}
