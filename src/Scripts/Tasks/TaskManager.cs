/*
 * Tracks tasks a player can start, how often each was completed and claimed, and saves or loads
 * those counts. Each TaskItem subclass decides when it is ready and how it runs. BeginDlg can
 * require a confirm dialog before Begin runs. TaskManager collects the TaskItems below it, fills
 * app-id placeholders for them, and serializes each task's counts matched by FileID.
 * TaskPurchaseBridge links tasks to caller-defined items and visuals so either side can be looked
 * up.
 */
using UnityEngine;
using System.Collections.Generic;

public class TaskPurchaseBridge<T, V> where T : class {
	public List<TaskPurchasable> purchasables = new List<TaskPurchasable>();

	public class TaskPurchasable {
		public TaskItem Task;

		public V Visuals;
        public T Item;

		/// <summary>
		/// True once the task no longer passes GetReadyForInvoke, for example after its unclaimed
		/// completions are used up.
		/// </summary>
		public bool Expired {
			get {
				return !Task.GetReadyForInvoke();
			}
		}
	}

	public int Count { get { return purchasables.Count; } }
	public TaskPurchasable this[int index] {
		get {
			return purchasables[index];
		}
	}

	/// <summary>
	/// Linear search by reference that returns the first match. Add does not reject duplicates, so
	/// a second entry for the same task is never found here.
	/// </summary>
	public TaskPurchasable GetForTask(TaskItem task) {
		for (int i=0; i<purchasables.Count; i++) {
			if (purchasables[i].Task == task) {
				return purchasables[i];
			}
		}
		return null;
	}
	public TaskPurchasable GetForItem(T item) {
		for (int i=0; i<purchasables.Count; i++) {
			if (purchasables[i].Item == item) {
				return purchasables[i];
			}
		}
		return null;
	}
	/// <summary>
	/// The new entry has no Item or Visuals yet; the caller fills them in on the returned object.
	/// </summary>
	public TaskPurchasable Add(TaskItem task) {
		var p = new TaskPurchasable();
		p.Task = task;
		purchasables.Add(p);
		return p;
	}
	public void Remove(TaskPurchasable titem) {
		purchasables.Remove(titem);
	}
}

public abstract class TaskItem : MonoBehaviour {
	public string FileID;

	public string Name;
	public Sprite Icon;

	public string CallToAction;
	public DLG_Confirm DLG_CallToAction;

	[HideInInspector]
	public int CompleteCount;
	[HideInInspector]
	public int ClaimedCount;
	/// <summary>
	/// Completions not yet claimed. For example, CompleteCount 3 and ClaimedCount 1 gives 2.
	/// </summary>
	public int UnclaimedCount
	{
		get
		{
			return this.CompleteCount - this.ClaimedCount;
		}
	}

    /// <summary>
    /// A task can be invoked while it has unclaimed completions, or once before any claim if it is
    /// ready. A task that has claims and nothing unclaimed stays not invokable even when GetIsReady
    /// is true.
    /// </summary>
    public virtual bool GetReadyForInvoke()
    {
        return (UnclaimedCount > 0 || (ClaimedCount == 0 && GetIsReady()));
    }

	public abstract bool GetIsReady();
	/// <summary>
	/// If a dialog is set, Begin runs only when the dialog returns true. A declined dialog calls
	/// nothing, onResponse included.
	/// </summary>
	public void BeginDlg(System.Action<bool> onResponse) {
		if (DLG_CallToAction != null) {
			DLG_CallToAction.Show((result) => {
				if (result) {
					Begin(onResponse);
				}
			});
		} else {
			Begin(onResponse);
		}
	}
	public abstract void Begin(System.Action<bool> onComplete);
}

public class TaskManager : MonoBehaviour {
    
    public string iOSAppId;
    public string AndroidAppId;
    public TaskItem[] Tasks;

    public void Awake()
    {
        RequireTasks();
    }

    /// <summary>
    /// Fills Tasks from the children, inactive ones included, only when the array is null or empty.
    /// Serialize calls it too, so saving or loading works even before Awake.
    /// </summary>
    public void RequireTasks()
    {
        if (Tasks == null || Tasks.Length == 0)
        {
            Tasks = GetComponentsInChildren<TaskItem>(true);
        }
    }

    public string GetAppId()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer ? iOSAppId : AndroidAppId;
    }

	/// <summary>
	/// Replaces every {{AppId}} with the id for this platform, and a null id with an empty string.
	/// Any platform other than IPhonePlayer uses AndroidAppId.
	/// </summary>
	public string FillPlaceholders(string url) {
		if (url.Contains("{{AppId}}")) {
			var appId = GetAppId();
			url = url.Replace("{{AppId}}", appId == null? string.Empty : appId);
		}
		return url;
	}

	public static TaskManager GetForInstance(TaskItem task) {
		return task.GetComponentInParent<TaskManager>();
	}

	/// <summary>
	/// Writes or reads the task count, then for each entry the FileID, CompleteCount and, from
	/// version 7, ClaimedCount. Older data leaves ClaimedCount as it was.
	/// </summary>
	public void Serialize(Serializer serializer) {
		RequireTasks();
		int count = Tasks.Length;
		serializer.Serialize(ref count);
		for (int i=0; i<count; i++) {
			// A stored count larger than Tasks.Length leaves task null at first for the extra
			// entries.
			var task = i<Tasks.Length? Tasks[i] : null;
			string id = task != null? task.FileID : string.Empty;
			// When this returns true, the entry is matched by FileID rather than by position. An
			// unknown id leaves task null, and its counts are still passed through the serializer
			// but not applied.
			if (serializer.Serialize(ref id)) {
				task = null;
				for (int j=0; j<Tasks.Length; j++) {
					if (Tasks[j].FileID == id) {
						task = Tasks[j];
						break;
					}
				}
				if (task == null) {
					Debug.LogError("Unable to find task " + id);
				}
			}

			var complete = serializer.SerializeInline(task != null ? task.CompleteCount : 0);
			if (task != null) task.CompleteCount = complete;
            if (serializer.Version >= 7)
            {
                var claimed = serializer.SerializeInline(task != null ? task.ClaimedCount : 0);
                if (task != null) task.ClaimedCount = claimed;
            }
		}
	}
}
