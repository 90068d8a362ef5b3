/*
 * Checks networking between the in-process host and either the example program or a bare transport
 * connection. The tests cover spawn placement, finding a host on the local network, remote input
 * passing through the host, a relay host, and joining with nobody listening. PlayerXs reads each
 * player's x from a peer's "show" dump.
 */
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class NetworkTests : Harness
{
    /// <summary>
    /// The x of each player that a peer shows, in the order it added them.
    /// </summary>
    private static float[] PlayerXs(string shown)
    {
        // Multiline lets ^ anchor at every dumped line. The group takes the text up to the first
        // comma, which is parsed with a dot as the separator.
        return Regex.Matches(shown, @"^Player\(Clone\) \((\S+),", RegexOptions.Multiline).Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
    }

    [Fact]
    public void JoinedPeersBothHoldBothPlayersAtTheirSpawns()
    {
        // A 60-character host name checks that joining copes with long names.
        Peer peer = Join(new string('A', 60));
        Run(0.5f, true);
        Assert.Equal("(-6.00, 0.00, -6.00)", Player(0).transform.position.ToString());
        Assert.Equal("(6.00, 0.00, 6.00)", Player(1).transform.position.ToString());
        // The score rows must appear in the order P1, then P2.
        Assert.Equal(new[] { "P1", "P2" }, All<PlayerScoreUI>().Select(r => r.playerText.text));
        string shown = Show(peer);
        Assert.Contains("Player(Clone) (6.00, 0.00, 6.00)", shown);
        Assert.Contains("Player(Clone) (-6.00, 0.00, -6.00)", shown);
        Assert.Contains("\"P1\"", shown);
        Assert.Contains("\"P2\"", shown);
    }

    [Fact]
    public void FindFillsTheHostsAddressAndStopsListening()
    {
        StartPeer().Type("port " + port, "host");
        Start();
        Type("port " + port, "find");
        // Waits until the address field holds the loopback address of the peer that is hosting.
        Until(() => Scenes.addressField.text == "127.0.0.1", "host found");
        // Binding port + 1 throws if that port is still held, so succeeding here shows nothing
        // listens there after the find.
        new UdpClient(port + 1).Close();
    }

    [Fact]
    public void RemotePlayReachesTheHostWhichStreamsEveryPlayerBack()
    {
        Peer peer = Join();
        Player remote = Player(1);
        peer.Type("move 1 0");
        // Starting from x 6, passing 8 shows the peer's movement reached this host.
        Until(() => remote.transform.position.x > 8, "remote moves");
        peer.Type("move 0 0", "aim 9 100");
        Until(() => remote.transform.forward.z > 0.95f, "remote turns");
        peer.Type("fire");
        // A bullet owned by player 1 shows the remote fire reached this host.
        Until(() => All<Bullet>().Any(b => b.PlayerIndex == 1), "remote shoots");
        Run(1, true);
        peer.Type("move 0 -1", "dash");
        Until(() => remote.Body.Speed.magnitude > 12, "remote dashes");

        // Counts the bullets the peer shows before the local player fires.
        int bullets = Regex.Matches(Show(peer), @"^Bullet\(Clone\)", RegexOptions.Multiline).Count;
        Type("move 1 0", "fire");
        Run(1, true);
        string shown = Show(peer);
        // The second player in the peer's list must be past x = -4.
        Assert.True(PlayerXs(shown)[1] > -4, shown);
        Assert.True(Regex.Matches(shown, @"^Bullet\(Clone\)", RegexOptions.Multiline).Count > bullets, shown);
    }

    [Fact]
    public void RelayHostAddsAPeerThatJoinsThroughIt()
    {
        Start();
        // Starts the server directly, with default values for the last two arguments, instead of
        // through typed commands.
        NetworkManager.instance.StartServer("127.0.0.1", port, default, default);
        JoinBarePeer();
        Assert.NotNull(Player(1));
    }

    [Fact]
    public void JoiningWhereNoHostListensLeavesOnlyTheOwnPlayer()
    {
        Start();
        Type("name Bob", "address 127.0.0.1", "port " + port, "join");
        Run(1);
        // With no host listening, only the local player exists and no exception is logged.
        Assert.Single(All<Player>());
        Assert.DoesNotContain("Exception", Log);
    }
}
