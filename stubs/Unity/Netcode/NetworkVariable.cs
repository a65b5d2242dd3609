// Stand-in for Unity.Netcode.NetworkVariable<T> and NetworkList<T> (Netcode for GameObjects): in-process values with change events.
using System;
using System.Collections.Generic;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission { Everyone }
    public enum NetworkVariableWritePermission { Server }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;

        T value;

        public NetworkVariable(T value = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }

        // Sets the value without raising OnValueChanged.
        public void Reset(T value = default) => this.value = value;
    }

    public struct NetworkListEvent<T>
    {
        public enum EventType : byte { Add, Remove, RemoveAt, Value, Clear }
        public EventType Type;
        public T Value;
        public int Index;
        public T PreviousValue;
    }

    public class NetworkList<T> : IDisposable
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);
        public event OnListChangedDelegate OnListChanged;

        readonly List<T> list = new();

        public int Count => list.Count;

        public T this[int index]
        {
            get => list[index];
            set
            {
                T previous = list[index];
                if (EqualityComparer<T>.Default.Equals(previous, value)) return;
                list[index] = value;
                Raise(NetworkListEvent<T>.EventType.Value, value, index, previous);
            }
        }

        public void Add(T item)
        {
            list.Add(item);
            Raise(NetworkListEvent<T>.EventType.Add, item, list.Count - 1);
        }

        public bool Remove(T item)
        {
            int index = list.IndexOf(item);
            if (index < 0) return false;
            list.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.Remove, item, index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = list[index];
            list.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.RemoveAt, item, index);
        }

        public void Clear()
        {
            list.Clear();
            Raise(NetworkListEvent<T>.EventType.Clear, default, 0);
        }

        public bool Contains(T item) => list.Contains(item);
        public int IndexOf(T item) => list.IndexOf(item);
        public List<T>.Enumerator GetEnumerator() => list.GetEnumerator();

        // Empties the list without events; later use sees an empty list.
        public void Dispose() => list.Clear();

        void Raise(NetworkListEvent<T>.EventType type, T value, int index, T previous = default)
            => OnListChanged?.Invoke(new NetworkListEvent<T> { Type = type, Value = value, Index = index, PreviousValue = previous });
    }
}
