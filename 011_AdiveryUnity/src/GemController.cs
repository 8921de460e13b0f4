using UnityEngine;

/// <summary>
/// It can be reused, so OnEnable resets destroyed and the collect and aura effects each time it is
/// enabled.
/// </summary>
public class GemController : ReusableObject
{
    const float ROTATE_SPEED = 90;

    bool destroyed;
    Vector3 angles;

    GameObject model;
    GameObject collectEffect;
    GameObject auraEffect;

    void Awake()
    {
        angles = new Vector3(0, 0, 0);

        // Expects children named Model, CollectEffect and Model/Aura. A missing one throws here.
        model = transform.Find("Model").gameObject;
        model.SetActive(true);
        collectEffect = transform.Find("CollectEffect").gameObject;
        collectEffect.SetActive(false);
        auraEffect = transform.Find("Model/Aura").gameObject;
    }

    void OnEnable()
    {
        destroyed = false;
        collectEffect.SetActive(false);
        auraEffect.SetActive(true);
    }

    /// <summary>
    /// Adds one gem and shows the effect. The model stays active.
    /// </summary>
    public void OnCollect()
    {
        EventManager.instance.Call(new Events.Progression.AddItem(BasicItems.GEM, 1));
        collectEffect.gameObject.SetActive(true);
        auraEffect.gameObject.SetActive(false);
    }
}
