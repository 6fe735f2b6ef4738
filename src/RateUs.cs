using UnityEngine;

/// <summary>
/// Rate prompt; the number of played levels lives in PlayerPrefs under "_gamePlayNumber".
/// </summary>
public class RateUs : MonoBehaviour
{
    private static RateUs _instance = null;
    public static RateUs SharedInstance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private GameObject rateUsDialog;

    public int GamePlayNumber
    {
        get
        {
            return PlayerPrefs.GetInt("_gamePlayNumber", 0);
        }
        set
        {
            PlayerPrefs.SetInt("_gamePlayNumber", value);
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

    public void ShowRateUs(bool show)
    {
        rateUsDialog.SetActive(show);
    }

    /// <summary>
    /// Shows the dialog only when GamePlayNumber equals level, and tells whether it did.
    /// </summary>
    public bool ShowRateUsAtLevel(int level)
    {
        if (GamePlayNumber == level)
        {
            ShowRateUs(true);
            return true;
        }

        return false;
    }
}
