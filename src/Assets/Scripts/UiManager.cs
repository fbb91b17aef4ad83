/*
 * Shows or hides each of three panels. The fields must be assigned before any call, since each
 * method uses its panel directly.
 */
using UnityEngine;

public class UiManager : MonoBehaviour
{
    public GameObject levelCompleteUI;
    public GameObject gameOverUI;
    public GameObject pausedUI;

    public void ShowLevelCompleteUI(bool show)
    {
        levelCompleteUI.SetActive(show);
    }

    public void ShowGameOverUI(bool show)
    {
        gameOverUI.SetActive(show);
    }

    public void ShowPausedUI(bool show)
    {
        pausedUI.SetActive(show);
    }
}
