// Stand-in for the game: ZNet, the network session of a local game, a dedicated server or a client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// One connection, carrying length-prefixed messages over TCP.
/// </summary>
public class ZNetPeer
{
    public long m_uid;
    public bool m_ready;
    internal readonly Dictionary<long, int> m_sentRevisions = new Dictionary<long, int>();
    private readonly TcpClient m_socket;
    private readonly NetworkStream m_stream;
    private readonly MemoryStream m_received = new MemoryStream();

    /// <summary>
    /// In the game a peer wraps the platform's socket and an RPC channel; here it owns a plain TCP
    /// connection.
    /// </summary>
    internal ZNetPeer(TcpClient socket)
    {
        m_socket = socket;
        m_socket.NoDelay = true;
        m_stream = socket.GetStream();
    }

    public void Send(ZPackage package)
    {
        byte[] data = package.GetArray();
        m_stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
        m_stream.Write(data, 0, data.Length);
    }

    /// <summary>
    /// Returns the next whole message without blocking; throws IOException once the other side
    /// has closed and every message it sent has been taken.
    /// </summary>
    internal bool TryReceive(out ZPackage package)
    {
        package = null;
        byte[] data = m_received.ToArray();
        if (data.Length < 4 || data.Length < 4 + BitConverter.ToInt32(data, 0))
        {
            if (!m_socket.Client.Poll(0, SelectMode.SelectRead))
            {
                return false;
            }

            // Readable with nothing to read means the other side has closed.
            byte[] buffer = new byte[m_socket.Available];
            if (buffer.Length == 0)
            {
                throw new IOException("the connection was closed");
            }

            m_received.Write(buffer, 0, m_stream.Read(buffer, 0, buffer.Length));
            return TryReceive(out package);
        }

        int length = BitConverter.ToInt32(data, 0);
        package = new ZPackage(data.AsSpan(4, length).ToArray());
        m_received.SetLength(0);
        m_received.Write(data, 4 + length, data.Length - 4 - length);
        return true;
    }

    internal void Close()
    {
        m_socket.Close();
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    /// <summary>
    /// Stand-in only: how the start opens the session, set before the ZNet object is created.
    /// </summary>
    public static string s_mode = "local";
    public static string s_host = "127.0.0.1";
    public static int s_port = 2456;

    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();
    private TcpListener m_listener;
    private long m_uid;
    private bool m_isServer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_uid = new System.Random().NextInt64(1, long.MaxValue);
        m_isServer = s_mode != "client";
        new ZRoutedRpc();
        if (s_mode == "server")
        {
            // Bound to the loopback address only, unlike the game's dedicated server, which takes
            // players from other machines.
            m_listener = new TcpListener(IPAddress.Loopback, s_port);
            m_listener.Start();
            Console.WriteLine($"[Game] Server listening on 127.0.0.1:{s_port}");
        }
        else if (s_mode == "client")
        {
            TcpClient socket = new TcpClient();
            socket.Connect(s_host, s_port);
            AddPeer(socket);
        }
    }

    public bool IsServer()
    {
        return m_isServer;
    }

    public long GetUID()
    {
        return m_uid;
    }

    public List<ZNetPeer> GetPeers()
    {
        return m_peers;
    }

    public ZNetPeer GetPeer(long uid)
    {
        return m_peers.Find(peer => peer.m_uid == uid);
    }

    private void AddPeer(TcpClient socket)
    {
        ZNetPeer peer = new ZNetPeer(socket);
        m_peers.Add(peer);
        ZPackage hello = new ZPackage();
        hello.Write("hello");
        hello.Write(m_uid);
        peer.Send(hello);
    }

    private void Update()
    {
        while (m_listener != null && m_listener.Pending())
        {
            AddPeer(m_listener.AcceptTcpClient());
        }

        foreach (ZNetPeer peer in m_peers.ToArray())
        {
            try
            {
                while (m_peers.Contains(peer) && peer.TryReceive(out ZPackage message))
                {
                    HandleMessage(peer, message);
                }
            }
            catch (IOException)
            {
                RemovePeer(peer);
            }

            if (m_peers.Contains(peer) && peer.m_uid != 0)
            {
                ZDOMan.instance.SendZDOs(peer);
            }
        }
    }

    private void HandleMessage(ZNetPeer peer, ZPackage message)
    {
        switch (message.ReadString())
        {
            case "hello":
                peer.m_uid = message.ReadLong();
                OnNewConnection(peer);
                if (!m_isServer)
                {
                    ZPackage peerInfo = new ZPackage();
                    peerInfo.Write("peerinfo");
                    peer.Send(peerInfo);
                }
                break;
            case "peerinfo":
                RPC_PeerInfo(peer, message);
                break;
            case "zdo":
                ZDOMan.instance.RPC_ZDOData(message);
                break;
            case "rpc":
                ZRoutedRpc.instance.HandleRoutedRPC(peer.m_uid, message);
                break;
            case "disconnect":
                Console.WriteLine($"[Game] Disconnected: {message.ReadString()}");
                RemovePeer(peer);
                break;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewConnection(ZNetPeer peer)
    {
        Console.WriteLine($"[Game] Connection with peer {peer.m_uid}");
    }

    /// <summary>
    /// The server accepts a client once its peer info arrives, after any call the client made on
    /// connecting, and answers with its own.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_PeerInfo(ZNetPeer peer, ZPackage pkg)
    {
        // The game checks the peer's version and password before accepting it and replies with its
        // world details. Here every peer is accepted and the reply is empty.
        peer.m_ready = true;
        if (!m_isServer)
        {
            Console.WriteLine("[Game] Joined the server");
            return;
        }

        Console.WriteLine($"[Game] Peer {peer.m_uid} joined");
        ZPackage peerInfo = new ZPackage();
        peerInfo.Write("peerinfo");
        peer.Send(peerInfo);
    }

    /// <summary>
    /// Tells the other side why, then closes the connection.
    /// </summary>
    public void Disconnect(ZNetPeer peer, string reason)
    {
        ZPackage message = new ZPackage();
        message.Write("disconnect");
        message.Write(reason);
        peer.Send(message);
        RemovePeer(peer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RemovePeer(ZNetPeer peer)
    {
        if (m_peers.Remove(peer))
        {
            peer.Close();
            Console.WriteLine($"[Game] Peer {peer.m_uid} left");
        }
    }

    public void Shutdown()
    {
        foreach (ZNetPeer peer in m_peers.ToArray())
        {
            Disconnect(peer, "the peer left");
        }

        m_listener?.Stop();
    }
}
