// Stand-in for Unity.Collections: NativeArray<T> (reference-backed: copies alias the same items), Allocator, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }
    public enum NativeArrayOptions { UninitializedMemory = 0, ClearMemory = 1 }

    /// <summary>Marks a job field as read-only (no effect here).</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class WriteOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        T[] m_Items;   // shared by every copy of this struct (and by NativeList.AsArray views)
        int m_Length;

        /// <summary>
        /// Both allocator and options are ignored: the items are always zeroed, even with
        /// UninitializedMemory, and Invalid or None is accepted, whereas Unity leaves memory
        /// uncleared for that option and rejects those allocators.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            m_Items = new T[length];
            m_Length = length;
        }
        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            m_Items = (T[])array.Clone();
            m_Length = array.Length;
        }
        public NativeArray(NativeArray<T> array, Allocator allocator)
        {
            m_Items = array.ToArray();
            m_Length = m_Items.Length;
        }

        /// <summary>For other stand-ins: an array over the given items without copying.</summary>
        internal static NativeArray<T> Wrap(T[] items, int length) => new NativeArray<T> { m_Items = items, m_Length = length };
        internal static NativeArray<T> Wrap(T[] items) => Wrap(items, items.Length);
        /// <summary>For other stand-ins: the backing array; its first Length items are the contents.</summary>
        internal T[] Buffer => m_Items;
        internal Span<T> AsSpan() => new Span<T>(m_Items, 0, m_Length);

        public int Length => m_Length;
        public bool IsCreated => m_Items != null;

        public T this[int index]
        {
            // Bounds are checked in every build here, while Unity checks them only when collection
            // safety checks are enabled.
            get { if ((uint)index >= (uint)m_Length) Throw(index); return m_Items[index]; }
            set { if ((uint)index >= (uint)m_Length) Throw(index); m_Items[index] = value; }
        }
        void Throw(int index)
        {
            if (m_Items == null) throw new ObjectDisposedException("The NativeArray has been deallocated or was never created.");
            throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
        }

        public void Dispose()
        {
            if (m_Items == null) throw new ObjectDisposedException("The NativeArray has been deallocated or was never created.");
            m_Items = null; m_Length = 0;
        }
        /// <summary>
        /// Disposes at once and hands back inputDeps unchanged, unlike Unity, which schedules the
        /// dispose as a job that runs after inputDeps.
        /// </summary>
        public JobHandle Dispose(JobHandle inputDeps) { Dispose(); return inputDeps; }

        public void CopyTo(NativeArray<T> dst)
        {
            if (dst.m_Length != m_Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(m_Items, dst.m_Items, m_Length);
        }
        public void CopyTo(T[] dst)
        {
            if (dst.Length != m_Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(m_Items, dst, m_Length);
        }
        public void CopyFrom(NativeArray<T> src) => src.CopyTo(this);
        public void CopyFrom(T[] src)
        {
            if (src.Length != m_Length) throw new ArgumentException("source and destination length must be the same");
            Array.Copy(src, m_Items, m_Length);
        }
        public T[] ToArray()
        {
            var a = new T[m_Length];
            Array.Copy(m_Items, a, m_Length);
            return a;
        }
        public NativeArray<T> GetSubArray(int start, int length)
        {
            if (start < 0 || length < 0 || start + length > m_Length) throw new ArgumentOutOfRangeException(nameof(start));
            var a = new T[length];   // stand-in: a copy, not a view
            Array.Copy(m_Items, start, a, 0, length);
            return Wrap(a);
        }

        public Enumerator GetEnumerator() => new Enumerator(this);
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct Enumerator : IEnumerator<T>
        {
            readonly T[] m_A; readonly int m_N; int m_I;
            public Enumerator(NativeArray<T> array) { m_A = array.m_Items; m_N = array.m_Length; m_I = -1; }
            public bool MoveNext() => ++m_I < m_N;
            public T Current => m_A[m_I];
            object IEnumerator.Current => Current;
            public void Reset() => m_I = -1;
            public void Dispose() { }
        }

        public bool Equals(NativeArray<T> o) => m_Items == o.m_Items && m_Length == o.m_Length;
        public override bool Equals(object o) => o is NativeArray<T> a && Equals(a);
        public override int GetHashCode() => m_Items == null ? 0 : m_Items.GetHashCode() ^ m_Length;
        public static bool operator ==(NativeArray<T> a, NativeArray<T> b) => a.Equals(b);
        public static bool operator !=(NativeArray<T> a, NativeArray<T> b) => !a.Equals(b);
    }
}
