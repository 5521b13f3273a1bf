using UnityEngine;
using UnityEngine.UI;

public class Loading : MonoBehaviour
{
    int levelNo = 0;
    public Slider slider;
    bool trig;
    // Start is called before the first frame update
    void Start()
    {
        levelNo = PlayerPrefs.GetInt("CurrentLevel", 0);

        slider.value = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (!trig)
        {
            slider.value += 10 * Time.deltaTime;
            if (slider.value == 60)
            {
                trig = true;
                // Writes CurrentLevel back, storing 0 if the key was absent. trig ensures
                // MainScene is loaded only once.
                PlayerPrefs.SetInt("CurrentLevel", levelNo);
				Application.LoadLevel ("MainScene");
            }
        }
    }
}
