// Stand-in for Unity.Collections (Unity package): Allocator and the UTF-8 fixed strings FixedString64Bytes/FixedString128Bytes.
using System;
using System.Text;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    internal static class FixedStrings
    {
        // Content limits: total size minus a 2-byte length and a terminating zero.
        internal const int Max64 = 61, Max128 = 125;

        internal static string Check(string source, int max, string typeName)
        {
            source ??= "";
            int bytes = Encoding.UTF8.GetByteCount(source);
            if (bytes > max)
                throw new ArgumentException($"String of {bytes} UTF-8 bytes does not fit in {typeName} (max {max}): \"{source}\"");
            return source;
        }
    }

    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        /// <summary>
        /// This stub holds a managed string reference, while Unity's struct stores the UTF-8 bytes
        /// inline in its 64 bytes; default(FixedString64Bytes) reads as an empty string here.
        /// </summary>
        readonly string value;
        public FixedString64Bytes(string source) { value = FixedStrings.Check(source, FixedStrings.Max64, nameof(FixedString64Bytes)); }
        public static implicit operator FixedString64Bytes(string source) => new(source);
        public override string ToString() => value ?? "";
        public bool Equals(FixedString64Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString64Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(FixedString64Bytes a, FixedString64Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString64Bytes a, FixedString64Bytes b) => !a.Equals(b);
    }

    public struct FixedString128Bytes : IEquatable<FixedString128Bytes>
    {
        /// <summary>
        /// Like the 64-byte stub, this keeps a managed string instead of 128 inline bytes.
        /// </summary>
        readonly string value;
        public FixedString128Bytes(string source) { value = FixedStrings.Check(source, FixedStrings.Max128, nameof(FixedString128Bytes)); }
        public static implicit operator FixedString128Bytes(string source) => new(source);
        public override string ToString() => value ?? "";
        public bool Equals(FixedString128Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString128Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(FixedString128Bytes a, FixedString128Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString128Bytes a, FixedString128Bytes b) => !a.Equals(b);
    }
}
