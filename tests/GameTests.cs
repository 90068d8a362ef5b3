/*
 * Checks the example running alone in one process. The tests cover the boot menu, a lone host's
 * player, camera and HUD, and local moving, dashing, firing and reloading. They also time a tween
 * scene frame by frame and exercise the two pool modes. Each test starts scenes through Harness,
 * drives them with typed commands and fixed 0.02-second frames, and then reads scene objects,
 * transforms and the captured console log. AmmoIcons collects the images whose parent is named
 * "BulletUI".
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests : Harness
{
    private static Image[] AmmoIcons()
    {
        // Order follows the engine's object list, so index 5 is the sixth icon found.
        return All<Image>().Where(i => i.transform.parent.gameObject.name == "BulletUI").ToArray();
    }

    [Fact]
    public void StartShowsMenuPlaysMenuMusicAndTurnsDepthOn()
    {
        Start();
        Run(0.1f);
        Assert.NotNull(GameObject.Find("NetworkManager"));
        Assert.NotNull(GameObject.Find("Menu"));
        Assert.Contains("Sound: MenuMusic", Log);
        Assert.Equal(DepthTextureMode.Depth, Camera.main.depthTextureMode);
    }

    [Fact]
    public void HostingAloneShowsItsPlayerAmmoScoreAndGameplayMusic()
    {
        Host();
        Assert.Null(GameObject.Find("Menu"));
        Player player = All<Player>().Single();
        // Comparing the ToString forms compares to two decimals, so tiny float drift does not fail
        // the check.
        Assert.Equal(GameObject.Find("Spawn1").transform.position.ToString(), player.transform.position.ToString());
        Assert.Equal("P1", All<PlayerScoreUI>().Single().playerText.text);
        Assert.Equal(6, AmmoIcons().Length);
        Assert.Contains("Sound: GameplayMusic", Log);
        Type("move 1 0");
        Run(1);
        // Subtracting the player's position and (0, 12, -6) leaves the camera's deviation from
        // sitting 12 up and 6 back. After a second of movement, that deviation must be under 3
        // units.
        Vector3 offset = Camera.main.transform.position - player.transform.position - new Vector3(0, 12, -6);
        Assert.True(offset.magnitude < 3, offset.ToString());
    }

    [Fact]
    public void LocalControlMovesTurnsDashesShootsAndReloads()
    {
        Host();
        Player player = Player(0);
        Type("move 1 0");
        Run(0.5f);
        // From the spawn x of -6, half a second of +x movement must pass -4.
        Assert.True(player.transform.position.x > -4);
        Type("dash");
        float before = player.Body.Speed.magnitude;
        Run(0.02f);
        // One frame after a dash, the speed must jump by more than 10.
        Assert.True(player.Body.Speed.magnitude > before + 10);
        Run(0.2f);
        before = player.Body.Speed.magnitude;
        Type("dash");
        Run(0.02f);
        // A second dash 0.2 seconds after the first must not raise the speed.
        Assert.True(player.Body.Speed.magnitude <= before);

        // Aiming at the player's own x with z = 20 points straight along +z.
        Type("move 0 0", "aim " + player.transform.position.x + " 20");
        Run(0.5f);
        Assert.True(player.transform.forward.z > 0.99f, player.transform.forward.ToString());
        for (int shot = 0; shot < 6; shot++)
        {
            Type("fire");
            // At 0.12 seconds apart, six shots fire without logging "Sound: Empty".
            Run(0.12f);
        }
        Assert.DoesNotContain("Sound: Empty", Log);
        // The seventh shot is expected to log the empty sound, and the bullet count stays at six.
        Type("fire");
        Run(0.02f);
        Assert.Contains("Sound: Empty", Log);
        Assert.Equal(6, All<Bullet>().Length);
        // The sixth icon is shrunk to near zero once the last round is spent.
        Assert.True(AmmoIcons()[5].transform.localScale.x < 0.01f);
        Run(1.5f);
        // After 1.5 seconds, every icon must be back to scale 1 within two decimals.
        Assert.All(AmmoIcons(), i => Assert.Equal(1, i.transform.localScale.x, 2));
    }

    [Fact]
    public void TweensLoopForeverAndSequencePlaysFourTimes()
    {
        Start("Tweens");
        Transform cube = GameObject.Find("CubeA").transform;
        Transform target = GameObject.Find("Target").transform;
        float lowestCube = 0;
        float farthestTarget = 0;
        int returns = 0;
        int cubeReturns = 0;
        // 450 frames cover nine seconds.
        for (int frame = 0; frame < 450; frame++)
        {
            bool wasFar = target.position.x > 3.9f;
            Run(0.02f);
            // Counts each frame in which the target drops from above 3.9 to at most 3.9.
            returns += wasFar && target.position.x <= 3.9f ? 1 : 0;
            // Keeps the largest -x, so the result is how far left the cube gets.
            lowestCube = Mathf.Max(lowestCube, -cube.position.x);
            farthestTarget = Mathf.Max(farthestTarget, target.position.x);
            // Counts frames after the eleventh in which the cube is within 0.01 of (-3, 0, 0). The
            // first eleven frames are left out.
            cubeReturns += frame > 10 && Vector3.Distance(cube.position, new Vector3(-3, 0, 0)) < 0.01f ? 1 : 0;
        }
        Assert.Equal(5, lowestCube, 2);
        Assert.Equal(4, farthestTarget, 2);
        Assert.Equal(2, returns);
        Assert.Equal(4, cubeReturns);
        // After nine seconds, the target rests at (0, 0, 4) at unit scale.
        Assert.Equal("(0.00, 0.00, 4.00)", target.position.ToString());
        Assert.Equal("(1.00, 1.00, 1.00)", target.localScale.ToString());
        Run(1);
        Assert.Equal("(0.00, 0.00, 4.00)", target.position.ToString());
        // A second later, the target still holds its place while the cube is away from (-3, 0, 0).
        Assert.NotEqual("(-3.00, 0.00, 0.00)", cube.position.ToString());
    }

    [Fact]
    public void FixedPoolHandsOutItsOldestAgainAndFlexiblePoolGrows()
    {
        Engine.Reset();
        GameObject prefab = new GameObject("Thing");
        // A pool of two whose third argument is false.
        PrefabPool fixedPool = new PrefabPool(prefab, 2, false);
        GameObject first = fixedPool.GetNext();
        GameObject second = fixedPool.GetNext();
        Assert.NotSame(first, second);
        // With both instances active, the third and fourth calls cycle back to first and then
        // second.
        Assert.Same(first, fixedPool.GetNext());
        Assert.Same(second, fixedPool.GetNext());
        second.SetActive(false);
        // The cycle would give first next, but the deactivated second is returned instead.
        Assert.Same(second, fixedPool.GetNext());

        PrefabPool flexiblePool = new PrefabPool(prefab, 1, true);
        GameObject one = flexiblePool.GetNext();
        // A pool of one with the flag true makes a second instance instead of reusing the active
        // one.
        GameObject two = flexiblePool.GetNext();
        Assert.NotSame(one, two);
        Assert.True(one.activeSelf && two.activeSelf);
    }
}
