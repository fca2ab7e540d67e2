// Stand-ins for the app's smaller plug-ins: the gesture library, the Android native plug-in, the
// OneSignal push-notification package and the DisplayMetrics screen plug-in. Only the members the
// app names; no device behind them.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public enum DistanceUnit { Centimeters }

public class SwipeGesture
{
    public Vector2 Move { get; set; }
}

public class SwipeRecognizer : MonoBehaviour
{
    public DistanceUnit DistanceUnit { get; set; }
    public float MinDistance { get; set; }
    public float MinVelocity { get; set; }
}

/// <summary>
/// The one instance of a plug-in class.
/// </summary>
public static class SA_s<T> where T : new()
{
    public static T instance { get; } = new T();
}

public class AN_NetworkInfo
{
    public string IpAddress;
    public string SSID;
    public int LinkSpeed;
    public int NetworkId;
}

/// <summary>
/// Reports this machine's first IPv4 address on the next frame; there is no wireless network to name.
/// </summary>
public class AndroidNativeUtility
{
    public static event Action<AN_NetworkInfo> ActionNetworkInfoLoaded;

    public void LoadNetworkInfo()
    {
        var address = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? IPAddress.Loopback;
        Engine.NextFrame(() => ActionNetworkInfoLoaded?.Invoke(new AN_NetworkInfo { IpAddress = address.ToString(), SSID = "" }));
    }
}

public class OneSignal
{
    public enum LOG_LEVEL { }

    public delegate void NotificationReceived(string message);
}

/// <summary>
/// A desktop screen: no status bar.
/// </summary>
public static class DisplayMetrics
{
    public static int DensityDPI => 96;
    public static int StatusBarHeight => 0;
}
