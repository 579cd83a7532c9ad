// Stand-in for the phone's services (phone stand-in): local notifications, the app's internal path, display density and the Java bridge, which this platform has not.
using System;
using System.Collections.Generic;
using UnityEngine;

// The phone's local notification service: it keeps what is scheduled and logs each request.
public static class Notifications
{
    struct Scheduled
    {
        public DateTime Due;
        public string Title;
        public string Message;
    }

    static readonly Dictionary<int, Scheduled> scheduled = new Dictionary<int, Scheduled>();
    static bool permissionRequested;

    public static void RequestPermission()
    {
        Debug.Log("Notifications: permission " + (permissionRequested ? "already granted" : "requested and granted"));
        permissionRequested = true;
    }

    public static void Clear()
    {
        // Those already due have been shown; the rest are cancelled.
        var now = DateTime.Now;
        int cancelled = 0;
        foreach (var entry in scheduled.Values)
        {
            if (entry.Due > now)
            {
                cancelled++;
            }
        }
        scheduled.Clear();
        Debug.Log("Notifications: cleared, " + cancelled + " cancelled");
    }

    // A notification with the same id replaces the one scheduled before.
    public static void SendNotification(int id, TimeSpan delay, string title, string message)
    {
        var due = DateTime.Now + delay;
        bool replaced = scheduled.ContainsKey(id);
        var entry = new Scheduled();
        entry.Due = due;
        entry.Title = title;
        entry.Message = message;
        scheduled[id] = entry;
        Debug.Log("Notifications: " + (replaced ? "rescheduled" : "scheduled") + " #" + id + " in " + delay
            + " (at " + due.ToString("yyyy-MM-dd HH:mm:ss") + "): \"" + title + "\" \"" + message + "\"");
    }
}

// The app's internal storage folder on the phone.
public static class AndroidPath
{
    public static string GetInternalPath()
    {
        return Application.persistentDataPath;
    }
}

// The display's density: 1 at 160 dpi, as the phone reports it.
public static class DisplayMetricsAndroid
{
    public static float Density
    {
        get { return Screen.dpi / 160f; }
    }
}

namespace UnityEngine
{
    // There is no Java VM here: any use of the bridge throws, as on a platform without it.
    public class AndroidJavaObject
    {
        protected AndroidJavaObject(string className)
        {
            throw new NotSupportedException("No Java VM on this platform: cannot use Java class " + className);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            throw new NotSupportedException("No Java VM on this platform: cannot call " + methodName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            throw new NotSupportedException("No Java VM on this platform: cannot read " + fieldName);
        }
    }
}
