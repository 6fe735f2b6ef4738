/*
 * Runs the persistent menu and in-game UI layer: one surviving instance switches between menu
 * panels, loads scenes behind a loading panel, and pauses or resumes play through Time.timeScale.
 * Player cash, the selected hero and the highest unlocked level live in PlayerPrefs, and other
 * components read and change them through SharedInstance. Button handlers move the player forward
 * from the main menu to hero selection, then to levels, then to the gameplay scene. From the
 * pause, clear and failed panels they go back to the menu or reload the gameplay scene. Most
 * handlers also play a click sound and request an ad at a named Location.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Cleared whenever play is halted (pause, clear, failed) and set only by the resume handler,
    /// so it tracks whether the level clock should run.
    /// </summary>
    public bool isTime = false;
    private static UIManager _instance = null;
    /// <summary>
    /// Holds the instance whose Awake ran first; it is null until then, so callers must not use it
    /// earlier.
    /// </summary>
    public static UIManager SharedInstance
    {
        get
        {
            return _instance;
        }
    }

    #region UI Elements
    [SerializeField]
    private GameObject mainMenu;
    [SerializeField]
    private GameObject userHeroSelectionMenu;
    [SerializeField]
    private GameObject levelsMenu;
    [SerializeField]
    private GameObject gamePausedMenu;
    [SerializeField]
    private GameObject levelClearMenu;
    [SerializeField]
    private GameObject levelFailedMenu;
    [SerializeField]
    private GameObject gamePlayMenu;
    [SerializeField]
    private GameObject loadingPanel;

    [SerializeField]
    private Text playerCashText;
    #endregion

    public int CurrentSelectedHero
    {
        get
        {
            return PlayerPrefs.GetInt("_selectedUserHero", 0);
        }
        set
        {
            PlayerPrefs.SetInt("_selectedUserHero", value);
        }
    }

    /// <summary>
    /// Every credit or debit should go through this setter, because it both persists the value and
    /// refreshes the label. For example, 1500 is saved and shown as "$1,500" under an en-US
    /// culture, since C0 means currency with no decimals.
    /// </summary>
    public int PlayerCash
    {
        get
        {
            return PlayerPrefs.GetInt("_cash", 0);
        }
        set
        {
            PlayerPrefs.SetInt("_cash", value);

            if (playerCashText != null)
            {
                playerCashText.text = string.Format("{0:C0}", value);
            }
        }
    }

    /// <summary>
    /// The default of 1 means a save with no stored value treats the first level as unlocked.
    /// </summary>
    public int UnlockedLevelNumber
    {
        get
        {
            return PlayerPrefs.GetInt("_lvlUnlocked", 1);
        }
        set
        {
            PlayerPrefs.SetInt("_lvlUnlocked", value);
        }
    }

    /// <summary>
    /// Unlike the properties above, this is kept only in memory and resets to 0 with each new
    /// session.
    /// </summary>
    public int CurrentSelectedLevel { get; set; }

    /// <summary>
    /// The first instance claims the singleton and survives scene loads. Any later copy, such as
    /// one in a reloaded scene, is destroyed at once, so only one set of panels and handlers stays
    /// live.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            DestroyImmediate(this.gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        // Forces a known starting state: only the main menu is visible, whatever was left active
        // in the scene.
        mainMenu.SetActive(true);
        levelsMenu.SetActive(false);
        userHeroSelectionMenu.SetActive(false);
        gamePausedMenu.SetActive(false);
        levelClearMenu.SetActive(false);
        levelFailedMenu.SetActive(false);
        gamePlayMenu.SetActive(false);
        loadingPanel.SetActive(false);
        playerCashText.text = string.Format("{0:C0}", PlayerCash);

        AudioManager.SharedInstance.PlayMenuBGSound(0f);
        AdsManager.SharedInstance.ShowBanner(Location.MainMenu);
    }

    #region Utility Functions
    public void LoadSceneAsync(string sceneName, Action OnSceneLoaded = null)
    {
        StartCoroutine(SceneLoader(sceneName, OnSceneLoaded));
    }

    public void LoadSceneAsync(int sceneBuildIndex, Action OnSceneLoaded = null)
    {
        StartCoroutine(SceneLoader(sceneBuildIndex, OnSceneLoaded));
    }

    /// <summary>
    /// A coroutine, so it must be started with StartCoroutine, as the LoadSceneAsync overloads do.
    /// The panel covers the load, and the callback runs only after the new scene is active. The int
    /// overload below works the same way, using a build index.
    /// </summary>
    IEnumerator SceneLoader(string sceneName, Action OnSceneLoaded)
    {
        this.ShowLoadingPanel();

        // Yielding on the AsyncOperation resumes the coroutine when loading finishes. Because this
        // object is kept across loads, the coroutine is not cut off by the scene change.
        yield return SceneManager.LoadSceneAsync(sceneName);

        this.HideLoadingPanel();

        if (OnSceneLoaded != null)
        {
            OnSceneLoaded();
        }
    }

    IEnumerator SceneLoader(int sceneBuildIndex, Action OnSceneLoaded)
    {
        this.ShowLoadingPanel();

        yield return SceneManager.LoadSceneAsync(sceneBuildIndex);

        this.HideLoadingPanel();

        if (OnSceneLoaded != null)
        {
            OnSceneLoaded();
        }
    }

    public void ShowLoadingPanel()
    {
        loadingPanel.SetActive(true);
    }

    public void HideLoadingPanel()
    {
        loadingPanel.SetActive(false);
    }

    /// <summary>
    /// The activeSelf guard makes repeated calls while the panel is already open do nothing, so the
    /// sound and ad fire once per failure.
    /// </summary>
    public void ShowLevelFailed()
    {
        if (!levelFailedMenu.activeSelf)
        {
            AudioManager.SharedInstance.PlayGameOverSound();
            isTime = false;
            levelFailedMenu.SetActive(true);
            // Freezes time-scaled gameplay under the panel. Each way out of this panel resets the
            // scale to 1 before loading another scene, because the value is global and would carry
            // over.
            Time.timeScale = 0f;
            AdsManager.SharedInstance.ShowAds(Location.LevelFailed);
        }


    }

    public void ShowLevelClear()
    {
        if (!levelClearMenu.activeSelf)
        {
            AudioManager.SharedInstance.PlayGameCompleteSound();
            isTime = false;
            levelClearMenu.SetActive(true);
            // The play count is raised before the rating check so that check sees the finished
            // play. The ad is requested only when ShowRateUsAtLevel(2) returns false, so this path
            // never triggers both.
            RateUs.SharedInstance.GamePlayNumber++;
            if (!RateUs.SharedInstance.ShowRateUsAtLevel(2))
            {
                AdsManager.SharedInstance.ShowAds(Location.LevelClear);
            }
            Time.timeScale = 0f;
        }
    }

    #endregion

    #region Add Levels
    [SerializeField]
    private int numberOfLevels;
    [SerializeField]
    private GameObject levelPrefab;
    [SerializeField]
    private Transform levelsParent;

    /// <summary>
    /// Editor-only helper from the component's context menu that fills the levels list with
    /// numberOfLevels copies named "1", "2" and onward.
    /// </summary>
    [ContextMenu("Init Levels")]
    void InitLevels()
    {
        for (int i = 0; i < numberOfLevels; i++)
        {
            GameObject go = Instantiate(levelPrefab, levelsParent);
            go.name = (i + 1).ToString();
            // Resets scale and position explicitly, so every copy starts at (1,1,1) and (0,0,0) no
            // matter how the prefab was saved.
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
        }
    }
    #endregion

    #region Menu Functions
    [SerializeField]
    private ExitDialog exitPopup;
    public void OnMainMenuExitClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        this.exitPopup.ShowExitDialog();
    }

    public void ToggleExitDialog()
    {
        this.exitPopup.ToggleExitDialog();
    }

    public void OnNoAdsClicked()
    {
        IAPController.SharedInstance.PurchaseNonConsumableProduct(IAPController.NonConsumableProduct.RemoveAds);
    }

    public void OnRestoreClicked()
    {
        IAPController.SharedInstance.RestorePurchases();
    }

    public void OnMainMenuPlayNextClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        mainMenu.SetActive(false);
        userHeroSelectionMenu.SetActive(true);

        AdsManager.SharedInstance.ShowAds(Location.PlayNext);
    }

    public void OnMainMenuMoreGamesClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        AdsManager.SharedInstance.ShowMoreGames();
    }

    public void OnMainMenuEarnCashClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();

        // Assigning the callback replaces any earlier handler, so only this reward credit runs.
        // Going through PlayerCash both saves the new total and updates the label.
        AdsManager.SharedInstance.OnRewardedVideoCompleted = (reward) =>
        {
            PlayerCash += reward;
        };

        AdsManager.SharedInstance.ShowRewardedVideo();
    }

    public void OnMainMenuRateUsClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        RateUs.SharedInstance.ShowRateUs(true);
    }

    public void OnMainMenuLikeUsClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        Application.OpenURL("https://www.facebook.com/examplegamestudio/");
    }

    public void OnLevelsMenuNextClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        levelsMenu.SetActive(false);

        LoadSceneAsync("Game_Play 1");

        gamePlayMenu.SetActive(true);
    }

    public void OnLevelsMenuBackClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        userHeroSelectionMenu.SetActive(true);
        levelsMenu.SetActive(false);

        AdsManager.SharedInstance.ShowAds(Location.Back);
    }

    public void OnUserHeroSelectionNextClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        userHeroSelectionMenu.SetActive(false);
        levelsMenu.SetActive(true);
    }

    public void OnUserHeroSelectionBackClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        mainMenu.SetActive(true);
        userHeroSelectionMenu.SetActive(false);

        AdsManager.SharedInstance.ShowAds(Location.Back);
    }

    public void OnPauseGameClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        // The handlers below for restart, main menu and resume all set the scale back to 1;
        // without that, the next scene would start frozen.
        Time.timeScale = 0f;
        isTime = false;

        gamePausedMenu.SetActive(true);

        AdsManager.SharedInstance.ShowAds(Location.Paused);
    }

    public void OnLevelRestartClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        // Closes every result or pause panel before reloading, so none stays open over the fresh
        // gameplay scene.
        Time.timeScale = 1f;

        gamePausedMenu.SetActive(false);
        levelClearMenu.SetActive(false);
        levelFailedMenu.SetActive(false);

        LoadSceneAsync("Game_Play 1");
    }

    public void OnMainMenuClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();
        Time.timeScale = 1f;

        gamePausedMenu.SetActive(false);
        levelClearMenu.SetActive(false);
        levelFailedMenu.SetActive(false);
        gamePlayMenu.SetActive(false);
        mainMenu.SetActive(true);

        AdsManager.SharedInstance.ShowAds(Location.MainMenu);

        // The menu panel is activated before the load starts, so it is already showing when the
        // scene switch finishes.
        LoadSceneAsync("UI_Scene");
        AudioManager.SharedInstance.PlayMenuBGSound(0f);
    }

    public void OnPauseMenuResumeClicked()
    {
        AudioManager.SharedInstance.PlayButtonClickedSound();

        // Resume is the only place that sets isTime back to true.
        isTime = true;
        Time.timeScale = 1f;

        gamePausedMenu.SetActive(false);
    }

    public void OnLevelClearPlayNextClicked()
    {
        Time.timeScale = 1f;

        AudioManager.SharedInstance.PlayButtonClickedSound();

        // Caps progress at the last level: with 10 levels, level 10 stays 10, and the same
        // gameplay scene is then reloaded.
        if (CurrentSelectedLevel < numberOfLevels)
        {
            CurrentSelectedLevel++;
        }

        levelClearMenu.SetActive(false);
        LoadSceneAsync("Game_Play 1");
    }
    #endregion
}
