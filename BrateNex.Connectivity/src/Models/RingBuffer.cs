using System;
using System.Runtime.CompilerServices;

namespace BrateNex.Connectivity.Models
{
    /// <summary>
    /// Represents a ring buffer, a fixed-size buffer that works as if memory is contiguous & circular in nature.
    /// </summary>
    public sealed class RingBuffer
    {
        /// <summary>
        /// Invariants: 0 &lt;= _count &lt;= Capacity, _head indexes the oldest byte, and _tail ==
        /// (_head + _count) % Capacity is the next write slot.
        /// </summary>
        private readonly byte[] _buffer;
        private int _head;
        private int _tail;
        private int _count;

        /// <summary>
        /// Creates and returns a new ring buffer.
        /// </summary>
        /// <param name="capacity">The maximum capacity of the ring buffer.</param>
        public RingBuffer(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity));
            }

            _buffer = new byte[capacity];
        }

        /// <summary>
        /// Gets the maximum capacity of the ring buffer.
        /// </summary>
        public int Capacity => _buffer.Length;

        /// <summary>
        /// Gets the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to retrieve.</param>
        public byte this[int index]
        {
            get
            {
                // The index is relative to the oldest stored byte, not a raw array position. Only
                // stored bytes can be addressed.
                if (index < 0 || index >= _count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                var actualIndex = (_head + index) % Capacity;
                return _buffer[actualIndex];
            }
        }

        /// <summary>
        /// Gets the number of elements in the ring buffer.
        /// </summary>
        public int Count => _count;

        /// <summary>
        /// Writes elements to the ring buffer.
        /// </summary>
        /// <param name="data">The data to write to the ring buffer.</param>
        /// <returns>The number of elements successfully written to the buffer.</returns>
        public int Write(ReadOnlySpan<byte> data)
        {
            // Bytes beyond the free space are dropped, not overwritten, so callers must check the
            // return value. Example: capacity 8, _tail 6, _count 2, writing 5 bytes gives writable
            // 5. Two bytes go to slots 6–7, three wrap to slots 0–2, and _tail becomes 3.
            var writableLength = Math.Min(data.Length, Capacity - _count);
            var tailLength = Math.Min(writableLength, Capacity - _tail);

            data.Slice(start: 0, length: tailLength).CopyTo(_buffer.AsSpan(start: _tail, length: tailLength));

            var headLength = writableLength - tailLength;
            if (headLength > 0)
            {
                data.Slice(start: tailLength, length: headLength).CopyTo(_buffer.AsSpan(start: 0, length: headLength));
            }

            _tail = (_tail + writableLength) % Capacity;
            _count += writableLength;

            return writableLength;
        }

        /// <summary>
        /// Reads elements from the ring buffer, without removing the elements.
        /// The elements stay untouched.
        /// </summary>
        /// <param name="destination">The destination the data read from the ring buffer should be written to.</param>
        /// <returns>The number of elements successfully read from the buffer.</returns>
        public int Peek(Span<byte> destination)
        {
            // Copies at most Count bytes. An empty buffer or an empty destination returns 0.
            var readableLength = Math.Min(destination.Length, _count);
            // Stored bytes may wrap past the array end, so the copy is split at Capacity - _head.
            var firstSegmentLength = Math.Min(readableLength, Capacity - _head);

            _buffer.AsSpan(start: _head, length: firstSegmentLength).CopyTo(destination.Slice(start: 0, length: firstSegmentLength));

            var remaining = readableLength - firstSegmentLength;
            if (remaining > 0)
            {
                _buffer.AsSpan(start: 0, length: remaining).CopyTo(destination.Slice(start: firstSegmentLength, length: remaining));
            }

            return readableLength;
        }
        

        /// <summary>
        /// Does the same copy as Peek, then frees the copied bytes by advancing _head.
        /// </summary>
        public int Read(Span<byte> destination)
        {
            var readableLength = Peek(destination);
            
            _head = (_head + readableLength) % Capacity;
            _count -= readableLength;

            return readableLength;
        }
       

        /// <summary>
        /// Discards up to count bytes without copying them. A request larger than Count discards
        /// everything stored.
        /// </summary>
        public int Consume(int count)
        {
            var countToConsume = Math.Min(count, _count);

            _head = (_head + countToConsume) % Capacity;
            _count -= countToConsume;

            return countToConsume;
        }

        /// <summary>
        /// Clears the ring buffer of all data.
        /// </summary>
        public void Clear()
        {
            _head = 0;
            _tail = 0;
            _count = 0;

            // Reads never depend on this zeroing, because _count alone bounds them.
            Array.Clear(_buffer, index: 0, length: _buffer.Length);
        }
    }
}
