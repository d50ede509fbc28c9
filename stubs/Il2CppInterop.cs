// Stand-in for the IL2CPP interop types that src/ names: the array wrapper, Il2CppSystem's
// Nullable and the coroutine enumerator that Unity runs.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public sealed class Il2CppArrayBase<T>
    {
        private readonly T[] _items;

        public Il2CppArrayBase(T[] items)
        {
            _items = items;
        }

        public int Length => _items.Length;

        public T this[int index] => _items[index];
    }
}

namespace Il2CppSystem
{
    public struct Nullable<T> where T : struct
    {
        public Nullable(T value)
        {
        }
    }
}

namespace Il2CppSystem.Collections
{
    /// <summary>
    /// Wraps a managed enumerator, as WrapToIl2Cpp does for the game's coroutine runner.
    /// </summary>
    public sealed class IEnumerator
    {
        private readonly System.Collections.IEnumerator _inner;

        public IEnumerator(System.Collections.IEnumerator inner)
        {
            _inner = inner;
        }

        public bool MoveNext() => _inner.MoveNext();
    }
}
