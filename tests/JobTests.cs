/*
 * Runs xUnit tests that play the game by text commands. Each test starts from a reset state, feeds
 * commands to Program.Run and checks four things: the status text from Program.Status, the
 * captured console log, PlayerPrefs and live scene objects. Do is the shared entry point. GoTo and
 * Playing chain commands to reach the garage, a level or running play, and Shown, Cash and Bus
 * read the state back. Timed behaviour only advances through "wait" commands, so every assertion
 * depends on the seconds passed before it. A few tests use reflection or a subclass to reach
 * members that no command exposes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Firebase;
using Firebase.Analytics;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the game through the example's scenes and commands, each test from a fresh install.
public class JobTests
{
    /// <summary>
    /// Collects everything written to the console during one test, and Log reads it back.
    /// Assertions search it for sound, ad and messaging lines.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    /// <summary>
    /// xUnit builds a new instance for each test, so this constructor resets state before every
    /// test. Console, PlayerPrefs and the ad settings are process-wide, which is why the assembly
    /// disables parallel runs: two tests at once would share prefs and mix their captured output.
    /// </summary>
    public JobTests()
    {
        Console.SetOut(output);
        // Clearing prefs makes the following Start a first start, which grants the 550 cash most
        // tests count from.
        PlayerPrefs.DeleteAll();
        // By default the ad is ready and finishes, so a watched video pays unless a test first
        // sends an "ad" command to change the outcome.
        Advertisement.ready = true;
        Advertisement.result = ShowResult.Finished;
        Program.Start();
    }

    /// <summary>
    /// Runs the commands in order and returns the status after the last one. The status begins with
    /// the active scene in brackets, such as "[MainMenu]", which tests check with StartsWith.
    /// </summary>
    static string Do(params string[] commands)
    {
        foreach (var command in commands) Program.Run(command);
        return Program.Status();
    }

    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    static int Cash => PlayerPrefs.GetInt("Score");
    /// <summary>
    /// Takes the status line that starts with "shown: ", drops those 7 characters and splits the
    /// rest on ", ". This gives the visible object names, with " (disabled)" where the status adds
    /// it.
    /// </summary>
    static string[] Shown => Program.Status().Split('\n').First(l => l.StartsWith("shown: ")).Substring(7).Split(", ");
    /// <summary>
    /// Looked up again on every read, so it follows a scene reload to the new GamePlay's car.
    /// </summary>
    static GameObject Bus => Find<GamePlay>().PlayerCars[Find<GamePlay>().carIndex];
    string Log => output.ToString();

    /// <summary>
    /// MainMenu needs no command because Start opens it. Play reaches the garage. For a level,
    /// Buttons picks steering and goes on to level selection, and 6.5 seconds cover the loading
    /// screen.
    /// </summary>
    static void GoTo(string scene)
    {
        if (scene != "MainMenu") Do("Play");
        if (scene == "MainScene") Do("Buttons", "SelectLevel 1", "wait 6.5");
    }

    /// <summary>
    /// Same path as GoTo for MainScene. OK then starts the countdown, and 6.1 seconds let it reach
    /// GO! so the bus can drive.
    /// </summary>
    static void Playing() => Do("Play", "Buttons", "SelectLevel 1", "wait 6.5", "OK", "wait 6.1");

    [Fact]
    public void FirstStartGrantsCashOnce()
    {
        // The fresh install shows 550. After Score is set to 100, a second Start shows 100, so the
        // grant is not added again.
        Assert.Contains("totalScore_txt: $: 550", Program.Status());
        Assert.Contains("ConsoliAds: initialized", Log);
        PlayerPrefs.SetInt("Score", 100);
        Program.Start();
        Assert.Contains("totalScore_txt: $: 100", Program.Status());
    }

    [Fact]
    public void PlayShowsAnInterstitialAndOpensTheGarage()
    {
        // Play opens the garage and shows interstitial 0, the first ad of the session.
        Assert.StartsWith("[InAppPurchase]", Do("Play"));
        Assert.Contains("ConsoliAds: interstitial 0", Log);
    }

    [Theory, InlineData("MainMenu"), InlineData("InAppPurchase"), InlineData("MainScene")]
    public void SoundTogglesVolumeAndSprite(string scene)
    {
        GoTo(scene);
        Assert.Contains("volumeBtn [muted]", Do("triggerAudio"));
        Assert.Equal(0, AudioListener.volume);
        Assert.Contains("volumeBtn [sound on]", Do("triggerAudio"));
        Assert.Equal(1, AudioListener.volume);
    }

    [Theory, InlineData("MainMenu"), InlineData("InAppPurchase"), InlineData("MainScene")]
    public void StoreLinksOpenTheStorePages(string scene)
    {
        GoTo(scene);
        Do("rateUrl", "moregames");
        Assert.Contains("Opening https://play.google.com/store/apps/details?id=", Log);
        // The developer page is expected from the menu and the level, but not from the garage.
        Assert.Equal(scene != "InAppPurchase", Log.Contains("Opening https://play.google.com/store/apps/developer?id="));
    }

    [Theory, InlineData("MainMenu"), InlineData("InAppPurchase"), InlineData("MainScene")]
    public void QuitGameQuits(string scene)
    {
        GoTo(scene);
        Do("QuitGame");
        Assert.True(Application.hasQuit);
    }

    [Fact]
    public void GarageShowsTheFirstCarOwnedAndSpinsIt()
    {
        var status = Do("Play");
        Assert.Contains("nameTxt: City Bus", status);
        Assert.Contains("Text_Cash: $: 550", status);
        // Owning the first car is stored under CityBus with CarIndex 0; the -1 default would only
        // show if CarIndex were never written.
        Assert.Equal(1, PlayerPrefs.GetInt("CityBus"));
        Assert.Equal(0, PlayerPrefs.GetInt("CarIndex", -1));
        var shop = Find<InAppPurchase>();
        var camera = shop.camera.transform;
        Do("Next");
        Assert.Contains("Sound: Sound_Touch", Log);
        var car = shop.Cars[1].item.transform;
        // Measured right after Next, before any time passes, so the half-second wait can show the
        // camera closing in on the new car's display point.
        var distance = (camera.position - shop.Cars[1].playerPosition.position).magnitude;
        var spin = car.rotation;
        Do("wait 0.5");
        Assert.True((camera.position - shop.Cars[1].playerPosition.position).magnitude < distance * 0.5f);
        // Compares the camera's forward direction, its rotation applied to (0,0,1), with the unit
        // vector toward the car. A difference of 0 to one decimal means the camera faces the car.
        Assert.Equal(0, (camera.rotation * new Vector3(0, 0, 1) - (car.position - camera.position) * (1 / (car.position - camera.position).magnitude)).magnitude, 1);
        Assert.NotEqual(spin, car.rotation);
        // Resetting the spin to identity lets the drag result be measured from zero.
        car.rotation = Quaternion.identity;
        // Holding mouse button 1 with Mouse Y at 0.2 for one 0.02 s step should give a quaternion
        // y of sin(-10 degrees). That matches a -20 degree turn about the vertical axis, because a
        // quaternion's y is the sine of half the angle. It is checked to 4 decimals.
        Input.buttonsHeld.Add(1);
        Input.axes["Mouse Y"] = 0.2f;
        Do("wait 0.02");
        // Clearing input stops the held button and axis from carrying into later steps and tests.
        Input.buttonsHeld.Clear();
        Input.axes.Clear();
        Assert.Equal(MathF.Sin(-10 * MathF.PI / 180), car.rotation.y, 4);
    }

    [Fact]
    public void BrowsingWrapsAndShowsPlayOrBuy()
    {
        Do("Play");
        // Three cars in a loop. Next from 0 goes to 1, priced 1000 and not owned, so Buy shows
        // instead of Play. Two more Next go 1, 2, 0, back to the owned City Bus with no price
        // line. Prev from 0 wraps to the last car, Double Decker.
        var status = Do("Next");
        Assert.Contains("priceTxt: $: 1000", status);
        Assert.Contains("BuyButton", Shown);
        Assert.DoesNotContain("PlayButton", Shown);
        Assert.Contains("nameTxt: City Bus", Do("Next", "Next"));
        Assert.Contains("PlayButton", Shown);
        Assert.DoesNotContain("priceTxt", Program.Status());
        Assert.Contains("nameTxt: Double Decker", Do("Prev"));
    }

    [Fact]
    public void BuyingTakesThePriceAndOwnsTheCar()
    {
        // With 1500 cash and a 1000 price, Buy opens the confirm canvas and Buy_No returns to the
        // shop view. Buy_Yes leaves 500 and records car 1 as owned under the Coach key.
        PlayerPrefs.SetInt("Score", 1500);
        Do("Play", "Next", "Buy");
        Assert.Contains("BuyCanvas", Shown);
        Do("Buy_No");
        Assert.Contains("BuyButton", Shown);
        Assert.Contains("itemPrice_pnl", Shown);
        Do("Buy", "Buy_Yes");
        Assert.Equal(500, Cash);
        Assert.Equal(1, PlayerPrefs.GetInt("Coach"));
        Assert.DoesNotContain("BuyCanvas", Shown);
    }

    [Fact]
    public void BuyWithTooLittleCashShowsNotEnough()
    {
        // 550 is below the 1000 price, so Buy shows NotEnough instead of the confirm canvas and
        // takes nothing.
        Do("Play", "Next", "Buy");
        Assert.Contains("NotEnough", Shown);
        Assert.DoesNotContain("BuyCanvas", Shown);
        Assert.Equal(550, Cash);
    }

    [Fact]
    public void AFinishedVideoPaysAndLogsProgress()
    {
        // Watching the video from the NotEnough panel adds 500, taking 550 to 1050. It closes the
        // panel and logs a progress event carrying the 500. Cancelling the offer also closes the
        // panel.
        Do("Play", "Next", "Buy", "WatchVideo_Yes");
        Assert.Equal(1050, Cash);
        Assert.DoesNotContain("NotEnough", Shown);
        Assert.Contains("progress Video Competed500=0.4", FirebaseAnalytics.logged);
        Do("Buy", "WatchVideo_Cancel");
        Assert.DoesNotContain("NotEnough", Shown);
    }

    [Theory, InlineData("Skipped", false), InlineData("Failed", false), InlineData("none", true)]
    public void AnUnfinishedVideoPaysNothing(string outcome, bool panelStays)
    {
        // The ad command sets the outcome before the video is requested. Skipped and Failed pay
        // nothing and close the panel; with "none" the panel stays open.
        Do("Play", "Next", "Buy", "ad " + outcome, "WatchVideo_Yes");
        Assert.Equal(550, Cash);
        Assert.Equal(panelStays, Shown.Contains("NotEnough"));
    }

    [Fact]
    public void ModeAndBehaviourDisableTheChosenButton()
    {
        // The chosen mode and behaviour buttons become non-interactable. Drifting stores
        // CarBehaviour 2 and Racing stores 1, and a later choice replaces the earlier one.
        Do("Play", "FreeMode", "Drifting");
        Assert.Contains("freeMode_btn (disabled)", Shown);
        Assert.Contains("Drift_btn (disabled)", Shown);
        Assert.Equal(2, PlayerPrefs.GetInt("CarBehaviour"));
        Do("StuntMode", "Racing");
        Assert.Contains("stunts_btn (disabled)", Shown);
        Assert.Contains("Racing_btn (disabled)", Shown);
        Assert.Equal(1, PlayerPrefs.GetInt("CarBehaviour"));
    }

    [Theory]
    [InlineData("FreeMode", "Tilt", true, false, 1, "Loading")]
    [InlineData("StuntMode", "Stearing", false, true, 2, "LevelSelection")]
    [InlineData("Next", "Buttons", false, false, 2, "LevelSelection")]
    public void SteeringChoiceStartsTheGame(string before, string steering, bool tilt, bool wheel, int mode, string scene)
    {
        // One Next puts CarIndex at 1, and a second Next as before reaches 2. FreeMode skips level
        // selection and goes to Loading with gameMode 1. StuntMode and the default lead to
        // LevelSelection with gameMode 2.
        Do("Play", "Next", before);
        var shop = Find<InAppPurchase>();
        // The steering method is called by name through reflection, so each InlineData string must
        // match an InAppPurchase method name exactly, Stearing included.
        typeof(InAppPurchase).GetMethod(steering).Invoke(shop, null);
        Assert.Equal(steering == "Tilt", !shop.Tilt_btn.interactable);
        Assert.Equal(steering == "Buttons", !shop.Menul_btn.interactable);
        Assert.StartsWith("[" + scene + "]", Do("wait 0.02"));
        // Tilt turns on the accelerometer, Stearing the steering wheel, and Buttons neither.
        Assert.Equal((tilt, wheel), (RCC_Settings.Instance.useAccelerometerForSteering, RCC_Settings.Instance.useSteeringWheelForSteering));
        Assert.Equal(mode, PlayerPrefs.GetInt("gameMode"));
        Assert.Equal(before == "Next" ? 2 : 1, PlayerPrefs.GetInt("CarIndex"));
    }

    [Fact]
    public void SettingsPanelShowsAndHides()
    {
        Do("Play", "Setting");
        Assert.Contains("setting_pnl", Shown);
        Do("Setting");
        Assert.DoesNotContain("setting_pnl", Shown);
    }

    [Theory, InlineData("InAppPurchase", "HomeButton"), InlineData("MainScene", "MainMenu")]
    public void BackToTheMenu(string scene, string button)
    {
        GoTo(scene);
        Assert.StartsWith("[MainMenu]", Do(button));
    }

    [Fact]
    public void BulletsCost250WhenAffordable()
    {
        // Each BulletIncrease costs 250: 550 becomes 300, then 50. The third try is 200 short, so
        // it shows NotEnough and takes nothing.
        Assert.Contains("Text_Cash: 300", Do("Play", "BulletIncrease 10"));
        Do("BulletIncrease 10", "BulletIncrease 10");
        Assert.Equal(50, Cash);
        Assert.Contains("NotEnough", Shown);
    }

    [Fact]
    public void CarStatsShowTopSpeed()
    {
        Assert.Contains("speedTxt: 140", Do("Play", "Next", "UpdateCarShowStatus"));
    }

    [Fact]
    public void StopAllAudioStopsEverySound()
    {
        Do("Play", "Next", "StopAllAudio");
        // No source plays in the garage after StopAllAudio. The level starts sounds again, and
        // GamePlay's own StopAllAudio silences them.
        Assert.DoesNotContain((AudioSource[])Object.FindObjectsOfType(typeof(AudioSource)), a => a.isPlaying);
        GoTo("MainScene");
        Assert.Contains((AudioSource[])Object.FindObjectsOfType(typeof(AudioSource)), a => a.isPlaying);
        Find<GamePlay>().StopAllAudio();
        Assert.DoesNotContain((AudioSource[])Object.FindObjectsOfType(typeof(AudioSource)), a => a.isPlaying);
    }

    [Fact]
    public void OnlyAnUnlockedLevelOpens()
    {
        // On a fresh install level 2 is locked, so selecting it stays on LevelSelection. Level 1
        // opens Loading and is stored as CurrentLevel 1.
        Assert.StartsWith("[LevelSelection]", Do("Play", "Stearing", "SelectLevel 2"));
        Assert.StartsWith("[Loading]", Do("SelectLevel 1"));
        Assert.Equal(1, PlayerPrefs.GetInt("CurrentLevel"));
    }

    [Fact]
    public void LoadingFillsAndLoadsTheLevelOnce()
    {
        int loads = 0;
        // Counts only MainScene loads, to show the level is loaded exactly once while the loading
        // screen keeps updating.
        SceneManager.sceneLoaded += (scene, mode) => loads += scene.name == "MainScene" ? 1 : 0;
        // The slider reads 55 at 5.5 s, about 10 per second; 3.6 more seconds reach MainScene.
        Assert.Contains("slider: 55", Do("Play", "Buttons", "SelectLevel 1", "wait 5.5"));
        Assert.StartsWith("[MainScene]", Do("wait 0.6", "wait 3"));
        Assert.Equal(1, loads);
        Assert.Equal(1, PlayerPrefs.GetInt("CurrentLevel"));
    }

    [Fact]
    public void LevelStartsWithTheBusAtItsSpawnAndTypesInstructions()
    {
        GoTo("MainScene");
        var game = Find<GamePlay>();
        Assert.True(Bus.activeSelf && game._Levels[0].levelToActivate.activeSelf);
        Assert.Equal(game._Levels[0].playerPosition.position, Bus.transform.position);
        var camera = Bus.transform.GetChild(0);
        // Snapshot taken before one second passes. Split yields one more piece than there are
        // matches, so differences in piece counts equal the new "letter click" entries.
        var (at, typed, clicks) = (camera.position, game.instruction_txt.text.Length, Log.Split("letter click").Length);
        Do("wait 1");
        Assert.True(camera.gameObject.activeSelf);
        Assert.NotEqual(at, camera.position);
        // One second types five more instruction letters, and each letter logs one click.
        Assert.Equal(typed + 5, game.instruction_txt.text.Length);
        Assert.Equal(clicks + 5, Log.Split("letter click").Length);
        // Starting again and choosing FreeMode places the bus at the spawn of level index 15
        // instead of level 0.
        Program.Start();
        Do("Play", "FreeMode", "Tilt", "wait 6.5");
        Assert.Equal(Find<GamePlay>()._Levels[15].playerPosition.position, Bus.transform.position);
    }

    [Fact]
    public void OkCountsDownThenPlays()
    {
        GoTo("MainScene");
        // OK shows 5 at once. 6.1 s later it shows GO!, the driving canvas appears and the bus is
        // unfrozen.
        Assert.Contains("countDown_txt: 5", Do("OK"));
        Assert.Contains("countDown_txt: GO!", Do("wait 6.1"));
        Assert.Contains("RCC_Canvas", Shown);
        Assert.Equal(RigidbodyConstraints.None, Bus.GetComponent<Rigidbody>().constraints);
        // Two seconds of driving later, the timer reads 01:07.
        Assert.Contains("timerTxt: 01:07", Do("wait 2"));
    }

    [Fact]
    public void TimeOutFreezesTheBusAndFails()
    {
        Playing();
        // Shortening the level timer to 0.5 s makes it run out inside the one-second wait.
        Find<GamePlay>()._Levels[0].myTimer = 0.5f;
        Do("wait 1");
        // The bus freezes as soon as time is up, but the fail panel only appears during the next
        // two seconds.
        Assert.Equal(RigidbodyConstraints.FreezeAll, Bus.GetComponent<Rigidbody>().constraints);
        Assert.DoesNotContain("LevelFail_pnl", Shown);
        Do("wait 2");
        Assert.Contains("LevelFail_pnl", Shown);
    }

    [Fact]
    public void RoadTriggersReachGamePlay()
    {
        Playing();
        var game = Find<GamePlay>();
        // Each CheckPoint trigger counts one ring out of 3. Four triggers still read 3/3, so the
        // count stops at the total.
        Assert.Contains("collectedRings_txt: 1/3", Do("trigger CheckPoint"));
        Assert.Contains("collectedRings_txt: 3/3", Do("trigger CheckPoint", "trigger CheckPoint", "trigger CheckPoint"));
        Do("trigger positionCheckPoint");
        // positionCheckPoint becomes the point that ResetCarPosition later returns the bus to.
        Assert.Equal("positionCheckPoint", game.resetPosition.name);
        Do("trigger parking");
        Assert.Equal(game._Levels[0].levelToActivate.transform.Find("parking").position, Bus.transform.position);
        Do("trigger camRotatePoint");
        // camRotatePoint swaps the driving camera for the slow-motion camera.
        Assert.Contains("slowMotionCamera", Shown);
        Assert.DoesNotContain("rcc_camera", Shown);
        Do("trigger pickPoint", "trigger dropPoint");
        Assert.Contains("door_btn", Shown);
        Assert.Contains("drop_btn", Shown);
    }

    [Fact]
    public void PickingUpOpensTheDoorAndBoardsThePassenger()
    {
        Playing();
        // PickPassanger opens the door by 5.1 s with the door sound. A fade shows by 9.1 s, and by
        // 11.1 s passenger PickUpPassanger2 is aboard, the door button is hidden and the bus is
        // free.
        Do("trigger pickPoint", "PickPassanger", "wait 5.1");
        Assert.True(Bus.GetComponentInChildren<Animator>().GetBool("Open"));
        Assert.Contains("Sound: door", Log);
        Do("wait 4");
        Assert.Contains("fadeInOut_pnl", Shown);
        var status = Do("wait 2");
        Assert.Contains("passengers: PickUpPassanger2", status);
        Assert.DoesNotContain("door_btn", Shown);
        Assert.Equal(RigidbodyConstraints.None, Bus.GetComponent<Rigidbody>().constraints);
    }

    [Fact]
    public void DroppingOffEndsTheLevel()
    {
        Playing();
        // Dropping off before the rings and pickup starts no fade.
        Do("DropPassanger");
        Assert.DoesNotContain("fadeInOut_pnl", Shown);
        Do("trigger CheckPoint", "trigger CheckPoint", "trigger CheckPoint", "PickPassanger", "wait 11.1", "trigger dropPoint", "DropPassanger");
        Assert.Contains("fadeInOut_pnl", Shown);
        // After the drop, the fade comes first, then the passenger near 1.1 s, the action camera
        // by 2.6 s, and the level-up panel and sound by 5.6 s.
        Assert.Contains("DropPassanger", Do("wait 1.1"));
        Assert.Contains("action camera on", Do("wait 1.5"));
        var status = Do("wait 3");
        Assert.Contains("LevelUp_pnl", Shown);
        Assert.Contains("Sound: level up", Log);
        // The reward is parsed from the text after "Reward: ". Cash gains that reward plus a bonus
        // of 100 over the starting 550.
        var reward = int.Parse(status.Split("Reward: ")[1].Split('\n')[0]);
        Assert.InRange(reward, 540, 570);
        Assert.Equal(550 + reward + 100, Cash);
    }

    /// <summary>
    /// Seconds left paired with the expected reward: 25 gives 525, 15 gives 315, 10 gives 310, 5
    /// gives 205 and 1 gives nothing. With 25 s, cash ends at 550 + 525 + 100 = 1175; a zero reward
    /// also withholds the 100 bonus.
    /// </summary>
    [Theory]
    [InlineData(25f, 525), InlineData(15f, 315), InlineData(10f, 310), InlineData(5f, 205), InlineData(1f, 0)]
    public void RewardFollowsTheTimeLeft(float left, int reward)
    {
        GoTo("MainScene");
        var game = Find<GamePlay>();
        Do("trigger CheckPoint", "trigger CheckPoint", "trigger CheckPoint");
        // remaingTime is private, so reflection sets it before LevelSuccess is called directly,
        // with no drive.
        typeof(GamePlay).GetField("remaingTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, left);
        game.LevelSuccess();
        Assert.Contains("LevelUp_pnl", Shown);
        Assert.Equal(550 + (reward > 0 ? reward + 100 : 0), Cash);
    }

    [Fact]
    public void AMissedRingPaysNothing()
    {
        GoTo("MainScene");
        Do("trigger CheckPoint");
        // LevelSuccess with one of three rings shows the missed-rings message and pays nothing.
        Find<GamePlay>().LevelSuccess();
        Assert.Contains("missedRings_txt: You Couldn't Collect All The Rings", Program.Status());
        Assert.Equal(550, Cash);
    }

    [Fact]
    public void ResetGoesBackToTheCheckpointForCash()
    {
        Playing();
        // With no checkpoint reached, reset shows an info panel that hides again within 4 s.
        Do("ResetCarPosition");
        Assert.Contains("resetPositionInfo_pnl", Shown);
        Do("wait 4");
        Assert.DoesNotContain("resetPositionInfo_pnl", Shown);
        // A velocity is set so the test can see that the reset stops the bus.
        Bus.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 12);
        // After a checkpoint, reset moves the bus to it, zeroes its velocity and costs 20, so 550
        // becomes 530.
        Do("trigger positionCheckPoint", "trigger parking", "ResetCarPosition");
        Assert.Equal(Find<GamePlay>().resetPosition.position, Bus.transform.position);
        Assert.Equal(0, Bus.GetComponent<Rigidbody>().velocity.magnitude);
        Assert.Equal(530, Cash);
        // 19 is one short of the cost, so reset shows the not-enough panel, takes nothing and
        // hides the panel within 4 s.
        PlayerPrefs.SetInt("Score", 19);
        Do("trigger parking", "ResetCarPosition");
        Assert.Contains("resetPositionNotEnough_pnl", Shown);
        Assert.Equal(19, Cash);
        Do("wait 4");
        Assert.DoesNotContain("resetPositionNotEnough_pnl", Shown);
    }

    [Fact]
    public void PauseFreezesTimeASecondLater()
    {
        Playing();
        // Pausing shows the panel and stops the engine at once, but time scale stays 1 for about a
        // second before it drops to 0.
        var status = Do("PauseUnPause");
        Assert.Contains("Pause_pnl", Shown);
        Assert.Contains("engine off, door open False, time scale 1", status);
        Assert.Contains("time scale 0", Do("wait 1.1"));
        var timer = Find<GamePlay>().timerTxt.text;
        // The timer text is unchanged over 3 paused seconds; Substring(10) drops the "timerTxt: "
        // prefix.
        Assert.Equal(timer, Do("wait 3").Split('\n').First(l => l.StartsWith("timerTxt")).Substring(10));
        Assert.Contains("engine on, door open False, time scale 1", Do("PauseUnPause"));
        Assert.DoesNotContain("Pause_pnl", Shown);
        // Unpausing within the delay cancels the freeze, so time scale is still 1 after the second
        // would have passed.
        Assert.Contains("time scale 1", Do("PauseUnPause", "wait 0.5", "PauseUnPause", "wait 1"));
    }

    [Fact]
    public void NextLevelRecordsTheLevelAndUnlocksTheNext()
    {
        GoTo("MainScene");
        // NextLevel returns to level selection, shows interstitial 1 and logs level_up. It also
        // unlocks level 2, which now opens Loading.
        Assert.StartsWith("[LevelSelection]", Do("NextLevel"));
        Assert.Contains("ConsoliAds: interstitial 1", Log);
        Assert.Contains(FirebaseAnalytics.logged, e => e.StartsWith("level_up"));
        Assert.StartsWith("[Loading]", Do("SelectLevel 2"));
    }

    [Fact]
    public void RestartReloadsTheLevelAtNormalTime()
    {
        GoTo("MainScene");
        var game = Find<GamePlay>();
        // Restart from a paused game shows interstitial 2 and puts time scale back to 1.
        Do("PauseUnPause", "wait 1.1", "Restart");
        Assert.Contains("ConsoliAds: interstitial 2", Log);
        Assert.Equal(1, Time.timeScale);
        // A different GamePlay instance shows the scene reloaded; the bool check uses Unity's test
        // that the new object is alive.
        Assert.NotSame(game, Find<GamePlay>());
        Assert.True(Find<GamePlay>());
    }

    [Fact]
    public void InGameSteeringKeepsTheLevelGoing()
    {
        GoTo("MainScene");
        // In a level the steering buttons change settings without leaving MainScene, and Buttons
        // turns both tilt and wheel off.
        Assert.Contains("Tilt_btn (disabled)", Do("Tilt"));
        Assert.True(RCC_Settings.Instance.useAccelerometerForSteering);
        Assert.Contains("Steering_btn (disabled)", Do("Stearing"));
        Assert.True(RCC_Settings.Instance.useSteeringWheelForSteering);
        var status = Do("Buttons");
        Assert.Contains("Menul_btn (disabled)", status);
        Assert.StartsWith("[MainScene]", status);
        Assert.False(RCC_Settings.Instance.useSteeringWheelForSteering || RCC_Settings.Instance.useAccelerometerForSteering);
    }

    [Fact]
    public void CameraRotateSwingsTheActionCameraToTheSide()
    {
        Playing();
        // Child 0 is the camera and child 3 is the side point. Within one second the camera must
        // come closer than 60% of its starting distance.
        var camera = Bus.transform.GetChild(0);
        var side = Bus.transform.GetChild(3);
        var distance = (camera.position - side.position).magnitude;
        Do("CameraRotate", "wait 1");
        Assert.Contains("slowMotionCamera", Shown);
        Assert.DoesNotContain("rcc_camera", Shown);
        Assert.True((camera.position - side.position).magnitude < distance * 0.6f);
    }

    [Fact]
    public void PedestrianAnimatesFromTheTrafficAI()
    {
        GoTo("MainScene");
        // Three values feed the pedestrian. "0.5 0.2 0.7" gives Speed 0.5 and Direction 22.5 and
        // logs traffic speed 1.2, "0 0.9 0.7" gives Speed 0, and "0 0 1.5" gives Speed 1.
        Assert.Contains("pedestrian Speed 0.5, Direction 22.5", Do("ai 0.5 0.2 0.7"));
        Assert.Contains("Traffic AI told speed 1.2", Log);
        Assert.Contains("pedestrian Speed 0,", Do("ai 0 0.9 0.7"));
        Assert.Contains("pedestrian Speed 1,", Do("ai 0 0 1.5"));
        // Clearing constraints and stepping one frame shows rotation on all three axes frozen
        // again.
        var body = Find<PedestrianController>().GetComponent<Rigidbody>();
        body.constraints = RigidbodyConstraints.None;
        Do("wait 0.02");
        Assert.Equal(RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ, body.constraints);
    }

    [Fact]
    public void AntiRollBarPushesTheWheelsApart()
    {
        GoTo("MainScene");
        // Wheel values 0.75 and 0.25 give equal and opposite forces of 3000 and -3000.
        Assert.Contains("anti-roll forces 3000, -3000", Do("wheels 0.75 0.25"));
    }

    [Fact]
    public void FirebaseStartsMessagingAndAnalytics()
    {
        // Only reads what start-up already did: f_base is set, messaging logs its topic
        // subscription and permission, and analytics records its settings and a login.
        Assert.True(firebase.f_base);
        foreach (var line in new[] { "Messaging: subscribed to TestTopic", "SubscribeAsync completed", "Firebase Messaging Initialized", "RequestPermissionAsync completed" })
            Assert.Contains(line, Log);
        foreach (var entry in new[] { "collection enabled True", "user property sign_up_method=Google", "user id TestMasUser", "minimum session 00:00:10", "session timeout 00:30:00", "login" })
            Assert.Contains(entry, FirebaseAnalytics.logged);
    }

    [Fact]
    public void PlayGameSubscribesAgain()
    {
        // Counts "SubscribeAsync completed" entries before and after, so PlayGame must add exactly
        // one more.
        var before = Log.Split("SubscribeAsync completed").Length;
        Do("PlayGame");
        Assert.Equal(before + 1, Log.Split("SubscribeAsync completed").Length);
    }

    [Fact]
    public void MessagesAndTokensAreLogged()
    {
        Do("message Hello Come back", "token abc123");
        // Messages delivered through FirebaseMessaging.Receive are logged like the command ones,
        // with each data entry on an indented "key: value" line.
        FirebaseMessaging.Receive(new FirebaseMessage { From = "server", Link = new Uri("https://example.com/bus"), Data = { ["level"] = "2" } });
        foreach (var line in new[] { "title: Hello", "body: Come back", "from: /topics/TestTopic", "link: https://example.com/bus", "  level: 2", "Received Registration Token: abc123" })
            Assert.Contains(line, Log);
    }

    [Fact]
    public void AnalyticsEventsAreLogged()
    {
        Do("AnalyticsLogin", "AnalyticsProgress 3", "AnalyticsScore", "AnalyticsGroupJoin", "AnalyticsLevelUp");
        // The last five analytics entries, in the order the commands ran.
        Assert.Equal(new[] { "login", "progress Video Competed3=0.4", "post_score score=42", "join_group group_id=spoon_welders", "level_up level=5 character=mrspoon hit_accuracy=3.14" },
            FirebaseAnalytics.logged.TakeLast(5));
        // ResetAnalyticsData must change the instance ID that DisplayAnalyticsInstanceId returns
        // and logs.
        var id = firebase.f_base.DisplayAnalyticsInstanceId().Result;
        Assert.Contains("App instance ID: " + id, Log);
        Do("ResetAnalyticsData");
        Assert.NotEqual(id, firebase.f_base.DisplayAnalyticsInstanceId().Result);
    }

    [Fact]
    public void LoginTakesTheTwoTextFields()
    {
        // type fills the named text field, and the login button copies both fields into f_base.
        Do("type gameNameText City Bus", "type gameIdentifierText com.example.bus", "loginButtonPressedFunc");
        Assert.Equal(("City Bus", "com.example.bus"), (firebase.f_base.gameName, firebase.f_base.gameIdentifier));
    }

    /// <summary>
    /// Subclass that lets the test call LogTaskCompletion with the fixed name "Probe".
    /// </summary>
    class Probe : firebase
    {
        public bool Complete(Task task) => LogTaskCompletion(task, "Probe");
    }

    [Fact]
    public void LogTaskCompletionNamesCanceledAndFaultedTasks()
    {
        // Canceled and faulted tasks return false and log under the given name; the faulted one
        // also logs code 7 and its exception. A completed task returns true.
        var probe = new GameObject("probe").AddComponent<Probe>();
        Assert.False(probe.Complete(Task.FromCanceled(new System.Threading.CancellationToken(true))));
        Assert.Contains("Probe canceled.", Log);
        Assert.False(probe.Complete(Task.FromException(new FirebaseException(7, "no network"))));
        Assert.Contains("Probe encounted an error.", Log);
        Assert.Contains("Error.7: Firebase.FirebaseException: no network", Log);
        Assert.True(probe.Complete(Task.CompletedTask));
    }
}
