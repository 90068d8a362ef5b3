/*
 * Drives combat through typed commands on a hosted game and checks the results in the console log,
 * the score-row icons and the peer's "show" output. The second player is either a bare transport
 * peer or the example program. Each test hosts first through Harness, and the network tests expect
 * the players to start at (-6, 0, -6) and (6, 0, 6). Icons finds a player's score row by its label
 * and returns that row's direct child images.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests : Harness
{
    /// <summary>
    /// The score icons on the row of a player.
    /// </summary>
    private static Image[] Icons(int player)
    {
        // Row labels are one-based, so player 0 matches "P1". Single throws when no row, or more
        // than one row, carries that label.
        Transform row = All<PlayerScoreUI>().Single(r => r.playerText.text == "P" + (player + 1)).transform;
        // Only direct children of the row count, so images nested deeper under it are left out.
        return All<Image>().Where(i => i.transform.parent == row).ToArray();
    }

    [Fact]
    public void BulletHitsAnotherPlayerNotItsShooterAndVanishesOnAPillar()
    {
        Host();
        JoinBarePeer();
        Player shooter = Player(0);
        // From the spawn at (-6, 0, -6), this aims straight along +z.
        Type("aim -6 20");
        Run(0.3f);
        Type("fire");
        Run(0.02f);
        Bullet bullet = All<Bullet>().Single();
        // Moving the bullet onto its shooter and running one frame checks that the shooter's own
        // collider does not end it.
        bullet.transform.position = shooter.transform.position;
        Run(0.02f);
        Assert.True(bullet.gameObject.activeSelf);
        // Half a second later, the bullet on that +z line is expected to have gone.
        Run(0.5f);
        Assert.False(bullet.gameObject.activeSelf);

        Type("aim 6 6");
        Run(0.3f);
        Type("fire");
        Run(1.2f);
        Assert.Contains("Player 1 has been hit!", Log);
        Assert.DoesNotContain("Player 0 has been hit!", Log);
        Assert.Empty(All<Bullet>());
        // Player 0's row is expected to hold exactly one icon after the single hit.
        Assert.Equal("Sprite2", Icons(0).Single().sprite.name);
    }

    [Fact]
    public void DeathScoresOnEveryPeerAndFliesTheHitPlayerBackToItsSpawn()
    {
        Peer peer = Join();
        Player hit = Player(0);
        Type("move 1 0");
        // Paced runs sleep 20 ms a frame, so the peer in its separate process advances alongside
        // this one.
        Run(0.4f, true);
        Type("move 0 0");
        Run(1, true);
        Vector3 at = hit.transform.position;
        // InvariantCulture keeps a dot as the decimal separator, so the command reads the same on
        // any locale.
        peer.Type(string.Format(CultureInfo.InvariantCulture, "aim {0} {1}", at.x, at.z));
        Run(1, true);
        peer.Type("fire");
        // Waits up to 15 seconds of paced frames for the hit player's collider to switch off.
        Until(() => !hit.GetComponent<Collider>().enabled, "hit");
        Assert.True(hit.GetComponent<Rigidbody>().isKinematic);
        Assert.False(hit.GetComponent<LocalPlayerControls>().enabled);
        // Row index 1 is labelled "P2" and belongs to the shooter.
        Assert.Equal("Sprite1", Icons(1).Single().sprite.name);
        Until(() => hit.GetComponent<Collider>().enabled, "back");
        // The player counts as back once it is within 1.5 units of its spawn.
        Assert.True(Vector3.Distance(hit.transform.position, new Vector3(-6, 0, -6)) < 1.5f);
        Assert.False(hit.GetComponent<Rigidbody>().isKinematic);
        Assert.True(hit.GetComponent<LocalPlayerControls>().enabled);
        // The score icon must exist on the peer too, not only here.
        Assert.Contains("Icon(Clone)", Show(peer));
    }

    [Fact]
    public void TenHitsWinOnEveryPeerThenAllGoBackToTheMenu()
    {
        Peer peer = Join();
        Type("aim 6 6");
        // The loop stops as soon as a "Win" object exists. The limit of 16 only caps it, since ten
        // hits are expected to end the match.
        for (int shot = 0; shot < 16 && GameObject.Find("Win") == null; shot++)
        {
            Type("fire");
            Run(0.7f, true);
        }
        Assert.Equal("Player 1 wins!", GameObject.Find("Win").GetComponent<Text>().text);
        Assert.Equal(10, Icons(0).Length);
        Run(1, true);
        string shown = Show(peer);
        Assert.Contains("UI/Win (0.00, 0.00, 0.00) (1.00, 1.00, 1.00) \"Player 1 wins!\"", shown);
        // (?m) makes ^ match at each line start, so some dumped line must begin with "Camera (-",
        // a camera with a negative x.
        Assert.Matches(@"(?m)^Camera \(-", shown);

        Until(() => GameObject.Find("Menu") != null, "back at the menu", 6);
        Run(1, true);
        Assert.Contains("Menu/Name", Show(peer));
        // Hosting again on the same port checks that a new match can start after the win.
        Type("port " + port, "host");
        Run(0.5f);
        Assert.NotNull(Player(0));
        Assert.DoesNotContain("Exception", Log);
    }

    [Fact]
    public void APlayerMovingIntoAPillarDoesNotPassThrough()
    {
        Host();
        Player player = Player(0);
        Vector3 pillar = new Vector3(-6, 0, -2);
        Type("move 0 1");
        // nearest starts at 10, and longestStepIn records the largest +z gain in any single frame.
        float nearest = 10, longestStepIn = 0;
        // 150 frames of 0.02 seconds give three seconds of pushing toward the pillar from the
        // spawn.
        for (int frame = 0; frame < 150; frame++)
        {
            float from = player.transform.position.z;
            Run(0.02f);
            nearest = System.Math.Min(nearest, Vector3.Distance(player.transform.position, pillar));
            longestStepIn = System.Math.Max(longestStepIn, player.transform.position.z - from);
        }
        // The closest approach must stay between 1 and 2 units from the pillar's centre.
        Assert.True(nearest > 1 && nearest < 2, nearest.ToString());
        // A per-frame gain under 0.2 shows the player never jumped far in one frame.
        Assert.True(longestStepIn < 0.2f, longestStepIn.ToString());
        // Ending below z = -2 means the player never got past the pillar's centre line.
        Assert.True(player.transform.position.z < -2, player.transform.position.ToString());
    }
}
