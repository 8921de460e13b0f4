/*
 * Base for a scene's UI manager that shows and hides the UiElement children of a child named
 * Canvas and keeps a list of shown elements. Start registers handlers for the core Init and End
 * events and calls the overridable Init. Each core Init event sets the canvas scaler, adjusts
 * safe-area elements the first time, hides every direct UiElement child, resets the list and
 * scales the drag threshold. Show and Hide find an element by type or by name, call its OnShow or
 * OnHide, run the Ui helpers and update the list. A root-level instance becomes main.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class UiManagerBase : MonoBehaviour
{
    /// <summary>
    /// Set by CheckMain to the first manager with no parent; stays null if none qualifies.
    /// </summary>
    public static UiManagerBase main;

    /// <summary>
    /// Found on each core Init event; until then Get returns null and IsActive returns false.
    /// </summary>
    protected Canvas canvas;
    /// <summary>
    /// Elements shown and not yet hidden, in show order, each listed once; replaced with an empty
    /// list on every Init event.
    /// </summary>
    protected List<UiElement> stack;

    /// <summary>
    /// The event system's threshold as first read, so later Init events scale from it and not from
    /// an already scaled value.
    /// </summary>
    private int defaultPixelDragThreshold;
    private bool safeAreaElementsAdjusted;

    //
    // Setup
    //----------------------------------
    void Start()
    {
        // Check if we're the main UI manager
        CheckMain();

        // Add the ui core event listeners
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
        EventManager.instance.AddListener<Events.Core.End>(this, OnEnd);

        // The base init function is required to be called for every Init
        Init();
    }

    protected virtual void Init()
    {
    }

    void OnInit()
    {
        // Stops any coroutines this manager is running before the UI is reset.
        StopAllCoroutines();

        canvas = transform.Find("Canvas").GetComponent<Canvas>();

        CanvasScaler canvasScaler = canvas.GetComponent<CanvasScaler>();
        if (canvasScaler)
        {
            canvasScaler.referenceResolution = new Vector2(576, 1280); // this is the smallest resolution we support
            // A match value of 1 scales by height alone, so the 1280 reference pixels span the
            // screen height.
            canvasScaler.matchWidthOrHeight = 1;
        }

        // Runs before HideEverything and acts on the first Init only.
        AdjustSafeAreaElements();

        // Only direct children with a UiElement are hidden, instantly and before any Show.
        HideEverything(canvas);

        // Create the ui stack
        stack = new List<UiElement>();

        InitDragThreshold();
    }

    void OnEnd()
    {
        // Must notify active UI elements that they're hiding
        for (int i = 0; i < stack.Count; i++)
        {
            // OnHide is called without data; the list is left as it is.
            stack[i].OnHide();
        }
    }

    //
    // Show/Hide functions
    //----------------------------------
    public T Show<T>(bool fade = false, bool animated = true, float fadeSpeed = 1, object data = null) where T : UiElement
    {
        // A missing element returns null without logging, unlike the name-based overloads.
        T element = Get<T>();
        if (element == null) return null;
        element = (T)Show(element, fade, animated, fadeSpeed, data);
        return element;
    }

    public T Hide<T>(bool fade = false, bool animated = true, float fadeSpeed = 1, object data = null) where T : UiElement
    {
        T element = Get<T>();
        if (element == null) return null;
        element = (T)Hide(element, fade, animated, fadeSpeed, data);
        return element;
    }

    public UiElement Show(string objectName, bool fade = false, bool animated = true, float fadeSpeed = 1, object data = null)
    {
        // Find takes a child name or a slash-separated path relative to the canvas.
        Transform transform = canvas.transform.Find(objectName);
        if (transform == null)
        {
            Debug.LogError("UI object \"" + objectName + "\" not found");
            return null;
        }

        UiElement element = transform.GetComponent<UiElement>();
        if (element == null)
        {
            Debug.LogError("UI object \"" + objectName + "\" is not a UiElement");
            return null;
        }

        element = Show(element, fade, animated, fadeSpeed, data);
        return element;
    }

    public UiElement Hide(string objectName, bool fade = false, bool animated = true, float fadeSpeed = 1, object data = null)
    {
        Transform transform = canvas.transform.Find(objectName);
        if (transform == null)
        {
            Debug.LogError("UI object \"" + objectName + "\" not found");
            return null;
        }

        UiElement element = transform.GetComponent<UiElement>();
        if (element == null)
        {
            Debug.LogError("UI object \"" + objectName + "\" is not a UiElement");
            return null;
        }

        element = Hide(element, fade, animated, fadeSpeed, data);
        return element;
    }

    private UiElement Show(UiElement element, bool fade = false, bool animated = true, float fadeSpeed = 1, object data = null)
    {
        // Show the asked element
        Ui.Show(element.GetComponent<CanvasGroup>(), fade, animated, fadeSpeed);

        if (data == null)
        {
            // Missing data is logged but OnShow() still runs; any non-null data goes to
            // OnShow(data) instead.
            if (element.OnShowRequiresData())
            {
                Debug.LogError("UI element \"" + element.name + "\" requires data passed to its OnShow");
            }
            element.OnShow();
        }
        else
        {
            element.OnShow(data);
        }

        // Showing an element already shown calls OnShow again but adds no second entry.
        PushToStack(element);



        return element;
    }

    private UiElement Hide(UiElement element, bool fade = false, bool animated = true, float fadeSpeed = 1, object data = null)
    {
        // Hiding an inactive element does nothing: no OnHide call and no change to the list.
        if (!Ui.IsActive(element.gameObject))
        {
            return element;
        }

        // Hide the asked element
        if (data == null)
        {
            if (element.OnHideRequiresData())
            {
                Debug.LogError("UI element \"" + element.name + "\" requires data passed to its OnHide");
            }

            // Exceptions from OnHide are logged and swallowed so the visual hide and list removal
            // still happen.
            try
            {
                element.OnHide();
            }
            catch (Exception exception)
            {
                Debug.LogError("Error hiding UI element \"" + element.name + "\": " + exception.ToString());
            }
        }
        else
        {
            try
            {
                element.OnHide(data);
            }
            catch (Exception exception)
            {
                Debug.LogError("Error hiding UI element \"" + element.name + "\": " + exception.ToString());
            }
        }

        // Hide the element on the screen
        Ui.Hide(element.GetComponent<CanvasGroup>(), fade, animated, fadeSpeed);

        // Removed at once, even while a fade or disappear animation is still playing.
        RemoveFromStack(element);

        return element;
    }

    //
    // Other functions
    //----------------------------------
    public Camera GetUiCamera()
    {
        return canvas.worldCamera;
    }

    public void Invoke(string methodName)
    {
        // GetMethod finds only public methods by exact name on the concrete manager type; an
        // overloaded name throws AmbiguousMatchException.
        MethodInfo method = GetType().GetMethod(methodName);
        if (method == null)
        {
            Debug.LogError("UI method \"" + methodName + "\" not found");
            return;
        }

        // Called with an empty argument array, so only parameterless methods work here.
        method.Invoke(this, new object[0]);
    }

    public void Invoke(string methodName, params object[] parameters)
    {
        MethodInfo method = GetType().GetMethod(methodName);
        if (method == null)
        {
            Debug.LogError("UI method \"" + methodName + "\" not found");
            return;
        }

        // Arguments must match the method's parameters in count and type, or reflection throws.
        method.Invoke(this, parameters);
    }

    //
    // Polish functions
    //----------------------------------
    public static bool CanStartGame()
    {
        // Check mouse
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return false;
        }

        // Check touch
        if (Input.touchCount > 0)
        {
            // A touch blocks the start only when it is over UI and some object is selected.
            if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId) && EventSystem.current.currentSelectedGameObject != null)
            {
                return false;
            }
        }

        // The no-internet overlay can also refuse the start.
        if (NoInternetOverlay.instance.CanStartGame() == false)
        {
            return false;
        }
        
        return true;
    }

    //
    // Private functions
    //----------------------------------
    protected bool IsActive<T>() where T : UiElement
    {
        if (canvas == null)
        {
            return false;
        }

        return Ui.IsActive(Get<T>().gameObject);
    }

    protected T Get<T>() where T : UiElement
    {
        if (canvas == null)
        {
            return null;
        }

        // Searches the whole canvas tree, inactive objects included, and returns the first match
        // of the type or a subclass.
        T element = canvas.GetComponentInChildren<T>(true);
        if (element == null)
        {
            return null;
        }

        return element;
    }

    protected static bool IsElementOfType<T>(UiElement element)
    {
        // True for the type itself, its subclasses and interfaces it implements.
        return element is T;
    }

    static void HideEverything(Canvas canvas)
    {
        int size = canvas.transform.childCount;
        for (int i = 0; i < size; i++)
        {
            UiElement element = canvas.transform.GetChild(i).GetComponent<UiElement>();
            if (element == null)
            {
                continue;
            }

            Ui.MakeInvisible(element.GetComponent<CanvasGroup>());
        }
    }

    void PushToStack(UiElement element)
    {
        // Only bother pushing if the element type isn't already in the stack
        if (stack.Contains(element)) return;

        stack.Add(element);
    }

    void RemoveFromStack(UiElement element)
    {
        // Only bother removing if the element type is in the stack
        if (!stack.Contains(element)) return;

        stack.Remove(element);
    }

    void InitDragThreshold()
    {
        // Zero means the default has not been read yet. The scaled value below never drops under
        // it: 10 at 480 dpi becomes 30, while 10 at 120 dpi or an unknown dpi of 0 stays 10.
        if (defaultPixelDragThreshold == 0)
        {
            defaultPixelDragThreshold = EventSystem.current.pixelDragThreshold;
        }

        // Adjust the drag threshold depending on screen density
        EventSystem.current.pixelDragThreshold = Mathf.Max(defaultPixelDragThreshold, (int)(defaultPixelDragThreshold * Screen.dpi / 160));
    }

    void AdjustSafeAreaElements()
    {
        // The flag is set before adjusting, so each SafeAreaUiElement is adjusted on the first
        // Init only.
        if (!safeAreaElementsAdjusted) { safeAreaElementsAdjusted = true; } else { return; }

        // Inactive elements are included so hidden screens are adjusted before they are first
        // shown.
        SafeAreaUiElement[] safeAreaElements = canvas.GetComponentsInChildren<SafeAreaUiElement>(true);

        foreach (SafeAreaUiElement element in safeAreaElements)
        {
            element.Adjust();
        }
    }

    void CheckMain()
    {
        // Only a manager at the hierarchy root can be main; a second root manager logs an error
        // and leaves the first in place.
        if (transform.parent == null)
        {
            if (main != null)
            {
                Debug.LogError("Two UI managers qualify for main");
                return;
            }

            main = this;
        }
    }
}
