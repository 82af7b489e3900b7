/*
 * Turns a byte stream into frames one chunk at a time. Partial-frame state lives in a FrameCache
 * that carries over between Input calls, so a frame may be split across any number of chunks.
 * Frames whose XOR checksum comes to 0 are appended to the queue exposed by Frames, which the
 * caller drains; Reset drops both the partial frame and the queue. The layout is F1 0E, a
 * big-endian length from 6 to 600, the content, one counter byte and the checksum. Bad bytes are
 * logged with the whole chunk in hex, and scanning resumes at the next F1.
 */
#region

using System;
using System.Collections.Generic;
using Common.Logging;
using System.Reflection;

#endregion

namespace Brivono.RCPlus.IO
{
    public class FrameParser
    {
        #region Variable

        private const byte START_BIT1 = 0;
        private const byte START_BIT2 = 1;
        private const byte LENGTH_HIGH = 2;
        private const byte LENGTH_LOW = 3;
        private const byte CONTENT = 4;

        /// <summary>
        /// Length of a frame with no content: two start bytes, two length bytes, the counter and
        /// the checksum. Content size is FrameLength minus this value.
        /// </summary>
        private const byte FRAME_MIN_LENGTH = 6;

        /// <summary>
        /// Largest accepted declared length; anything above it is treated as corruption and the
        /// frame is dropped.
        /// </summary>
        private const int FRAME_MAX_LENGTH = 600;

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly FrameCache cache = new FrameCache();
        /// <summary>
        /// Completed frames in arrival order; Frames returns this same instance, not a copy.
        /// </summary>
        private readonly Queue<Frame> queue = new Queue<Frame>();

        #endregion

        #region Function

        public FrameParser()
        {

        }

        /// <summary>
        /// 清除帧解析缓存.
        /// </summary>
        public void Reset()
        {
            // Clear also puts the state back to Prefix1, so a half-read frame is discarded along
            // with the queued ones.
            cache.Clear();
            queue.Clear();
        }

        /// <summary>
        /// 获取帧列表.
        /// </summary>
        public Queue<Frame> Frames
        {
            get
            {
                return queue;
            }
        }

        /// <summary>
        /// 把串口接收到的数据输入帧解析器.
        /// </summary>
        public void Input(byte[] data, int v_offset, int v_length)
        {
            // pos indexes data directly, so v_offset + v_length must stay within the array.
            for (int pos = v_offset; pos < v_offset + v_length; pos++)
            {
                byte b = data[pos];

                if (cache.State == FrameParserState.Prefix1)
                {
                    if (b != 0xF1)
                        continue;

                    // Clear zeroes the checksum, length and content before the new frame's first
                    // byte is folded in.
                    cache.Clear();
                    cache.Checksum ^= b;
                    cache.State = FrameParserState.Prefix2;
                }
                else if (cache.State == FrameParserState.Prefix2)
                {
                    if (b != 0x0E)
                    {
                        log.ErrorFormat(
                            "Incomplete frame data, Prefix2=0x{0:X2} is not 0x0E. Offset={1}\r\n{2}",
                            b,
                            pos - v_offset,
                            BitConverter.ToString(data, v_offset, v_length));

                        // A repeated F1 is taken as the start of a new frame. The checksum still
                        // holds F1 from the earlier one, which is the right starting value for the
                        // new frame.
                        if (b == 0xF1)
                        {
                            cache.State = FrameParserState.Prefix2;
                            continue;
                        }

                        cache.State = FrameParserState.Prefix1;
                        continue;
                    }

                    cache.Checksum ^= b;
                    cache.State = FrameParserState.LengthHigh;
                }
                else if (cache.State == FrameParserState.LengthHigh)
                {
                    // The length is big-endian: the high byte is shifted by 8 here and the low
                    // byte is added next. Example: 00 0A gives 10, which means 4 content bytes.
                    cache.FrameLength = (b << 8);
                    cache.Checksum ^= b;
                    cache.State = FrameParserState.LengthLow;
                }
                else if (cache.State == FrameParserState.LengthLow)
                {
                    cache.FrameLength += b;

                    // An out-of-range length drops the frame. The state goes back to Prefix1, and
                    // the current byte is not retried as a start byte.
                    if (cache.FrameLength < FRAME_MIN_LENGTH || cache.FrameLength > FRAME_MAX_LENGTH)
                    {
                        log.ErrorFormat(
                            "Incomplete frame data, FrameLength={0}(0x{0:X4}) (MIN={1},MAX={2}). Offset={3}\r\n{4}",
                            cache.FrameLength,
                            FRAME_MIN_LENGTH,
                            FRAME_MAX_LENGTH,
                            pos - v_offset,
                            BitConverter.ToString(data, v_offset, v_length));

                        cache.State = FrameParserState.Prefix1;
                        continue;
                    }

                    // Each frame gets a fresh array, so a Frame already queued keeps its own
                    // content while the next frame is parsed.
                    cache.ContentBuffer = new byte[cache.FrameLength - FRAME_MIN_LENGTH];
                    cache.ContentWritePosition = 0;
                    cache.Checksum ^= b;
                    cache.State = FrameParserState.Content;
                }
                else if (cache.State == FrameParserState.Content)
                {
                    // Copies as many content bytes as remain both in the frame and in this chunk.
                    // A frame split across chunks therefore resumes where it stopped on the next
                    // Input.
                    int count = Math.Min(cache.ContentBuffer.Length - cache.ContentWritePosition, v_offset + v_length - pos);

                    // pos steps back one so that the inner pos++ lands on each byte, leaving pos
                    // on the last byte copied for the outer loop to advance. With empty content
                    // (length 6), count is 0 and pos stays one back, so the same byte is read
                    // again as the counter.
                    pos--;
                    for (int i = 0; i < count; i++)
                    {
                        pos++;
                        b = data[pos];

                        cache.ContentBuffer[cache.ContentWritePosition++] = b;
                        cache.Checksum ^= b;
                    }


                    if (cache.ContentWritePosition >= cache.ContentBuffer.Length)
                        cache.State = FrameParserState.Counter;
                }
                else if (cache.State == FrameParserState.Counter)
                {
                    cache.Counter = b;
                    cache.Checksum ^= b;
                    cache.State = FrameParserState.Checksum;
                }
                else if (cache.State == FrameParserState.Checksum)
                {
                    // Folding in the checksum byte brings the running XOR to 0 for a valid frame.
                    cache.Checksum ^= b;
                    if (cache.Checksum != 0)
                    {
                        log.ErrorFormat(
                            "Incomplete frame data, Checksum=0x{0:X2} is not 0x00. Offset={1}\r\n{2}",
                            cache.Checksum,
                            pos - v_offset,
                            BitConverter.ToString(data, v_offset, v_length));

                        // A checksum mismatch discards the whole frame; nothing is queued.
                        cache.State = FrameParserState.Prefix1;
                        continue;
                    }

                    // The frame keeps a reference to the cache's content array; the next frame's
                    // length step allocates a new one.
                    Frame frame = new Frame(cache.ContentBuffer, cache.Counter);
                    queue.Enqueue(frame);

                    cache.State = FrameParserState.Prefix1;
                }
            }
        }

        #endregion

        #region FrameCache Class
        /// <summary>
        /// Per-frame parse state kept between Input calls.
        /// </summary>
        private class FrameCache
        {
            public FrameParserState State;
            public int FrameLength;
            public byte[] ContentBuffer;
            /// <summary>
            /// Next free index in ContentBuffer; the Content state ends once it reaches the buffer
            /// length.
            /// </summary>
            public int ContentWritePosition = 0;
            public byte Counter = 0;
            /// <summary>
            /// Running XOR of every frame byte folded in so far, starting with F1.
            /// </summary>
            public byte Checksum = 0;

            public void Clear()
            {
                State = FrameParserState.Prefix1;
                FrameLength = 0;
                ContentBuffer = null;
                ContentWritePosition = 0;
                Counter = 0;
                Checksum = 0;
            }
        }
        #endregion
    }
}
