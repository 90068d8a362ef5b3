// The start: does the engine's part for the scripts in src/. It registers the scenes, built in code
// with the fields a scene file would set, runs frames at about 50 a second and applies typed commands.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Register();
        SceneManager.LoadScene(args.Contains("Tweens") ? "Tweens" : "Boot");
        var typed = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
                typed.Add(line);
            typed.Add("quit");
        }) { IsBackground = true }.Start();
        Stopwatch clock = Stopwatch.StartNew();
        for (long frame = 0; ; frame++)
        {
            while (typed.TryTake(out string line))
            {
                if (!Commands.Apply(line))
                    return;
            }
            Engine.Frame();
            Thread.Sleep((int)Math.Max(0, frame * 20 - clock.ElapsedMilliseconds));
        }
    }
}

public static class Commands
{
    /// <summary>
    /// Applies one typed command; false for quit.
    /// </summary>
    public static bool Apply(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        string text = words.Length > 1 ? words[1] : "";
        float[] numbers = text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(n => float.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0).Concat(new float[2]).ToArray();
        try
        {
            switch (words[0])
            {
                case "name": Scenes.nameField.text = text; break;
                case "address": Scenes.addressField.text = text; break;
                case "port": Scenes.portField.text = text; break;
                case "host": Scenes.menu.StartServer(); break;
                case "join": Scenes.menu.Connect(); break;
                case "find": Scenes.menu.FindServer(); break;
                case "move":
                    Input.SetAxisRaw("Horizontal", numbers[0]);
                    Input.SetAxisRaw("Vertical", numbers[1]);
                    break;
                case "aim": Input.mousePosition = new Vector3(numbers[0], numbers[1], 0); break;
                case "fire": Input.PressButton("Fire1"); break;
                case "dash": Input.PressButton("Fire2"); break;
                case "show": Show(); break;
                case "quit": return false;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
        return true;
    }

    private static void Show()
    {
        foreach (GameObject go in Engine.objects.Where(o => o.activeInHierarchy))
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent)
                path = t.gameObject.name + "/" + path;
            string text = go.GetComponent<Text>()?.text ?? go.GetComponent<InputField>()?.text;
            Console.WriteLine(path + " " + go.transform.position + " " + go.transform.localScale + (text == null ? "" : " \"" + text + "\""));
        }
    }
}

/// <summary>
/// The scenes, as code that builds their objects. Scene 0 "Boot", 1 "Game", 2 "Tweens".
/// </summary>
public static class Scenes
{
    public static InputField nameField;
    public static InputField addressField;
    public static InputField portField;
    public static ManualMatchManager menu;

    public static void Register()
    {
        Engine.AddScene("Boot", 0, Boot);
        Engine.AddScene("Game", 1, Game);
        Engine.AddScene("Tweens", 2, Tweens);
    }

    private static GameObject Make(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent?.transform);
        go.transform.position = new Vector3(x, y, z);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Adds a component and sets its serialised fields, given as name, value pairs.
    /// </summary>
    private static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        return Set(go.AddComponent<T>(), fields);
    }

    /// <summary>
    /// Sets serialised fields, given as name, value pairs.
    /// </summary>
    private static T Set<T>(T component, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            FieldInfo field = null;
            for (Type type = component.GetType(); field == null; type = type.BaseType)
                field = type.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            field.SetValue(component, fields[i + 1]);
        }
        return component;
    }

    private static T[] Blank<T>(params string[] names) where T : UnityEngine.Object, new()
    {
        return names.Select(n => new T { name = n }).ToArray();
    }

    private static void Boot()
    {
        Add<NetworkManager>(Make("NetworkManager"));
        GameObject audio = Make("AudioManager");
        audio.AddComponent<AudioSource>();
        Add<AudioManager>(audio, "clips", Blank<AudioClip>("MenuMusic", "GameplayMusic", "WinMusic"));
        Add<LoadGameplay>(Make("LoadGameplay"), "sceneName", "Game");
    }

    private static void Game()
    {
        GameObject cameraObject = Make("Camera", null, 0, 12, -6);
        cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<EnableCameraDepthInForward>();
        GameplayCamera gameplayCamera = Add<GameplayCamera>(cameraObject, "cameraOffset", new Vector3(0, 12, -6));
        Make("Spawn1", null, -6, 0, -6);
        Make("Spawn2", null, 6, 0, 6);
        Make("Spawn3", null, -6, 0, 6);
        Make("Spawn4", null, 6, 0, -6);
        Add<Collider>(Make("Pillar", null, -6, 0, -2), "radius", 1f);
        Add<Collider>(Make("Pillar", null, 4, 0, -4), "radius", 1f);
        Add<Collider>(Make("Pillar", null, -4, 0, 4), "radius", 1f);

        GameObject managerObject = Make("GameplayManager");
        GameplayManager manager = managerObject.AddComponent<GameplayManager>();

        GameObject ui = Make("UI", null, 0, 0, 0, false);
        GameObject bulletUIObject = Make("BulletUI", ui);
        Image bulletIcon = Make("Bullet", bulletUIObject, 0, 0, 0, false).AddComponent<Image>();
        BulletUI bulletUI = Add<BulletUI>(bulletUIObject, "bulletImage", bulletIcon);
        GameObject scoreObject = Make("ScoreUI", ui);
        GameObject row = Make("Row", scoreObject, 0, 0, 0, false);
        Image scoreIcon = Make("Icon", row, 0, 0, 0, false).AddComponent<Image>();
        PlayerScoreUI preview = Add<PlayerScoreUI>(row, "playerSprites", Blank<Sprite>("Sprite1", "Sprite2", "Sprite3", "Sprite4"), "image", scoreIcon);
        preview.playerText = row.AddComponent<Text>();
        Color[] colors = { new Color(1, 0, 0), new Color(0, 0, 1), new Color(0, 1, 0), new Color(1, 1, 0) };
        Add<ScoreUI>(scoreObject, "preview", preview, "playerColors", colors, "manager", manager);
        Text win = Make("Win", ui, 0, 0, 0, false).AddComponent<Text>();
        win.text = "Player {0} wins!";

        GameObject bullet = Make("Bullet", null, 0, 0, 0, false);
        GameplayBody bulletBody = Add<GameplayBody>(bullet, "collisionCheck", false);
        bullet.AddComponent<Rigidbody>();
        Add<Collider>(bullet, "radius", 0.2f);
        ParticleSystem trail = Make("Trail", bullet).AddComponent<ParticleSystem>();
        ParticleSystem impact = Make("Impact", bullet, 0, 0, 0, false).AddComponent<ParticleSystem>();
        Add<Bullet>(bullet, "body", bulletBody, "particleSystem", trail, "impactParticleSystem", impact);

        GameObject player = Make("Player", null, 0, 0, 0, false);
        GameplayBody body = Add<GameplayBody>(player, "collisionCheck", true, "friction", 5f);
        GameObject flare = Make("MuzzleFlare", player, 0, 0, 0, false);
        BulletFirer firer = Add<BulletFirer>(player, "bulletPrefab", bullet, "fireSpeed", 20f, "reloadDelay", 0.5f, "cooldown", 0.1f,
            "sounds", Blank<AudioClip>("Shot"), "reloadSound", Blank<AudioClip>("Reload")[0], "emptySound", Blank<AudioClip>("Empty")[0],
            "bulletOrigin", new Vector3(0, 0, 1), "muzzleFlare", flare);
        player.AddComponent<Rigidbody>();
        player.AddComponent<Collider>();
        player.AddComponent<AudioSource>();
        Add<Player>(player, "speed", 40f, "body", body, "firer", firer, "dashDelay", 1f, "anim", player.AddComponent<Animator>(),
            "visuals", Make("Visuals", player), "deathParticles", Make("DeathParticles", player, 0, 0, 0, false));

        Set(manager, "playerPrefab", player, "gameplayCamera", gameplayCamera, "spawnNames", new[] { "Spawn1", "Spawn2", "Spawn3", "Spawn4" },
            "bulletUI", bulletUI, "gameplayUIRoot", ui, "playerWin", win);

        GameObject menuObject = Make("Menu");
        nameField = Make("Name", menuObject).AddComponent<InputField>();
        addressField = Make("Address", menuObject).AddComponent<InputField>();
        portField = Make("Port", menuObject).AddComponent<InputField>();
        menu = Add<ManualMatchManager>(menuObject, "nameField", nameField, "addressField", addressField, "portField", portField, "manager", manager);
    }

    private static void Tweens()
    {
        Basics basics = Make("Basics").AddComponent<Basics>();
        basics.cubeA = Make("CubeA", null, -3).transform;
        basics.cubeB = Make("CubeB", null, 3).transform;
        Make("Sequences").AddComponent<Sequences>().target = Make("Target", null, 0, 0, 4).transform;
    }
}
