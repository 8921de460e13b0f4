using UnityEngine;

/// <summary>
/// This class makes objects look to the camera
/// </summary>
public class LookAtCamera : MonoBehaviour
{
    private Transform cameraTransform;

    /// <summary>
    /// Camera is cached once, so a later main camera change is not followed.
    /// </summary>
    void Start()
    {
        cameraTransform = Camera.main.transform;
    }

    void Update()
    {
        transform.LookAt(cameraTransform);
    }
}
