/*
 * Holds a counted list of native delayed packets linked by Head and Tail pointers, hands entries
 * out from the head, and frees every remaining entry on disposal.
 */
using System;
using System.Runtime.InteropServices;

namespace Fusion.Sockets
{
    [StructLayout(LayoutKind.Sequential)]
    unsafe partial struct NetDelayedPacketList
    {
        public Int32            Count;
        public NetDelayedPacket* Head;
        public NetDelayedPacket* Tail;

        public NetDelayedPacket* RemoveHead()
        {
            Assert.Check(Count > 0);
            Assert.Check(Head != null);
            Assert.Check(IsInList(Head));

            // Head is kept before Remove so the caller still gets the detached node.
            var result = Head;
            Remove(result);

            return result;
        }

        public void Dispose()
        {
            // The loop ends only if each RemoveHead lowers Count.
            while (Count > 0)
            {
                var element = RemoveHead();
                Native.Free(ref element);
            }
            Assert.Check(Head == null);
            Assert.Check(Tail == null);
        }
    }
}
