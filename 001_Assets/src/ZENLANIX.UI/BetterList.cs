/*
 * Exposes buffer and size directly: only the first size slots hold items, and buffer may be longer
 * than size or null.
 */
using System;
using System.Collections.Generic;

namespace ZENLANIX.UI
{
    // A growable array whose buffer is open to its users (vertex lists, label registry).
    public class BetterList<T>
    {
        public T[] buffer;
        public int size = 0;

        public T this[int i]
        {
            get { return buffer[i]; }
            set { buffer[i] = value; }
        }

        public void Add(T item)
        {
            if (buffer == null || size == buffer.Length)
            {
                // The first Add allocates 32 slots and each later growth doubles the capacity, so
                // the 33rd item grows it to 64.
                Array.Resize(ref buffer, buffer == null ? 32 : buffer.Length * 2);
            }
            buffer[size++] = item;
        }

        public bool Remove(T item)
        {
            for (int i = 0; i < size; ++i)
            {
                if (EqualityComparer<T>.Default.Equals(buffer[i], item))
                {
                    --size;
                    // Shifts the later items left to keep their order, then clears the freed last
                    // slot so it holds no reference.
                    Array.Copy(buffer, i + 1, buffer, i, size - i);
                    buffer[size] = default(T);
                    return true;
                }
            }
            return false;
        }

        public void Clear()
        {
            // Only resets the count; the old items stay in buffer until they are overwritten.
            size = 0;
        }

        public T[] ToArray()
        {
            T[] a = new T[size];
            if (size > 0) Array.Copy(buffer, a, size);
            return a;
        }
    }
}
