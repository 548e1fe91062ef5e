// Stand-in for the game: ZRoutedRpc, named remote calls between the peers of a session.
using System;
using System.Collections.Generic;

public class ZRoutedRpc
{
    public const long Everybody = 0;
    public static ZRoutedRpc instance;

    private readonly Dictionary<string, Action<long, ZPackage>> m_functions = new Dictionary<string, Action<long, ZPackage>>();

    public ZRoutedRpc()
    {
        instance = this;
    }

    public void Register(string name, Action<long, ZPackage> handler)
    {
        m_functions[name] = handler;
    }

    /// <summary>
    /// Sends the call to the peer with that id, or to every connected peer.
    /// </summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, ZPackage package)
    {
        ZPackage message = new ZPackage();
        message.Write("rpc");
        message.Write(methodName);
        message.Write(package.GetArray());
        foreach (ZNetPeer peer in ZNet.instance.GetPeers())
        {
            if (targetPeerID == Everybody || peer.m_uid == targetPeerID)
            {
                peer.Send(message);
            }
        }
    }

    /// <summary>
    /// A call that this peer has not registered is dropped, as a peer without the mod would.
    /// </summary>
    internal void HandleRoutedRPC(long sender, ZPackage message)
    {
        string methodName = message.ReadString();
        byte[] data = message.ReadByteArray();
        if (m_functions.TryGetValue(methodName, out Action<long, ZPackage> handler))
        {
            handler(sender, new ZPackage(data));
        }
    }
}
