/*
 * Drives the hero selection screen by cycling through hero models found under the object tagged
 * "UserHeroesRepo". It shows only the current model, toggles the select and unlock buttons, and
 * stores the choice in UIManager once the hero is unlocked. Unlocking goes through
 * UserHeroController, and cash upgrades for clip size and zoom are stored per hero in PlayerPrefs.
 * Whenever cash runs short, a popup offers a rewarded video that credits PlayerCash. Update
 * redraws the upgrade prices and bars from PlayerPrefs every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserHeroSelection : MonoBehaviour
{
    [SerializeField]
    private GameObject unlockButton = null;
    [SerializeField]
    private Button selectButton = null;
    public Image clipSize;
    public Image zoom;
    public Text clipprice;
    public Text zoomPrice;
    /// <summary>
    /// Filled from the repository's children in hierarchy order, so child i must be the hero
    /// described by entry i in UserHeroController.
    /// </summary>
    private GameObject[] userHeroes;
    public Text unlockPrice;

    private int selectedHero;

    /// <summary>
    /// Indexed by the hero's current upgrade level, which runs from 0 to 2.
    /// </summary>
    public int[] priceForUpgradeClip;
    public int[] priceForUpgradeZoom;

    public GameObject upBtnClip;
    public GameObject upBtnZoom;

    private void Awake()
    {

        InitHeroReferences();
    }

    private void OnEnable()
    {
        if (PlayerPrefs.HasKey("Init"))
        {
            for (int i = 0; i < userHeroes.Length; i++)
            {
                PlayerPrefs.SetInt("upgradeValClip" + i, 0);
                PlayerPrefs.SetInt("upgradeValZoom" + i, 0);
                PlayerPrefs.SetInt("Init", 1);
            }
        }


        // Both branches end with the stored hero index, which is 0 when nothing is saved.
        if (UIManager.SharedInstance.CurrentSelectedHero != 0)
        {
            selectedHero = UIManager.SharedInstance.CurrentSelectedHero;
        }
        else
        {
            selectedHero = 0;
        }

        ShowSelectedHero();

        // Shows the repository object holding the models while this screen is active; OnDisable
        // hides it again.
        if (userHeroes[0] != null)
        {
            userHeroes[0].transform.parent.gameObject.SetActive(true);
        }

        // Looks up Camera.main on each enable, so the canvas follows the camera of whichever scene
        // is current.
        this.transform.root.GetComponent<Canvas>().worldCamera = Camera.main;
    }

    private void OnDisable()
    {
        if (userHeroes[0] != null)
        {
            userHeroes[0].transform.parent.gameObject.SetActive(false);
        }
    }

    public void OnNextHeroClicked()
    {
        // Wraps in both directions: with 4 heroes, next from 3 gives 0, and previous from 0 gives
        // 3.
        selectedHero++;
        if (selectedHero >= userHeroes.Length)
        {
            selectedHero = 0;
        }

        ShowSelectedHero();
    }

    public void OnPreviousHeroClicked()
    {
        selectedHero--;

        if (selectedHero < 0)
        {
            selectedHero = userHeroes.Length - 1;
        }

        ShowSelectedHero();

        if (UserHeroController.SharedInstance.IsUserHeroUnlocked(selectedHero))
        {
            UIManager.SharedInstance.CurrentSelectedHero = selectedHero;
        }
    }

    public void OnHeroUnlockClicked()
    {
        HeroUnlockCriteria criteria;
        bool isUnlockSuccess = UserHeroController.SharedInstance.UnlockUserHero(selectedHero, out criteria);

        if (!isUnlockSuccess)
        {
            // Only a cash shortfall gets a popup. Both and IAP failures have already started a
            // store purchase inside UnlockUserHero.
            if (criteria == HeroUnlockCriteria.VirtualCurrency)
            {
                GenericPopup.SharedInstance.Create(
                    "Out of Cash!",
                    "You don't have enough cash to unlock it!\nGet Some free cash.",
                    "Cancel",
                    (popup) =>
                    {
                        Destroy(popup);
                    },
                    "Watch Video",
                    (popup) =>
                    {
                        AdsManager.SharedInstance.OnRewardedVideoCompleted = (reward) =>
                        {
                            UIManager.SharedInstance.PlayerCash += reward;
                        };

                        // The popup closes only when ShowRewardedVideo returns true, so it stays
                        // up if no video could be started.
                        if (AdsManager.SharedInstance.ShowRewardedVideo())
                        {
                            Destroy(popup);
                        }
                    },
                    string.Empty, null);
            }
            else if (criteria == HeroUnlockCriteria.LevelBased)
            {

            }
        }
    }

    private void InitHeroReferences()
    {
        // If no tagged object exists, userHeroes stays null.
        GameObject heroRepo = GameObject.FindGameObjectWithTag("UserHeroesRepo");

        if (heroRepo != null)
        {
            Transform heroRepoTransform = heroRepo.transform;

            userHeroes = new GameObject[heroRepoTransform.childCount];

            for (int i = 0; i < userHeroes.Length; i++)
            {
                userHeroes[i] = heroRepoTransform.GetChild(i).gameObject;
            }
        }
    }

    public void ShowSelectedHero()
    {
        // Unity objects compare equal to null once destroyed, so a model lost in a scene change
        // triggers a fresh lookup.
        if (userHeroes[0] == null)
        {
            InitHeroReferences();
        }

        for (int i = 0; i < userHeroes.Length; i++)
        {
            if (selectedHero == i)
            {
                userHeroes[i].SetActive(true);
            }
            else
            {
                userHeroes[i].SetActive(false);
            }
        }

        // An unlocked hero shows Select and a locked one shows Unlock, so exactly one of the two
        // buttons is visible.
        if (UserHeroController.SharedInstance.IsUserHeroUnlocked(selectedHero))
        {
            selectButton.gameObject.SetActive(true);
            unlockButton.SetActive(false);
        }
        else
        {
            selectButton.gameObject.SetActive(false);
            unlockButton.SetActive(true);
        }

        // Only unlocked heroes are saved, so browsing past a locked hero keeps the last unlocked
        // choice.
        if (UserHeroController.SharedInstance.IsUserHeroUnlocked(selectedHero))
        {
            UIManager.SharedInstance.CurrentSelectedHero = selectedHero;
        }

        unlockPrice.text = "Price: $" + UserHeroController.SharedInstance.GetUserUnlockMeta(selectedHero).primaryUnlockValue.ToString();
    }

    private void Update()
    {
        // Level 2 is treated as the maximum, and its price label and upgrade button are hidden.
        if (PlayerPrefs.GetInt("upgradeValClip" + selectedHero, 0) == 2)
        {
            clipprice.gameObject.SetActive(false);
            upBtnClip.SetActive(false);
        }
        else
        {
            clipprice.gameObject.SetActive(true);
            upBtnClip.SetActive(true);
        }


        if (PlayerPrefs.GetInt("upgradeValZoom" + selectedHero, 0) == 2)
        {
            zoomPrice.gameObject.SetActive(false);
            upBtnZoom.SetActive(false);
        }
        else
        {
            zoomPrice.gameObject.SetActive(true);
            upBtnZoom.SetActive(true);
        }


        // The arrays are read at the stored level even at the maximum, so each price array needs
        // at least three entries.
        clipprice.text = "$" + priceForUpgradeClip[PlayerPrefs.GetInt("upgradeValClip" + selectedHero, 0)];
        zoomPrice.text = "$" + priceForUpgradeZoom[PlayerPrefs.GetInt("upgradeValZoom" + selectedHero, 0)];
        // The bars fill by level over 2, so levels 0, 1 and 2 give 0, 0.5 and 1.
        clipSize.fillAmount = PlayerPrefs.GetInt("upgradeValClip" + selectedHero, 0) / 2f;
        zoom.fillAmount = PlayerPrefs.GetInt("upgradeValZoom" + selectedHero, 0) / 2f;
    }

    public void UpgradeClipSize()
    {

        // Charges the price at the current level and then raises the level. For example, with
        // prices {100, 250, 0}, level 0 and 300 cash, cash becomes 200 and the level becomes 1.
        if (priceForUpgradeClip[PlayerPrefs.GetInt("upgradeValClip" + selectedHero, 0)] <= UIManager.SharedInstance.PlayerCash)
        {
            UIManager.SharedInstance.PlayerCash = UIManager.SharedInstance.PlayerCash - priceForUpgradeClip[PlayerPrefs.GetInt("upgradeValClip" + selectedHero, 0)];
            PlayerPrefs.SetInt("upgradeValClip" + selectedHero, PlayerPrefs.GetInt
                ("upgradeValClip" + selectedHero, 0) + 1);
        }
        else
        {
            GenericPopup.SharedInstance.Create(
                "Out of Cash!",
                "You don't have enough cash to upgrade it!\nGet Some free cash.",
                "Cancel",
                (popup) =>
                {
                    Destroy(popup);
                },
                "Watch Video",
                (popup) =>
                {
                    AdsManager.SharedInstance.OnRewardedVideoCompleted = (reward) =>
                    {
                        UIManager.SharedInstance.PlayerCash += reward;
                    };

                    if (AdsManager.SharedInstance.ShowRewardedVideo())
                    {
                        Destroy(popup);
                    }
                },
                string.Empty, null);
        }
    }

    public void UpgradeZoom()
    {
        // Same flow as the clip upgrade, but reading the zoom prices and the "upgradeValZoom" key.
        if (priceForUpgradeZoom[PlayerPrefs.GetInt("upgradeValZoom" + selectedHero, 0)] <= UIManager.SharedInstance.PlayerCash)
        {
            UIManager.SharedInstance.PlayerCash = UIManager.SharedInstance.PlayerCash - priceForUpgradeZoom[PlayerPrefs.GetInt("upgradeValZoom" + selectedHero, 0)];
            PlayerPrefs.SetInt("upgradeValZoom" + selectedHero, PlayerPrefs.GetInt
                ("upgradeValZoom" + selectedHero, 0) + 1);
        }
        else
        {
            GenericPopup.SharedInstance.Create(
                "Out of Cash!",
                "You don't have enough cash to upgrade it!\nGet Some free cash.",
                "Cancel",
                (popup) =>
                {
                    Destroy(popup);
                },
                "Watch Video",
                (popup) =>
                {
                    AdsManager.SharedInstance.OnRewardedVideoCompleted = (reward) =>
                    {
                        UIManager.SharedInstance.PlayerCash += reward;
                    };

                    if (AdsManager.SharedInstance.ShowRewardedVideo())
                    {
                        Destroy(popup);
                    }
                },
                string.Empty, null);
        }
    }
}
