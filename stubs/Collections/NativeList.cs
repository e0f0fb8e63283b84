// Stand-in for Unity.Collections: NativeList<T> (reference-backed: job copies append to the caller's list).
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Collections
{
    public struct NativeList<T> : IDisposable, IEnumerable<T> where T : struct
    {
        sealed class Data { internal T[] Items; internal int Length; }
        Data m_Data;

        public NativeList(Allocator allocator) : this(1, allocator) { }
        public NativeList(int initialCapacity, Allocator allocator)
        {
            if (initialCapacity < 0) throw new ArgumentOutOfRangeException(nameof(initialCapacity));
            m_Data = new Data { Items = new T[Math.Max(initialCapacity, 1)] };
        }

        Data D => m_Data ?? throw new ObjectDisposedException("The NativeList has been deallocated or was never created.");
        /// <summary>For other stand-ins: the backing array; its first Length items are the contents.</summary>
        internal T[] Buffer => D.Items;
        internal Span<T> AsSpan() => new Span<T>(D.Items, 0, D.Length);

        public bool IsCreated => m_Data != null;
        public bool IsEmpty => D.Length == 0;
        public int Length
        {
            get => D.Length;
            set
            {
                var d = D;
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                if (value > d.Items.Length) Array.Resize(ref d.Items, Math.Max(value, d.Items.Length * 2));
                if (value < d.Length) Array.Clear(d.Items, value, d.Length - value);
                d.Length = value;
            }
        }
        public int Capacity
        {
            get => D.Items.Length;
            set { var d = D; if (value < d.Length) throw new ArgumentOutOfRangeException(nameof(value)); Array.Resize(ref d.Items, Math.Max(value, 1)); }
        }

        public T this[int index]
        {
            get { var d = D; if ((uint)index >= (uint)d.Length) Throw(index, d); return d.Items[index]; }
            set { var d = D; if ((uint)index >= (uint)d.Length) Throw(index, d); d.Items[index] = value; }
        }
        public ref T ElementAt(int index) { var d = D; if ((uint)index >= (uint)d.Length) Throw(index, d); return ref d.Items[index]; }
        static void Throw(int index, Data d) => throw new IndexOutOfRangeException($"Index {index} is out of range in NativeList of '{d.Length}' Length.");

        public void Add(in T value)
        {
            var d = D;
            if (d.Length == d.Items.Length) Array.Resize(ref d.Items, d.Items.Length * 2);
            d.Items[d.Length++] = value;
        }
        /// <summary>
        /// AddNoResize grows the backing array like Add when the list is full. Unity's version
        /// never reallocates and, with safety checks on, throws when capacity is reached.
        /// </summary>
        public void AddNoResize(T value) => Add(value);
        public void AddRange(NativeArray<T> array) { foreach (var v in array) Add(v); }
        public void Clear() { var d = D; Array.Clear(d.Items, 0, d.Length); d.Length = 0; }
        public void RemoveAt(int index)
        {
            var d = D;
            if ((uint)index >= (uint)d.Length) Throw(index, d);
            Array.Copy(d.Items, index + 1, d.Items, index, d.Length - index - 1);
            d.Items[--d.Length] = default;
        }
        public void RemoveAtSwapBack(int index)
        {
            var d = D;
            if ((uint)index >= (uint)d.Length) Throw(index, d);
            d.Items[index] = d.Items[d.Length - 1];
            d.Items[--d.Length] = default;
        }

        /// <summary>A view over the current items (valid until the list grows).</summary>
        public NativeArray<T> AsArray() => NativeArray<T>.Wrap(D.Items, D.Length);
        /// <summary>
        /// The allocator argument is ignored here, unlike Unity, which allocates the copy with it.
        /// </summary>
        public NativeArray<T> ToArray(Allocator allocator)
        {
            var a = new T[D.Length];
            Array.Copy(D.Items, a, a.Length);
            return NativeArray<T>.Wrap(a);
        }

        public void Dispose()
        {
            if (m_Data == null) throw new ObjectDisposedException("The NativeList has been deallocated or was never created.");
            m_Data = null;
        }
        /// <summary>
        /// This stub disposes at once and returns inputDeps unchanged. Unity instead schedules the
        /// dispose to run after inputDeps and returns that job's handle.
        /// </summary>
        public JobHandle Dispose(JobHandle inputDeps) { Dispose(); return inputDeps; }

        public NativeArray<T>.Enumerator GetEnumerator() => AsArray().GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
