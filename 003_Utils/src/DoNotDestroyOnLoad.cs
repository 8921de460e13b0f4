/*
 * On Start, moves its object to the scene root and marks it to survive scene loads, because
 * DontDestroyOnLoad only applies to root objects.
 */
using UnityEngine;

public class DoNotDestroyOnLoad : MonoBehaviour
{
    private void Start()
    {
        if (transform.parent != null)
        {
            transform.SetParent(null);
        }
        DontDestroyOnLoad(gameObject);
    }

    private static string GetPath(Transform current)
    {
        if (current.parent == null)
            return "/" + current.name;
        return GetPath(current.parent) + "/" + current.name;
    }
}
