// Stand-in for the game: the start, which loads BepInEx, builds each world in turn and plays a few frames.
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Reads the mode and options, and prints the usage and exits 2 on any unknown argument or a flag
/// with no value. It seeds Random, gives a server a Null graphics device and loads BepInEx, then
/// builds each world and runs frames. A server runs until its input closes. A client waits up to
/// ten seconds for a ready peer and exits 1 if none is ready. A local game or client spawns a
/// player, casts and prints its looks. Every mode prints each tame creature's looks.
/// </summary>
internal static class Program
{
    private const string Usage = "usage: Valheim [local|server|client] [--bepinex DIR] [--seed N] [--casts N] [--worlds N] [--host HOST] [--port PORT]";

    private static int Main(string[] args)
    {
        string mode = "local";
        string bepinex = "BepInEx";
        int seed = 1;
        int casts = 1;
        int worlds = 1;
        string host = ZNet.s_host;
        int port = ZNet.s_port;
        for (int index = 0; index < args.Length; index++)
        {
            switch (args[index])
            {
                case "local":
                case "server":
                case "client":
                    mode = args[index];
                    break;
                case "--bepinex" when index + 1 < args.Length:
                    bepinex = args[++index];
                    break;
                case "--seed" when index + 1 < args.Length:
                    seed = int.Parse(args[++index]);
                    break;
                case "--casts" when index + 1 < args.Length:
                    casts = int.Parse(args[++index]);
                    break;
                case "--worlds" when index + 1 < args.Length:
                    worlds = int.Parse(args[++index]);
                    break;
                case "--host" when index + 1 < args.Length:
                    host = args[++index];
                    break;
                case "--port" when index + 1 < args.Length:
                    port = int.Parse(args[++index]);
                    break;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }

        UnityEngine.Random.InitState(seed);
        if (mode == "server")
        {
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
        }

        Chainloader.Start(bepinex);
        ZNet.s_mode = mode;
        ZNet.s_host = host;
        ZNet.s_port = port;
        for (int world = 1; world <= worlds; world++)
        {
            if (world > 1)
            {
                World.Leave();
                Console.WriteLine($"[Game] Player joins world {world}/{worlds}");
            }

            World.Create();
            RunFrames(3);

            if (mode == "server")
            {
                // Serves its clients until its standard input closes.
                Task<string> input = Task.Run(Console.In.ReadToEnd);
                while (!input.IsCompleted)
                {
                    RunFrames(1);
                    Thread.Sleep(10);
                }

                RunFrames(3);
            }
            else
            {
                if (mode == "client")
                {
                    bool Joined() => ZNet.instance.GetPeers().Exists(peer => peer.m_ready);
                    Stopwatch joining = Stopwatch.StartNew();
                    while (!Joined() && ZNet.instance.GetPeers().Count > 0 && joining.Elapsed.TotalSeconds < 10)
                    {
                        RunFrames(1);
                        Thread.Sleep(10);
                    }

                    if (!Joined())
                    {
                        Console.WriteLine("[Game] Could not join the server");
                        return 1;
                    }
                }

                Humanoid player = World.SpawnPlayer();
                RunFrames(2);
                for (int cast = 1; cast <= casts; cast++)
                {
                    Console.WriteLine($"[Game] Player casts the Dead Raiser ({cast}/{casts})");
                    World.Cast(player);
                    RunFrames(5);
                }

                RunFrames(3);
                World.PrintLooks(player.gameObject);
            }

            foreach (ZNetView view in ZNetScene.instance.m_instances.Values)
            {
                if (view != null && view.GetComponent<Tameable>() != null)
                {
                    World.PrintLooks(view.gameObject);
                }
            }
        }

        ZNet.instance.Shutdown();
        return 0;
    }

    private static void RunFrames(int count)
    {
        for (int frame = 0; frame < count; frame++)
        {
            Engine.RunFrame();
        }
    }
}
