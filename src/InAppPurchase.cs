/*
 * Runs a car showroom menu: one car from Cars is shown at a time, the camera glides toward that
 * car's playerPosition while looking at it, and the car slowly spins. Next and Prev cycle the
 * shown car and choose between the Buy and Play buttons from a per-car PlayerPrefs flag keyed by
 * the car GameObject's name. Cash lives in the PlayerPrefs key "Score", with totalScore as a
 * cached copy; car purchases, bullet buys and the rewarded-video bonus all read and rewrite that
 * key. Mode, behaviour and steering choices are stored in PlayerPrefs or RCC_Settings, and
 * PlayLevel then saves the car index and loads the next scene.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EasyRoads3D;
public class InAppPurchase : MonoBehaviour
{
    private RCC_Settings RCCSettingsInstance;

    /// <summary>
    /// Fetches RCC_Settings.Instance on first use and caches it, so Tilt, Stearing and Buttons all
    /// write to the same settings object.
    /// </summary>
    private RCC_Settings RCCSettings
    {
        get
        {
            if (RCCSettingsInstance == null)
            {
                RCCSettingsInstance = RCC_Settings.Instance;
            }

            return RCCSettingsInstance;
        }
    }

    int PlayerPurchased;
    /// <summary>
    /// One showroom entry: the model to show, its info panel, display name, price, and the
    /// transform the camera moves to when viewing it. Of these, only item, itemInfo_pnl, name,
    /// price and playerPosition are read in this class.
    /// </summary>
    [Serializable]
    public class IAP
    {
        public GameObject item;
        public GameObject itemInfo_pnl;
        public string name;
        public int price;
        public float speed;
        public float accelration;
        public float carBreak;
        public float torque;
        public float suspenssion;
        public Transform playerPosition;
    }

    /// <summary>
    /// CarsIndex indexes this array. Every entry needs item, itemInfo_pnl and playerPosition
    /// assigned, because Start, Update and Next/Prev use them without null checks.
    /// </summary>
    public IAP[] Cars = new IAP[2];
    public GameObject[] SelectedIcon = new GameObject[4];

    /// <summary>
    /// Index of the shown car, kept in 0..Cars.Length-1 by the wraparound in Next and Prev.
    /// </summary>
    int CarsIndex;

    [Header("GUI")]
    [Space(10f)]
    public GameObject BuyButton;

    public GameObject itemPrice_pnl;

    public GameObject PlayButton;
    public GameObject BuyCanvas;
    public GameObject NotEnough;

    /// <summary>
    /// Cached copy of PlayerPrefs "Score". Buy compares the price against this copy.
    /// </summary>
    int totalScore;

    public GameObject In_AppPurchasePnl;

    int bullets;

    public GameObject setting_pnl, setting_btn;
    bool setting_bool;

    public AudioClip Sound_Touch, Sound_PickUp, inAppSound;

    public Text Text_Cash;

    public Text nameTxt;

    public Text priceTxt;

    public Text speedTxt;
    AudioSource audioSource;
    AudioSource[] allAudioSources;
    public Button volumeBtn;
    public Sprite[] volImg;
    public Button Tilt_btn, Steering_btn, Menul_btn;
    public Button Drift_btn, Racing_btn;
    public Button freeMode_btn, stunts_btn;
    int bulletPrice;
    public int VidoeWatchBonus = 500;
    public string levelToLoad = "MainScene";
    /// <summary>
    /// Set by FreeMode or StuntMode. PlayLevel treats any other value, including null before either
    /// button is pressed, the same as stunt mode.
    /// </summary>
    public string gameMode;
    public Slider speedOfCar, BrakeOfCar, AccelerationOfCar, TorqueOfCar, suspensionOfCar;

    public GameObject camera;
	void Awake () {
        audioSource = GetComponent<AudioSource>();
	}

	// Use this for initialization
	void Start () {
        // Restores normal time so that FixedUpdate's spin and physics steps run when this scene
        // opens.
        Time.timeScale = 1;
        bullets = 0;
        CarsIndex = 0;
        bulletPrice = 250;
        // Snaps the camera to the first car at once. Update then only lerps it between cars.
        camera.transform.position = Cars[CarsIndex].playerPosition.transform.position;
        Cars[CarsIndex].item.SetActive(true);
        Cars[CarsIndex].itemInfo_pnl.SetActive(true);
        nameTxt.text = Cars[CarsIndex].name;
        priceTxt.text = "$: " + Cars[CarsIndex].price;
        PlayerPrefs.SetInt("CarIndex", CarsIndex);
        totalScore = PlayerPrefs.GetInt("Score");
        Text_Cash.text = "$: " + totalScore;
        // Marks the first car as owned, so Next and Prev show Play rather than Buy when they reach
        // it.
        PlayerPrefs.SetInt(Cars[0].item.name, 1);
    }
    
    // Update is called once per frame
    void Update ()
    {
        camera.transform.LookAt(Cars[CarsIndex].item.transform);

        // Uses a fixed factor with no deltaTime, so each frame covers 5% of the remaining gap. For
        // example, 10 units away becomes 9.5 units after one frame and about 6 units after ten
        // frames.
        camera.transform.position = Vector3.Lerp(camera.transform.position, Cars[CarsIndex].playerPosition.position, 0.05f);
    }
   
    private void FixedUpdate()
    {
       
        // While the right mouse button is held, the car turns by -100 times the vertical mouse
        // delta. Otherwise it auto-spins 0.1 degrees each fixed step.
        if (Input.GetMouseButton(1))
        {
            Cars[CarsIndex].item.transform.Rotate(0, smoothedOrbitX * Input.GetAxis("Mouse Y"), 0);
        }
        else
        {
            Cars[CarsIndex].item.transform.Rotate(0, (0.1f), 0);
        }
    }

    float smoothedOrbitX = -100f;
    float smoothedOrbitY = 5f;
    public void PlaySound()
    {
        audioSource.PlayOneShot(Sound_Touch);
    }
    public void Next()
    {
       
        PlaySound();
        Cars[CarsIndex].item.SetActive(false);
        Cars[CarsIndex].itemInfo_pnl.SetActive(false);
        CarsIndex++;
        // Wraps past the end. With two cars, index 1 becomes 2 and then resets to 0.
        if (CarsIndex > Cars.Length - 1)
        {
            CarsIndex = 0;
        }
        Cars[CarsIndex].item.SetActive(true);
        Cars[CarsIndex].itemInfo_pnl.SetActive(true);
        nameTxt.text = Cars[CarsIndex].name;
        priceTxt.text = "$: " + Cars[CarsIndex].price;

        // GetInt returns 0 for a missing key, so any car never bought gets the Buy button and
        // price panel.
        if (PlayerPrefs.GetInt(Cars[CarsIndex].item.name) == 0)
        {
            BuyButton.SetActive(true);
            itemPrice_pnl.SetActive(true);
            PlayButton.SetActive(false);
        }
        else
        {
            BuyButton.SetActive(false);
            itemPrice_pnl.SetActive(false);
            PlayButton.SetActive(true);
            // Owned cars show no price.
            priceTxt.text = string.Empty;
        }
    }
    public void Prev()
    {
        PlaySound();
        Cars[CarsIndex].item.SetActive(false);
        Cars[CarsIndex].itemInfo_pnl.SetActive(false);
        CarsIndex--;
        // Wraps before the start. Index 0 becomes -1 and then resets to the last car.
        if (CarsIndex < 0)
        {
            CarsIndex = (Cars.Length - 1);
        }
        Cars[CarsIndex].item.SetActive(true);
        Cars[CarsIndex].itemInfo_pnl.SetActive(true);
        nameTxt.text = Cars[CarsIndex].name;
        priceTxt.text = "$: " + Cars[CarsIndex].price;

        if (PlayerPrefs.GetInt(Cars[CarsIndex].item.name) == 0)
        {
            BuyButton.SetActive(true);
            itemPrice_pnl.SetActive(true);
            PlayButton.SetActive(false);
        }
        else
        {
            BuyButton.SetActive(false);
            itemPrice_pnl.SetActive(false);
            PlayButton.SetActive(true);
            priceTxt.text = string.Empty;
        }

    }
    public void Buy()
    {
        PlaySound();
        // Compares against the cached totalScore. For example, with 300 cash and a price of 500,
        // NotEnough opens, and from there WatchVideo_Yes or WatchVideo_Cancel continue.
        if (totalScore >= Cars[CarsIndex].price)
        {
            // Only opens the confirmation. No cash moves until Buy_Yes runs, and Buy_No restores
            // the hidden button and panel.
            BuyCanvas.SetActive(true);
            BuyButton.SetActive(false);
            itemPrice_pnl.SetActive(false);
            priceTxt.text = string.Empty;
        }
        else if (totalScore < Cars[CarsIndex].price)
        {
            NotEnough.SetActive(true);
        }
        

    }
    public void Buy_Yes()
    {
        PlaySound();
        // Rereads Score from PlayerPrefs, subtracts the shown car's price and writes the result
        // back. For example, 1200 with a price of 500 leaves 700, which is then reloaded into the
        // cache and label.
        totalScore = PlayerPrefs.GetInt("Score");
        print(Cars[CarsIndex].price);
        PlayerPrefs.SetInt("Score", (totalScore - Cars[CarsIndex].price));
        totalScore = PlayerPrefs.GetInt("Score");
        Text_Cash.text = totalScore.ToString();
        BuyCanvas.SetActive(false);
        // Sets the ownership flag that Next and Prev test, so this car shows Play from now on.
        PlayerPrefs.SetInt(Cars[CarsIndex].item.name, 1);
    }
    public void Buy_No()
    {
        PlaySound();
        BuyCanvas.SetActive(false);
        BuyButton.SetActive(true);
        itemPrice_pnl.SetActive(true);
    }
    public void WatchVideo_Yes()
    {
        PlaySound();
        ShowAd("rewardedVideo");
    }
    public void WatchVideo_Cancel()
    {
        PlaySound();
        NotEnough.SetActive(false);
    }
    public void FreeMode()
    {
        gameMode = "FreeMode";
        freeMode_btn.interactable = false;
        stunts_btn.interactable = true;
    }
    public void StuntMode()
    {
        gameMode = "StuntMode";
        freeMode_btn.interactable = true;
        stunts_btn.interactable = false;
    }
    public void Racing()
    {
        // Racing and Drifting store 1 or 2 under "CarBehaviour" and disable the chosen button
        // while enabling the other.
        PlayerPrefs.SetInt("CarBehaviour", 1);
        Racing_btn.interactable = false;
        Drift_btn.interactable = true;
    }
    public void Drifting()
    {
        PlayerPrefs.SetInt("CarBehaviour", 2);
        Racing_btn.interactable = true;
        Drift_btn.interactable = false;
    }
    
    public void PlayLevel()
    {   
        // "FreeMode" stores gameMode 1 and loads "Loading". Every other value stores 2 and loads
        // "LevelSelection". Unity finishes a LoadScene call on a later frame, so the CarIndex
        // write that follows still happens in this scene.
        if (gameMode=="FreeMode")
        {
            PlayerPrefs.SetInt("gameMode", 1);
            SceneManager.LoadScene("Loading");
            PlayerPrefs.SetInt("CarIndex", CarsIndex);
        }
        else if (gameMode == "StuntMode")
        {
            PlayerPrefs.SetInt("gameMode", 2);
            SceneManager.LoadScene("LevelSelection");
			PlayerPrefs.SetInt("CarIndex", CarsIndex);
        }
        else
        {
            PlayerPrefs.SetInt("gameMode", 2);
            SceneManager.LoadScene("LevelSelection");
			PlayerPrefs.SetInt("CarIndex", CarsIndex);
        }

    }
    public void Setting()
    {
        // Each call flips the settings panel between shown and hidden.
        setting_bool = !setting_bool;
        setting_pnl.SetActive(setting_bool);
    }
    public void triggerAudio()
    {
        // Any volume above zero counts as on. volImg needs at least two sprites: index 0 is shown
        // when muted and index 1 when sound is on.
        if (AudioListener.volume > 0)
        {
            AudioListener.volume = 0;
            volumeBtn.GetComponent<UnityEngine.UI.Image>().sprite = volImg[0];
        }
        else
        {
            AudioListener.volume = 1;
            volumeBtn.GetComponent<UnityEngine.UI.Image>().sprite = volImg[1];
        }
    }
    //----------------------------------------Stop All Audio----------------------
    public void StopAllAudio()
    {
        // Stops every AudioSource that FindObjectsOfType returns, which includes only active
        // objects.
        allAudioSources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
        foreach (AudioSource audioS in allAudioSources)
        {
            audioS.Stop();
        }

    }
    //------------------------------ Home Button----------------------
    public void HomeButton()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void QuitGame()
    {
        Application.Quit();
    }
    /// <summary>
    /// Adds the bonus to the stored Score, for example 100 + 500 = 600, and refreshes the cache and
    /// label. It then reports the bonus through firebase.f_base, which is set only once a firebase
    /// component's Start has run.
    /// </summary>
    public void ifVideoWatched() {
        totalScore = PlayerPrefs.GetInt("Score");
        PlayerPrefs.SetInt("Score", (totalScore + VidoeWatchBonus));
        totalScore = PlayerPrefs.GetInt("Score");
        Text_Cash.text = totalScore.ToString();
        NotEnough.SetActive(false);
		firebase.f_base.AnalyticsProgress (VidoeWatchBonus);
    }
    public void ifVideoNotWatched()
    {
       
        NotEnough.SetActive(false);
	
    }
    public void BulletIncrease(int bullet)
    {
       
        // Each call costs a fixed 250, whatever the bullet count. For example, Score 1000 becomes
        // 750 and bullets grows by the argument.
        if (PlayerPrefs.GetInt("Score") >= bulletPrice)
        {
            PlaySound();
            
            bullets =bullets+bullet;
            int newScore=PlayerPrefs.GetInt("Score") - bulletPrice;
            PlayerPrefs.SetInt("Score", newScore);
            Text_Cash.text = newScore.ToString();
        }
        else if (PlayerPrefs.GetInt("Score") < bulletPrice)
        {
            PlaySound();
            print("You Have Not Enough Money");
            NotEnough.SetActive(true);
        }
        
    }
    public void UpdateCarShowStatus()
    {
		// Requires an RCC_CarControllerV3 on the shown car, and shows its maxspeed.
		speedTxt.text = Cars [CarsIndex].item.GetComponent<RCC_CarControllerV3> ().maxspeed.ToString();
    }
    public void rateUrl()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
    }
    public void ShowAd(string zone = "rewardedVideo")
    {

        ShowOptions options = new ShowOptions();
        options.resultCallback = AdCallbackhanler;
        // If the zone is not ready, no ad is shown and no callback fires, so the NotEnough panel
        // stays open.
        if (Advertisement.IsReady(zone))
        {
            Advertisement.Show(zone, options);
        }

    }
    /// <summary>
    /// Finished grants the bonus through ifVideoWatched. Skipped and Failed only close the
    /// NotEnough panel, with no reward.
    /// </summary>
    void AdCallbackhanler(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                ifVideoWatched();
                break;
            case ShowResult.Skipped:
                Debug.Log("Ad Skipped");
                ifVideoNotWatched();
                break;
            case ShowResult.Failed:
                Debug.Log("Ad failed");
                ifVideoNotWatched();
                break;
        }
      
    }
    /// <summary>
    /// Tilt, Stearing and Buttons each set the two RCC steering flags: accelerometer only, steering
    /// wheel only, or neither. Each disables its own button and calls PlayLevel straight away, so
    /// choosing a steering mode also starts the game.
    /// </summary>
    public void Tilt()
    {
        RCCSettings.useAccelerometerForSteering = true;
        RCCSettings.useSteeringWheelForSteering = false;
        Tilt_btn.interactable = false;
        Steering_btn.interactable = true;
        Menul_btn.interactable = true;
        PlayLevel();

    }
    public void Stearing()
    {
        RCCSettings.useSteeringWheelForSteering = true;
        RCCSettings.useAccelerometerForSteering = false;
        Tilt_btn.interactable = true;
        Steering_btn.interactable = false;
        Menul_btn.interactable = true;
        PlayLevel();

    }
    public void Buttons()
    {
        RCCSettings.useSteeringWheelForSteering = false;
        RCCSettings.useAccelerometerForSteering = false;
        Tilt_btn.interactable = true;
        Steering_btn.interactable = true;
        Menul_btn.interactable = false;
        PlayLevel();
    }
}
