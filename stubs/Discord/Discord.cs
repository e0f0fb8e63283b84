// Stand-in for the Discord Game SDK (namespace Discord): the Discord client is not running here, so nothing initialises.
using System;

namespace Discord
{
    public enum Result { Ok, ServiceUnavailable, InvalidVersion, InternalError, NotRunning, NotInstalled }

    public enum CreateFlags { Default = 0, NoRequireDiscord = 1 }

    public struct Activity
    {
        public string State;
        public string Details;
    }

    public class ActivityManager
    {
        /// <summary>No client to talk to: answers Result.NotRunning at once.</summary>
        public void UpdateActivity(Activity activity, Action<Result> callback) => callback?.Invoke(Result.NotRunning);
    }

    public class Discord : IDisposable
    {
        public Discord(long clientId, ulong flags) { }
        /// <summary>Always false: the SDK has no client to connect to.</summary>
        public bool IsInitialized => false;
        public ActivityManager GetActivityManager() => new ActivityManager();
        public void RunCallbacks() { }
        public void Dispose() { }
    }
}
