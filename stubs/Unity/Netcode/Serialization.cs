// Stand-in for Unity.Netcode serialization (Netcode for GameObjects): FastBufferWriter/Reader, BufferSerializer, INetworkSerializable; little-endian bytes.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode
{
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public sealed class FastBufferWriter : IDisposable
    {
        public struct ForPrimitives { }
        public struct ForEnums { }
        public struct ForNetworkSerializable { }

        byte[] buffer;
        int position, length;
        readonly int maxSize;

        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            buffer = new byte[Math.Max(0, size)];
            this.maxSize = Math.Max(maxSize, buffer.Length);
        }

        public int Position => position;
        public int Length => Math.Max(length, position);

        public bool TryBeginWrite(int bytes)
        {
            if (position + bytes > maxSize) return false;
            if (position + bytes > buffer.Length)
                Array.Resize(ref buffer, Math.Min(maxSize, Math.Max(position + bytes, buffer.Length * 2)));
            return true;
        }

        internal void WriteBytes(ReadOnlySpan<byte> bytes)
        {
            if (!TryBeginWrite(bytes.Length))
                throw new OverflowException($"Writing past the end of the buffer (position {position}, {bytes.Length} bytes, max {maxSize}).");
            bytes.CopyTo(buffer.AsSpan(position));
            position += bytes.Length;
            length = Math.Max(length, position);
        }

        public void WriteByte(byte value) => WriteBytes(stackalloc byte[] { value });

        public void WriteValueSafe<T>(in T value, ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
            => WriteUnmanaged(value);
        public void WriteValueSafe<T>(in T value, ForEnums unused = default) where T : unmanaged, Enum
            => WriteUnmanaged(value);
        public void WriteValueSafe<T>(in T value, ForNetworkSerializable unused = default) where T : INetworkSerializable
        {
            T copy = value;
            copy.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(new BufferSerializerWriter(this)));
        }
        public void WriteValueSafe(in FixedString64Bytes value) => WriteFixedString(value.ToString());
        public void WriteValueSafe(in FixedString128Bytes value) => WriteFixedString(value.ToString());
        public void WriteValueSafe(in Vector3 value) { WriteUnmanaged(value.x); WriteUnmanaged(value.y); WriteUnmanaged(value.z); }

        // A fixed string is its UTF-8 byte count as an int followed by the bytes.
        void WriteFixedString(string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            if (!TryBeginWrite(4 + bytes.Length))
                throw new OverflowException($"Writing past the end of the buffer (fixed string of {bytes.Length} bytes).");
            WriteUnmanaged(bytes.Length);
            WriteBytes(bytes);
        }

        internal void WriteUnmanaged<T>(T value) where T : unmanaged
        {
            Span<byte> bytes = stackalloc byte[Unsafe.SizeOf<T>()];
            MemoryMarshal.Write(bytes, in value);
            if (!BitConverter.IsLittleEndian) bytes.Reverse();
            WriteBytes(bytes);
        }

        public byte[] ToArray() => buffer.AsSpan(0, Length).ToArray();

        public void Dispose() { buffer = Array.Empty<byte>(); position = length = 0; }
    }

    public sealed class FastBufferReader : IDisposable
    {
        byte[] buffer;
        int position;
        readonly int length;

        public FastBufferReader(byte[] buffer, Allocator copyAllocator, int length = -1, int offset = 0)
        {
            length = length < 0 ? buffer.Length - offset : length;
            this.buffer = buffer.AsSpan(offset, length).ToArray();
            this.length = length;
        }

        public int Position => position;
        public int Length => length;

        public bool TryBeginRead(int bytes) => position + bytes <= length;

        internal ReadOnlySpan<byte> ReadBytes(int count)
        {
            if (count < 0 || !TryBeginRead(count))
                throw new OverflowException($"Reading past the end of the buffer (position {position}, {count} bytes, length {length}).");
            var span = buffer.AsSpan(position, count);
            position += count;
            return span;
        }

        public void ReadByte(out byte value) => value = ReadBytes(1)[0];

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>
            => value = ReadUnmanaged<T>();
        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForEnums unused = default) where T : unmanaged, Enum
            => value = ReadUnmanaged<T>();
        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new()
        {
            value = new T();
            value.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BufferSerializerReader(this)));
        }
        public void ReadValueSafe(out FixedString64Bytes value) => value = new FixedString64Bytes(ReadFixedString(FixedStrings.Max64));
        public void ReadValueSafe(out FixedString128Bytes value) => value = new FixedString128Bytes(ReadFixedString(FixedStrings.Max128));
        public void ReadValueSafe(out Vector3 value)
        {
            float x = ReadUnmanaged<float>(), y = ReadUnmanaged<float>(), z = ReadUnmanaged<float>();
            value = new Vector3(x, y, z);
        }

        string ReadFixedString(int max)
        {
            int count = ReadUnmanaged<int>();
            if (count < 0 || count > max)
                throw new OverflowException($"Fixed string length {count} is outside 0..{max}.");
            return Encoding.UTF8.GetString(ReadBytes(count));
        }

        internal T ReadUnmanaged<T>() where T : unmanaged
        {
            Span<byte> bytes = stackalloc byte[Unsafe.SizeOf<T>()];
            ReadBytes(bytes.Length).CopyTo(bytes);
            if (!BitConverter.IsLittleEndian) bytes.Reverse();
            return MemoryMarshal.Read<T>(bytes);
        }

        public void Dispose() { buffer = Array.Empty<byte>(); }
    }

    public interface IReaderWriter
    {
        bool IsReader { get; }
        bool IsWriter { get; }
        FastBufferReader GetFastBufferReader();
        FastBufferWriter GetFastBufferWriter();
        void SerializeValue<T>(ref T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T>;
        void SerializeValue<T>(ref T value, FastBufferWriter.ForEnums unused = default) where T : unmanaged, Enum;
        void SerializeValue<T>(ref T value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new();
        void SerializeValue(ref FixedString64Bytes value);
        void SerializeValue(ref FixedString128Bytes value);
        void SerializeValue(ref Vector3 value);
    }

    public sealed class BufferSerializerWriter : IReaderWriter
    {
        readonly FastBufferWriter writer;
        internal BufferSerializerWriter(FastBufferWriter writer) { this.writer = writer; }
        public bool IsReader => false;
        public bool IsWriter => true;
        public FastBufferReader GetFastBufferReader() => throw new InvalidOperationException("Cannot get a reader from a writing serializer.");
        public FastBufferWriter GetFastBufferWriter() => writer;
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> => writer.WriteValueSafe(value);
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForEnums unused = default) where T : unmanaged, Enum => writer.WriteValueSafe(value);
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new() => value.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(this));
        public void SerializeValue(ref FixedString64Bytes value) => writer.WriteValueSafe(value);
        public void SerializeValue(ref FixedString128Bytes value) => writer.WriteValueSafe(value);
        public void SerializeValue(ref Vector3 value) => writer.WriteValueSafe(value);
    }

    public sealed class BufferSerializerReader : IReaderWriter
    {
        readonly FastBufferReader reader;
        internal BufferSerializerReader(FastBufferReader reader) { this.reader = reader; }
        public bool IsReader => true;
        public bool IsWriter => false;
        public FastBufferReader GetFastBufferReader() => reader;
        public FastBufferWriter GetFastBufferWriter() => throw new InvalidOperationException("Cannot get a writer from a reading serializer.");
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> => reader.ReadValueSafe(out value);
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForEnums unused = default) where T : unmanaged, Enum => reader.ReadValueSafe(out value);
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new()
        {
            value = new T();
            value.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(this));
        }
        public void SerializeValue(ref FixedString64Bytes value) => reader.ReadValueSafe(out value);
        public void SerializeValue(ref FixedString128Bytes value) => reader.ReadValueSafe(out value);
        public void SerializeValue(ref Vector3 value) => reader.ReadValueSafe(out value);
    }

    public readonly struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        readonly TReaderWriter impl;
        internal BufferSerializer(TReaderWriter impl) { this.impl = impl; }

        public bool IsReader => impl.IsReader;
        public bool IsWriter => impl.IsWriter;
        public FastBufferReader GetFastBufferReader() => impl.GetFastBufferReader();
        public FastBufferWriter GetFastBufferWriter() => impl.GetFastBufferWriter();

        public void SerializeValue<T>(ref T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> => impl.SerializeValue(ref value);
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForEnums unused = default) where T : unmanaged, Enum => impl.SerializeValue(ref value);
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForNetworkSerializable unused = default) where T : INetworkSerializable, new() => impl.SerializeValue(ref value);
        public void SerializeValue(ref FixedString64Bytes value) => impl.SerializeValue(ref value);
        public void SerializeValue(ref FixedString128Bytes value) => impl.SerializeValue(ref value);
        public void SerializeValue(ref Vector3 value) => impl.SerializeValue(ref value);
        public void SerializeNetworkSerializable<T>(ref T value) where T : INetworkSerializable, new() => impl.SerializeValue(ref value);
    }
}
