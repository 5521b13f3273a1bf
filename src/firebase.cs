/*
 * Keeps one persistent Firebase wrapper object: Awake keeps it alive across scene loads, and Start
 * publishes it as the static f_base and begins the asynchronous dependency check.
 * InitializeFirebase then subscribes to the messaging topic, attaches the message and token
 * handlers, asks for notification permission and sets the analytics options. Other scripts log
 * fixed analytics events through f_base. Results of the messaging tasks are reported through
 * LogTaskCompletion, and the instance ID result through DebugLog.
 */
using UnityEngine;
using Firebase;
using Firebase.Analytics;
using Firebase.Messaging;
using System.Collections.Generic;
using System.Threading.Tasks;
using ConsoliDLL;
using UnityEngine.UI;
using System;

public class firebase : MonoBehaviour
{
	
	public GameObject gameNameText;
	public GameObject gameIdentifierText;
	public string gameName;
	public string gameIdentifier;

	public string usergameName;
	public string usergameIdentifier;
	public string[] userDataArray;

	protected bool firebaseInitialized = false;
	/// <summary>
	/// Assigned in Start, so it stays null until this component has started. Any later instance
	/// that starts replaces it.
	/// </summary>
	public static firebase f_base;
	Color col;
	Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;
	/// <summary>
	/// The same topic is subscribed to by InitializeFirebase and again by PlayGame.
	/// </summary>
	private string topic = "TestTopic";

	// Use this for initialization
	void Start()
	{
		f_base = this;
		ConsoliAds.Instance.initialize(true);

		// The dependency check is asynchronous. Only an Available status runs InitializeFirebase
		// and logs the login event. Any other status leaves messaging unconfigured and
		// firebaseInitialized false.
		Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
		{
			dependencyStatus = task.Result;
			if (dependencyStatus == Firebase.DependencyStatus.Available)
			{
				InitializeFirebase();
				FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);
			}
			else
			{
				Debug.LogError(
				  "Could not resolve all Firebase dependencies: " + dependencyStatus);
			}
		});
	}
	public void PlayGame()
	{
		FirebaseMessaging.SubscribeAsync(topic).ContinueWith(task => {
			LogTaskCompletion(task, "SubscribeAsync");
		});
	}
	// Update is called once per frame
	void Update()
	{
	}
	/// <summary>
	/// Returns true only for a task that ran to completion. Cancellation and fault are tested first
	/// because IsCompleted is also true for those. For a fault, each flattened inner exception is
	/// logged, prefixed with its Firebase error code when it is a FirebaseException.
	/// </summary>
	protected bool LogTaskCompletion(Task task, string operation)
	{
		bool complete = false;
		if (task.IsCanceled)
		{
			DebugLog(operation + " canceled.");
		}
		else if (task.IsFaulted)
		{
			DebugLog(operation + " encounted an error.");
			foreach (Exception exception in task.Exception.Flatten().InnerExceptions)
			{
				string authErrorCode = "";
				Firebase.FirebaseException firebaseEx = exception as Firebase.FirebaseException;
				if (firebaseEx != null)
				{
					authErrorCode = String.Format("Error.{0}: ",
						((Error)firebaseEx.ErrorCode).ToString());
				}
				DebugLog(authErrorCode + exception.ToString());
			}
		}
		else if (task.IsCompleted)
		{
			DebugLog(operation + " completed");
			complete = true;
		}
		return complete;
	}
	void Awake()
	{
		DontDestroyOnLoad(this.transform.gameObject);
	}

	// Initialize Firebase messaging and analytics:
	private void InitializeFirebase()
	{
		FirebaseMessaging.TokenRegistrationOnInitEnabled = false;
		// These handlers are attached to static events, so OnDestroy detaches them when this
		// object is destroyed.
		FirebaseMessaging.MessageReceived += OnMessageReceived;
		FirebaseMessaging.TokenReceived += OnTokenReceived;
		FirebaseMessaging.SubscribeAsync(topic).ContinueWith(task => {
			LogTaskCompletion(task, "SubscribeAsync");
		});
		DebugLog("Firebase Messaging Initialized");

		// This will display the prompt to request permission to receive
		// notifications if the prompt has not already been displayed before. (If
		// the user already responded to the prompt, thier decision is cached by
		// the OS and can be changed in the OS settings).
		FirebaseMessaging.RequestPermissionAsync().ContinueWith(task => {
			LogTaskCompletion(task, "RequestPermissionAsync");
		});
		FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);

		FirebaseAnalytics.SetUserProperty(
			FirebaseAnalytics.UserPropertySignUpMethod,
			"Google");

		// Set the user ID.
		FirebaseAnalytics.SetUserId("TestMasUser");

		// Set default session duration values.
		FirebaseAnalytics.SetMinimumSessionDuration(new TimeSpan(0, 0, 10));
		// A session is counted after 10 seconds of activity and ends after 30 minutes idle.
		FirebaseAnalytics.SetSessionTimeoutDuration(new TimeSpan(0, 30, 0));

		// This is the only place the flag becomes true, so it stays false whenever the dependency
		// check fails.
		firebaseInitialized = true;
	}
	public virtual void OnMessageReceived(object sender, MessageReceivedEventArgs e)
	{
		DebugLog("Received a new message");
		var notification = e.Message.Notification;
		if (notification != null)
		{
			DebugLog("title: " + notification.Title);
			DebugLog("body: " + notification.Body);
		}
		// Logs only the parts of the message that are present. Each data pair goes on its own
		// line.
		if (e.Message.From.Length > 0)
			DebugLog("from: " + e.Message.From);
		if (e.Message.Link != null)
		{
			DebugLog("link: " + e.Message.Link.ToString());
		}
		if (e.Message.Data.Count > 0)
		{
			DebugLog("data:");
			foreach (KeyValuePair<string, string> iter in
					 e.Message.Data)
			{
				DebugLog("  " + iter.Key + ": " + iter.Value);
			}
		}
	}

	public virtual void OnTokenReceived(object sender, TokenReceivedEventArgs token)
	{
		DebugLog("Received Registration Token: " + token.Token);
	}

	public void OnDestroy()
	{
		FirebaseMessaging.MessageReceived -= OnMessageReceived;
		FirebaseMessaging.TokenReceived -= OnTokenReceived;
	}
	//---------------------------------- ANALYTICS----------------------------------
	public void AnalyticsLogin()
	{
		FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);
	}
	public void AnalyticsProgress(int lvl)
	{
		// Builds the parameter name from text plus the amount. For example, 500 gives "Video
		// Competed500", logged with the value 0.4.
		FirebaseAnalytics.LogEvent("progress", "Video Competed"+lvl, 0.4f);
	}
	public void AnalyticsScore()
	{
		// AnalyticsScore, AnalyticsGroupJoin and AnalyticsLevelUp always log constant values, not
		// game state.
		FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventPostScore,
			FirebaseAnalytics.ParameterScore,
			42);
	}
	public void AnalyticsGroupJoin()
	{
		FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventJoinGroup,
			FirebaseAnalytics.ParameterGroupId, "spoon_welders");
	}
	public void AnalyticsLevelUp()
	{
		FirebaseAnalytics.LogEvent(
			FirebaseAnalytics.EventLevelUp,
			new Parameter(FirebaseAnalytics.ParameterLevel, 5),
			new Parameter(FirebaseAnalytics.ParameterCharacter, "mrspoon"),
			new Parameter("hit_accuracy", 3.14f)
		  );
	}
	public void ResetAnalyticsData()
	{
		FirebaseAnalytics.ResetAnalyticsData();
	}
	public Task<string> DisplayAnalyticsInstanceId()
	{
		// The continuation logs the outcome and returns the original task. Unwrap turns the nested
		// task into Task<string>, so callers get the ID or the original fault.
		return FirebaseAnalytics.GetAnalyticsInstanceIdAsync().ContinueWith((task) =>
		{
			if (task.IsCanceled)
			{
				DebugLog("App instance ID fetch was canceled.");
			}
			else if (task.IsFaulted)
			{
				DebugLog(String.Format(
				  "Encounted an error fetching app instance ID {0}",
				  task.Exception.ToString()));
			}
			else if (task.IsCompleted)
			{
				DebugLog(String.Format("App instance ID: {0}", task.Result));
			}
			return task;
		}).Unwrap();
	}


	//---------------------------------------- END ANALYTICS ---------------------------------------- 
	//---------------------------- LOGIN CONSOLE 
	public void DebugLog(string s)
	{
		Debug.Log(s);
	}

	public void loginButtonPressedFunc()
	{
		// Copies the current text of the two UI Text objects into gameName and gameIdentifier.
		gameName = gameNameText.GetComponent<Text>().text;
		gameIdentifier = gameIdentifierText.GetComponent<Text>().text;
	}
}
