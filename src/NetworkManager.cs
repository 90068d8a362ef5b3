/*
 * Wraps the low-level transport in a singleton that persists across scenes. Connect or the
 * matchmaking methods open one host socket with a reliable and an unreliable channel, and Update
 * drains every pending transport event each frame. Each incoming data packet starts with a 16-bit
 * message id. That id picks the handler registered through AddMessageListener, which gets the
 * sender's connection id and a reader placed just after the id. Connect, join, leave and
 * disconnect are raised as events. A host keeps a list of client ids, and SendToEveryone sends to
 * each of them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using UnityEngine.Networking;
using UnityEngine.Networking.Types;

public class NetworkManager : MonoBehaviour
{
    public delegate void NetworkEvent(int playerID);
    public delegate void NetworkMessageEvent(int playerID, BinaryReader reader);

    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check.
    /// </summary>
    public event NetworkEvent onPlayerJoined = (int m) => { };
    public event NetworkEvent onPlayerLeave = (int m) => { };
    public event NetworkEvent onConnected = (int m) => { };
    public event NetworkEvent onDisconnect = (int m) => { };

    private Dictionary<int, NetworkMessageEvent> onMessage = new Dictionary<int, NetworkMessageEvent>();

    /// <summary>
    /// Stays -1 until SetupHost adds a socket; Update and OnDestroy treat -1 as meaning there is no
    /// host.
    /// </summary>
    private int hostId = -1;
    /// <summary>
    /// A server sets this to 0; a client gets the id the transport returns for its connection to
    /// the server.
    /// </summary>
    private int connectionId = -1;

    public static NetworkManager instance;

    [SerializeField] private bool isHost = false;
    /// <summary>
    /// Connect overwrites this. A host also advertises through discovery on this port plus one.
    /// </summary>
    private int socketPort = 5111;

    /// <summary>
    /// Filled only on the host, from connect events other than its own; SendToEveryone loops over
    /// it.
    /// </summary>
    private List<int> clientIds = new List<int>();

    //channels
    public byte reliableChannel;
    public byte unreliableChannel;

    //properties
    public int ConnectionId
    {
        get { return connectionId; }
    }

    public bool IsHost
    {
        get { return isHost; }
    }

    /// <summary>
    /// Registering a second handler for an id chains it onto the existing multicast delegate rather
    /// than replacing it.
    /// </summary>
    public void AddMessageListener(int messageId, NetworkMessageEvent ev)
    {
        if(!onMessage.ContainsKey(messageId))
        {
            onMessage.Add(messageId, ev);
        }
        else
        {
            onMessage[messageId] += ev;
        }
    }

    void Awake()
    {
        // The newest instance wins: the previous one's whole GameObject is destroyed and this one
        // becomes the singleton.
        if (instance != null)
        {
            Destroy(instance.gameObject);
        }
        instance = this;

        //we need to initialize the network transport layer
        NetworkTransport.Init(new GlobalConfig()
        {
            MaxPacketSize = 2048,
            ReactorModel = UnityEngine.Networking.ReactorModel.SelectReactor,
            ReactorMaximumReceivedMessages = 512,
            ReactorMaximumSentMessages = 512,
            ThreadAwakeTimeout = 1,
        });

        // A random default in the range 0 to 1999; Connect replaces it with the given port before
        // any host is added.
        socketPort = UnityEngine.Random.Range(0, 2000);

        // Kept across scene loads, so the socket and the registered listeners carry over.
        DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    void Start ()
    {
        
    }

    public void Disconnect()
    {
        byte error;
        // Transport errors are ignored; onDisconnect is raised with the local connection id either
        // way.
        NetworkTransport.Disconnect(hostId, connectionId, out error);

        onDisconnect(connectionId);
    }

    void OnDestroy()
    {
        // The transport outlives this manager, so its host socket is removed with it.
        if (hostId != -1)
        {
            NetworkTransport.RemoveHost(hostId);
        }
    }

    private void SetupHost(bool isServer)
    {
        ConnectionConfig config = new ConnectionConfig();

        // The channel ids are public so senders can pick reliable or unreliable delivery. Every
        // peer builds the same config here, so the ids line up.
        reliableChannel = config.AddChannel(QosType.Reliable);
        unreliableChannel = config.AddChannel(QosType.Unreliable);

        // At most 4 connections. Together with discovery stopping at 3 clients, this caps a match
        // at the host plus three clients.
        HostTopology topology = new HostTopology(config, 4);

        if (isServer)
        {
            // The server binds the chosen port and advertises on port + 1 with key 112, which
            // ManualMatchManager.FindServer listens for.
            hostId = NetworkTransport.AddHost(topology, socketPort);
            NetworkDiscovery discovery = gameObject.AddComponent<NetworkDiscovery>();
            discovery.showGUI = false;
            discovery.broadcastKey = 112;
            discovery.broadcastPort = socketPort + 1;
            discovery.Initialize();
            discovery.StartAsServer();
        }
        else
        {
            // A client socket takes any free local port.
            hostId = NetworkTransport.AddHost(topology);      
        }

        isHost = isServer;
    }

    public void Connect(string address, int port, bool server)
    {

        socketPort = port;
        SetupHost(server);

        //connect to the provided ip address and set our connection id!
        byte error = 0;
        if (server)
        {
            // A server uses 0 as its own connection id, and that 0 is how SendToHost recognises
            // the host.
            connectionId = 0;
        }
        else
        {
            connectionId = NetworkTransport.Connect(hostId, address, socketPort, 0, out error);
        }

        // onConnected fires only when the transport reports no error. The server path never
        // changes error, so for a server it always fires.
        if(error == 0)
        {
            onConnected(connectionId);
        }
    }

    // https://docs.unity3d.com/Manual/UNetMatchmaking.html
    public void StartServer(string address, int port, NetworkID networkId, NodeID nodeId)
    {
        SetupHost(true);

        byte error;
        NetworkTransport.ConnectAsNetworkHost(hostId, address, port, networkId, Utility.GetSourceID(), nodeId, out error);
    }

    public void JoinServer(string address, int port, NetworkID networkId, NodeID nodeId)
    {
        SetupHost(false);

        byte error;
        connectionId = NetworkTransport.ConnectToNetworkPeer(hostId, address, port, 0, 0, networkId, Utility.GetSourceID(), nodeId, out error);
    }

    public void SendToEveryone(byte[] buffer, int channelId)
    {
        for(int i = 0; i < clientIds.Count; i++)
        {
            SendSocketMessage(buffer, clientIds[i], channelId);
        }
    }

    public void SendToHost(byte[] buffer, int channelId)
    {
        // The host (connection id 0) never sends to itself.
        if(connectionId == 0)
        {
            return;
        }

        SendSocketMessage(buffer, 1, channelId);
    }

    public void SendSocketMessage(byte[] buffer, int connectionId, int channelId)
    {
        byte error;
        // The whole buffer length is sent, so a caller's full allocation goes out, not just the
        // bytes it wrote.
        NetworkTransport.Send(hostId, connectionId, channelId, buffer, buffer.Length, out error);
    }
	
	// Update is called once per frame
	void Update ()
    {       
        // There is nothing to poll until a host socket exists.
        if(hostId == -1)
        {
            return;
        }
        
        int receivedConnectionId;
        int receivedChannelId;

        // Each event is received into at most 1024 bytes, and a fresh buffer is allocated after
        // every event.
        byte[] recBuffer = new byte[1024];
        int bufferSize = 1024;
        int dataSize;
        byte error;
        NetworkEventType networkEvent = NetworkTransport.ReceiveFromHost(hostId, out receivedConnectionId, out receivedChannelId, recBuffer, bufferSize, out dataSize, out error);
        
        // Loops until the transport reports no more events, so everything queued is handled in the
        // same frame.
        while (networkEvent != NetworkEventType.Nothing)
        {
            switch (networkEvent)
            {
                case NetworkEventType.Nothing:
                    break;

                case NetworkEventType.ConnectEvent://someone else connected to us
                    Debug.Log("incoming connection event received");
                    // Only the host records clients, and it skips the event for its own connection
                    // id.
                    if (isHost && receivedConnectionId != connectionId)
                    {
                        clientIds.Add(receivedConnectionId);
                        onPlayerJoined(receivedConnectionId);

                        // With three clients plus the host the four-connection topology is full,
                        // so discovery stops advertising.
                        if(clientIds.Count == 3)
                        {
                            GetComponent<NetworkDiscovery>().StopBroadcast();
                        }
                    }
                    break;

                case NetworkEventType.DataEvent:
                    Stream bufferStream = new MemoryStream(recBuffer);
                    BinaryReader reader = new BinaryReader(bufferStream);
                    // The first two bytes pick the handler; ids nobody registered are dropped
                    // without notice.
                    int id = reader.ReadInt16();
                    if (onMessage.ContainsKey(id))
                    {
                        onMessage[id].Invoke(receivedConnectionId, reader);
                    }
                    bufferStream.Dispose();
                    break;

                case NetworkEventType.DisconnectEvent:
                    Debug.Log("remote client event disconnected");
                    if (isHost)
                    {
                        // The host removes the client from the send list before listeners hear
                        // onPlayerLeave.
                        clientIds.Remove(receivedConnectionId);
                    }
                    onPlayerLeave(receivedConnectionId);
                    // When the lost connection is this peer's own, the local side also disconnects
                    // and raises onDisconnect.
                    if(receivedConnectionId == connectionId)
                    {
                        Disconnect();
                    }
                    break;
            }

            recBuffer = new byte[bufferSize];
            networkEvent = NetworkTransport.ReceiveFromHost(hostId, out receivedConnectionId, out receivedChannelId, recBuffer, bufferSize, out dataSize, out error);
        }
    }
}
