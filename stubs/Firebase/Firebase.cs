// Stand-in for the Firebase Unity SDK (Firebase core, Messaging, Analytics): dependencies are always available; events are logged.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableDisabled, UnavailableInvalid, UnavilableMissing, UnavailablePermission, UnavailableUpdaterequired, UnavailableUpdating, UnavailableOther }

    public sealed class FirebaseApp
    {
        static FirebaseApp instance;
        FirebaseApp() { }

        public static FirebaseApp DefaultInstance => instance ?? (instance = new FirebaseApp());
        public string Name => "__FIRAPP_DEFAULT";

        public static DependencyStatus CheckDependencies() { return DependencyStatus.Available; }
        public static Task<DependencyStatus> CheckDependenciesAsync() { return Task.FromResult(DependencyStatus.Available); }
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() { return Task.FromResult(DependencyStatus.Available); }
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>Runs the continuation on the main loop once the task is done.</summary>
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            var done = task.ContinueWith(t => EngineLoop.Post(() => continuation(t)));
            EngineLoop.Track(done);
            return done;
        }

        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
        {
            var done = task.ContinueWith(t => EngineLoop.Post(() => continuation(t)));
            EngineLoop.Track(done);
            return done;
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseNotification { public string Title { get; set; } public string Body { get; set; } }

    public class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        public FirebaseNotification Notification { get; set; }
        public string From { get; set; }
        public string MessageId { get; set; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs { public TokenReceivedEventArgs(string token) { Token = token; } public string Token { get; } }
    public sealed class MessageReceivedEventArgs : EventArgs { public MessageReceivedEventArgs(FirebaseMessage m) { Message = m; } public FirebaseMessage Message { get; } }

    /// <summary>No remote push arrives here: the events never fire.</summary>
    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
        /// <summary>
        /// Both methods return nothing and only log, while the SDK's SubscribeAsync and
        /// UnsubscribeAsync return a Task that callers can await.
        /// </summary>
        public static void SubscribeAsync(string topic) { ServiceLog.Write("firebase", "subscribe " + topic); }
        public static void UnsubscribeAsync(string topic) { ServiceLog.Write("firebase", "unsubscribe " + topic); }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string name; internal readonly object value;
        public Parameter(string parameterName, string parameterValue) { name = parameterName; value = parameterValue; }
        public Parameter(string parameterName, long parameterValue) { name = parameterName; value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { name = parameterName; value = parameterValue; }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name) { ServiceLog.Event(name, null); }
        public static void LogEvent(string name, string parameterName, string parameterValue) { LogEvent(name, new Parameter(parameterName, parameterValue)); }
        public static void LogEvent(string name, string parameterName, long parameterValue) { LogEvent(name, new Parameter(parameterName, parameterValue)); }
        public static void LogEvent(string name, string parameterName, double parameterValue) { LogEvent(name, new Parameter(parameterName, parameterValue)); }
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            var all = new Dictionary<string, object>();
            foreach (var p in parameters) all[p.name] = p.value;
            ServiceLog.Event(name, all);
        }
        public static void SetUserId(string userId) { ServiceLog.Write("analytics", "firebase user id " + userId); }
        public static void SetUserProperty(string name, string property) { ServiceLog.Write("analytics", "firebase user property " + name + "=" + property); }
    }
}
