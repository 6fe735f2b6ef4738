/*
 * Drives the menu scene through a text host: each test presses buttons by label with Host.Input,
 * advances one engine frame, then checks the rendered screen text, Time.timeScale, PlayerPrefs and
 * the lines written to standard output. Console output goes into a StringWriter, so Logged can
 * count side effects such as ads, music, sounds and scene loads. The tests reach the UIManager and
 * UserHeroController singletons through static properties. They also use PlayerPrefs and the
 * redirected Console, all of which outlive a single test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test for each job of shared/jobs.md, then the rules the jobs rest on; each test plays the host
/// example's scene from a fresh load with clean PlayerPrefs.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// Holds everything written to Console since construction, so counts include what the scene
    /// logged on its first build and frame.
    /// </summary>
    private readonly StringWriter log = new StringWriter();

    /// <summary>
    /// xUnit creates a new instance for each test, so this runs before every test. Prefs are wiped
    /// and output is redirected before Build, so the new scene starts from default values and its
    /// startup lines are captured.
    /// </summary>
    public MenuTests()
    {
        EngineHost.Unload();
        PlayerPrefs.DeleteAll();
        Console.SetOut(log);
        Host.Build();
        // One frame lets the freshly built scene update once before the first click.
        EngineHost.RunFrame();
    }

    /// <summary>
    /// Both properties read the singleton on each call, so after a reload they return the new
    /// instance rather than one kept from an earlier scene.
    /// </summary>
    private static UIManager UI { get { return UIManager.SharedInstance; } }
    private static UserHeroController Heroes { get { return UserHeroController.SharedInstance; } }

    private void Click(string label)
    {
        // Host.Input returns false when no control carries the label, and the failure message
        // names that label; the frame that follows makes the press show on screen.
        Assert.True(Host.Input(label), "no " + label);
        EngineHost.RunFrame();
    }

    private static bool Shows(string panel)
    {
        // Matches panel header lines only, which start with the name and a colon (for example
        // "Paused:"), so a mention elsewhere in a line does not count.
        return Host.Screen().Split('\n').Any(line => line.StartsWith(panel + ":"));
    }

    private int Logged(string text)
    {
        // Counts matching lines, not occurrences, so two mentions on one line count once.
        return log.ToString().Split('\n').Count(line => line.Contains(text));
    }

    private void ToGameplay()
    {
        Click("Play");
        Click("Select");
        Click("Next");
    }

    [Fact]
    public void StartShowsOnlyTheMainMenuWithSavedCash()
    {
        // Cash is saved before the rebuild, and the log is cleared so the constructor's earlier
        // music and banner lines do not raise the expected counts of 1.
        PlayerPrefs.SetInt("_cash", 1500);
        log.GetStringBuilder().Clear();
        EngineHost.Unload();
        Host.Build();
        EngineHost.RunFrame();

        // Filtering every known panel through Shows must leave exactly Main Menu, so any other
        // visible panel fails the test.
        string[] panels = { "Main Menu", "Hero Selection", "Levels", "Paused", "Level Clear", "Level Failed", "Gameplay", "Loading" };
        Assert.Equal(new[] { "Main Menu" }, panels.Where(Shows));
        // "{0:C0}" formats in the current culture's currency with no decimals; under en-US, 1500
        // becomes "$1,500".
        Assert.Contains("Cash: " + string.Format("{0:C0}", 1500), Host.Screen());
        Assert.Equal(1, Logged("plays menu music"));
        Assert.Equal(1, Logged("banner at MainMenu"));
    }

    [Fact]
    public void MenuNavigationSwitchesPanelsAndShowsAds()
    {
        Click("Play");
        Assert.True(Shows("Hero Selection") && !Shows("Main Menu"));
        Assert.Equal(1, Logged("interstitial at PlayNext"));
        Click("Back");
        Assert.True(Shows("Main Menu") && !Shows("Hero Selection"));
        Click("Play");
        Click("Select");
        Assert.True(Shows("Levels") && !Shows("Hero Selection"));
        Click("Back");
        Assert.True(Shows("Hero Selection") && !Shows("Levels"));
        // Each of the two Back presses logs one interstitial.
        Assert.Equal(2, Logged("interstitial at Back"));
    }

    [Fact]
    public void StartingALevelLoadsTheGameplayScene()
    {
        Click("Play");
        Click("Select");
        // Input without a frame lets the Loading panel be seen while it is still up; the next
        // frame hides it.
        Assert.True(Host.Input("Next"));
        Assert.True(Shows("Loading") && Shows("Gameplay") && !Shows("Levels"));
        Assert.Equal(1, Logged("loads scene Game_Play 1"));
        EngineHost.RunFrame();
        Assert.False(Shows("Loading"));
    }

    [Fact]
    public void PauseAndResume()
    {
        ToGameplay();
        Click("Pause");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Shows("Paused"));
        Assert.Equal(1, Logged("interstitial at Paused"));
        Click("Resume");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(UI.isTime);
        Assert.False(Shows("Paused"));
    }

    [Fact]
    public void LevelFailedShowsOnce()
    {
        ToGameplay();
        // The second press must not repeat the game over sound or the ad.
        Click("ShowLevelFailed");
        Click("ShowLevelFailed");
        Assert.True(Shows("Level Failed"));
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1, Logged("plays game over"));
        Assert.Equal(1, Logged("interstitial at LevelFailed"));
    }

    [Fact]
    public void LevelClearCountsOnceAndAsksForARatingAtTheSecondPlay()
    {
        ToGameplay();
        Click("ShowLevelClear");
        // A repeated press leaves GamePlayNumber at 1, and the Rate Us dialog stays hidden after
        // the first play.
        Click("ShowLevelClear");
        Assert.True(Shows("Level Clear") && !Shows("Rate Us"));
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1, RateUs.SharedInstance.GamePlayNumber);
        Assert.Equal(1, Logged("plays game complete"));
        Assert.Equal(1, Logged("interstitial at LevelClear"));

        // Restart and a second clear bring GamePlayNumber to 2, which shows Rate Us. The
        // interstitial count staying at 1 means this clear logged no new LevelClear ad.
        Click("Restart");
        Click("ShowLevelClear");
        Assert.Equal(2, RateUs.SharedInstance.GamePlayNumber);
        Assert.True(Shows("Rate Us"));
        Assert.Equal(1, Logged("interstitial at LevelClear"));
    }

    [Fact]
    public void RestartMainMenuAndPlayNext()
    {
        ToGameplay();
        Click("ShowLevelClear");
        Click("Next");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Shows("Level Clear"));
        Assert.Equal(1, UI.CurrentSelectedLevel);
        // The first of the two load lines comes from ToGameplay, the second from Next.
        Assert.Equal(2, Logged("loads scene Game_Play 1"));

        Click("ShowLevelFailed");
        Click("Restart");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Shows("Level Failed"));
        // Restart adds a third load of the same scene.
        Assert.Equal(3, Logged("loads scene Game_Play 1"));

        Click("Pause");
        Click("Main Menu");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Shows("Main Menu") && !Shows("Paused") && !Shows("Gameplay"));
        Assert.Equal(1, Logged("interstitial at MainMenu"));
        Assert.Equal(1, Logged("loads scene UI_Scene"));
        // One music line comes from the constructor's startup, the other from returning to the
        // menu.
        Assert.Equal(2, Logged("plays menu music"));
    }

    [Fact]
    public void PlayNextStopsAtTheLastLevel()
    {
        ToGameplay();
        // The level is set directly; Next after a clear must leave it at 5.
        UI.CurrentSelectedLevel = 5;
        Click("ShowLevelClear");
        Click("Next");
        Assert.Equal(5, UI.CurrentSelectedLevel);
    }

    [Fact]
    public void ExitDialogShowsAndToggles()
    {
        Click("Exit");
        // Exit plays a click sound. ToggleExitDialog reopens the dialog after No closed it.
        Assert.Equal(1, Logged("plays button click"));
        Assert.True(Shows("Exit Dialog"));
        Click("No");
        Assert.False(Shows("Exit Dialog"));
        Click("ToggleExitDialog");
        Assert.True(Shows("Exit Dialog"));
    }

    [Fact]
    public void NoAdsAndRestoreAskTheStoreAndGetNothing()
    {
        Click("No Ads");
        Click("Restore");
        // Neither store request succeeds in this host, and each logs its result once.
        Assert.Equal(1, Logged("IAPController: purchase of RemoveAds did not go through"));
        Assert.Equal(1, Logged("IAPController: nothing restored"));
    }

    [Fact]
    public void MoreGamesAndLikeUs()
    {
        Click("More Games");
        Click("Like Us");
        Assert.Equal(1, Logged("AdsManager: more games"));
        Assert.Equal(1, Logged("Application.OpenURL: https://www.facebook.com/examplegamestudio/"));
    }

    [Fact]
    public void EarnCashCreditsTheReward()
    {
        Click("Earn Cash");
        // Prefs start empty, so one reward puts cash at exactly 250.
        Assert.Equal(250, PlayerPrefs.GetInt("_cash"));
        Assert.Contains("Cash: " + string.Format("{0:C0}", 250), Host.Screen());
    }

    [Fact]
    public void RateUsShowsTheDialog()
    {
        Click("Rate Us");
        Assert.True(Shows("Rate Us"));
        Click("Later");
        Assert.False(Shows("Rate Us"));
    }

    [Fact]
    public void InitLevelsAddsNamedLevels()
    {
        // Private fields are read by reflection. The prefab gets a non-default scale and position,
        // so the checks below show that the spawned levels get scale one and position zero rather
        // than the prefab's values.
        FieldInfo parentField = typeof(UIManager).GetField("levelsParent", BindingFlags.Instance | BindingFlags.NonPublic);
        GameObject prefab = (GameObject)typeof(UIManager).GetField("levelPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UI);
        prefab.transform.localScale = new Vector3(2, 2, 2);
        prefab.transform.localPosition = new Vector3(5, 0, 0);
        Click("Init Levels");
        Transform levels = (Transform)parentField.GetValue(UI);
        // Five children, named "1" to "5" in order.
        Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Enumerable.Range(0, levels.childCount).Select(i => levels.GetChild(i).gameObject.name));
        Assert.All(Enumerable.Range(0, 5).Select(levels.GetChild), t =>
        {
            Assert.Equal(Vector3.one, t.localScale);
            Assert.Equal(Vector3.zero, t.localPosition);
        });
    }

    [Fact]
    public void HeroCarouselWrapsAndShowsOneHero()
    {
        Click("Play");
        Assert.Contains("Hero model: Hero 1", Host.Screen());
        Assert.True(Host.Screen().Contains("[Select]") && !Host.Screen().Contains("[Unlock]"));
        // Previous from the first hero wraps to the last, Hero 4, which is locked at $2000 and
        // offers Unlock instead of Select.
        Click("Previous");
        // After the wrap, exactly one hero model line may appear.
        Assert.Single(Host.Screen().Split('\n'), l => l.StartsWith("Hero model"));
        Assert.Contains("Hero model: Hero 4", Host.Screen());
        Assert.Contains("Price: $2000", Host.Screen());
        Assert.True(Host.Screen().Contains("[Unlock]") && !Host.Screen().Contains("[Select]"));
        Click("Next");
        // Two Next presses from Hero 4 wrap through Hero 1 to Hero 2. The selected index stays 0
        // because hero 1 is locked.
        Click("Next");
        Assert.Contains("Hero model: Hero 2", Host.Screen());
        Assert.Equal(0, UI.CurrentSelectedHero);

        PlayerPrefs.SetInt("_isHeroUnlocked1", 1);
        // After hero 1 is unlocked in prefs, stepping away and back selects it.
        Click("Previous");
        Click("Next");
        Assert.Equal(1, UI.CurrentSelectedHero);
        Click("Back");
        Assert.DoesNotContain("Hero model", Host.Screen());
    }

    [Fact]
    public void UnlockingWithCashOrTheOutOfCashPopup()
    {
        Click("Play");
        Click("Next");
        Click("Unlock");
        Assert.Contains("Popups: Out of Cash!", Host.Screen());
        // The row must end right after Watch Video, so no further buttons appear.
        Assert.Contains("[Cancel]  [Watch Video]" + Environment.NewLine, Host.Screen());
        Click("Cancel");
        Assert.DoesNotContain("Out of Cash!", Host.Screen());

        Click("Unlock");
        Click("Watch Video");
        Assert.DoesNotContain("Out of Cash!", Host.Screen());
        // Watching the video credits 250 from zero cash and closes the popup.
        Assert.Equal(250, UI.PlayerCash);

        UI.PlayerCash = 600;
        Click("Unlock");
        // Unlocking costs 500 here: 600 - 500 = 100.
        Assert.Equal(100, UI.PlayerCash);
        Assert.True(Heroes.IsUserHeroUnlocked(1));
        Assert.True(Host.Screen().Contains("[Select]") && !Host.Screen().Contains("[Unlock]"));
    }

    [Fact]
    public void UnlockRulesByCriteria()
    {
        HeroUnlockCriteria criteria;
        UI.PlayerCash = 1000;
        // Hero 2 is level based: it fails until UnlockedLevelNumber reaches 3 and never touches
        // cash.
        Assert.False(Heroes.UnlockUserHero(2, out criteria));
        Assert.Equal(HeroUnlockCriteria.LevelBased, criteria);
        UI.UnlockedLevelNumber = 3;
        Assert.True(Heroes.UnlockUserHero(2, out criteria));
        Assert.Equal(1000, UI.PlayerCash);

        // Hero 3 needs both cash and a purchase; with 1000 cash it fails, logs a failed purchase
        // and stays locked.
        Assert.False(Heroes.UnlockUserHero(3, out criteria));
        Assert.Equal(HeroUnlockCriteria.Both, criteria);
        Assert.Equal(1, Logged("purchase of 1 did not go through"));
        Assert.False(Heroes.IsUserHeroUnlocked(3));

        Heroes.GetUserUnlockMeta(3).unlockCriteria = HeroUnlockCriteria.IAP;
        UI.PlayerCash = 5000;
        // Under IAP alone, 5000 cash does not help: the purchase fails and cash is unchanged.
        Assert.False(Heroes.UnlockUserHero(3, out criteria));
        Assert.Equal(HeroUnlockCriteria.IAP, criteria);
        Assert.Equal(1, Logged("purchase of 2000 did not go through"));
        Assert.Equal(5000, UI.PlayerCash);

        Heroes.GetUserUnlockMeta(3).unlockCriteria = HeroUnlockCriteria.Both;
        Assert.True(Heroes.UnlockUserHero(3, out criteria));
        // Under Both with enough cash, it unlocks for 2000: 5000 - 2000 = 3000.
        Assert.Equal(3000, UI.PlayerCash);

        // Already unlocked heroes (0 and 3) and out-of-range indexes (4 and -1) all return false,
        // report Both and spend nothing.
        foreach (int done in new[] { 0, 3, 4, -1 })
        {
            Assert.False(Heroes.UnlockUserHero(done, out criteria));
            Assert.Equal(HeroUnlockCriteria.Both, criteria);
        }
        Assert.Equal(3000, UI.PlayerCash);
    }

    [Fact]
    public void UpgradesPayAndStopAtTheTopLevel()
    {
        Click("Play");
        UI.PlayerCash = 350;
        // Upgrade costs rise by level: 350 - 100 = 250, then 250 - 200 = 50, and Clip Size goes
        // 50% then 100%.
        Click("Upgrade Clip");
        Assert.Equal(250, UI.PlayerCash);
        Assert.Contains("Clip Size 50%  $200  [Upgrade Clip]", Host.Screen());
        Click("Upgrade Clip");
        Assert.Equal(50, UI.PlayerCash);
        Assert.Contains("Clip Size 100%  Zoom 0%", Host.Screen());

        // Zoom costs more than the 50 left, so cash is unchanged and the Out of Cash popup shows.
        Click("Upgrade Zoom");
        Assert.Equal(50, UI.PlayerCash);
        Assert.Contains("Popups: Out of Cash!", Host.Screen());
    }

    [Fact]
    public void ProgressSurvivesARestart()
    {
        // The session runs with a temporary folder as working directory, and the original
        // directory is restored even if a step throws.
        string folder = Directory.CreateTempSubdirectory().FullName;
        string testFolder = Environment.CurrentDirectory;
        Environment.CurrentDirectory = folder;
        try
        {
            UI.PlayerCash = 750;
            Click("Play");
            Click("Next");
            Click("Unlock");
            Click("Upgrade Clip");
            UI.UnlockedLevelNumber = 3;
        }
        finally
        {
            Environment.CurrentDirectory = testFolder;
        }

        // A separate host process starts in the same folder, so its screens show whether the
        // session's progress carried over.
        Process host = Process.Start(new ProcessStartInfo("dotnet", "\"" + typeof(Host).Assembly.Location + "\"")
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        });
        host.StandardInput.Write("Play\nNext\nUnlock\n");
        // Closing input after the three commands ends the host's input stream.
        host.StandardInput.Close();
        // Screens are separated by blank lines: [0] start, [1] after Play, [2] after Next, [3]
        // after Unlock.
        string[] screens = host.StandardOutput.ReadToEnd().Split(Environment.NewLine + Environment.NewLine);
        host.WaitForExit();
        Directory.Delete(folder, true);

        // 750 - 500 for hero 2 - 100 for the clip upgrade = 150.
        Assert.Contains("Cash: " + string.Format("{0:C0}", 150), screens[0]);
        Assert.Contains("Hero model: Hero 2", screens[1]);
        Assert.Contains("[Select]", screens[1]);
        Assert.Contains("Clip Size 50%", screens[1]);
        // Hero 3 shows Select once Unlock is pressed, since level 3 had been reached.
        Assert.Contains("Hero model: Hero 3", screens[3]);
        Assert.Contains("[Select]", screens[3]);
    }

    [Fact]
    public void HeroQueriesForGameplay()
    {
        Assert.Equal(8, Heroes.GetUserStats(1).clipSize);
        Assert.Equal(HeroUnlockCriteria.LevelBased, Heroes.GetUserUnlockMeta(2).unlockCriteria);
        // Out-of-range indexes give null rather than throwing.
        Assert.Null(Heroes.GetUserStats(4));
        Assert.Null(Heroes.GetUserUnlockMeta(-1));
        Assert.True(Heroes.IsUserHeroUnlocked(0));
        Assert.False(Heroes.IsUserHeroUnlocked(1));
        Assert.False(Heroes.IsUserHeroUnlocked(4));
        Assert.Equal(1, Heroes.GetUnlockedHeroCount());
        // The count follows the saved prefs flag at once.
        PlayerPrefs.SetInt("_isHeroUnlocked2", 1);
        Assert.Equal(2, Heroes.GetUnlockedHeroCount());
    }

    [Fact]
    public void ASecondInstanceDestroysItself()
    {
        UIManager firstUI = UI;
        UserHeroController firstHeroes = Heroes;
        GameObject second = new GameObject("Second");
        second.AddComponent<UIManager>();
        // Adding a second instance destroys its GameObject, and Unity's overloaded == makes a
        // destroyed object compare equal to null.
        Assert.True(second == null);
        second = new GameObject("Second");
        second.AddComponent<UserHeroController>();
        Assert.True(second == null);
        Assert.Same(firstUI, UI);
        Assert.Same(firstHeroes, Heroes);
    }
}
