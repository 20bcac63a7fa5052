// Stand-in for Unity Netcode for GameObjects: named messages, spawned objects and the server/client flags, one
// peer per process. Messages to other peers are kept in sentMessages; the host side hands them to the receiving
// peer's handler (Deliver). Serialisation is real: unmanaged values in order, and the writer doesn't grow.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
}

namespace Unity.Netcode
{
    public enum NetworkDelivery { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, ReliableFragmentedSequenced }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }
        // host side: which peer this process plays
        public bool IsServer { get; set; }
        public ulong LocalClientId { get; set; }
        public CustomMessagingManager CustomMessagingManager { get; } = new CustomMessagingManager();
        public NetworkSpawnManager SpawnManager { get; } = new NetworkSpawnManager();

        void Awake() => Singleton = this;
    }

    public class NetworkSpawnManager
    {
        internal ulong lastId;
        public Dictionary<ulong, NetworkObject> SpawnedObjects { get; } = new Dictionary<ulong, NetworkObject>();
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }

        /// <summary>
        /// This spawns on any peer without checking IsServer; in Netcode only the server may spawn.
        /// </summary>
        public void Spawn()
        {
            var spawned = NetworkManager.Singleton.SpawnManager;
            NetworkObjectId = ++spawned.lastId;
            spawned.SpawnedObjects[NetworkObjectId] = this;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer => NetworkManager.Singleton.IsServer;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public ulong NetworkObjectId => NetworkObject.NetworkObjectId;
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();
        // host side: messages for other peers; a null target means everyone
        public readonly List<(string name, ulong? target, byte[] bytes)> sentMessages = new List<(string, ulong?, byte[])>();

        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => handlers[name] = callback;

        /// <summary>
        /// The delivery mode is ignored here, so every message is queued or handed over whole,
        /// whatever mode is asked for.
        /// </summary>
        public void SendNamedMessage(string messageName, ulong clientId, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            if (clientId == NetworkManager.Singleton.LocalClientId) Deliver(messageName, clientId, messageStream.ToArray());
            else sentMessages.Add((messageName, clientId, messageStream.ToArray()));
        }

        public void SendNamedMessageToAll(string messageName, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            byte[] bytes = messageStream.ToArray();
            sentMessages.Add((messageName, null, bytes));
            // The server's own handler runs at once.
            if (NetworkManager.Singleton.IsServer) Deliver(messageName, NetworkManager.Singleton.LocalClientId, bytes);
        }

        // host side: hands a message to this peer's handler
        public void Deliver(string messageName, ulong senderClientId, byte[] bytes)
        {
            if (handlers.TryGetValue(messageName, out var handler)) handler(senderClientId, new FastBufferReader(bytes, Collections.Allocator.Temp));
        }
    }

    public struct FastBufferWriter : IDisposable
    {
        // The state lives in a shared object, as Netcode's lives in native memory, so copies write to one buffer.
        readonly Buffer buffer;

        /// <summary>
        /// The buffer is allocated at the larger of size and maxSize at once and never grows, so
        /// writes fail only past that length, while Netcode starts at size and grows on demand up
        /// to maxSize.
        /// </summary>
        public FastBufferWriter(int size, Collections.Allocator allocator, int maxSize = -1) =>
            buffer = new Buffer { bytes = new byte[Math.Max(size, maxSize)] };

        public void WriteValueSafe<T>(in T value, ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> => Write(value);
        public void WriteValueSafe(in Vector3 value) => Write(value);

        void Write<T>(T value) where T : unmanaged
        {
            int size = Marshal.SizeOf<T>();
            if (buffer.position + size > buffer.bytes.Length) throw new OverflowException("Writing past the end of the buffer");
            MemoryMarshal.Write(buffer.bytes.AsSpan(buffer.position), ref value);
            buffer.position += size;
        }

        public byte[] ToArray() => buffer.bytes.AsSpan(0, buffer.position).ToArray();
        public void Dispose() => buffer.bytes = Array.Empty<byte>();

        public struct ForPrimitives { }
        internal class Buffer { public byte[] bytes; public int position; }
    }

    public struct FastBufferReader
    {
        readonly FastBufferWriter.Buffer buffer;

        public FastBufferReader(byte[] buffer, Collections.Allocator copyAllocator) =>
            this.buffer = new FastBufferWriter.Buffer { bytes = (byte[])buffer.Clone() };

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForPrimitives unused = default) where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> => value = Read<T>();
        public void ReadValueSafe(out Vector3 value) => value = Read<Vector3>();

        T Read<T>() where T : unmanaged
        {
            int size = Marshal.SizeOf<T>();
            if (buffer.position + size > buffer.bytes.Length) throw new OverflowException("Reading past the end of the buffer");
            T value = MemoryMarshal.Read<T>(buffer.bytes.AsSpan(buffer.position));
            buffer.position += size;
            return value;
        }
    }
}
