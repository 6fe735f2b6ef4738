// Stand-in for the ad service: no ad network is reached and no real ad shows; each call only logs what
// would show, and a rewarded video completes at once with the reward set on it in the scene.
using System;
using UnityEngine;

/// <summary>
/// The ad placements that the menus name.
/// </summary>
public enum Location
{
    MainMenu,
    PlayNext,
    Back,
    Paused,
    LevelClear,
    LevelFailed
}

public class AdsManager : MonoBehaviour
{
    public int rewardAmount;
    public Action<int> OnRewardedVideoCompleted;

    private static AdsManager _instance = null;
    public static AdsManager SharedInstance
    {
        get
        {
            return _instance;
        }
    }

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

    public bool ShowRewardedVideo()
    {
        Debug.Log("AdsManager: rewarded video of " + rewardAmount);
        if (OnRewardedVideoCompleted != null)
        {
            OnRewardedVideoCompleted(rewardAmount);
        }
        return true;
    }

    public void ShowBanner(Location location)
    {
        Debug.Log("AdsManager: banner at " + location);
    }

    public void ShowAds(Location location)
    {
        Debug.Log("AdsManager: interstitial at " + location);
    }

    public void ShowMoreGames()
    {
        Debug.Log("AdsManager: more games");
    }
}
