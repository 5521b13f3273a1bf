using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Level selection screen. Level 1 is always open; completing a level opens the one after it.
/// The game scene holds one too, so that GamePlay.NextLevel reaches it through ins.
/// </summary>
public class LevelManger : MonoBehaviour
{
    public static LevelManger ins;

    void Awake()
    {
        ins = this;
    }

    public void SelectLevel(int level)
    {
        if (level == 1 || PlayerPrefs.GetInt("Unlocked" + level) == 1)
        {
            PlayerPrefs.SetInt("CurrentLevel", level);
            SceneManager.LoadScene("Loading");
        }
    }

    public void LevelCompleted(int stars)
    {
        int level = PlayerPrefs.GetInt("CurrentLevel");
        PlayerPrefs.SetInt("Stars" + level, stars);
        PlayerPrefs.SetInt("Unlocked" + (level + 1), 1);
    }
}
