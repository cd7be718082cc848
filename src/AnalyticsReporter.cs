// Stands in for the analytics service: each reported event is only written to the log.
using UnityEngine;

public class AnalyticsReporter
{
    private static readonly AnalyticsReporter _instance = new AnalyticsReporter();

    public static AnalyticsReporter Instance => _instance;

    public void PurchaseHat(string hat)
    {
        Debug.Log("Analytics: hat purchased: " + hat);
    }
}
