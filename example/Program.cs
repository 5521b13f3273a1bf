// The start: does Unity's part for the scripts of src/ on the stand-ins of stubs/. It makes the
// Firebase object, builds each scene's objects as its scene file would hold them (blank placeholders
// for art and sound), and turns each line of standard input into a tap, a wait or an outside event.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// One frame at 60 frames a second; Wait turns seconds into frames with it, so wait 2 steps
    /// round(2 / (1/60)) = 120 frames.
    /// </summary>
    const float Frame = 1 / 60f;
    /// <summary>
    /// Public instance members declared on the script's own class only, so Tap, Wire and Status
    /// never reach members inherited from MonoBehaviour or Component, such as Invoke or
    /// StartCoroutine.
    /// </summary>
    const BindingFlags Declared = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
    /// <summary>
    /// Printed at start, and again whenever a line's first word is neither a command below nor a
    /// public method of a live script.
    /// </summary>
    const string Commands = "Commands: NAME [ARG] (tap a button), wait S, trigger TAG, ai STEERING BRAKE THROTTLE, " +
        "wheels C1 C2, message TITLE BODY, token TOKEN, type OBJECT TEXT, ad Finished|Skipped|Failed|none";
    /// <summary>
    /// One order for both the garage and GamePlay.PlayerCars, so car i in the shop and carIndex i
    /// in a level are the same model; Prices and Car's placing use the same index.
    /// </summary>
    static readonly string[] Cars = { "City Bus", "Coach", "Double Decker" };
    static readonly int[] Prices = { 0, 1000, 3000 };
    /// <summary>
    /// Tags laid out in each level in this order, one every 60 units ahead of its spawn point; the
    /// three CheckPoint rings match totalRings = 3.
    /// </summary>
    static readonly string[] Triggers = { "CheckPoint", "CheckPoint", "CheckPoint", "positionCheckPoint", "parking", "camRotatePoint", "pickPoint", "dropPoint" };
    /// <summary>
    /// Set by Build when a scene loads and read by Wait.
    /// </summary>
    static bool built;
    /// <summary>
    /// Names of the GameObject fields that Wire makes active; every other GameObject field starts
    /// hidden.
    /// </summary>
    static readonly string[] ActiveAtStart = { "PlayButton", "setting_btn", "camera", "In_AppPurchasePnl", "rcc_camera", "gameControls_pnl", "miniMapCircle", "gameNameText", "gameIdentifierText" };

    /// <summary>
    /// Each input line runs as a command, then the player's view is printed; input ends the loop,
    /// as does the game calling Application.Quit.
    /// </summary>
    public static void Main()
    {
        Start();
        Console.WriteLine(Commands);
        Console.WriteLine(Status());
        string line;
        while (!Application.hasQuit && (line = Console.ReadLine()) != null)
        {
            try
            {
                Run(line);
            }
            catch (Exception e)
            {
                // A failing command (a bad number, an object not found, a handler that throws)
                // prints only its message; what it changed before failing stays, and the loop goes
                // on.
                Console.WriteLine(e.Message);
            }
            Console.WriteLine(Status());
        }
    }

    // Makes the Firebase object, as the game's first scene would, and opens the main menu.
    public static void Start()
    {
        // Clears objects, routines and time from any earlier run before anything is made.
        PlayerLoop.Reset();
        // Removed first so that a second call to Start does not run Build twice per load.
        SceneManager.sceneLoaded -= Build;
        SceneManager.sceneLoaded += Build;
        var login = Make("firebase").AddComponent<firebase>();
        Wire(login);
        // Wire gives these two fields bare objects; the Text put on each is what the type command
        // finds by the object's name.
        login.gameNameText.AddComponent<Text>();
        login.gameIdentifierText.AddComponent<Text>();
        // Only marks the scene as pending; it loads at the end of the frame stepped below.
        SceneManager.LoadScene("MainMenu");
        // That frame wakes and starts the firebase script, then loads MainMenu; Build sets built,
        // so Wait steps one more frame in which MainMenu's scripts start.
        Wait(Frame);
    }

    public static void Run(string line)
    {
        // Runs of spaces count as one; an empty line gives no words, so Word(0) is null and the
        // line falls to Tap, which finds nothing.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string Word(int i) => words.Length > i ? words[i] : null;
        // All words from i on, rejoined with single spaces, for titles and texts of several words.
        string Rest(int i) => string.Join(' ', words.Skip(i));
        // Invariant culture, so 0.5 is read with a dot everywhere; a missing word throws and Main
        // prints the message.
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (Word(0))
        {
            // Returns before the frame at the end of Run, so wait S steps exactly its own frames.
            case "wait":
                Wait(Number(1));
                return;
            case "trigger":
                var game = Object.FindObjectOfType<GamePlay>();
                // levelNo counts from 1, so level 1 is _Levels[0].
                var level = game._Levels[game.levelNo - 1].levelToActivate.transform;
                // The first remaining child with that tag. A ring the bus collects is destroyed
                // and leaves the level's children, so repeating trigger CheckPoint reaches the
                // next ring.
                var spot = Enumerable.Range(0, level.childCount).Select(level.GetChild).FirstOrDefault(t => t.tag == Word(1));
                // Delivered as a trigger contact to every script on the current bus,
                // CollisionDestroy among them, inside PlayerLoop.Run so that task continuations
                // the handlers start also run before the next line.
                if (spot) PlayerLoop.Run(() => game.PlayerCars[game.carIndex].SendMessage("OnTriggerEnter", spot.GetComponent<Collider>()));
                else Console.WriteLine("No " + Word(1) + " left here");
                break;
            case "ai":
                var ai = Object.FindObjectOfType<TSTrafficAI>();
                // Calls the delegates the scene's scripts have set on the AI, then reads back the
                // speed they report.
                ai.OnUpdateAI(Number(1), Number(2), Number(3), false);
                ai.UpdateCarSpeed(out var speed);
                Console.WriteLine("Traffic AI told speed " + speed);
                break;
            case "wheels":
                // Status prints both wheels' AntiRollBarForce after the frame, where the effect of
                // these compressions shows.
                var bar = Object.FindObjectOfType<TSAntiRollBar>();
                (bar.wheel1.compression, bar.wheel2.compression) = (Number(1), Number(2));
                break;
            case "message":
                // A notification from the TestTopic topic: the title is one word, the body every
                // word after it.
                FirebaseMessaging.Receive(new FirebaseMessage { Notification = new FirebaseNotification { Title = Word(1), Body = Rest(2) }, From = "/topics/TestTopic" });
                break;
            case "token":
                FirebaseMessaging.ReceiveToken(Word(1));
                break;
            case "type":
                // The first live Text whose object bears that name (Wire names objects after their
                // fields) gets the rest of the line.
                Object.FindObjectsOfType(typeof(Text)).Cast<Text>().First(t => t.name == Word(1)).text = Rest(2);
                break;
            case "ad":
                // none makes no ad ready; any other word must be a ShowResult name in its exact
                // case, which the next ad then reports.
                Advertisement.ready = Word(1) != "none";
                if (Advertisement.ready) Advertisement.result = Enum.Parse<ShowResult>(Word(1));
                break;
            default:
                if (!Tap(Word(0), Word(1))) Console.WriteLine(Commands);
                break;
        }
        // One frame after each command, so pending scene loads happen and timers advance.
        Wait(Frame);
    }

    // A scene just built gets one more frame, so that its scripts have started before the next command.
    public static void Wait(float seconds)
    {
        // Steps round(seconds / Frame) frames, so wait 0.5 gives 30 and wait 0 none; built is
        // cleared before each step and set again by a load during it, so the loop outlasts its
        // count.
        for (int frames = (int)Math.Round(seconds / Frame); frames > 0 || built; frames--)
        {
            built = false;
            PlayerLoop.Step(Frame);
        }
    }

    // The game's own live scripts.
    static IEnumerable<Object> Scripts() => Object.FindObjectsOfType(typeof(MonoBehaviour)).Where(s => s.GetType().Assembly == typeof(GamePlay).Assembly);

    // A button's handler: the public method NAME of a live script of the game.
    static bool Tap(string name, string arg)
    {
        // Scripts are tried in the order their objects were made; the first that declares a public
        // method of that name takes the tap.
        foreach (var script in Scripts())
        {
            // GetMethod throws on a null name, so a blank line looks up the empty name, which
            // matches nothing.
            var method = script.GetType().GetMethod(name ?? "", Declared);
            if (method == null) continue;
            // The one ARG word is converted to every parameter's type: SelectLevel 3 passes the
            // int 3; a method without parameters takes no ARG.
            var args = method.GetParameters().Select(p => Convert.ChangeType(arg, p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            // DoNotWrapExceptions lets a handler's own exception reach Main with its own message
            // rather than inside a TargetInvocationException.
            PlayerLoop.Run(() => method.Invoke(script, BindingFlags.DoNotWrapExceptions, null, args, null));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Made at the world origin; SetParent keeps that world place, so a child starts at the origin
    /// wherever its parent is.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        var made = new GameObject(name);
        made.transform.SetParent(parent);
        made.SetActive(active);
        return made;
    }

    // Fills the script's empty public fields with objects named after them, as its scene file would.
    static void Wire(MonoBehaviour script)
    {
        // Only fields still null are filled, so values Build set before calling Wire stay;
        // value-type fields are never null, and resetPosition and fields of types not listed below
        // are left as they are.
        foreach (var field in script.GetType().GetFields(Declared).Where(f => f.GetValue(script) == null && f.Name != "resetPosition"))
        {
            var name = field.Name;
            // Each type below gets its own object, named after the field, under the script's
            // object; a Sprite[] gets muted at index 0 and sound on at index 1.
            var t = field.FieldType;
            if (t == typeof(GameObject)) field.SetValue(script, Make(name, script.transform, ActiveAtStart.Contains(name)));
            else if (t == typeof(AudioClip)) field.SetValue(script, new AudioClip { name = name });
            else if (t == typeof(Sprite[])) field.SetValue(script, new[] { new Sprite { name = "muted" }, new Sprite { name = "sound on" } });
            else if (t == typeof(Transform)) field.SetValue(script, Make(name, script.transform).transform);
            else if (t == typeof(Text)) field.SetValue(script, Make(name, script.transform).AddComponent<Text>());
            else if (t == typeof(RCC_Camera)) field.SetValue(script, Make(name, script.transform).AddComponent<RCC_Camera>());
            else if (t == typeof(Button))
            {
                // The Image goes on first, since Status reads a button's sprite through it.
                var button = Make(name, script.transform);
                button.AddComponent<Image>();
                field.SetValue(script, button.AddComponent<Button>());
            }
        }
    }

    /// <summary>
    /// Runs inside the frame's scene load, after the old scene's root objects are destroyed; a
    /// scene not listed gets no objects.
    /// </summary>
    static void Build(Scene scene, LoadSceneMode mode)
    {
        built = true;
        switch (scene.name)
        {
            case "MainMenu":
                Wire(Make("MainMenu").AddComponent<MainMenu>());
                break;
            case "InAppPurchase":
                var garage = Make("InAppPurchase");
                garage.AddComponent<AudioSource>();
                var shop = garage.AddComponent<InAppPurchase>();
                // Filled before Wire, which then leaves Cars as set.
                shop.Cars = Cars.Select((name, i) => Car(name, i, garage.transform)).ToArray();
                Wire(shop);
                break;
            case "LevelSelection":
                Make("LevelManger").AddComponent<LevelManger>();
                break;
            case "Loading":
                var loading = Make("Loading").AddComponent<Loading>();
                loading.slider = Make("slider", loading.transform).AddComponent<Slider>();
                // Values set on the slider are clamped to 0..60.
                loading.slider.maxValue = 60;
                break;
            case "MainScene":
                var game = Make("GamePlay").AddComponent<GamePlay>();
                // The buses start hidden under GamePlay's object.
                game.PlayerCars = Cars.Select(name => Bus(name, game.transform)).ToArray();
                game._Levels = Enumerable.Range(1, 16).Select(n => Level(n, game.transform)).ToArray();
                Wire(game);
                game.instruction_txt.gameObject.AddComponent<AudioSource>().clip = new AudioClip { name = "letter click" };
                game.LevelUp_pnl.AddComponent<AudioSource>().clip = new AudioClip { name = "level up" };
                Make("LevelManger").AddComponent<LevelManger>();
                var walker = Make("pedestrian");
                // A pedestrian with a fixed velocity and the AI whose delegates the ai command
                // calls; Status prints its animator's Speed and Direction.
                walker.AddComponent<Rigidbody>().velocity = new Vector3(0.3f, 0, 1.2f);
                walker.AddComponent<Animator>();
                walker.AddComponent<TSTrafficAI>();
                walker.AddComponent<PedestrianController>();
                var traffic = Make("traffic car");
                var bar = traffic.AddComponent<TSAntiRollBar>();
                bar.wheel1 = Make("left wheel", traffic.transform).AddComponent<TSSimpleCar_Wheel>();
                bar.wheel2 = Make("right wheel", traffic.transform).AddComponent<TSSimpleCar_Wheel>();
                break;
        }
    }

    /// <summary>
    /// Car i stands 20i along x with maxspeed 120 + 20i, so Double Decker (i = 2) is at x 40 with
    /// 160; its camera mount is 6 right, 3 up and 8 back: (46, 3, -8).
    /// </summary>
    static InAppPurchase.IAP Car(string name, int i, Transform garage)
    {
        // Hidden, and named without spaces, as CityBus.
        var item = Make(name.Replace(" ", ""), garage, false);
        item.transform.position = new Vector3(20 * i, 0, 0);
        item.AddComponent<RCC_CarControllerV3>().maxspeed = 120 + 20 * i;
        var mount = Make(name + " camera mount", garage).transform;
        mount.position = new Vector3(20 * i + 6, 3, -8);
        return new InAppPurchase.IAP { item = item, itemInfo_pnl = Make(name + " info_pnl", garage, false), name = name, price = Prices[i], playerPosition = mount };
    }

    // The bus's children in GamePlay's order: action camera, door camera spot, climbing point, side
    // camera spot; then its door, with the animator and the door's sound.
    static GameObject Bus(string name, Transform parent)
    {
        // Hidden until GamePlay shows it; at the origin, so the world places below equal the
        // children's local ones.
        var bus = Make(name, parent, false);
        var children = new[] { ("action camera", new Vector3(0, 4, -14)), ("door camera spot", new Vector3(4, 2, 3)), ("climbing point", new Vector3(2, 0, 3)),
            ("side camera spot", new Vector3(10, 3, 0)), ("door", new Vector3(1.5f, 1, 3)) };
        foreach (var (child, spot) in children)
            Make(child, bus.transform).transform.position = spot;
        // Child 4 is the door by the order above; Status reads child 0 as the action camera, so
        // the order must stay.
        var door = bus.transform.GetChild(4).gameObject;
        door.AddComponent<Animator>();
        var doorSound = door.AddComponent<AudioSource>();
        doorSound.clip = new AudioClip { name = "door" };
        // The bus starts with every position and rotation frozen; Status prints the current
        // constraints.
        bus.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        bus.AddComponent<RCC_CarControllerV3>().maxspeed = 120;
        // The camera config gets the same AudioSource that sits on the door.
        bus.AddComponent<RCC_CameraConfig>().doorSound = doorSound;
        bus.AddComponent<CollisionDestroy>();
        return bus;
    }

    // A level: its spawn point, and its object with the passengers and the road's triggers ahead.
    static GamePlay.Levels Level(int n, Transform parent)
    {
        var spawn = Make("spawn " + n, parent).transform;
        // Level n spawns at z = 1000n, so level 3 at z 3000.
        spawn.position = new Vector3(0, 0, 1000 * n);
        var level = Make("level " + n, parent, false);
        // The passengers come first, as children 0 to 2, which Status reads; only the first
        // pick-up passenger starts shown.
        foreach (var passenger in new[] { "PickUpPassanger1", "PickUpPassanger2", "DropPassanger" })
            Make(passenger, level.transform, passenger == "PickUpPassanger1");
        for (int i = 0; i < Triggers.Length; i++)
        {
            var trigger = Make(Triggers[i], level.transform);
            trigger.tag = Triggers[i];
            trigger.AddComponent<Collider>();
            // Trigger i sits 60(i + 1) ahead of the spawn: in level 1 the first ring is at z 1060
            // and the drop point at z 1480.
            trigger.transform.position = spawn.position + new Vector3(0, 0, 60 * (i + 1));
        }
        // The timer is 60 + 10n, so level 1 has 70 and level 16 has 220.
        return new GamePlay.Levels { levelToActivate = level, playerPosition = spawn, instructions = "Collect the rings, carry the passenger.", myTimer = 60 + 10 * n, totalRings = 3 };
    }

    // What the player sees: the scene, the cash, the shown panels and buttons, the texts, and in a
    // level the bus, the cameras, the passengers and the traffic.
    public static string Status()
    {
        // The cash is the int under Score, 0 if never set.
        var text = new StringBuilder($"[{SceneManager.GetActiveScene().name}] $: {PlayerPrefs.GetInt("Score")}\n");
        var shown = new List<string>();
        foreach (var script in Scripts())
            foreach (var field in script.GetType().GetFields(Declared))
                switch (field.GetValue(script))
                {
                    // Counts as shown only if it and all its parents are active and its field is
                    // not marked HideInInspector.
                    case GameObject g when g && g.activeInHierarchy && !field.IsDefined(typeof(HideInInspector)):
                        shown.Add(field.Name);
                        break;
                    // Listed as NAME, then (disabled) if not interactable, then the image's sprite
                    // name in brackets if it has one.
                    case Button b when b && b.gameObject.activeInHierarchy:
                        var sprite = b.GetComponent<Image>().sprite;
                        shown.Add(field.Name + (b.interactable ? "" : " (disabled)") + (sprite ? " [" + sprite.name + "]" : ""));
                        break;
                    // A non-empty Text is printed even when its object is hidden.
                    case Text t when t && t.text != "":
                        text.AppendLine(field.Name + ": " + t.text);
                        break;
                    case Slider s when s:
                        text.AppendLine(field.Name + ": " + s.value);
                        break;
                    case string s when s != "":
                        text.AppendLine(field.Name + ": " + s);
                        break;
                }
        text.Append("shown: " + string.Join(", ", shown));
        var game = Object.FindObjectOfType<GamePlay>();
        // Outside the game scene only the lines above are printed.
        if (!game) return text.ToString();
        var bus = game.PlayerCars[game.carIndex];
        var camera = bus.transform.GetChild(0);
        var level = game._Levels[game.levelNo - 1].levelToActivate.transform;
        // Children 0 to 2 of the level are its passengers; only the shown ones are named.
        var people = Enumerable.Range(0, 3).Select(level.GetChild).Where(p => p.gameObject.activeSelf).Select(p => p.name);
        var walker = Object.FindObjectOfType<PedestrianController>().GetComponent<Animator>();
        var bar = Object.FindObjectOfType<TSAntiRollBar>();
        text.Append($"\n{bus.name} at {bus.transform.position}, {bus.GetComponent<Rigidbody>().constraints}, engine " +
            (bus.GetComponent<RCC_CarControllerV3>().engineRunning ? "on" : "off") + $", door open {bus.GetComponentInChildren<Animator>().GetBool("Open")}, time scale {Time.timeScale}");
        text.Append($"\naction camera {(camera.gameObject.activeSelf ? "on" : "off")} at {camera.position}; passengers: {string.Join(", ", people)}");
        text.Append($"\npedestrian Speed {walker.GetFloat("Speed")}, Direction {walker.GetFloat("Direction")}; anti-roll forces {bar.wheel1.AntiRollBarForce}, {bar.wheel2.AntiRollBarForce}");
        return text.ToString();
    }
}
