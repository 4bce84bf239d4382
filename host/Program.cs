// The start: does the engine player's part. Builds scene 0 as the scripts' fields and tags expect,
// runs frames, turns typed commands into touches and button presses and prints what the screen shows.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Start must run before Command or Show, because both read holder without a null check.
/// </summary>
public static class Program
{
    /// <summary>
    /// BuildScene0 sets this each time scene 0 is built, so after a reload it refers to the new
    /// scene's CubeHolder. It is null until Start has run.
    /// </summary>
    public static CubeHolder holder;

    /// <summary>
    /// Prints the state once before any input. Then it prints one result per input line until
    /// standard input ends and ReadLine returns null.
    /// </summary>
    public static void Main()
    {
        Start();
        Console.WriteLine(Show());
        for (string line; (line = Console.ReadLine()) != null;) Console.WriteLine(Command(line));
    }

    public static void Start()
    {
        // LoadScene only records index 0 as pending. The Frame call below does the load: it drops
        // every object not marked kept, runs BuildScene0, then sends Awake and Start, runs one
        // fixed step at time scale 1, and sends Update, so the scene is ready when Start returns.
        // Calling Start again therefore acts as a reload.
        SceneManager.scenes = new Action[] { BuildScene0 };
        SceneManager.LoadScene(0, LoadSceneMode.Single);
        Engine.Frame();
    }

    public static string Command(string line)
    {
        // The default tap height is half of the 960-pixel screen, 480. A bare "tap" keeps it,
        // because words.Length == 1 short-circuits the TryParse.
        float y = Screen.height / 2f;
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words)
        {
            // An argument that is not a float, or more than one argument, matches no case and
            // returns the help text without running a frame.
            case ["tap"] or ["tap", _] when words.Length == 1 || float.TryParse(words[1], out y):
                // The touch lasts one frame, since Engine.Frame clears Input.touches after Update.
                // Its x is always 0.
                Input.touches = new[] { new Touch { phase = TouchPhase.Began, position = new Vector2(0, y) } };
                Engine.Frame();
                break;
            case ["wait", var count] when int.TryParse(count, out var frames):
                // A count of zero or less runs no frame. A count that is not an int falls through
                // to the help text.
                for (; frames > 0; frames--) Engine.Frame();
                break;
            // The button commands call the scripts directly and run no frame, so Show reports
            // their immediate effect.
            case ["sound"]: holder.SoundButton(); break;
            case ["skins"]: holder.SkinsButton(); break;
            case ["normal"]: holder.NormalSkin(); break;
            case ["chess"]: holder.ChessSkin(); break;
            case ["rubik"]: holder.RubikSkin(); break;
            case ["restore"]: holder.pur.RestorePurchases(); break;
            case ["hide"]: holder.bornPanel.GetComponent<BirthPanel>().HideMe(); break;
            default: return "Commands: tap [y] (0-" + Screen.height + "), wait N, sound, skins, normal, chess, rubik, restore, hide";
        }
        return Show();
    }

    public static string Show()
    {
        // Only objects that are still active are listed. Each appears as its name plus its Text if
        // it has one; for a plain object the trailing space is trimmed, giving e.g. "death panel",
        // while a price label gives e.g. "chess price $0.99".
        var up = new[] { holder.deathPanel, holder.bornPanel, holder.newRecordText, holder.panel,
            holder.pur.chessSkinPriceText.gameObject, holder.pur.rubikSkinPriceText.gameObject }.Where(o => o.activeSelf);
        var h = holder.transform;
        // The held cube is the holder's first child. The skin reads "none" when the holder holds
        // no cube.
        var skin = h.childCount > 0 ? h.GetChild(0).GetComponent<Renderer>().material.name : "none";
        // Positions print with two decimals, so a holder at y 2 shows (0.00, 2.00).
        return $"{holder.metersText.text} | {holder.recordText.text} | {holder.soundText.text} | up: "
            + string.Join(", ", up.Select(o => (o.name + " " + o.GetComponent<Text>()?.text).Trim()))
            + $" | skin: {skin} | holder: ({h.position.x:0.00}, {h.position.y:0.00})";
    }

    /// <summary>
    /// Every reference the scripts use is wired here before any Awake, because Frame runs the scene
    /// builder before sending Awake and Start.
    /// </summary>
    static void BuildScene0()
    {
        var holderObject = new GameObject("CubeHolder") { tag = "CubeHolder" };
        holderObject.transform.position = new Vector3(0, 2, 0);
        holder = holderObject.AddComponent<CubeHolder>();
        // Outside Engine.objects this template gets no messages and no physics, yet Instantiate
        // can still copy its components.
        holder.cube = Cube(holderObject.transform.position);
        Engine.objects.Remove(holder.cube); // a prefab, kept out of the scene
        // This is the held cube. Physics skips any box with a parent, and the cube moves with the
        // holder because the Transform position setter shifts children.
        Cube(holderObject.transform.position).transform.SetParent(holderObject.transform);
        // The ground block sits at the origin with no Rigidbody, so it never falls. A cube dropped
        // straight down from y 2 lands on it and snaps to y 1, since 0 + (1 + 1) / 2 = 1.
        new GameObject("Base") { tag = "FrozenCube" }.AddComponent<Collider>();

        var cleaner = new GameObject("Cleaner").AddComponent<Cleaner>();
        cleaner.cubeHolder = holder;
        // The trigger is 100 wide and 2 tall, centred at y -2. A falling unit cube overlaps it
        // once its centre is within (1 + 2) / 2 = 1.5 of that centre, i.e. below -0.5, and Physics
        // then sends OnTriggerEnter to Cleaner.
        cleaner.transform.position = new Vector3(0, -2, 0);
        var trigger = cleaner.gameObject.AddComponent<Collider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(100, 2, 1);

        var mainCamera = new GameObject("Main Camera").AddComponent<MainCamera>();
        mainCamera.cubeHolder = holderObject.transform;
        holder.mainCam = mainCamera.transform;

        holder.metersText = Label("0 m");
        holder.recordText = Label("Record: 0 m");
        holder.soundText = Label("Audio On");
        holder.newRecordText = new GameObject("new record");
        holder.deathPanel = new GameObject("death panel");
        holder.panel = new GameObject("skins panel");
        holder.bornPanel = new GameObject("born panel");
        holder.bornPanel.AddComponent<BirthPanel>();
        // Every panel starts hidden; Show lists an object only while it is active.
        foreach (var hidden in new[] { holder.newRecordText, holder.deathPanel, holder.panel, holder.bornPanel })
            hidden.SetActive(false);
        holder.yeahAudio = new GameObject("yeah").AddComponent<AudioSource>();
        holder.whooshAudio = new GameObject("whoosh").AddComponent<AudioSource>();
        holder.lockAudio = new GameObject("lock").AddComponent<AudioSource>();
        // These material names are what Show prints as the skin.
        holder.normalMat = new Material { name = "normal" };
        holder.chessMat = new Material { name = "chess" };
        holder.rubikMat = new Material { name = "rubik" };

        var mainScene = new GameObject("MainScene").AddComponent<MainScene>();
        mainScene.cubeHolder = holderObject;
        holder.dataPersistence = new GameObject("DataPersistence").AddComponent<DataPersistence>();
        holder.dataPersistence.mainScene = mainScene;
        holder.pur = new GameObject("Purchaser").AddComponent<Purchaser>();
        holder.pur.dataPersistence = holder.dataPersistence;
        holder.pur.chessSkinPriceText = Label("", "chess price", "ChessPriceText");
        holder.pur.rubikSkinPriceText = Label("", "rubik price", "RubikPriceText");
        new GameObject("Music").AddComponent<Music>();
    }

    /// <summary>
    /// The Rigidbody's useGravity starts false, so Physics leaves the cube in place until game code
    /// turns gravity on. Its Collider is the default 1 by 1 by 1 box.
    /// </summary>
    static GameObject Cube(Vector3 position)
    {
        var cube = new GameObject("Cube") { tag = "MainCube" };
        cube.transform.position = position;
        cube.AddComponent<MainCube>();
        cube.AddComponent<Rigidbody>();
        cube.AddComponent<Renderer>();
        cube.AddComponent<Collider>();
        return cube;
    }

    /// <summary>
    /// Puts a Text on its own new GameObject. The default name "text" and tag "Untagged" serve the
    /// plain labels.
    /// </summary>
    static Text Label(string text, string name = "text", string tag = "Untagged")
    {
        var label = new GameObject(name) { tag = tag }.AddComponent<Text>();
        label.text = text;
        return label;
    }
}
