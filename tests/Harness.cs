/*
 * Runs the example's scenes inside the test process and gives test classes shared tools. These
 * tools host and join games, step fixed 0.02-second frames, type commands, find active components
 * and wait on conditions. Console output is captured into Log from construction until Dispose.
 * Peer runs the example program as a child process, and its standard input and output carry typed
 * commands and "show" dumps. Parallel runs are turned off because Console and the engine's object
 * list are process-wide state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's scenes in this process, as the example program does, with its typed commands.
/// </summary>
public abstract class Harness : IDisposable
{
    /// <summary>
    /// Holds everything written to Console while the test runs.
    /// </summary>
    private readonly StringWriter log = new StringWriter();
    private readonly List<IDisposable> peers = new List<IDisposable>();
    /// <summary>
    /// Each test instance picks its own free UDP port for hosting.
    /// </summary>
    protected readonly int port = FreePort();

    protected Harness()
    {
        // Synchronized wraps the writer so that writes from several threads do not corrupt it.
        Console.SetOut(TextWriter.Synchronized(log));
    }

    protected string Log => log.ToString();

    protected static void Start(string scene = "Boot")
    {
        Engine.Reset();
        Scenes.Register();
        SceneManager.LoadScene(scene);
        // 0.1 seconds runs five frames after the scene load.
        Run(0.1f);
    }

    protected void Host(string name = "Ann")
    {
        Start();
        Type("name " + name, "port " + port, "host");
        // 1.2 seconds runs 60 frames after the host command.
        Run(1.2f);
    }

    /// <summary>
    /// Runs frames; paced ones take real time too, for a peer in another program.
    /// </summary>
    protected static void Run(float seconds, bool paced = false)
    {
        // The frame count is seconds / 0.02, rounded: 0.3 gives 15 frames and 1.2 gives 60.
        // Math.Round takes halves to even, so 0.01 gives no frame.
        for (int i = 0; i < Math.Round(seconds / 0.02f); i++)
        {
            Engine.Frame();
            if (paced)
                Thread.Sleep(20);
        }
    }

    protected static void Until(Func<bool> condition, string what, float seconds = 15)
    {
        // At 50 frames a second, the default 15 seconds allows 750 paced frames. The loop ends
        // early once the condition holds, and the final assert reports the given message if it
        // never does.
        for (int i = 0; i < seconds * 50 && !condition(); i++)
            Run(0.02f, true);
        Assert.True(condition(), what);
    }

    protected static void Type(params string[] lines)
    {
        foreach (string line in lines)
            Commands.Apply(line);
    }

    protected static T[] All<T>()
    {
        // Skips inactive objects and objects lacking T, and keeps the engine's order.
        return Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null).ToArray();
    }

    protected static Player Player(int index)
    {
        // Returns null when no active player has that index.
        return All<Player>().FirstOrDefault(p => p.PlayerIndex == index);
    }

    protected static int FreePort()
    {
        // Binding port 0 lets the operating system pick a free port, which is read back before the
        // socket closes.
        using var socket = new UdpClient(0);
        return ((IPEndPoint)socket.Client.LocalEndPoint).Port;
    }

    /// <summary>
    /// Starts the example program as the other peer.
    /// </summary>
    protected Peer StartPeer()
    {
        Peer peer = new Peer();
        peers.Add(peer);
        // The menu music line in the peer's output marks that the program has started.
        Until(() => peer.Output.Contains("Sound: MenuMusic"), "peer started");
        return peer;
    }

    protected string Show(Peer peer)
    {
        // Only output written after this point is returned.
        int from = peer.Output.Length;
        peer.Type("show");
        Until(() => peer.Output.Length > from, "peer shows");
        // The extra paced 0.2 seconds collects the rest of the dump after its first line arrives.
        Run(0.2f, true);
        return peer.Output.Substring(from);
    }

    /// <summary>
    /// A bare peer on the transport, joining as NetworkManager.JoinServer does.
    /// </summary>
    protected void JoinBarePeer()
    {
        // Opens a transport host allowing 4 connections, then connects it to this host's port. No
        // game runs on that side.
        int peerHost = NetworkTransport.AddHost(new HostTopology(new ConnectionConfig(), 4));
        NetworkTransport.ConnectToNetworkPeer(peerHost, "127.0.0.1", port, 0, 0, default, default, default, out _);
        Run(0.2f);
    }

    /// <summary>
    /// Hosts here, as Ann unless named, and joins the example program as Bob.
    /// </summary>
    protected Peer Join(string hostName = "Ann")
    {
        Host(hostName);
        Peer peer = StartPeer();
        peer.Type("name Bob", "address 127.0.0.1", "port " + port, "join");
        // Waits until the remote player exists here and the join is logged.
        Until(() => Player(1) != null && Log.Contains("Bob joined"), "Bob joined");
        return peer;
    }

    public void Dispose()
    {
        // Kills the peer processes before resetting the engine and restoring a plain standard
        // output writer.
        peers.ForEach(p => p.Dispose());
        Engine.Reset();
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
    }
}

public sealed class Peer : IDisposable
{
    private readonly Process process;
    private readonly StringBuilder output = new StringBuilder();

    public Peer()
    {
        // Example.dll is expected beside the test assembly.
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        process = Process.Start(start);
        process.OutputDataReceived += (sender, e) =>
        {
            // OutputDataReceived runs on another thread, so the builder is locked both here and in
            // Output.
            lock (output)
            {
                output.AppendLine(e.Data);
            }
        };
        process.BeginOutputReadLine();
    }

    public string Output
    {
        get
        {
            lock (output)
            {
                return output.ToString();
            }
        }
    }

    public void Type(params string[] lines)
    {
        foreach (string line in lines)
            process.StandardInput.WriteLine(line);
        // Flush pushes the lines to the process immediately instead of leaving them buffered.
        process.StandardInput.Flush();
    }

    public void Dispose()
    {
        process.Kill();
        // Waits for the killed process to exit before the test ends.
        process.WaitForExit();
    }
}
