/*
 * Drives the main menu: it seeds a starting score once, shows the saved score, toggles global
 * sound, and shows an ad before loading the purchase scene.
 */
using UnityEngine;
using UnityEngine.UI;


using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour {

	AudioSource[] allAudioSources;
	public Button volumeBtn;
	public Sprite[] volImg;
	public	Text totalScore_txt;

	void Start()
	{
		
		// GetInt returns 0 for an unset key, so the 550 score is written only until the Started
		// flag is saved.
		if(PlayerPrefs.GetInt("Started")==0)
		{
			
			PlayerPrefs.SetInt("Score",550);
			print("Something");
			PlayerPrefs.SetInt("Started",1);
		}
		ConsoliAds.Instance.initialize(true);
		totalScore_txt.text = "$: " + PlayerPrefs.GetInt("Score").ToString();

	}


	void Update () {

	}

	public void rateUrl()
	{
		Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.busgame");
	}

	public void triggerAudio()
	{
		// Any volume above zero counts as on, and the sound can only be fully on or off; volImg
		// needs at least two sprites, with index 0 for muted and 1 for sound on.
		if(AudioListener.volume > 0){
			
			AudioListener.volume = 0;
			volumeBtn.GetComponent<Image>().sprite = volImg[0];

		}else
		{
			
			AudioListener.volume = 1;
			volumeBtn.GetComponent<Image>().sprite = volImg[1];
		}
	}

	public void Play()
	{
		ConsoliAds.Instance.ShowInterstitial(0);
		SceneManager.LoadScene ("InAppPurchase");
	}

	public void moregames()
	{
		Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Studio");
	}

	public void QuitGame()
	{
		Application.Quit();
	}
}
