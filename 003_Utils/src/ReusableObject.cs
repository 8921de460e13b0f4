/*
 * Every pooled object needs this component. ObjectPool stores the source prefab on it, reads its
 * optional id for lookups, and calls its empty hooks on create, start and recycle.
 */
using UnityEngine;

public class ReusableObject : MonoBehaviour
{
    private GameObject prefab;

    [SerializeField]
    private string id = "";
    public string Id
    {
        get { return id; }
    }

    public GameObject GetPrefab()
    {
        return prefab;
    }

    public void SetPrefab(GameObject prefab)
    {
        this.prefab = prefab;
    }

    public virtual void OnCreate()
    {

    }

    public virtual void OnStart()
    {

    }

    public virtual void OnRecycle()
    {

    }
}
