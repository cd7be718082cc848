// Plain stand-in for the Unity Ads service, which can't be had here.
// An ad "plays" at once and counts as not watched (Skipped) unless a test sets the next result.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public interface IUnityAdsListener
    {
        void OnUnityAdsReady(string placementId);
        void OnUnityAdsDidError(string message);
        void OnUnityAdsDidStart(string placementId);
        void OnUnityAdsDidFinish(string placementId, ShowResult showResult);
    }

    public static class Advertisement
    {
        private static readonly List<IUnityAdsListener> _listeners = new List<IUnityAdsListener>();

        /// <summary>Stand-in only: the result the next Show reports; back to Skipped after each Show and on Engine.Reset.</summary>
        public static ShowResult NextResult = ShowResult.Skipped;

        static Advertisement()
        {
            Engine.OnReset += () =>
            {
                _listeners.Clear();
                isInitialized = false;
                NextResult = ShowResult.Skipped;
            };
        }

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode = false) => isInitialized = true;

        public static void AddListener(IUnityAdsListener listener)
        {
            if (!_listeners.Contains(listener)) _listeners.Add(listener);
        }

        public static bool IsReady() => isInitialized;
        public static bool IsReady(string placementId) => isInitialized;

        /// <summary>Calls the listeners' OnUnityAdsDidStart then OnUnityAdsDidFinish with NextResult.</summary>
        public static void Show(string placementId)
        {
            ShowResult result = NextResult;
            NextResult = ShowResult.Skipped;
            if (!isInitialized)
            {
                foreach (IUnityAdsListener listener in _listeners.ToArray()) listener.OnUnityAdsDidError("Unity Ads is not initialized");
                return;
            }
            foreach (IUnityAdsListener listener in _listeners.ToArray()) listener.OnUnityAdsDidStart(placementId);
            foreach (IUnityAdsListener listener in _listeners.ToArray()) listener.OnUnityAdsDidFinish(placementId, result);
        }
    }
}
