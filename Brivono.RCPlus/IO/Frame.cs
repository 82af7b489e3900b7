/*
 * Holds one parsed frame: its content bytes and the counter byte that followed them, as queued by
 * FrameParser.
 */
namespace Brivono.RCPlus.IO
{
    public class Frame
    {
        public byte[] Content
        {
            get;
            private set;
        }

        public int Counter
        {
            get;
            private set;
        }

        public Frame(byte[] content, int counter)
        {
            Content = content;
            Counter = counter;
        }
    }
}
