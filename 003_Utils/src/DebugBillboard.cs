/*
 * Turns its object every frame so it faces away from the main camera, rolled around an up vector
 * that can be changed at runtime.
 */
using UnityEngine;

public class DebugBillboard : MonoBehaviour
{
    private Vector3 up = Vector3.up;

    private void Update()
    {
        transform.LookAt(2 * transform.position - Camera.main.transform.position, up);
    }

    public void SetUpVector(Vector3 up)
    {
        this.up = up;
    }
}
