using UnityEngine;

public class TURL : TaskItem {
    public string iOSURL;
    public string AndroidURL;
    public string WindowsURL;

    public string GetURL()
    {
        string url = null;
        url = AndroidURL;
        return TaskManager.GetForInstance(this).FillPlaceholders(url);
    }

    public override bool GetIsReady() {
		return !System.String.IsNullOrEmpty(GetURL());
	}
	public override void Begin(System.Action<bool> onComplete) {
        if(onComplete != null)
        {
            onComplete(true);
        }
        Application.OpenURL(GetURL());
	}
}
