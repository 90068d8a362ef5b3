// Stand-in for the game engine's low-level network transport and LAN discovery: a small UDP
// transport written from the calls in NetworkManager and ManualMatchManager. It is not the engine's.
// The maker's matchmaking relay is not rebuilt: the host stands in for it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong
    {
    }

    public enum NodeID : ushort
    {
    }

    public enum SourceID : ulong
    {
    }
}

namespace UnityEngine.Networking
{
    public enum QosType
    {
        Reliable,
        Unreliable
    }

    public enum ReactorModel
    {
        SelectReactor,
        FixRateReactor
    }

    public enum NetworkEventType
    {
        DataEvent,
        ConnectEvent,
        DisconnectEvent,
        Nothing
    }

    public class GlobalConfig
    {
        public int MaxPacketSize { get; set; }
        public ReactorModel ReactorModel { get; set; }
        public int ReactorMaximumReceivedMessages { get; set; }
        public int ReactorMaximumSentMessages { get; set; }
        public int ThreadAwakeTimeout { get; set; }
    }

    public class ConnectionConfig
    {
        private byte channels;

        public byte AddChannel(QosType value)
        {
            return channels++;
        }
    }

    public class HostTopology
    {
        /// <summary>
        /// Both arguments are dropped in this stub, so no host limits its connections. Unity's
        /// HostTopology caps a host at maxDefaultConnections.
        /// </summary>
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
        }
    }

    public static class Utility
    {
        public static SourceID GetSourceID()
        {
            return (SourceID)Environment.ProcessId;
        }
    }

    /// <summary>
    /// Each host is a UDP socket; a packet is a kind byte (0 connect, 1 data, 2 disconnect), then for
    /// data the channel and the bytes. A connection is known by the peer's address and port.
    /// </summary>
    public static class NetworkTransport
    {
        private class Host
        {
            public UdpClient socket;
            public int lastConnection;
            public readonly Dictionary<int, IPEndPoint> connections = new Dictionary<int, IPEndPoint>();
        }

        private static readonly Dictionary<int, Host> hosts = new Dictionary<int, Host>();
        private static int nextHost;

        /// <summary>
        /// Hosts already added stay open until they are removed.
        /// </summary>
        public static void Init(GlobalConfig config)
        {
        }

        public static int AddHost(HostTopology topology, int port = 0)
        {
            hosts[nextHost] = new Host { socket = new UdpClient(port) };
            return nextHost++;
        }

        public static bool RemoveHost(int hostId)
        {
            hosts[hostId].socket.Close();
            return hosts.Remove(hostId);
        }

        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            Host host = hosts[hostId];
            int id = ++host.lastConnection;
            host.connections[id] = new IPEndPoint(IPAddress.Parse(address), port);
            // Only the peer learns of the connection here, and the calling host never gets a
            // ConnectEvent for it. Unity reports a ConnectEvent on the connecting host once the
            // peer answers.
            Post(host, id, new byte[] { 0 });
            error = 0;
            return id;
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            Host host = hosts[hostId];
            error = (byte)(host.connections.ContainsKey(connectionId) ? 0 : 2);
            if (error == 0)
            {
                // Each send goes out as one bare UDP datagram, so a Reliable channel gets no
                // resend or ordering in this stub. Unity resends on QosType.Reliable channels
                // until the peer acknowledges.
                Post(host, connectionId, new byte[] { 1, (byte)channelId }.Concat(buffer.Take(size)).ToArray());
            }
            return error == 0;
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            Host host = hosts[hostId];
            error = (byte)(host.connections.ContainsKey(connectionId) ? 0 : 2);
            if (error == 0)
            {
                Post(host, connectionId, new byte[] { 2 });
                host.connections.Remove(connectionId);
            }
            return error == 0;
        }

        private static void Post(Host host, int connectionId, byte[] packet)
        {
            host.socket.Send(packet, packet.Length, host.connections[connectionId]);
        }

        public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            connectionId = channelId = receivedSize = error = 0;
            if (!hosts.TryGetValue(hostId, out Host host))
                return NetworkEventType.Nothing;
            while (host.socket.Available > 0)
            {
                IPEndPoint from = null;
                byte[] packet = host.socket.Receive(ref from);
                connectionId = host.connections.FirstOrDefault(c => c.Value.Equals(from)).Key;
                if (packet[0] == 0 && connectionId == 0)
                {
                    connectionId = ++host.lastConnection;
                    host.connections[connectionId] = from;
                    return NetworkEventType.ConnectEvent;
                }
                if (connectionId != 0 && packet[0] == 1)
                {
                    channelId = packet[1];
                    receivedSize = Math.Min(packet.Length - 2, bufferSize);
                    Array.Copy(packet, 2, buffer, 0, receivedSize);
                    return NetworkEventType.DataEvent;
                }
                if (connectionId != 0 && packet[0] == 2)
                {
                    host.connections.Remove(connectionId);
                    return NetworkEventType.DisconnectEvent;
                }
            }
            connectionId = 0;
            return NetworkEventType.Nothing;
        }

        /// <summary>
        /// Relay stand-in: the host moves onto the given port and stands in for the relay.
        /// </summary>
        public static void ConnectAsNetworkHost(int hostId, string address, int port, NetworkID network, SourceID source, NodeID node, out byte error)
        {
            hosts[hostId].socket.Close();
            hosts[hostId].socket = new UdpClient(port);
            error = 0;
        }

        public static int ConnectToNetworkPeer(int hostId, string address, int port, int exceptionConnectionId, int relaySlotId, NetworkID network, SourceID source, NodeID node, out byte error)
        {
            return Connect(hostId, address, port, exceptionConnectionId, out error);
        }
    }

    /// <summary>
    /// A server announces its key and data about once a second; a client hears them on broadcastPort.
    /// With no LAN here, announcements go to this machine's loopback address.
    /// </summary>
    public class NetworkDiscovery : MonoBehaviour
    {
        /// <summary>
        /// Nothing reads showGUI in this stub, so no buttons are drawn. Unity's NetworkDiscovery
        /// draws its own start buttons when it is true.
        /// </summary>
        public bool showGUI = true;
        public int broadcastKey;
        public int broadcastPort = 47777;
        public string broadcastData = "HELLO";
        private UdpClient socket;
        private bool isServer;
        private float sinceSent;

        public bool Initialize()
        {
            return true;
        }

        public bool StartAsServer()
        {
            return Open(true, 0);
        }

        public bool StartAsClient()
        {
            return Open(false, broadcastPort);
        }

        private bool Open(bool server, int port)
        {
            StopBroadcast();
            socket = new UdpClient(port);
            isServer = server;
            sinceSent = 1;
            return true;
        }

        public void StopBroadcast()
        {
            socket?.Close();
            socket = null;
        }

        private void OnDestroy()
        {
            StopBroadcast();
        }

        public virtual void OnReceivedBroadcast(string fromAddress, string data)
        {
        }

        private void Update()
        {
            if (socket != null && isServer && (sinceSent += Time.deltaTime) >= 1)
            {
                sinceSent = 0;
                byte[] packet = BitConverter.GetBytes(broadcastKey).Concat(Encoding.UTF8.GetBytes(broadcastData)).ToArray();
                socket.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, broadcastPort));
            }
            while (socket != null && !isServer && socket.Available > 0)
            {
                IPEndPoint from = null;
                byte[] packet = socket.Receive(ref from);
                if (packet.Length >= 4 && BitConverter.ToInt32(packet, 0) == broadcastKey)
                    OnReceivedBroadcast(from.Address.ToString(), Encoding.UTF8.GetString(packet, 4, packet.Length - 4));
            }
        }
    }
}
