/*
 * Holds per-hero stats and unlock rules and decides whether each hero is available. Heroes are
 * identified by array index, and the same index is used for the PlayerPrefs flag "_isHeroUnlocked"
 * plus index. Unlocking spends cash through UIManager.PlayerCash, starts a store purchase, or
 * checks UIManager.UnlockedLevelNumber. A success sets the flag and refreshes any active selection
 * screen.
 */
using UnityEngine;

[System.Serializable]
public class UserHeroStats
{
    public int clipSize;
    public float zoom;
}

/// <summary>
/// How a locked hero is unlocked: cash, a store purchase, cash else a purchase, or a reached level.
/// </summary>
public enum HeroUnlockCriteria
{
    VirtualCurrency,
    IAP,
    Both,
    LevelBased
}

[System.Serializable]
public class UserHeroMetadata
{
    public bool isLocked;
    public HeroUnlockCriteria unlockCriteria;
    public int primaryUnlockValue;
    public int secondaryUnlockValue;
}

public class UserHeroController : MonoBehaviour
{
    /// <summary>
    /// Both arrays are indexed by hero number and must line up with the order of heroes on the
    /// selection screen. Out-of-range indexes return null or false instead of throwing.
    /// </summary>
    [SerializeField]
    private UserHeroStats[] userStats = null;
    [SerializeField]
    private UserHeroMetadata[] userHeroUnlockMeta = null;

    private static UserHeroController _controller = null;

    public static UserHeroController SharedInstance
    {
        get
        {
            return _controller;
        }
    }

    private void Awake()
    {
        if (_controller == null)
        {
            _controller = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            DestroyImmediate(this.gameObject);
        }
    }

    public UserHeroStats GetUserStats(int index)
    {
        if (index >= 0 && index < userStats.Length)
        {
            return userStats[index];
        }

        return null;
    }

    public UserHeroMetadata GetUserUnlockMeta(int index)
    {
        if (index >= 0 && index < userHeroUnlockMeta.Length)
        {
            return userHeroUnlockMeta[index];
        }

        return null;
    }

    public bool IsUserHeroUnlocked(int index)
    {
        if (index >= 0 && index < userHeroUnlockMeta.Length)
        {
            // A hero counts as unlocked either when it was never marked locked in the inspector,
            // or when the saved flag equals 1.
            return !userHeroUnlockMeta[index].isLocked || (PlayerPrefs.GetInt("_isHeroUnlocked" + index, 0) == 1);
        }
        else
        {
            return false;
        }
    }

    public int GetUnlockedHeroCount()
    {
        int unlocked = 0;
        for (int i = 0; i < userHeroUnlockMeta.Length; i++)
        {
            if (IsUserHeroUnlocked(i))
            {
                unlocked++;
            }
        }
        return unlocked;
    }

    /// <summary>
    /// The out value carries the hero's own unlock criteria only when the hero is in range and
    /// still locked. If the index is out of range or the hero is already unlocked, it returns false
    /// with Both, which is the value the bottom lines set.
    /// </summary>
    public bool UnlockUserHero(int index, out HeroUnlockCriteria failedCriteria)
    {
        if (index >= 0 && index < userHeroUnlockMeta.Length)
        {
            UserHeroMetadata heroMeta = userHeroUnlockMeta[index];

            if (heroMeta.isLocked && !IsUserHeroUnlocked(index))
            {
                failedCriteria = heroMeta.unlockCriteria;

                switch (heroMeta.unlockCriteria)
                {
                    case HeroUnlockCriteria.VirtualCurrency:
                        {
                            if (heroMeta.primaryUnlockValue <= UIManager.SharedInstance.PlayerCash)
                            {
                                // For example, a price of 500 with 800 cash leaves 300 and unlocks
                                // the hero. With 400 cash it returns false and nothing is spent.
                                UIManager.SharedInstance.PlayerCash -= heroMeta.primaryUnlockValue;
                                OnUserHeroUnlockedSuccessfully(index);
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    case HeroUnlockCriteria.IAP:
                        {
                            // primaryUnlockValue is cast to a product enum value here. The method
                            // reports false right after starting the purchase, because nothing is
                            // unlocked on this path.
                            IAPController.SharedInstance.PurchaseNonConsumableProduct((IAPController.NonConsumableProduct)heroMeta.primaryUnlockValue);
                            return false;
                        }
                    case HeroUnlockCriteria.Both:
                        {
                            if (heroMeta.primaryUnlockValue <= UIManager.SharedInstance.PlayerCash)
                            {
                                UIManager.SharedInstance.PlayerCash -= heroMeta.primaryUnlockValue;
                                OnUserHeroUnlockedSuccessfully(index);
                                return true;
                            }
                            else
                            {
                                // When cash falls short, the purchase uses secondaryUnlockValue
                                // instead, so a Both hero needs a cash price in primary and a
                                // product in secondary.
                                IAPController.SharedInstance.PurchaseNonConsumableProduct((IAPController.NonConsumableProduct)heroMeta.secondaryUnlockValue);
                                return false;
                            }
                        }
                    case HeroUnlockCriteria.LevelBased:
                        {
                            // No cash is spent. For example, a requirement of 3 with
                            // UnlockedLevelNumber 4 unlocks the hero, while a requirement of 5
                            // fails.
                            if (heroMeta.primaryUnlockValue <= UIManager.SharedInstance.UnlockedLevelNumber)
                            {
                                OnUserHeroUnlockedSuccessfully(index);
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    // An unlisted criteria value breaks out to the shared failure below, which
                    // overwrites the out value with Both.
                    default:
                        {
                            break;
                        }
                }
            }
        }

        failedCriteria = HeroUnlockCriteria.Both;
        return false;
    }

    /// <summary>
    /// Public so other code can mark a hero unlocked; an out-of-range index is ignored.
    /// </summary>
    public void OnUserHeroUnlockedSuccessfully(int index)
    {
        if (index >= 0 && index < userHeroUnlockMeta.Length)
        {
            PlayerPrefs.SetInt("_isHeroUnlocked" + index, 1);

            // FindObjectOfType returns only an active instance, so the refresh happens only while
            // the selection screen is open.
            UserHeroSelection userSelection = GameObject.FindObjectOfType<UserHeroSelection>();

            if (userSelection != null)
            {
                userSelection.ShowSelectedHero();
            }
        }
    }
}
