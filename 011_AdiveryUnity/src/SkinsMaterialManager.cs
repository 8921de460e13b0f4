/*
 * Hands out one shared material per pair of base material and color: the first request creates and
 * colors a copy, and later requests return the cached one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkinsMaterialManager : MonoBehaviour {
	public static SkinsMaterialManager instance;

    [Serializable]
    public class SpecialMaterial {
        public string id;
        public Material material;
    }

    [SerializeField]
    private Material defaultMaterial;
    [SerializeField]
    private SpecialMaterial[] specialMaterials;

    /// <summary>
    /// Tuple keys compare by value, so an equal index and color reuse one material.
    /// </summary>
    Dictionary<Tuple<int, Color>, Material> materials = new Dictionary<Tuple<int, Color>, Material>();

    void Awake() {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    // id 0 : default, n : specialMaterials[n-1]
    public Material GetMaterial(string id, Color color) {
        // Example: an id matching specialMaterials[2] gives index 3; an id matching none falls
        // back to defaultMaterial with index 0.
        int materialId = 0;
        Material baseMaterial = defaultMaterial;
        for (int i = 0; i < specialMaterials.Length; i++) {
            if(specialMaterials[i].id == id) {
                materialId = i + 1;
                baseMaterial = specialMaterials[i].material;
                break;
            }
        }
        Tuple<int, Color> idColorTypleKey = new Tuple<int, Color>(materialId, color);
        if (!materials.ContainsKey(idColorTypleKey)) {
            Material newMat = new Material(baseMaterial);
            materials.Add(idColorTypleKey, newMat);
            Utils.DColor.SetMaterialColor(newMat, color);
        }
        return materials[idColorTypleKey];
    }
}
