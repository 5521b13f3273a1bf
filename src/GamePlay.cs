/*
 * Runs one level of a bus-driving scene. It reads the chosen level and car from PlayerPrefs,
 * places that car at the level start and types out the level instructions; Play, reached directly
 * or after the countdown started by OK, then hands control to the player. Each frame, Update runs
 * the level timer, which fails the level at zero, and moves an action camera that orbits the bus
 * or glides toward marker children of it. Trigger objects report through GetValueOnCollision,
 * which records reset checkpoints, counts rings and shows the pick and drop buttons. Picking up
 * and dropping passengers are timed coroutines that freeze the bus and swap cameras, and the drop
 * ends in LevelSuccess, which writes the reward into the "Score" PlayerPref. Shared flags such as
 * gameEnd, parking, rotateCam and inStartRotateCam decide what Update does on each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// PlayerCars and _Levels are indexed by carIndex and levelNo - 1. The stored "CarIndex" and
/// "CurrentLevel" values must therefore stay within the sizes set in the inspector.
/// </summary>
[AddComponentMenu("BoneCracker Games/Realistic Car Controller/AI/AI Controller")]
public class GamePlay : MonoBehaviour
{
    /// <summary>
    /// Filled on first access through RCCSettings, then reused.
    /// </summary>
    private RCC_Settings RCCSettingsInstance;
    /// <summary>
    /// Fetches RCC_Settings.Instance once and caches it. The Tilt, Stearing and Buttons methods
    /// write steering modes through this property.
    /// </summary>
    private RCC_Settings RCCSettings
    {
        get
        {
            if (RCCSettingsInstance == null)
                RCCSettingsInstance = RCC_Settings.Instance;
            return RCCSettingsInstance;
        }
    }
    /// <summary>
    /// One-based level number, so it must be at least 1 and no more than _Levels.Length. Awake
    /// overwrites the inspector value.
    /// </summary>
    public int levelNo = 1;
    /// <summary>
    /// Per-level data. Free-ride mode forces levelNo to 16, so that mode needs at least 16 entries.
    /// </summary>
    public Levels[] _Levels = new Levels[2];
    public RCC_Camera playerCam;
    /// <summary>
    /// Only PlayerCars[carIndex] is activated. Start reads its first four children by position, so
    /// their order under each car matters.
    /// </summary>
    public GameObject[] PlayerCars;
	private AudioSource[] allAudioSources;
	public AudioSource audioSource;
	public Button volumeBtn;
	public Sprite[] volImg;
	private CollisionDestroy collisionDestroy;
    public GameObject RCC_Canvas;
    public GameObject rcc_camera;
    public GameObject slowMotionCamera;
    public GameObject gameControls_pnl;
    public GameObject miniMapCircle;
    public GameObject Instruction_pnl;       
    public GameObject OnPlay_pnl;       
    public GameObject LevelUp_pnl;      
    public GameObject LevelFail_pnl;    
    public GameObject Pause_pnl;        
    public GameObject fadeInOut_pnl;    
    public GameObject countDown_pnl;   
    public GameObject resetPositionInfo_pnl; 
    public GameObject resetPositionNotEnough_pnl;    
    public GameObject setting_btn;    
    public GameObject option_pnl;
    [HideInInspector]
    public GameObject busClimbingPoint;
    public GameObject door_btn;
    public GameObject drop_btn;
    private GameObject actionCamera;      
    private GameObject doorPosition;      
    private GameObject Bus;      
    private GameObject sideBusPosition;  
    public Transform resetPosition;      
    public Transform freeModePlayerPosition;      
    public Transform actionCamLastPosition;      
    public Text instruction_txt;      
    public Text levelName_txt;    
    public Text totalScore_txt;   
    public Text reward_txt;       
    public Text fair_txt;         
    public Text timerTxt;     
    public Text finalTime;     
    public Text yourPositionOnSuccess_txt;     
    public Text yourPositionOnFail_txt;     
    public Text collectedRings_txt;
    public Text countDown_txt;
    public Text missedRings_txt;
    public int carIndex;
    public int carBehavior;
    public int collectedPoints;
    private int streetLightPoints;
    private int fireHydrantPoints;
    private int trashBoxPoints;
    private int typeOfMission;
    private int temp;
    private int passangerIndex;
    private int score;
    private int scoreValu;
    private int rings;
    /// <summary>
    /// Copy of the level timer taken right after each decrement while time is left. LevelSuccess
    /// reads it to size the reward.
    /// </summary>
    private float remaingTime;
    private float resetTime;
    private bool isComplete;
    private bool isSpwan = true;
    private bool playerWin = true;
    private bool gameEnd;
    private bool gameStart;
    private bool rotateCam;
    private bool inStartRotateCam;
    private bool parking;
    private bool ifPicked;
    /// <summary>
    /// True while the game is running. PauseUnPause flips it on each press.
    /// </summary>
    private bool pause = true;
    /// <summary>
    /// Set true partway through the pickup and drop sequences, and cleared again in
    /// BackToNormalTime.
    /// </summary>
    public bool OnPickPoint;
    private bool doorOpen;

    public Button Tilt_btn;
    public Button Steering_btn;
    public Button Menul_btn;

    /// <summary>
    /// Inspector settings for one level. myTimer is decremented in place during play, so it holds
    /// the time left rather than the starting limit.
    /// </summary>
    [System.Serializable]
    public class Levels
    {
        public GameObject levelToActivate;
        public Transform playerPosition;
        public AudioClip levelSound;
        public GameObject levelHint_pnl;
        public string instructions;
        public float myTimer;
		/// <summary>
		/// Must equal the rings counted by GetValueOnCollision for LevelSuccess to pay any reward.
		/// </summary>
		public int totalRings;
    }

    /// <summary>
    /// Runs before Start, so Start's indexing uses the stored choices. A missing key reads as 0.
    /// </summary>
    private void Awake()
    {
        levelNo = PlayerPrefs.GetInt("CurrentLevel");
        carIndex = PlayerPrefs.GetInt("CarIndex");
    }

    /// <summary>
    /// Leaves gameEnd true so the timer stays idle until Play runs. The coroutine then types the
    /// instructions at one character per 0.2 s, so a 50-character text takes 10 s.
    /// </summary>
    IEnumerator Start()
    {
        playerWin = false;
        gameEnd = true;
        doorOpen = true;
        inStartRotateCam = true;
        passangerIndex = 1;
			
        PlayerCars[carIndex].SetActive(true);
        Instruction_pnl.SetActive(true);
        OnPlay_pnl.SetActive(false);
        RCC_Canvas.SetActive(false);
        LevelFail_pnl.SetActive(false);
        LevelUp_pnl.SetActive(false);
        fadeInOut_pnl.SetActive(false);
        instruction_txt.text = string.Empty;
        // Child order is fixed: action camera, door marker, climbing point, then side marker.
        actionCamera = PlayerCars[carIndex].transform.GetChild(0).gameObject;    
        doorPosition = PlayerCars[carIndex].transform.GetChild(1).gameObject;  
        busClimbingPoint = PlayerCars[carIndex].transform.GetChild(2).gameObject;  
        sideBusPosition = PlayerCars[carIndex].transform.GetChild(3).gameObject;
        // Assigns the bus to the camera only when no target was set beforehand.
        if (playerCam.playerCar==null)
        {
            playerCam.SetPlayerCar(PlayerCars[carIndex]);
        }

        // Free ride jumps to entry 16 and skips activating a level object. It also skips recording
        // the action camera's rest position.
        if (PlayerPrefs.GetInt("gameMode") == 1)//1 for free ride
        {
            levelNo = 16;
            PlayerCars[carIndex].transform.position = _Levels[levelNo - 1].playerPosition.transform.position;
            PlayerCars[carIndex].transform.rotation = _Levels[levelNo - 1].playerPosition.transform.rotation;

        }
        else
        {
            _Levels[levelNo - 1].levelToActivate.SetActive(true);
            PlayerCars[carIndex].transform.position = _Levels[levelNo - 1].playerPosition.transform.position;
            PlayerCars[carIndex].transform.rotation = _Levels[levelNo - 1].playerPosition.transform.rotation;
            actionCamLastPosition.transform.position = actionCamera.transform.position;
        }
       
        actionCamera.SetActive(true);
        rcc_camera.SetActive(false);
		
        // Each letter is appended and plays the text's own AudioSource, giving a typewriter
        // effect.
        foreach(char letter in _Levels[levelNo-1].instructions.ToCharArray())
        {
            instruction_txt.text += letter;
            instruction_txt.gameObject.GetComponent<AudioSource>().Play();
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// The orientation is reapplied every frame.
    /// </summary>
    private void Update()
    {
        Screen.orientation = ScreenOrientation.LandscapeLeft;

        //Control Timer.............................
        if (!gameEnd)
        {
            // The display is refreshed before the decrement. When time runs out, gameEnd is set
            // before LevelFail starts, so the failure fires only once.
            if (_Levels[levelNo - 1].myTimer > 0)
            {
                ConvertTimer();
                _Levels[levelNo - 1].myTimer -= Time.deltaTime;
                remaingTime = _Levels[levelNo - 1].myTimer;
            }
            else if (_Levels[levelNo - 1].myTimer <= 0)
            {
                _Levels[levelNo - 1].myTimer = 0;
                gameEnd = true;
                StartCoroutine(LevelFail());
            }
        }
      
        // Orbits 0.25 degrees per frame about the vertical axis while facing the bus. At 60 fps
        // that is 15 degrees per second, so the speed depends on frame rate.
        if (inStartRotateCam)
        {
            actionCamera.transform.LookAt(PlayerCars[carIndex].transform.position);
            actionCamera.transform.RotateAround(PlayerCars[carIndex].transform.position, new Vector3(0f, 5f, 0f), 0.25f);
        }
        //Camera rotation
        if (rotateCam)
        {
            actionCamera.transform.LookAt(PlayerCars[carIndex].transform);
            actionCamera.transform.position = Vector3.Lerp(actionCamera.transform.position, sideBusPosition.transform.position, 0.01f);
        }
        //For park.........
        if (parking)
        {
            actionCamera.transform.LookAt(PlayerCars[carIndex].transform);
            actionCamera.transform.position = Vector3.Lerp(actionCamera.transform.position, doorPosition.transform.position, 0.01f);
        }
    }

    //Come into our scene play start. for instrction
    public void Play()
    {
        Time.timeScale = 1;
        inStartRotateCam = false;
        gameEnd = false;
        OnPlay_pnl.SetActive(true);
        rcc_camera.SetActive(true);
        actionCamera.SetActive(false);
		PlayerCars[carIndex].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        Instruction_pnl.SetActive(false);
        OnPlay_pnl.SetActive(true);
        RCC_Canvas.SetActive(true);
        actionCamera.transform.position = actionCamLastPosition.transform.position;
    }

    /// <summary>
    /// Dispatches on the trigger's tag and ignores unknown tags. A ring adds one per call and
    /// updates the counter, for example to "3/10".
    /// </summary>
    public void GetValueOnCollision(string tag, Transform positionVal)
    {
        if (tag == "positionCheckPoint")
        {
            resetPosition = positionVal;
        }
        else if (tag == "CheckPoint")
        {
            rings++;
            collectedRings_txt.text = rings.ToString()+"/"+_Levels[levelNo - 1].totalRings.ToString();
        }
        else if(tag== "parking")
        {
            // Snaps the bus onto the parking spot without changing its rotation.
            PlayerCars[carIndex].transform.position = positionVal.position;
        }
        else if(tag == "camRotatePoint")
        {
            rcc_camera.SetActive(false);
            slowMotionCamera.SetActive(true);
            rotateCam = true;
        }
        else if(tag == "pickPoint")
        {
            door_btn.SetActive(true);
        }
        else if(tag == "dropPoint")
        {
            drop_btn.SetActive(true);
        }
    }

    /// <summary>
    /// Acts only after DoorOpen has set ifPicked, so a drop needs a finished pickup first.
    /// </summary>
    public void DropPassanger()
    {
        if (ifPicked)
        {
            fadeInOut_pnl.SetActive(true);
            PlayerCars[carIndex].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            StartCoroutine(Drop());
        }
    }

    /// <summary>
    /// Timeline: after 1 s the drop object appears. After another 1.5 s the action camera takes
    /// over and glides to the side marker. After 3 s more LevelSuccess runs, 5.5 s after the call
    /// in total.
    /// </summary>
    IEnumerator Drop()
    {
        yield return new WaitForSeconds(1f);
        _Levels[levelNo - 1].levelToActivate.transform.Find("DropPassanger").gameObject.SetActive(true);
        OnPickPoint = true;
        yield return new WaitForSeconds(1.5f);
        rcc_camera.SetActive(false);
        actionCamera.SetActive(true);
        rotateCam = true;
		fadeInOut_pnl.SetActive(false);
        yield return new WaitForSeconds(3f);
        LevelSuccess();//success
    }

    //Pick Passanger.................
    public void PickPassanger()
    {
        rcc_camera.SetActive(false);
        actionCamera.SetActive(true);
        actionCamLastPosition.transform.position = actionCamera.transform.position;
        parking = true;
        PlayerCars[carIndex].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        StartCoroutine(DoorOpen());
    }

    /// <summary>
    /// After 5 s the door animation and sound play. After 4 s more the fade shows and the pickup
    /// counts, and after another 2 s driving resumes, 11 s in total.
    /// </summary>
    IEnumerator DoorOpen()
    {
        yield return new WaitForSeconds(5f);
        PlayerCars[carIndex].GetComponentInChildren<Animator>().SetBool("Open", true);
        PlayerCars[carIndex].GetComponent<RCC_CameraConfig>().doorSound.Play();
        OnPickPoint = true;
        yield return new WaitForSeconds(4f);
        fadeInOut_pnl.SetActive(true);
        ifPicked = true;
		yield return new WaitForSeconds(2f);
		BackToNormalTime();
	}

    /// <summary>
    /// Hides the current "PickUpPassanger" child, so that child must exist under the level object.
    /// It then reopens the bus and returns driving to the player.
    /// </summary>
    public void BackToNormalTime()
    {
		parking = false;
        _Levels[levelNo - 1].levelToActivate.transform.Find("PickUpPassanger"+passangerIndex).gameObject.SetActive(false);
        actionCamera.SetActive(false);
        rcc_camera.SetActive(true);
        PlayerCars[carIndex].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        PlayerCars[carIndex].GetComponentInChildren<Animator>().SetBool("Open",false);
        door_btn.SetActive(false);
        fadeInOut_pnl.SetActive(false);
        OnPickPoint = false;
        actionCamera.transform.position = actionCamLastPosition.transform.position;

		// Starting at 1, the first pickup is PickUpPassanger1. Find returns null when no
		// higher-numbered child exists, which ends the chain.
		passangerIndex++;
		if (_Levels[levelNo - 1].levelToActivate.transform.Find ("PickUpPassanger" + passangerIndex)) {
			_Levels [levelNo - 1].levelToActivate.transform.Find ("PickUpPassanger" + passangerIndex).gameObject.SetActive (true);
		}
    }

    //Reset car position, last touched as resetPosition. This function called by Reset button
    public void ResetCarPosition()
    {
        if (resetPosition == null)
        {
            resetPositionInfo_pnl.SetActive(true);
            Invoke("PanelFalse", 4f);
            return;
        }

        if (PlayerPrefs.GetInt("Score") >= 20)
        {
            PlayerPrefs.SetInt("Score", PlayerPrefs.GetInt("Score") - 20);
            // Speed and body velocity are zeroed and the engine is restarted around the move so the
            // bus sits at the checkpoint from rest.
            PlayerCars[carIndex].GetComponent<RCC_CarControllerV3>().speed = 0;
            PlayerCars[carIndex].GetComponent<RCC_CarControllerV3>().KillEngine();
            PlayerCars[carIndex].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            PlayerCars[carIndex].GetComponent<Rigidbody>().velocity = Vector3.zero;
            PlayerCars[carIndex].GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            PlayerCars[carIndex].transform.position = resetPosition.transform.position;
            PlayerCars[carIndex].transform.rotation = resetPosition.transform.rotation;
            PlayerCars[carIndex].GetComponent<RCC_CarControllerV3>().StartEngine();
            PlayerCars[carIndex].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        }
        else
        {
            resetPositionNotEnough_pnl.SetActive(true);
            Invoke("PanelFalse", 4f);
        }
    }

    //close panel.............
    public void PanelFalse()
    {
        resetPositionInfo_pnl.SetActive(false);
        resetPositionNotEnough_pnl.SetActive(false);
    }

    /// <summary>
    /// Keeps the orbiting camera running during the countdown, which then calls Play.
    /// </summary>
    public void OK()
    {
        inStartRotateCam = true;
        slowMotionCamera.SetActive(true);
        rcc_camera.SetActive(false);
        Instruction_pnl.SetActive(false);
        OnPlay_pnl.SetActive(true);
        StartCoroutine(Countdown(5));
    }

    /// <summary>
    /// Holds the timer while counting and sets timeScale to 1 so WaitForSeconds advances. Counting
    /// runs from the argument down to 0, each number for one second, so 5 lasts 6 s before "GO!".
    /// </summary>
    IEnumerator Countdown(int seconds)
    {
gameEnd = true;
        Time.timeScale = 1f;
        countDown_pnl.SetActive(true);
        int count = seconds;
        while (count > -1)
        {
            countDown_txt.text = count.ToString();
            yield return new WaitForSeconds(1);
            count--;
        }
        countDown_txt.text = "GO!";
        Play();
    }

    //Show Pause Panel, Player can easily exit from the game to menus.
    public void PauseUnPause()
    {
        if (pause)
        {
            pause = false;
            Pause_pnl.SetActive(true);
            OnPlay_pnl.SetActive(false);
            PlayerCars[carIndex].GetComponent<RCC_CarControllerV3>().KillEngine();

            Invoke("TimeScale", 1.0f);
        }
        else if (!pause)
        {
            pause = true;
            Pause_pnl.SetActive(false);
            OnPlay_pnl.SetActive(true);
            PlayerCars[carIndex].GetComponent<RCC_CarControllerV3>().StartEngine();
            CancelInvoke("TimeScale");
            Time.timeScale = 1f;
        }
    }

    public void TimeScale()
    {
        Time.timeScale = 0;
    }

    /// <summary>
    /// Whole minutes and seconds, each shown as two digits: 125.7 s shows "02:05".
    /// </summary>
    public void ConvertTimer()
    {
        string minutes = Mathf.Floor(_Levels[levelNo - 1].myTimer / 60).ToString("00");
        string seconds = Mathf.Floor(_Levels[levelNo - 1].myTimer % 60).ToString("00");
        timerTxt.text = minutes + ":" + seconds;
    }

	//Stop sound
	public void StopAllAudio(){		
		allAudioSources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		foreach( var audioS in allAudioSources )	
		{
			audioS.Stop();
		}
	}

    //Every level success case.............
    public void LevelSuccess()
    {
        gameEnd = true;
        int scValue = 0;
        PlayerCars[carIndex].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        fadeInOut_pnl.SetActive(false);
        OnPlay_pnl.SetActive(false);
        LevelUp_pnl.SetActive(true);
        LevelUp_pnl.GetComponent<AudioSource>().Play();
        RCC_Canvas.SetActive(false);
		
		// Reward applies only when every ring was collected. It is a base plus one point per
		// remaining second: 45 s gives 500 + 45 = 545, 15 s gives 315, 10 s gives 310, 5 s gives
		// 205. 1 s and below matches no branch, so Score is not called.
		if (rings == _Levels [levelNo - 1].totalRings) {
			if (remaingTime >= 20) {
				scValue = Mathf.RoundToInt (500f + (100f * (remaingTime / 100)));
				Score (scValue);
			} else if (remaingTime >= 10 && remaingTime < 20) {
				scValue = Mathf.RoundToInt (300f +(100f * (remaingTime / 100)));
				Score (scValue);
			} else if (remaingTime > 1 && remaingTime < 10) {
				scValue = Mathf.RoundToInt (200f + (100f * (remaingTime / 100)));
				Score (scValue);
			}
		} else {
			missedRings_txt.text = "You Couldn't Collect All The Rings";
		}
    }

    //Level Fail condition....
    IEnumerator LevelFail()
    {
        gameEnd = true;
        PlayerCars[carIndex].GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        yield return new WaitForSeconds(2f);
        fadeInOut_pnl.SetActive(false);
        OnPlay_pnl.SetActive(false);
        LevelFail_pnl.SetActive(true);
        RCC_Canvas.SetActive(false);
    }

    //Next Button.
    public void NextLevel()
    {
        ConsoliAds.Instance.ShowInterstitial(1);
        LevelManger.ins.LevelCompleted(3);
        SceneManager.LoadScene("LevelSelection");
		firebase.f_base.AnalyticsLevelUp ();
    }

	/// <summary>
	/// Toggles the global listener volume. volImg[0] is shown while muted and volImg[1] while sound
	/// is on.
	/// </summary>
	public void triggerAudio(){
		if (AudioListener.volume > 0) {
			AudioListener.volume = 0;
			volumeBtn.GetComponent<Image> ().sprite = volImg [0];
		} else {
			AudioListener.volume = 1;
			volumeBtn.GetComponent<Image> ().sprite = volImg [1];
		}
	}

	//For the score.........
	public void Score(int scoreVal){	
		int oldScore = 0;
		reward_txt.text = " Reward: " + scoreVal.ToString();
		fair_txt.text = " Fair: " + (100 * (levelNo)).ToString ();
		oldScore = PlayerPrefs.GetInt ("Score");
		oldScore = oldScore + scoreVal + 100 * (levelNo);
		PlayerPrefs.SetInt ("Score",oldScore);
		totalScore_txt.text = "Total: " + oldScore.ToString();
	}
        
    /// <summary>
    /// Does the same camera switch as the camRotatePoint trigger.
    /// </summary>
    public void CameraRotate()
    {
        rcc_camera.SetActive(false);
        slowMotionCamera.SetActive(true);
        rotateCam = true;
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void MainMenu()
    {
        SceneManager.LoadScene("MainMenu");
    }

	/// <summary>
	/// Sets timeScale back to 1 because pausing may have left it at 0, then reloads the main scene.
	/// </summary>
	public void Restart(){
		ConsoliAds.Instance.ShowInterstitial(2);
		Time.timeScale = 1;
		SceneManager.LoadScene ("MainScene");
	}

	/// <summary>
	/// Opens a store page in the external browser.
	/// </summary>
	public void rateUrl(){
		Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.busgame");
	}

	public void moregames(){
		Application.OpenURL ("https://play.google.com/store/apps/developer?id=Example+Studio");
	}

    /// <summary>
    /// The three steering modes exclude each other. The active mode's button is disabled, and the
    /// choice applies wherever RCC_Settings.Instance is read.
    /// </summary>
    public void Tilt()
    {
        RCCSettings.useAccelerometerForSteering = true;
        RCCSettings.useSteeringWheelForSteering = false;
        Tilt_btn.interactable = false;
        Steering_btn.interactable = true;
        Menul_btn.interactable = true;
    }
    public void Stearing()
    {
        RCCSettings.useAccelerometerForSteering = false;
        RCCSettings.useSteeringWheelForSteering = true;
        Tilt_btn.interactable = true;
        Steering_btn.interactable = false;
        Menul_btn.interactable = true;
    }

    /// <summary>
    /// With both steering flags false, the on-screen buttons steer.
    /// </summary>
    public void Buttons()
    {
        RCCSettings.useAccelerometerForSteering = false;
        RCCSettings.useSteeringWheelForSteering = false;
        Tilt_btn.interactable = true;
        Steering_btn.interactable = true;
        Menul_btn.interactable = false;
    }
}
