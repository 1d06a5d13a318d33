/*
 * The host's part: builds the scene, presses the menu's buttons, runs frames of 0.02 s and hands in
 * keys and contacts, one command a line from standard input, each answered with the screen's state.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Holds the built scene's pieces so commands and tests can reach them. Each new instance clears
/// the static Scene and destroys the objects of any earlier one.
/// </summary>
public class Example
{
    /// <summary>
    /// Seconds per frame for every Step this class makes, including the single frame behind each
    /// key press.
    /// </summary>
    const double Frame = 0.02;
    public readonly GameObject Canvas, Birthday, Ground, SpawnTrigger, SpawnDestroyer;
    public readonly Transform Level, SpawnPoint;
    public readonly LevelController Controller;
    public readonly PlayerController Player;
    public readonly TextMeshProUGUI Ingame, Menu, Highscore;
    public readonly Material Background;

    /// <summary>
    /// Clearing first points PlayerPrefs at prefsPath and drops any earlier scene. Scene.running
    /// stays false until the closing Step, so components added here are not woken yet and their
    /// fields can still be filled by Scene.Set.
    /// </summary>
    public Example(string prefsPath)
    {
        Scene.Clear(prefsPath);
        Canvas = new GameObject("Canvas");
        // The template stays out of the scene. Its Collider2D is copied into each copy Instantiate
        // makes of it, and Touch looks that collider up when the player hits a power-up.
        GameObject powerUp = Scene.Asset("PowerUp");
        powerUp.tag = "PowerUp";
        powerUp.AddComponent<Collider2D>();
        GameObject background = new GameObject("Background");
        Background = background.AddComponent<Renderer>().material;
        Level = new GameObject("Level").transform;
        SpawnPoint = new GameObject("Spawn Point").transform;
        SpawnPoint.position = new Vector3(20, 0, 0);
        Controller = new GameObject("Level Controller").AddComponent<LevelController>();
        // A section may follow those whose IDs it lists, or any when it lists none.
        Scene.Set(Controller, ("m_LevelPrefabs", new[] { Section(0), Section(1, 0), Section(2, 1) }), ("m_PowerUpPrefabs", new[] { powerUp }),
            ("m_LevelPrefabSpawnPoint", SpawnPoint), ("m_LevelObjectParent", Level), ("m_PointDisplayIngame", Ingame = Text("Points", null)),
            ("m_BackgroundScroller", background.AddComponent<BackgroundScroller>()),
            ("m_PointDisplayMenu", Menu = Text("Final Points", Canvas)), ("m_HighscoreDisplay", Highscore = Text("Highscore", Canvas)),
            ("m_LevelSettings", new LevelController.LevelSettings
            {
                InitialSpeed = 5, SpeedGainPerMinute = 1, MaxSpeedGains = 3, MaxPowerUpsPerSection = 2,
                PrefabSize = 10, InitialPointPerSecond = 10, PointGainPerMinute = 5
            }));
        GameObject player = new GameObject("Player");
        player.AddComponent<Animator>();
        player.AddComponent<Rigidbody2D>();
        Player = player.AddComponent<PlayerController>();
        Player.Settings = new PlayerController.PlayerSettings { JumpSpeed = 8, RecoverSpeed = 1 };
        Scene.Set(Player, ("m_Canvas", Canvas.AddComponent<Canvas>()));
        Scene.Set(new GameObject("Congrats").AddComponent<Congrats>(), ("toActivate", Birthday = new GameObject("Birthday")));
        Ground = Collider("Level");
        SpawnTrigger = Collider("SpawnTrigger");
        SpawnDestroyer = Collider("SpawnDestroyer");
        // One frame runs here, so every script on an active object has had Awake, Start and one
        // Update before the first command.
        Scene.Step(Frame);
    }

    /// <summary>
    /// Builds a section template whose three power-up points sit at x 2, 5 and 8 relative to the
    /// section.
    /// </summary>
    static LevelPrefab Section(int id, params int[] compatibleIDs)
    {
        LevelPrefab section = Scene.Asset("Section " + id).AddComponent<LevelPrefab>();
        section.ID = id;
        section.CompatibleIDs = compatibleIDs;
        section.PowerUpSpawnPoints = new[] { new Vector3(2, 1, 0), new Vector3(5, 2, 0), new Vector3(8, 1, 0) };
        return section;
    }

    /// <summary>
    /// A null parent leaves the text at the root, so it stays active when Canvas is hidden; the two
    /// menu texts sit under Canvas and go with it.
    /// </summary>
    static TextMeshProUGUI Text(string name, GameObject parent)
    {
        GameObject text = new GameObject(name);
        text.transform.SetParent(parent?.transform);
        return text.AddComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// Each collider is named after its tag; the ground carries the tag Level.
    /// </summary>
    static GameObject Collider(string tag)
    {
        GameObject collider = new GameObject(tag) { tag = tag };
        collider.AddComponent<Collider2D>();
        return collider;
    }

    public string Run(string command)
    {
        // The appended 0 gives a one-word command the amount 0, and a number that does not parse
        // also leaves amount at 0.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries).Append("0").ToArray();
        float.TryParse(words[1], CultureInfo.InvariantCulture, out float amount);
        // Both lookups happen before the command runs. Trigger touches the newest section,
        // destroyer the oldest, and powerup the first child of the earliest section that has one.
        Transform[] sections = Level.Cast<Transform>().ToArray();
        Transform powerUp = sections.SelectMany(s => s.Cast<Transform>()).FirstOrDefault();
        switch (words[0])
        {
            case "play": Canvas.SetActive(false); Controller.StartRun(); Player.ResetPlayer(); break;
            case "quit": Controller.QuitGame(); break;
            case "space": Press(KeyCode.Space); break;
            case "click": Press(KeyCode.Mouse0); break;
            case "escape": Press(KeyCode.Escape); break;
            // For wait 1, Math.Round(1 / 0.02) = 50 frames. The rounding absorbs float error, such
            // as 0.02f / 0.02 being just over 1.
            case "wait": for (int i = 0; i < Math.Round(amount / Frame); i++) Scene.Step(Frame); break;
            case "land": Player.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = Ground }); break;
            case "push": Player.transform.Translate(amount * Vector3.left); break;
            // When a guard fails, control falls to default, so with nothing to touch the command
            // reports nothing done and steps no frame.
            case "powerup" when powerUp != null: Touch(Player.transform, powerUp.gameObject); break;
            case "trigger" when sections.Any(): Touch(sections.Last(), SpawnTrigger); break;
            case "destroyer" when sections.Any(): Touch(sections[0], SpawnDestroyer); break;
            default: return "nothing done: " + command;
        }
        return Status();
    }

    /// <summary>
    /// Step clears Input.down when the frame ends, so the key reads as pressed in exactly that one
    /// frame.
    /// </summary>
    static void Press(KeyCode key)
    {
        Input.down.Add(key);
        Scene.Step(Frame);
    }

    /// <summary>
    /// No frame runs here; the receiver's handler acts inside this call, and Status already shows
    /// the result.
    /// </summary>
    static void Touch(Transform touched, GameObject collider) =>
        touched.gameObject.SendMessage("OnTriggerEnter2D", collider.GetComponent<Collider2D>());

    Vector2 Velocity => Player.GetComponent<Rigidbody2D>().velocity;

    public string Status() => FormattableString.Invariant($"menu {Canvas.activeSelf}, '{Ingame.text}' '{Menu.text}' '{Highscore.text
        }', sections [{string.Join(" ", Level.Cast<Transform>().Select(s => $"{s.GetComponent<LevelPrefab>().ID}@{s.position.x:0.0}+{s.childCount
        }"))}], player {Player.transform.position.x:0.0} ({Velocity.x:0.0},{Velocity.y:0.0}) {Player.GetComponent<Animator>().lastTrigger
        }, background {Background.GetTextureOffset("_MainTex").x:0.000}, congrats {Birthday.activeSelf}");

    public static void Main(string[] args)
    {
        Example example = new Example(args.FirstOrDefault() ?? "prefs.txt");
        Console.WriteLine(example.Status());
        // quitCalled is checked before each read, so the status after quit is the last output and
        // any later input is left unread.
        for (string line; !Application.quitCalled && (line = Console.ReadLine()) != null;) Console.WriteLine(example.Run(line));
    }
}
