/*
 * Plays sound through two AudioSources assigned in the scene: the menu clip on musicSource, and
 * the click, game over and game complete clips as one-shots on effectsSource. The first instance
 * to run Awake becomes SharedInstance and is kept across scene loads. SharedInstance stays null
 * until that Awake has run.
 */
using UnityEngine;

/// <summary>
/// Menu music on one source and the one-shot effects on another; sources and clips are set up in the
/// scene.
/// </summary>
public class AudioManager : MonoBehaviour
{
    private static AudioManager _instance = null;
    public static AudioManager SharedInstance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private AudioSource musicSource;
    [SerializeField]
    private AudioSource effectsSource;
    [SerializeField]
    private AudioClip menuBGClip;
    [SerializeField]
    private AudioClip buttonClickedClip;
    [SerializeField]
    private AudioClip gameOverClip;
    [SerializeField]
    private AudioClip gameCompleteClip;

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            // A second copy removes its whole GameObject, not just this component, so other
            // components on that object go with it.
            DestroyImmediate(this.gameObject);
        }
    }

    public void PlayMenuBGSound(float delay)
    {
        musicSource.clip = menuBGClip;
        musicSource.PlayDelayed(delay);
    }

    public void PlayButtonClickedSound()
    {
        effectsSource.PlayOneShot(buttonClickedClip);
    }

    public void PlayGameOverSound()
    {
        effectsSource.PlayOneShot(gameOverClip);
    }

    public void PlayGameCompleteSound()
    {
        effectsSource.PlayOneShot(gameCompleteClip);
    }
}
