// Stand-in of the AppsFlyer plug-in's v4 class (global namespace): the dev key, app id, start
// and customer id are kept; an event goes to the log, as there is no AppsFlyer to report to. The
// AppsFlyer id is made once per run, in the SDK's "millis-digits" form.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    static string _appsFlyerKey;
    static string _appID;
    static string _customerUserID;
    static string _appsFlyerId;

    public static void setAppsFlyerKey(string key) { _appsFlyerKey = key; }

    public static void setAppID(string appleAppId) { _appID = appleAppId; }

    public static void init(string devKey)
    {
        _appsFlyerKey = devKey;
        getAppsFlyerId();
    }

    public static string getAppsFlyerId()
    {
        if (_appsFlyerId == null)
        {
            long millis = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long digits = (long)(new System.Random().NextDouble() * 1e18);
            _appsFlyerId = millis + "-" + digits;
        }
        return _appsFlyerId;
    }

    public static void setCustomerUserID(string id) { _customerUserID = id; }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        var values = eventValues == null ? "" : string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value));
        Debug.Log("AppsFlyer event " + eventName + " {" + values + "} customer " + _customerUserID);
    }
}
