// Stand-in for UnityEngine.Networking (not the real library): one process is server and local client; messages and state go through byte buffers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public uint Value { get; }
        public NetworkInstanceId(uint value) { Value = value; }
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
        public bool Equals(NetworkInstanceId o) => Value == o.Value;
        public override bool Equals(object o) => o is NetworkInstanceId n && Equals(n);
        public override int GetHashCode() => (int)Value;
        public override string ToString() => Value.ToString();
    }

    public struct NetworkHash128
    {
        private string text;
        /// <summary>
        /// Unlike Unity, which parses a hex string into 16 bytes, this stub only stores the text,
        /// and ToString hands it back unchanged.
        /// </summary>
        public static NetworkHash128 Parse(string text) => new NetworkHash128 { text = text };
        public override string ToString() => text ?? "";
    }

    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter w;

        public NetworkWriter() { w = new BinaryWriter(stream, Encoding.UTF8); }
        public short Position => (short)stream.Position;
        public byte[] ToArray() => stream.ToArray();
        public void Write(byte v) => w.Write(v);
        public void Write(sbyte v) => w.Write(v);
        public void Write(bool v) => w.Write(v);
        public void Write(short v) => w.Write(v);
        public void Write(ushort v) => w.Write(v);
        public void Write(int v) => w.Write(v);
        public void Write(uint v) => w.Write(v);
        public void Write(long v) => w.Write(v);
        public void Write(ulong v) => w.Write(v);
        public void Write(float v) => w.Write(v);
        public void Write(double v) => w.Write(v);
        public void Write(string v)
        {
            if (v == null) { w.Write((ushort)0); return; }
            var bytes = Encoding.UTF8.GetBytes(v);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }
        public void Write(byte[] buffer, int count) => w.Write(buffer, 0, count);
        public void Write(byte[] buffer, int offset, int count) => w.Write(buffer, offset, count);
        public void Write(Vector2 v) { Write(v.x); Write(v.y); }
        public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }
        public void Write(Vector4 v) { Write(v.x); Write(v.y); Write(v.z); Write(v.w); }
        public void Write(Quaternion q) { Write(q.x); Write(q.y); Write(q.z); Write(q.w); }
        public void Write(Color c) { Write(c.r); Write(c.g); Write(c.b); Write(c.a); }
        public void Write(Color32 c) { Write(c.r); Write(c.g); Write(c.b); Write(c.a); }
        public void Write(NetworkInstanceId id) => WritePackedUInt32(id.Value);
        public void Write(MessageBase msg) => msg.Serialize(this);

        // Variable-length unsigned integers (7 bits a byte, high bit = more follows).
        public void WritePackedUInt32(uint v)
        {
            // Unlike Unity's NetworkWriter, which packs by value ranges (one byte up to 240), this
            // stub writes 7-bit groups, so packed bytes differ from real UNET output.
            while (v >= 0x80) { w.Write((byte)(v | 0x80)); v >>= 7; }
            w.Write((byte)v);
        }
    }

    public class NetworkReader
    {
        private readonly MemoryStream stream;
        private readonly BinaryReader r;

        public NetworkReader() : this(new byte[0]) { }
        public NetworkReader(byte[] buffer)
        {
            stream = new MemoryStream(buffer, false);
            r = new BinaryReader(stream, Encoding.UTF8);
        }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        public uint Position => (uint)stream.Position;
        public int Length => (int)stream.Length;

        public byte ReadByte() => r.ReadByte();
        public sbyte ReadSByte() => r.ReadSByte();
        public bool ReadBoolean() => r.ReadBoolean();
        public short ReadInt16() => r.ReadInt16();
        public ushort ReadUInt16() => r.ReadUInt16();
        public int ReadInt32() => r.ReadInt32();
        public uint ReadUInt32() => r.ReadUInt32();
        public long ReadInt64() => r.ReadInt64();
        public ulong ReadUInt64() => r.ReadUInt64();
        public float ReadSingle() => r.ReadSingle();
        public double ReadDouble() => r.ReadDouble();
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Color32 ReadColor32() => new Color32(ReadByte(), ReadByte(), ReadByte(), ReadByte());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public T ReadMessage<T>() where T : MessageBase, new()
        {
            var msg = new T();
            msg.Deserialize(this);
            return msg;
        }

        public uint ReadPackedUInt32()
        {
            uint v = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = r.ReadByte();
                v |= (uint)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return v;
            }
        }
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;
        public T ReadMessage<T>() where T : MessageBase, new() => reader.ReadMessage<T>();
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    // One end of a link. A message sent on it is written to bytes and handed, read back, to the other side's
    // handlers; the message's conn is the receiving side's connection for this link.
    public class NetworkConnection
    {
        public int connectionId;
        public string address = "localhost";
        public bool isConnected = true;
        internal NetworkConnection hostPeer;
        internal Dictionary<short, NetworkMessageDelegate> hostTargetHandlers;

        public virtual bool Send(short msgType, MessageBase msg)
        {
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            return SendBytes(msgType, writer.ToArray());
        }

        internal bool SendBytes(short msgType, byte[] bytes)
        {
            // Unlike Unity, which queues the bytes on the transport and delivers them later, this
            // stub calls the receiving handler at once, inside Send. It also returns false when
            // the other side has no handler for msgType.
            if (!isConnected || hostTargetHandlers == null || !hostTargetHandlers.TryGetValue(msgType, out var handler)) return false;
            HostLog.Game($"message {msgType} to the {(hostTargetHandlers == NetworkServer.handlers ? "server" : "client")}: {Hex(bytes)}");
            handler(new NetworkMessage { msgType = msgType, conn = hostPeer, reader = new NetworkReader(bytes) });
            return true;
        }

        public override string ToString() => $"connection {connectionId} ({address})";

        internal static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace('-', ' ');
    }

    public static class NetworkServer
    {
        internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        internal static readonly Dictionary<uint, NetworkIdentity> objects = new Dictionary<uint, NetworkIdentity>();
        private static NetworkConnection local;

        public static bool active { get; private set; }

        // The server's connection to the local client (connectionId 0).
        public static NetworkConnection localConnection => local;
        // Starts the server and its local client: the link pair between them.
        public static bool Listen(int serverPort)
        {
            // serverPort is ignored and no socket is opened, unlike Unity, which listens on that
            // port. This stub also links the local client here, which Unity does in a separate
            // step.
            if (active) return true;
            active = true;
            local = new NetworkConnection { connectionId = 0, hostTargetHandlers = NetworkClient.handlers };
            var toServer = new NetworkConnection { connectionId = 0, hostTargetHandlers = handlers };
            local.hostPeer = toServer;
            toServer.hostPeer = local;
            ClientScene.readyConnection = toServer;
            NetworkClient.active = true;
            return true;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;

        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            objects.TryGetValue(netId.Value, out var id) && id ? id.gameObject : null;

        // Spawning: OnStartServer, then (local client) OnStartClient; the initial state goes through a writer and a reader.
        public static void Spawn(GameObject go)
        {
            if (!active || !go) return;
            var id = go.GetComponent<NetworkIdentity>();
            if (!id) return;
            id.HostRegister();
            id.HostSpawned(null);
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            var id = player ? player.GetComponent<NetworkIdentity>() : null;
            if (!active || !id) return false;
            id.HostRegister();
            id.connectionToClient = conn;
            id.HostSpawned(conn);
            return true;
        }

        /// <summary>
        /// Unlike Unity, which also removes the object on every client, this stub only destroys the
        /// local object.
        /// </summary>
        public static void Destroy(GameObject go) { if (go) Object.Destroy(go); }

        // Called at the end of each frame: dirty behaviour state is serialized and read back (the local client's copy
        // is the same object).
        internal static void HostSync()
        {
            if (!active) return;
            foreach (var id in objects.Values.ToArray())
            {
                if (!id) continue;
                foreach (var nb in id.GetComponents<NetworkBehaviour>())
                {
                    if (nb.syncVarDirtyBits == 0) continue;
                    var writer = new NetworkWriter();
                    bool wrote = nb.OnSerialize(writer, false);
                    nb.ClearAllDirtyBits();
                    if (!wrote) continue;
                    HostLog.Game($"{nb.name} {nb.GetType().Name} state to the clients: {NetworkConnection.Hex(writer.ToArray())}");
                    nb.OnDeserialize(new NetworkReader(writer.ToArray()), false);
                }
            }
        }
    }

    public class NetworkClient
    {
        internal static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        public static bool active { get; internal set; }
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
    }

    public static class ClientScene
    {
        // The local client's connection to the server (null until the server listens).
        public static NetworkConnection readyConnection { get; internal set; }
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkServer.FindLocalObject(netId);
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        private static uint nextNetId;
        private uint id;
        public bool localPlayerAuthority;

        public NetworkInstanceId netId => new NetworkInstanceId(id);
        public NetworkHash128 assetId { get; set; }
        public bool isServer => NetworkServer.active && id != 0;
        public bool isClient => NetworkClient.active;
        public bool isLocalPlayer { get; private set; }
        public NetworkConnection connectionToClient { get; internal set; }
        public NetworkConnection connectionToServer => isLocalPlayer ? ClientScene.readyConnection : null;
        // In one process every object is the host's or the local player's.
        public bool hasAuthority => NetworkServer.active || NetworkClient.active;
        // Live objects get a net id when they wake while the server runs (or when spawned).
        private void Awake() { if (NetworkServer.active) HostRegister(); }
        private void OnDestroy() { if (id != 0) NetworkServer.objects.Remove(id); }

        internal void HostRegister()
        {
            if (id != 0) return;
            id = ++nextNetId;
            NetworkServer.objects[id] = this;
        }

        internal void HostSpawned(NetworkConnection owner)
        {
            var behaviours = GetComponents<NetworkBehaviour>();
            foreach (var nb in behaviours) nb.OnStartServer();
            foreach (var nb in behaviours)
            {
                var writer = new NetworkWriter();
                nb.OnSerialize(writer, true);
                nb.ClearAllDirtyBits();
                nb.OnDeserialize(new NetworkReader(writer.ToArray()), true);
            }
            foreach (var nb in behaviours) nb.OnStartClient();
            if (owner != null && owner == NetworkServer.localConnection)
            {
                isLocalPlayer = true;
                foreach (var nb in behaviours) nb.OnStartLocalPlayer();
            }
            if (hasAuthority) foreach (var nb in behaviours) nb.OnStartAuthority();
        }
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        private NetworkIdentity identity;

        public NetworkIdentity netIdentity => identity ? identity : identity = GetComponent<NetworkIdentity>();
        public NetworkInstanceId netId => netIdentity ? netIdentity.netId : default;
        public bool isServer => netIdentity && netIdentity.isServer;
        public bool isClient => NetworkClient.active;
        public bool isLocalPlayer => netIdentity && netIdentity.isLocalPlayer;
        public bool hasAuthority => netIdentity && netIdentity.hasAuthority;
        public bool localPlayerAuthority => netIdentity && netIdentity.localPlayerAuthority;
        public NetworkConnection connectionToClient => netIdentity ? netIdentity.connectionToClient : null;
        public NetworkConnection connectionToServer => netIdentity ? netIdentity.connectionToServer : null;

        public uint syncVarDirtyBits { get; private set; }
        public void SetDirtyBit(uint dirtyBit) => syncVarDirtyBits |= dirtyBit;
        public void ClearAllDirtyBits() => syncVarDirtyBits = 0;

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
        public virtual void OnStartAuthority() { }
    }

    // The host's network manager: StartHost starts the server and the local client.
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton { get; private set; }
        public GameObject playerPrefab;
        public int networkPort = 7777;
        /// <summary>
        /// Unlike Unity, where this returns the NetworkManager's stored client, this stub builds a
        /// new NetworkClient on each read, so two reads never give the same instance.
        /// </summary>
        public NetworkClient client => NetworkClient.active ? new NetworkClient() : null;

        private void Awake() { if (!singleton) singleton = this; }
        private void OnDestroy() { if (singleton == this) singleton = null; }

        public virtual NetworkClient StartHost()
        {
            NetworkServer.Listen(networkPort);
            OnStartServer();
            OnStartClient(client);
            return client;
        }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient(NetworkClient client) { }
    }
}
