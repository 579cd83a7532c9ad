/*
 * Opens a URL as a task, using the parent TaskManager to fill placeholders.
 */
using UnityEngine;

public class TURL : TaskItem {
    public string iOSURL;
    public string AndroidURL;
    public string WindowsURL;

    public string GetURL()
    {
        return TaskManager.GetForInstance(this).FillPlaceholders(AndroidURL);
    }

    public override bool GetIsReady() {
		// Ready only when the filled URL is non-empty.
		return !string.IsNullOrEmpty(GetURL());
	}
	public override void Begin(System.Action<bool> onComplete) {
        if(onComplete != null)
        {
            // Completion is reported before the URL is opened.
            onComplete(true);
        }
        Application.OpenURL(GetURL());
	}
}
