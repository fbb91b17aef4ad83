// The host's part: builds the level in code, runs its frames and passes typed input to it.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds a level in code on top of the loaded scene, then drives it one typed command at a time,
/// advancing the engine frame by frame and printing the resulting state to the console.
/// </summary>
public static class Level
{
    public const string Scene = "Level1";

    /// <summary>
    /// Build is followed by a second of frames so the new objects can initialise before the first
    /// Show. Show reads GameManager.instance, so the loop prints only the scene name and stops once
    /// no manager exists after a command.
    /// </summary>
    public static void Main()
    {
        Build();
        Wait(1);
        Show();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Run(line);
            if (GameManager.instance == null)
            {
                Console.WriteLine("scene: " + Application.loadedLevelName);
                return;
            }
            Show();
        }
    }

    public static void Build()
    {
        // The scene is loaded first and every object below is created after it.
        Application.LoadLevel(Scene);
        var ui = new GameObject("UI");
        Child("EventSystem", ui).AddComponent<EventSystem>();
        var canvas = Child("Canvas", ui);
        Child("InteractionUI", canvas).AddComponent<InteractionsUIHandler>();
        Child("WalkthroughButton", canvas);
        var uiManager = canvas.AddComponent<UiManager>();
        // The three panels are created inactive and handed to UiManager, which switches them on
        // and off.
        uiManager.levelCompleteUI = Hidden("LevelCompleteUI", canvas);
        uiManager.gameOverUI = Hidden("GameOverUI", canvas);
        uiManager.pausedUI = Hidden("PausedUI", canvas);

        var gm = new GameObject("GameManager").AddComponent<GameManager>();
        gm.mainMenu = "MainMenu";
        gm.walkThroughScene = "Level1Walkthrough";
        gm.campaign = "main";
        gm.trackLevel = 1;

        var cam = new GameObject("Main Camera");
        cam.transform.position = new Vector3(0, 10, 0);
        cam.AddComponent<Camera>();
        cam.AddComponent<CameraManager>();

        var input = new GameObject("InputManager");
        input.AddComponent<LineRenderer>();
        input.AddComponent<RenderPath>();
        // A mask of -1 has every bit set.
        input.AddComponent<InputManager>().layerRaycast = -1;

        // Any click on the floor can be turned into a walk to that exact point through
        // MoveToInteraction.
        Solid("Floor", new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20)).AddComponent<MoveToInteraction>();
        Character("Player", new Vector3(-4, 0, 0)).tag = "Player";
        var guard = Character("Guard", new Vector3(4, 0, 0));
        // Per their Check methods, the guard offers a take-down while alive and a drag only once
        // dead.
        guard.AddComponent<TakeDownInteraction>();
        guard.AddComponent<DragInteraction>();
        Solid("Crate", new Vector3(0, 0, 3), Vector3.one).AddComponent<Rigidbody>();
    }

    // One command; a restart builds the level again.
    public static void Run(string line)
    {
        // Removing empty entries makes repeated spaces harmless and turns a blank line into no
        // tokens, which returns at once.
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0)
        {
            return;
        }
        // Only public parameterless GameManager methods are matched, by exact case-sensitive name.
        // The built-in words are tested first, so they win over a method with the same name.
        var method = typeof(GameManager).GetMethod(a[0], Type.EmptyTypes);
        if (a[0] == "click")
        {
            // A click is a drag that ends where it began, for example "click 100 200" presses and
            // releases at (100, 200). Missing arguments or text that is not a number throw.
            Mouse(0, Number(a[1]), Number(a[2]), Number(a[1]), Number(a[2]));
        }
        else if (a[0] == "drag")
        {
            Mouse(0, Number(a[1]), Number(a[2]), Number(a[3]), Number(a[4]));
        }
        else if (a[0] == "rclick")
        {
            // The right click reuses the current pointer position, which is where the last click
            // or drag released.
            Mouse(1, Input.mousePosition.x, Input.mousePosition.y, Input.mousePosition.x, Input.mousePosition.y);
        }
        else if (a[0] == "press")
        {
            Press(a[1]);
        }
        else if (a[0] == "wait")
        {
            Wait(Number(a[1]));
        }
        else if (method != null)
        {
            method.Invoke(GameManager.instance, null);
        }
        else
        {
            Console.WriteLine("unknown command: " + line);
        }
        // A manager that is gone while the scene is still this level means the level needs
        // building again.
        if (GameManager.instance == null && Application.loadedLevelName == Scene)
        {
            Build();
            Wait(1);
        }
    }

    /// <summary>
    /// Each of press, move and release gets its own frame, so input code sees the down, the moved
    /// position and the up in separate updates.
    /// </summary>
    static void Mouse(int button, float x1, float y1, float x2, float y2)
    {
        Input.mousePosition = new Vector3(x1, y1, 0);
        Input.buttonDown[button] = true;
        Engine.Frame();
        Input.mousePosition = new Vector3(x2, y2, 0);
        Engine.Frame();
        Input.buttonUp[button] = true;
        Engine.Frame();
    }

    static void Press(string name)
    {
        // The first button under UI whose object name matches exactly is used.
        var button = GameObject.Find("UI").GetComponentsInChildren<Button>().FirstOrDefault(b => b.gameObject.name == name);
        if (button == null)
        {
            Console.WriteLine("no button " + name);
            return;
        }
        // The pointer is flagged as over UI for both frames. The button's handler runs between the
        // down frame and the up frame.
        EventSystem.current.pointerOverUI = true;
        Input.buttonDown[0] = true;
        Engine.Frame();
        button.onClick.Invoke();
        Input.buttonUp[0] = true;
        Engine.Frame();
        EventSystem.current.pointerOverUI = false;
    }

    static void Wait(float seconds)
    {
        // The frame count is seconds divided by the engine step, rounded. For example, 1 second at
        // a 0.02 step gives 50 frames, and anything under half a step gives none.
        for (int i = 0; i < Math.Round(seconds / Engine.step); i++)
        {
            Engine.Frame();
        }
    }

    static void Show()
    {
        Console.WriteLine("scene: " + Application.loadedLevelName);
        // The first entry, the UI root itself, is skipped so only its descendants are listed.
        var ui = GameObject.Find("UI").GetComponentsInChildren<Transform>().Skip(1);
        Console.WriteLine("ui: " + string.Join(" ", ui.Select(t => t.gameObject.name)));
        var line = GameObject.Find("InputManager").GetComponent<LineRenderer>();
        // A path shows only while RenderPath has it enabled with at least one corner.
        if (line.enabled && line.positionCount > 0)
        {
            Console.WriteLine("path: " + string.Join(" ", Enumerable.Range(0, line.positionCount).Select(line.GetPosition)));
        }
        foreach (var cc in GameManager.instance.GetAllCharacters())
        {
            Console.WriteLine(cc.gameObject.name + " at " + cc.GetPosition() + (cc.IsAlive() ? " alive" : " dead"));
        }
    }

    static float Number(string text)
    {
        // The invariant culture makes "1.5" parse the same under any locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    static GameObject Hidden(string name, GameObject parent)
    {
        var go = Child(name, parent);
        go.SetActive(false);
        return go;
    }

    static GameObject Solid(string name, Vector3 position, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<Collider>().size = size;
        return go;
    }

    /// <summary>
    /// A character is a unit-size solid with a rigidbody, a navigation agent and character control.
    /// </summary>
    static GameObject Character(string name, Vector3 position)
    {
        var go = Solid(name, position, Vector3.one);
        go.AddComponent<Rigidbody>();
        go.AddComponent<NavMeshAgent>();
        go.AddComponent<CharacterControl>();
        return go;
    }
}
