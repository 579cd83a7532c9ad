/*
 * Navigates between the UIPage children of its object: at start it hides each child page except
 * Entry and activates Entry. Pages report transitions, updating Active and LastActive and raising
 * OnNavigation afterwards. Escape asks the active page to go back and quits when it declines.
 */
using System;
using UnityEngine;

public class GUIManager : MonoBehaviour
{
    public enum NavigationDirection
    {
        None,
        Forward,
        Backward,
    }
    
    public UIPage LastActive;
    public UIPage Active;
    
    public UIPage Entry;
    
    public NavigationDirection LastNavigation;

    public Action<UIPage, UIPage> OnNavigation;

    public virtual void Start()
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            var c = this.transform.GetChild(i);
            var p = c.GetComponent<UIPage>();
            if (p != null && p != Entry)
                p.gameObject.SetActive(false);
        }

        Entry.Activate();
        Active = Entry;
    }
    
    public virtual void NotifyTransitionBegin(UIPage oldPage, UIPage newPage)
    {
        // Forward when the new page links back to the page being left; NavigateBack and
        // NavigateTo(null) report Backward.
        LastNavigation = newPage != null && newPage.PreviousPage == oldPage ? NavigationDirection.Forward : NavigationDirection.Backward;

        LastActive = Active;
        Active = newPage;
    }

    public virtual void NotifyTransition(UIPage oldPage, UIPage newPage)
    {
        if (OnNavigation != null)
            OnNavigation(oldPage, newPage);
    }

    public virtual void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            SendBack();
    }

    public virtual void SendBack()
    {
        if (Active != null && Active.SendBack())
            return;

        Application.Quit();
    }
}
