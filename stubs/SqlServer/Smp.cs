// Stand-in for SQL Server (see Program.cs): MARS, the session multiplexing layer (MC-SMP) over one connection.
// Each session (SID) carries its own TDS messages; all share the connection's ISession.
using System;

namespace SqlServerStandIn
{
    partial class TdsConnection
    {
        const byte SmpSyn = 0x01, SmpAck = 0x02, SmpFin = 0x04, SmpData = 0x08;

        // One SMP packet: SYN opens a session, DATA carries one TDS packet, FIN closes it, ACK needs nothing.
        void ReceiveSmp()
        {
            byte[] h = new byte[16];
            h[0] = 0x53;
            input.ReadExactly(h, 1, 15);
            int sid = BitConverter.ToUInt16(h, 2);
            byte[] payload = new byte[BitConverter.ToInt32(h, 4) - 16];
            input.ReadExactly(payload);
            if ((h[1] & SmpSyn) != 0) channels[sid] = new Channel { Sid = sid };
            if ((h[1] & SmpFin) != 0) channels.Remove(sid);
            if ((h[1] & SmpData) == 0) return;
            if (!channels.TryGetValue(sid, out Channel ch)) channels[sid] = ch = new Channel { Sid = sid };
            ch.ClientSeq = BitConverter.ToUInt32(h, 8);
            OnPacket(ch, payload[0], payload[1], payload.AsSpan(8).ToArray());
        }

        // The header of a packet we send on ch's session: DATA takes our next sequence number, and the
        // window lets the client send up to 4 packets past the last one we got.
        static byte[] SmpHeader(Channel ch, byte flags, int payload)
        {
            byte[] h = new byte[16];
            h[0] = 0x53;
            h[1] = flags;
            BitConverter.TryWriteBytes(h.AsSpan(2), (ushort)ch.Sid);
            BitConverter.TryWriteBytes(h.AsSpan(4), 16 + payload);
            BitConverter.TryWriteBytes(h.AsSpan(8), flags == SmpData ? ++ch.SeqSent : ch.SeqSent);
            BitConverter.TryWriteBytes(h.AsSpan(12), ch.ClientSeq + 4);
            return h;
        }
    }
}
