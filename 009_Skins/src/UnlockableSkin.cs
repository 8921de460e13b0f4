using System;
using UnityEngine;

/// <summary>
/// Base skin class
/// </summary>
[Serializable]
public class UnlockableSkin {
    [SerializeField]
    private string id;
    [SerializeField]
    private GameObject prefab;

    // Save vars
    private bool locked;
    private bool selectedOnce;

    /// <summary>
    /// Getter
    /// </summary>
    public string GetId() {
        return this.id;
    }

    /// <summary>
    /// Getter
    /// </summary>
    public GameObject GetPrefab() {
        return this.prefab;
    }

    /// <summary>
    /// Get the locked state
    /// </summary>
    public bool IsLocked() {
        return this.locked;
    }

    /// <summary>
    /// Set the locked state
    /// </summary>
    public void SetLocked(bool locked) {
        this.locked = locked;
    }

    /// <summary>
    /// Get the "has been selected at least once" state
    /// </summary>
    public bool HasBeenSelectedOnce() {
        return this.selectedOnce;
    }

    /// <summary>
    /// Set the "has been selected at least once" state
    /// </summary>
    public void SetSelectedOnce(bool selectedOnce) {
        this.selectedOnce = selectedOnce;
    }
}
