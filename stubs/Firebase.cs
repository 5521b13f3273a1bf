// Stand-in for Firebase for Unity (Firebase, Firebase.Analytics, Firebase.Messaging). No server is
// reached: dependencies are available, analytics events are logged and kept in FirebaseAnalytics.logged,
// messaging calls complete at once, and the host delivers messages and tokens with Receive and ReceiveToken.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class FirebaseException : Exception
    {
        public int ErrorCode { get; }
        public FirebaseException(int errorCode, string message) : base(message) => ErrorCode = errorCode;
    }

    public static class FirebaseApp
    {
        /// <summary>
        /// Always reports Available at once; the Firebase SDK first checks, and on Android may try
        /// to fix, the device's Google Play services.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string text;
        public Parameter(string name, object value) => text = name + "=" + value;
    }

    public static class FirebaseAnalytics
    {
        public const string EventLogin = "login", EventPostScore = "post_score", EventJoinGroup = "join_group", EventLevelUp = "level_up";
        public const string ParameterScore = "score", ParameterGroupId = "group_id", ParameterLevel = "level", ParameterCharacter = "character";
        public const string UserPropertySignUpMethod = "sign_up_method";
        public static readonly List<string> logged = new List<string>();
        static string instanceId = Guid.NewGuid().ToString("N");

        static void Log(string text)
        {
            logged.Add(text);
            Debug.Log("Analytics: " + text);
        }

        public static void LogEvent(string name) => Log(name);
        public static void LogEvent(string name, string parameterName, object value) => Log(name + " " + new Parameter(parameterName, value).text);
        public static void LogEvent(string name, params Parameter[] parameters) => Log(name + " " + string.Join(" ", parameters.Select(p => p.text)));
        public static void SetAnalyticsCollectionEnabled(bool enabled) => Log("collection enabled " + enabled);
        public static void SetUserProperty(string name, string value) => Log("user property " + name + "=" + value);
        public static void SetUserId(string userId) => Log("user id " + userId);
        public static void SetMinimumSessionDuration(TimeSpan duration) => Log("minimum session " + duration);
        public static void SetSessionTimeoutDuration(TimeSpan duration) => Log("session timeout " + duration);

        public static void ResetAnalyticsData()
        {
            instanceId = Guid.NewGuid().ToString("N");
            Log("data reset");
        }

        public static Task<string> GetAnalyticsInstanceIdAsync() => Task.FromResult(instanceId);
    }
}

namespace Firebase.Messaging
{
    public enum Error { }

    public class FirebaseNotification
    {
        public string Title, Body;
    }

    public class FirebaseMessage
    {
        public FirebaseNotification Notification;
        public string From = "";
        public Uri Link;
        public IDictionary<string, string> Data = new Dictionary<string, string>();
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
        public MessageReceivedEventArgs(FirebaseMessage message) => Message = message;
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
        public TokenReceivedEventArgs(string token) => Token = token;
    }

    public static class FirebaseMessaging
    {
        public static bool TokenRegistrationOnInitEnabled { get; set; }
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;

        public static Task SubscribeAsync(string topic)
        {
            Debug.Log("Messaging: subscribed to " + topic);
            return Task.CompletedTask;
        }

        public static Task RequestPermissionAsync()
        {
            Debug.Log("Messaging: permission asked");
            return Task.CompletedTask;
        }

        public static void Receive(FirebaseMessage message) => MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message));
        public static void ReceiveToken(string token) => TokenReceived?.Invoke(null, new TokenReceivedEventArgs(token));
    }
}
