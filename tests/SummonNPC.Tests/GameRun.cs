using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SummonNPC.Tests;

/// <summary>
/// Starts the stand-in game as a child process on its own BepInEx folder, as a player would, and
/// keeps what it printed.
/// </summary>
internal sealed class GameRun
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "summonnpc-" + Guid.NewGuid().ToString("N"), "BepInEx");

    public GameRun(string config = null, bool withPlugin = true)
    {
        Directory.CreateDirectory(Path.Combine(_folder, "plugins"));
        Directory.CreateDirectory(Path.Combine(_folder, "config"));
        if (withPlugin)
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "SummonNPC.dll"), Path.Combine(_folder, "plugins", "SummonNPC.dll"));
        }

        if (config != null)
        {
            File.WriteAllText(ConfigPath, config);
        }
    }

    public string Output { get; private set; } = "";

    public int ExitCode { get; private set; }

    private string ConfigPath => Path.Combine(_folder, "config", "com.summonnpc.valheim.cfg");

    public string Config => File.ReadAllText(ConfigPath);

    /// <summary>
    /// The "[Game] looks" lines as key=value maps; the player's first.
    /// </summary>
    public List<Dictionary<string, string>> Looks => Output.Split('\n')
        .Where(line => line.StartsWith("[Game] looks "))
        .Select(line => line.Substring("[Game] looks ".Length).Trim().Split("; ")
            .ToDictionary(pair => pair.Split('=')[0], pair => pair.Substring(pair.IndexOf('=') + 1)))
        .ToList();

    public List<Dictionary<string, string>> Summons => Looks.Where(looks => looks["who"] != "Player").ToList();

    public Process Start(string arguments)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Valheim.dll")}\" {arguments} --bepinex \"{_folder}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardInput = true,
            UseShellExecute = false
        };
        return Process.Start(start);
    }

    public GameRun Play(string arguments)
    {
        using Process game = Start(arguments);
        Output += game.StandardOutput.ReadToEnd();
        game.WaitForExit();
        ExitCode = game.ExitCode;
        return this;
    }

    /// <summary>
    /// Runs a dedicated server while each client plays, then closes its input so it prints its
    /// summons and stops.
    /// </summary>
    public GameRun Serve(params GameRun[] clients)
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using Process server = Start($"server --port {port}");
        string line;
        while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("Server listening"))
        {
            Output += line + "\n";
        }

        foreach (GameRun client in clients)
        {
            client.Play($"client --port {port} --casts 1");
        }

        server.StandardInput.Close();
        Output += server.StandardOutput.ReadToEnd();
        server.WaitForExit();
        return this;
    }

    /// <summary>
    /// The allowed values written above a setting in the config file.
    /// </summary>
    public string[] Options(string key)
    {
        string[] lines = File.ReadAllLines(ConfigPath);
        int index = Array.FindIndex(lines, line => line.StartsWith(key + " = "));
        string list = lines.Take(index).Last(line => line.StartsWith("# Acceptable values: "));
        return list.Substring("# Acceptable values: ".Length).Split(", ");
    }
}
