using UnityEngine;

/// <summary>
/// Sits on the exit dialog itself, which starts hidden in the scene.
/// </summary>
public class ExitDialog : MonoBehaviour
{
    public void ShowExitDialog()
    {
        this.gameObject.SetActive(true);
    }

    public void ToggleExitDialog()
    {
        this.gameObject.SetActive(!this.gameObject.activeSelf);
    }
}
