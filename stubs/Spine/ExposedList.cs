// Stand-in for Spine's Spine.ExposedList<T> (not the Spine runtime): a growable list whose backing array is public.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items;
        public int Count;

        public ExposedList() : this(4) { }
        public ExposedList(int capacity) { Items = new T[Math.Max(1, capacity)]; }

        public void Add(T item)
        {
            EnsureCapacity(Count + 1);
            Items[Count++] = item;
        }

        public void EnsureCapacity(int min)
        {
            if (Items.Length < min) Array.Resize(ref Items, Math.Max(min, Items.Length * 2));
        }

        // Grows Count (and the array) so that index is valid; new slots hold default values.
        public void Resize(int newCount)
        {
            EnsureCapacity(newCount);
            if (newCount < Count) Array.Clear(Items, newCount, Count - newCount);
            Count = newCount;
        }

        public void Clear()
        {
            Array.Clear(Items, 0, Items.Length);
            Count = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++) yield return Items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
