using UnityEngine;

/// <summary>
/// Base for every screen the manager can show. The CanvasGroup is required because showing and
/// hiding go through it.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public abstract class UiElement : MonoBehaviour
{    
    /// Called when the UiElement is shown
    public virtual void OnShow() {}
    /// Called when the UiElement is shown
    public virtual void OnShow(object data) {}
    /// Called when the UiElement is hidden
    public virtual void OnHide() {}
    /// Called when the UiElement is hidden
    public virtual void OnHide(object data) {}
    /// Return true to block handling the back button
    public virtual bool HandleBackButton() { return false; }

    /// Depending on the UiElement, the OnShow method may require (or not) a data parameter 
    public virtual bool OnShowRequiresData() { return false; }
    /// Depending on the UiElement, the OnHide method may require (or not) a data parameter 
    public virtual bool OnHideRequiresData() { return false; }
}
