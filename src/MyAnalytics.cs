using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

// Sends button clicks and game durations as custom analytics events.
public class MyAnalytics : MonoBehaviour
{
    public void LogClick(string name)
    {
        Analytics.CustomEvent("click", new Dictionary<string, object> { { "name", name } });
    }

    public void LogDuration(float seconds)
    {
        Analytics.CustomEvent("gameDuration", new Dictionary<string, object> { { "seconds", seconds } });
    }
}
