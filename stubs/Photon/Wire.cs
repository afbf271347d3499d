// Stand-in for Photon (PUN classic / Photon Chat / the Photon server), written from what src/ calls.
// The wire protocol shared by the client library (stubs/Photon) and the server (stubs/PhotonServer,
// which compiles this same file with PHOTON_SERVER defined, so its copies are internal).
//
// A frame is an int32 length then one typed value: the message, an object[] whose first item is
// the operation name. Typed values: null, bool, byte, short, int, long, float, double, string,
// short[], int[], long[], float[], string[], object[], bool[], Hashtable; each keeps its type.
//
// Client -> server
//   joinLobby
//   createRoom  name(string or null: the server picks one), maxPlayers(int), roomProps(Hashtable),
//               lobbyKeys(string[]), playerProps(Hashtable)
//   joinRoom    name, playerProps
//   joinRandom  playerProps
//   leaveRoom
//   setProps    props(Hashtable)                 (a null value removes the key)
//   rpc         viewId(int), method(string), args(object[]), target(int, RpcTarget), actor(int)
//   chatConnect userId
//   subscribe   channels(string[])
//   unsubscribe channels(string[])
//   publish     channel, message
// Server -> client
//   joinedLobby
//   roomList     rooms(object[] of object[] { name, playerCount(int), maxPlayers(int), lobbyProps })
//   joinedRoom   name, created(bool), myActor(int), actors(object[] of object[] { actor, props })
//   createFailed / joinFailed / randomFailed   code(short), message(string)
//   playerJoined actor, props
//   playerLeft   actor
//   leftRoom
//   props        actor, changedProps(Hashtable)   (to every client in the room, the sender too)
//   rpc          senderActor, viewId, method, args
//   chatConnected
//   subscribed   channels(string[]), results(bool[])
//   unsubscribed channels(string[])
//   chatMessage  channel, sender(userId), message
// Made by the client itself, never sent: connectFailed, disconnected (the server went away).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a dictionary whose indexer gives null for a missing key.</summary>
#if PHOTON_SERVER
    internal
#else
    public
#endif
    class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object value; return key != null && TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }
    }
}

namespace PhotonStandIn
{
    using ExitGames.Client.Photon;

    /// <summary>Who gets an RPC (sent as an int on the wire).</summary>
#if PHOTON_SERVER
    internal
#else
    public
#endif
    enum RpcTarget { All = 0, Others = 1, MasterClient = 2, Actor = 3 }

#if PHOTON_SERVER
    internal
#else
    public
#endif
    static class Wire
    {
        const int MaxFrame = 16 * 1024 * 1024;

        public static void WriteMessage(Stream stream, object[] message)
        {
            var body = new MemoryStream();
            using (var w = new BinaryWriter(body, Encoding.UTF8, true)) WriteValue(w, message);
            var frame = new byte[4 + body.Length];
            BitConverter.GetBytes((int)body.Length).CopyTo(frame, 0);
            body.ToArray().CopyTo(frame, 4);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>The next message, or null when the stream has ended.</summary>
        public static object[] ReadMessage(Stream stream)
        {
            var head = new byte[4];
            if (!ReadExactly(stream, head)) return null;
            int length = BitConverter.ToInt32(head, 0);
            if (length < 0 || length > MaxFrame) throw new InvalidDataException("bad frame length " + length);
            var body = new byte[length];
            if (!ReadExactly(stream, body)) return null;
            using (var r = new BinaryReader(new MemoryStream(body), Encoding.UTF8))
                return ReadValue(r) as object[] ?? throw new InvalidDataException("a message is an object[]");
        }

        static bool ReadExactly(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        static void WriteValue(BinaryWriter w, object v)
        {
            switch (v)
            {
                case null: w.Write((byte)0); break;
                case bool x: w.Write((byte)1); w.Write(x); break;
                case byte x: w.Write((byte)2); w.Write(x); break;
                case short x: w.Write((byte)3); w.Write(x); break;
                case int x: w.Write((byte)4); w.Write(x); break;
                case long x: w.Write((byte)5); w.Write(x); break;
                case float x: w.Write((byte)6); w.Write(x); break;
                case double x: w.Write((byte)7); w.Write(x); break;
                case string x: w.Write((byte)8); w.Write(x); break;
                case short[] a: w.Write((byte)9); w.Write(a.Length); foreach (var x in a) w.Write(x); break;
                case int[] a: w.Write((byte)10); w.Write(a.Length); foreach (var x in a) w.Write(x); break;
                case long[] a: w.Write((byte)11); w.Write(a.Length); foreach (var x in a) w.Write(x); break;
                case float[] a: w.Write((byte)12); w.Write(a.Length); foreach (var x in a) w.Write(x); break;
                case string[] a: w.Write((byte)13); w.Write(a.Length); foreach (var x in a) WriteValue(w, x); break;
                case bool[] a: w.Write((byte)15); w.Write(a.Length); foreach (var x in a) w.Write(x); break;
                case Hashtable h:
                    w.Write((byte)16); w.Write(h.Count);
                    foreach (var pair in h) { WriteValue(w, pair.Key); WriteValue(w, pair.Value); }
                    break;
                // object[] last: string[] is an object[] too (array covariance).
                case object[] a: w.Write((byte)14); w.Write(a.Length); foreach (var x in a) WriteValue(w, x); break;
                default: throw new ArgumentException("Photon stand-in can't send a value of type " + v.GetType());
            }
        }

        static object ReadValue(BinaryReader r)
        {
            byte tag = r.ReadByte();
            int n;
            switch (tag)
            {
                case 0: return null;
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadInt16();
                case 4: return r.ReadInt32();
                case 5: return r.ReadInt64();
                case 6: return r.ReadSingle();
                case 7: return r.ReadDouble();
                case 8: return r.ReadString();
                case 9: { n = r.ReadInt32(); var a = new short[n]; for (int i = 0; i < n; i++) a[i] = r.ReadInt16(); return a; }
                case 10: { n = r.ReadInt32(); var a = new int[n]; for (int i = 0; i < n; i++) a[i] = r.ReadInt32(); return a; }
                case 11: { n = r.ReadInt32(); var a = new long[n]; for (int i = 0; i < n; i++) a[i] = r.ReadInt64(); return a; }
                case 12: { n = r.ReadInt32(); var a = new float[n]; for (int i = 0; i < n; i++) a[i] = r.ReadSingle(); return a; }
                case 13: { n = r.ReadInt32(); var a = new string[n]; for (int i = 0; i < n; i++) a[i] = (string)ReadValue(r); return a; }
                case 14: { n = r.ReadInt32(); var a = new object[n]; for (int i = 0; i < n; i++) a[i] = ReadValue(r); return a; }
                case 15: { n = r.ReadInt32(); var a = new bool[n]; for (int i = 0; i < n; i++) a[i] = r.ReadBoolean(); return a; }
                case 16:
                    {
                        n = r.ReadInt32(); var h = new Hashtable();
                        for (int i = 0; i < n; i++) { object key = ReadValue(r); h[key] = ReadValue(r); }
                        return h;
                    }
                default: throw new InvalidDataException("unknown value tag " + tag);
            }
        }
    }
}
