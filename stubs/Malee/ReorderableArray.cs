// Small working replacement of Malee's ReorderableList runtime type: a serializable list wrapper that the game subclasses.
using System;
using System.Collections.Generic;

namespace Malee.List {
    /// <summary>Holds its items in the serialized field <c>array</c>, as Unity's serializer stores them.</summary>
    [Serializable]
    public class ReorderableArray<T> {
        public List<T> array = new List<T>();

        public int Length => array.Count;

        public int Count => array.Count;

        public T this[int index] {
            get => array[index];
            set => array[index] = value;
        }

        public List<T>.Enumerator GetEnumerator() => array.GetEnumerator();
    }
}
