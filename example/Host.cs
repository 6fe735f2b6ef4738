// Host example: does the engine player's part. It builds the menu scene "UI_Scene" in code, as the engine
// would load it, runs the engine's frames and turns typed input into button clicks, printing the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part for the menu scene. Build wires every object and field, Main alternates
/// input with one RunFrame and a printout, and Input and Screen read the live scene through
/// EngineHost.Live.
/// </summary>
public static class Host
{
    /// <summary>
    /// Root of every panel. Screen walks its direct children and Panel creates under it, so Build
    /// must run before either is used.
    /// </summary>
    private static GameObject canvas;
    /// <summary>
    /// Holder of the four hero models, tagged "UserHeroesRepo"; Screen prints each of its active
    /// children as the hero shown.
    /// </summary>
    private static GameObject heroRepo;

    public static void Main()
    {
        Build();
        // One frame before the first printout, so every script active at that point gets Start and
        // a first Update before the screen is read.
        EngineHost.RunFrame();
        Console.WriteLine(Screen());
        string line;
        // ReadLine gives null at the end of input, which ends the loop and the program.
        while ((line = Console.ReadLine()) != null)
        {
            if (!Input(line.Trim()))
            {
                Console.WriteLine("No such button: " + line.Trim());
            }
            // A frame runs even when nothing was clicked, so Update and pending coroutines still
            // advance once per line typed.
            EngineHost.RunFrame();
            Console.WriteLine(Screen());
        }
    }

    /// <summary>
    /// The scene as the engine loads it: private [SerializeField] fields are set before a script's Awake
    /// where the script wakes inactive, as the loader does.
    /// </summary>
    public static void Build()
    {
        // The tag lets Camera.main find this camera, since that lookup goes through
        // FindGameObjectWithTag("MainCamera").
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();

        canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        // The canvas is active, so in this engine AddComponent runs Awake and OnEnable of these
        // three scripts at once, before the Set calls further down fill their fields.
        UIManager ui = canvas.AddComponent<UIManager>();
        RateUs rateUs = canvas.AddComponent<RateUs>();
        GenericPopup popups = canvas.AddComponent<GenericPopup>();

        heroRepo = new GameObject("Heroes") { tag = "UserHeroesRepo" };
        // Four models, only the first active. For i = 0, SetActive(true) returns at once because
        // the object is already active; the other three are switched off, so the first printout
        // shows "Hero model: Hero 1".
        for (int i = 0; i < 4; i++)
        {
            Child(heroRepo, "Hero " + (i + 1)).SetActive(i == 0);
        }

        GameObject heroes = new GameObject("UserHeroController");
        UserHeroController controller = heroes.AddComponent<UserHeroController>();
        // Four stats entries here and four unlock entries below, matching the four hero models in
        // count. This object is active, so the controller has already woken before these arrays
        // are set.
        Set(controller, "userStats", new[]
        {
            new UserHeroStats { clipSize = 6, zoom = 1f },
            new UserHeroStats { clipSize = 8, zoom = 1.5f },
            new UserHeroStats { clipSize = 10, zoom = 2f },
            new UserHeroStats { clipSize = 12, zoom = 2.5f }
        });
        // Only the first hero starts unlocked; the others take each unlock criterion in turn, and
        // only the Both case carries a second value.
        Set(controller, "userHeroUnlockMeta", new[]
        {
            new UserHeroMetadata { isLocked = false },
            new UserHeroMetadata { isLocked = true, unlockCriteria = HeroUnlockCriteria.VirtualCurrency, primaryUnlockValue = 500 },
            new UserHeroMetadata { isLocked = true, unlockCriteria = HeroUnlockCriteria.LevelBased, primaryUnlockValue = 3 },
            new UserHeroMetadata { isLocked = true, unlockCriteria = HeroUnlockCriteria.Both, primaryUnlockValue = 2000, secondaryUnlockValue = 1 }
        });

        GameObject audio = new GameObject("AudioManager");
        AudioManager audioManager = audio.AddComponent<AudioManager>();
        Set(audioManager, "musicSource", audio.AddComponent<AudioSource>());
        Set(audioManager, "effectsSource", audio.AddComponent<AudioSource>());
        Set(audioManager, "menuBGClip", new AudioClip { name = "menu music" });
        Set(audioManager, "buttonClickedClip", new AudioClip { name = "button click" });
        Set(audioManager, "gameOverClip", new AudioClip { name = "game over" });
        Set(audioManager, "gameCompleteClip", new AudioClip { name = "game complete" });

        // The stub's ShowRewardedVideo hands this 250 to OnRewardedVideoCompleted at once.
        new GameObject("AdsManager").AddComponent<AdsManager>().rewardAmount = 250;
        new GameObject("IAPController").AddComponent<IAPController>();

        // Cash sits straight under the canvas and stays active. Screen therefore prints a Cash
        // line on every screen, even while its text is still empty.
        GameObject cash = Child(canvas, "Cash");
        Set(ui, "playerCashText", cash.AddComponent<Text>());

        // Each Panel starts inactive, so scripts added to it are not woken yet. Their fields, set
        // below, are in place before their Awake runs when the panel is first shown.
        GameObject mainMenu = Panel("Main Menu");
        AddButton(mainMenu, "Play", ui.OnMainMenuPlayNextClicked);
        AddButton(mainMenu, "Exit", ui.OnMainMenuExitClicked);
        AddButton(mainMenu, "No Ads", ui.OnNoAdsClicked);
        AddButton(mainMenu, "Restore", ui.OnRestoreClicked);
        AddButton(mainMenu, "More Games", ui.OnMainMenuMoreGamesClicked);
        AddButton(mainMenu, "Earn Cash", ui.OnMainMenuEarnCashClicked);
        AddButton(mainMenu, "Rate Us", ui.OnMainMenuRateUsClicked);
        AddButton(mainMenu, "Like Us", ui.OnMainMenuLikeUsClicked);

        GameObject heroSelection = Panel("Hero Selection");
        UserHeroSelection selection = heroSelection.AddComponent<UserHeroSelection>();
        AddButton(heroSelection, "Previous", selection.OnPreviousHeroClicked);
        AddButton(heroSelection, "Next", selection.OnNextHeroClicked);
        // unlockButton takes the GameObject while selectButton takes the Button component, each
        // following its field's type; a mismatch would make SetValue throw an ArgumentException.
        Set(selection, "unlockButton", AddButton(heroSelection, "Unlock", selection.OnHeroUnlockClicked).gameObject);
        Set(selection, "selectButton", AddButton(heroSelection, "Select", ui.OnUserHeroSelectionNextClicked));
        AddButton(heroSelection, "Back", ui.OnUserHeroSelectionBackClicked);
        // Children are listed in creation order, so Screen prints these texts, fills and buttons
        // in the order they are added here.
        selection.unlockPrice = Child(heroSelection, "Unlock Price").AddComponent<Text>();
        selection.clipSize = Child(heroSelection, "Clip Size").AddComponent<Image>();
        selection.clipprice = Child(heroSelection, "Clip Price").AddComponent<Text>();
        selection.upBtnClip = AddButton(heroSelection, "Upgrade Clip", selection.UpgradeClipSize).gameObject;
        selection.zoom = Child(heroSelection, "Zoom").AddComponent<Image>();
        selection.zoomPrice = Child(heroSelection, "Zoom Price").AddComponent<Text>();
        selection.upBtnZoom = AddButton(heroSelection, "Upgrade Zoom", selection.UpgradeZoom).gameObject;
        // Three prices for each upgrade track.
        selection.priceForUpgradeClip = new[] { 100, 200, 300 };
        selection.priceForUpgradeZoom = new[] { 150, 250, 350 };

        GameObject levels = Panel("Levels");
        AddButton(levels, "Next", ui.OnLevelsMenuNextClicked);
        AddButton(levels, "Back", ui.OnLevelsMenuBackClicked);
        // The level prefab is a root object, not under the canvas, so Screen never prints it,
        // though it stays live in the scene.
        GameObject levelPrefab = new GameObject("Level");
        levelPrefab.AddComponent<Text>().text = "Level";
        Set(ui, "levelPrefab", levelPrefab);
        Set(ui, "levelsParent", Child(levels, "Level List").transform);
        Set(ui, "numberOfLevels", 5);

        GameObject paused = Panel("Paused");
        AddButton(paused, "Resume", ui.OnPauseMenuResumeClicked);
        AddButton(paused, "Restart", ui.OnLevelRestartClicked);
        AddButton(paused, "Main Menu", ui.OnMainMenuClicked);

        GameObject levelClear = Panel("Level Clear");
        AddButton(levelClear, "Next", ui.OnLevelClearPlayNextClicked);
        AddButton(levelClear, "Restart", ui.OnLevelRestartClicked);
        AddButton(levelClear, "Main Menu", ui.OnMainMenuClicked);

        GameObject levelFailed = Panel("Level Failed");
        AddButton(levelFailed, "Restart", ui.OnLevelRestartClicked);
        AddButton(levelFailed, "Main Menu", ui.OnMainMenuClicked);

        GameObject gamePlay = Panel("Gameplay");
        AddButton(gamePlay, "Pause", ui.OnPauseGameClicked);

        GameObject loading = Panel("Loading");
        Child(loading, "Message").AddComponent<Text>().text = "Loading...";

        // Pairs each UIManager field name with its panel; Set finds the field by that name.
        foreach (var panel in new[] { ("mainMenu", mainMenu), ("userHeroSelectionMenu", heroSelection), ("levelsMenu", levels),
            ("gamePausedMenu", paused), ("levelClearMenu", levelClear), ("levelFailedMenu", levelFailed),
            ("gamePlayMenu", gamePlay), ("loadingPanel", loading) })
        {
            Set(ui, panel.Item1, panel.Item2);
        }

        // Added after the other panels, so it comes later among the canvas children and wins the
        // last-match click in Input. Its No button calls UIManager.ToggleExitDialog, not
        // ExitDialog's own method.
        GameObject exitDialog = Panel("Exit Dialog");
        Child(exitDialog, "Message").AddComponent<Text>().text = "Exit the game?";
        AddButton(exitDialog, "No", ui.ToggleExitDialog);
        Set(ui, "exitPopup", exitDialog.AddComponent<ExitDialog>());

        GameObject rateDialog = Panel("Rate Us");
        Child(rateDialog, "Message").AddComponent<Text>().text = "Enjoying the game? Rate us!";
        // A lambda because ShowRateUs takes a bool; "Later" hides the dialog by passing false.
        AddButton(rateDialog, "Later", () => rateUs.ShowRateUs(false));
        Set(rateUs, "rateUsDialog", rateDialog);

        // The popup prefab sits inactive inside the active holder, so neither Screen nor Input
        // sees it. GenericPopup copies it into the same holder, where the copies are shown.
        GameObject popupHolder = Child(canvas, "Popups");
        GameObject popupPrefab = Child(popupHolder, "Popup");
        popupPrefab.SetActive(false);
        Child(popupPrefab, "Title").AddComponent<Text>();
        Child(popupPrefab, "Message").AddComponent<Text>();
        // Title, Message and the three buttons are created in that order because
        // GenericPopup.Create reads them by child index 0 to 4. The buttons get no listener here;
        // Create adds one on each copy.
        for (int i = 1; i <= 3; i++)
        {
            AddButton(popupPrefab, "Button " + i, null);
        }
        Set(popups, "popupPrefab", popupPrefab);
        Set(popups, "popupHolder", popupHolder.transform);
    }

    /// <summary>
    /// Clicks the visible button with that label, else calls the parameterless method of that name or
    /// context-menu name on an active script; false when there is none.
    /// </summary>
    public static bool Input(string line)
    {
        // The engine draws later objects on top, so the last visible match takes the click.
        Button button = EngineHost.Live().Select(g => g.GetComponent<Button>()).LastOrDefault(b => b != null && Label(b) == line);
        if (button != null)
        {
            button.onClick.Invoke();
            return true;
        }
        // Fallback when no button matches: scripts on active objects are searched in scene order,
        // and the first script with a matching method wins. DeclaredOnly leaves out inherited
        // methods, and NonPublic lets private methods be typed by name.
        foreach (MonoBehaviour script in EngineHost.Live().SelectMany(g => g.GetComponents<MonoBehaviour>()))
        {
            MethodInfo method = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.GetParameters().Length == 0 && (m.Name == line || m.GetCustomAttribute<ContextMenu>()?.menuItem == line));
            if (method != null)
            {
                method.Invoke(script, null);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The active panels with their texts, fills and [button labels], then the hero model shown.
    /// </summary>
    public static string Screen()
    {
        StringBuilder screen = new StringBuilder();
        // Only active direct children of the canvas count. A panel with no items, such as the
        // Popups holder before any popup is made, prints nothing.
        foreach (GameObject panel in Children(canvas).Where(p => p.activeInHierarchy))
        {
            List<string> items = Items(panel).ToList();
            if (items.Count > 0)
            {
                screen.AppendLine(panel.name + ": " + string.Join("  ", items));
            }
        }
        foreach (GameObject hero in Children(heroRepo).Where(h => h.activeInHierarchy))
        {
            screen.AppendLine("Hero model: " + hero.name);
        }
        return screen.ToString();
    }

    private static IEnumerable<string> Items(GameObject go)
    {
        // A button prints only its bracketed label; its children, the label text among them, are
        // not walked again.
        if (go.GetComponent<Button>() != null)
        {
            return new[] { "[" + Label(go.GetComponent<Button>()) + "]" };
        }
        // Text wins over Image on the same object. An Image prints its name and fill as a percent,
        // so a fillAmount of 0.5 gives "Zoom 50%".
        IEnumerable<string> own = go.GetComponent<Text>() != null ? new[] { go.GetComponent<Text>().text }
            : go.GetComponent<Image>() != null ? new[] { go.name + " " + go.GetComponent<Image>().fillAmount * 100 + "%" }
            : new string[0];
        // The object's own item comes first, then its active children depth-first, so the order
        // follows the hierarchy.
        return own.Concat(Children(go).Where(c => c.activeInHierarchy).SelectMany(Items));
    }

    private static IEnumerable<GameObject> Children(GameObject go)
    {
        return Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject);
    }

    private static string Label(Button button)
    {
        // The label is the Text on the first child, as AddButton builds it; a button without a
        // child throws here.
        return button.transform.GetChild(0).GetComponent<Text>().text;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // In this engine, setting the parent also takes the new object off the scene's root list.
        child.transform.parent = parent.transform;
        return child;
    }

    private static GameObject Panel(string name)
    {
        GameObject panel = Child(canvas, name);
        // Deactivated right after creation, before any script is added, so none of them wakes yet.
        panel.SetActive(false);
        return panel;
    }

    private static Button AddButton(GameObject parent, string label, Action onClick)
    {
        GameObject go = Child(parent, label);
        Button button = go.AddComponent<Button>();
        Child(go, "Label").AddComponent<Text>().text = label;
        // Null is allowed for buttons that get their listeners later, as the popup prefab's
        // buttons do.
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    private static void Set(object target, string field, object value)
    {
        // GetField gives null for a name it cannot find, and the call then throws
        // NullReferenceException, so a misspelt field fails during Build. Private fields declared
        // on a base class are not found through GetType().
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
