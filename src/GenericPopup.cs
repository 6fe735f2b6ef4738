using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes popups from a prefab whose children are, in order, the title text, the message text and three
/// buttons, each with its label text as first child.
/// </summary>
public class GenericPopup : MonoBehaviour
{
    private static GenericPopup _instance = null;
    public static GenericPopup SharedInstance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private GameObject popupPrefab;
    [SerializeField]
    private Transform popupHolder;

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

    /// <summary>
    /// Shows a new popup; each button passes the popup to its action, and a button with an empty label
    /// is hidden.
    /// </summary>
    public void Create(string title, string message,
        string button1, Action<GameObject> onButton1,
        string button2, Action<GameObject> onButton2,
        string button3, Action<GameObject> onButton3)
    {
        GameObject popup = Instantiate(popupPrefab, popupHolder);
        Transform content = popup.transform;
        content.GetChild(0).GetComponent<Text>().text = title;
        content.GetChild(1).GetComponent<Text>().text = message;
        SetButton(content.GetChild(2), popup, button1, onButton1);
        SetButton(content.GetChild(3), popup, button2, onButton2);
        SetButton(content.GetChild(4), popup, button3, onButton3);
        popup.SetActive(true);
    }

    private void SetButton(Transform button, GameObject popup, string label, Action<GameObject> onClick)
    {
        button.gameObject.SetActive(!string.IsNullOrEmpty(label));
        button.GetChild(0).GetComponent<Text>().text = label;
        button.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (onClick != null)
            {
                onClick(popup);
            }
        });
    }
}
