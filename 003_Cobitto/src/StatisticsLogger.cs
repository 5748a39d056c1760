/*
 * Starts an analytics session through Android Java interop when an instance wakes and
 * Core.AvoidDuplication returns false. Ends the session on application quit or when Quit is
 * called.
 */
using UnityEngine;

public class StatisticsLogger : MonoBehaviour
{
    public string FlurryUniqueApplicationKey = string.Empty;
    /// <summary>
    /// Static, so the session starts at most once and ends only if it was started, across all
    /// instances.
    /// </summary>
    private static bool inSession = false;

    void Awake()
    {
        if (!Core.AvoidDuplication(this))
        {
            DontDestroyOnLoad(this);

            OnAppStart(FlurryUniqueApplicationKey);
        }
    }

    public static void Quit()
    {
        OnAppExit();
    }

    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");
        OnAppExit();
    }

    private static void OnAppStart(string FlurryUniqueApplicationKey)
    {
        if (inSession)
        {
            return;
        }

        // With no key set nothing is started, so inSession stays false and OnAppExit does nothing.
        if (string.IsNullOrEmpty(FlurryUniqueApplicationKey))
        {
            Debug.LogWarning("Flurry Unique Application Key is not set.");
            return;
        }

        using (AndroidJavaClass jo = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject ja = jo.GetStatic<AndroidJavaObject>("currentActivity"))
        using (AndroidJavaClass jc = new AndroidJavaClass("com.flurry.android.FlurryAgent"))
        {
            jc.CallStatic("onStartSession", ja, FlurryUniqueApplicationKey);
			inSession = true;
            Debug.Log("OnAppStart: onStartSession");
        }
    }

    private static void OnAppExit()
    {
        if (inSession)
        {
            // Cleared before the end call, so repeated Quit and OnApplicationQuit calls end the
            // session only once.
            inSession = false;
            using (AndroidJavaClass jo = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject ja = jo.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaClass jc = new AndroidJavaClass("com.flurry.android.FlurryAgent"))
            {
                jc.CallStatic("onEndSession", ja);
                Debug.Log("OnAppExit: onEndSession");
            }
        }
    }
}
