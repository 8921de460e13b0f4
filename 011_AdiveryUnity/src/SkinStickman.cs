/*
 * Shows the player's stickman and keeps it matched to the selected skins. Start subscribes to skin
 * events, then applies the current character model, color and hat, in that order, so the hat is
 * created on the head of the model that ends up active. Skin-change events reapply the changed
 * part; preview events turn the figure to 160 degrees for block previews and back to its starting
 * rotation otherwise. Recoloring works by replacing whatever material originalMaterial refers to,
 * so that field holds the material applied last.
 */
using DG.Tweening;
using UnityEngine;

public class SkinStickman : MonoBehaviour {
    Vector3 initialRotation;
    Tween rotateTweener;

    [SerializeField]
    Material originalMaterial;
    [SerializeField]
    protected CharacterModel[] characterModels;

    CharacterModel activeCharacterModel;

    private void Start() {
        initialRotation = transform.rotation.eulerAngles;
        EventManager.instance.AddListener<Events.Skins.SkinChanged>(this, OnSkinChanged);
        EventManager.instance.AddListener<Events.Skins.SkinPreviewStart>(this, OnSkinPreviewStarted);
        // The first model counts as active before switching, so SetCharacterModel has a current
        // model to compare with and to take the Headgear from.
        activeCharacterModel = characterModels[0];
        SetCharacterModel(SkinsManager.instance.GetCurrentSkin("character").GetPrefab().GetComponent<CharacterModel>().ID);
        SetColor(CharacterColorManager.instance.GetPlayerSkinColor());
        SetHeadgearSkin(SkinsManager.instance.GetCurrentSkin("hat"));
    }

    void OnSkinPreviewStarted(Events.Skins.SkinPreviewStart data) {
        if (data.type == "block") {
            // The running turn is killed so that a new preview does not compete with an unfinished
            // rotation.
            rotateTweener?.Kill();
            rotateTweener = transform.DORotate(new Vector3(0, 160, 0), 0.5f);
        } else {
            rotateTweener?.Kill();
            rotateTweener = transform.DORotate(initialRotation, 0.5f);
        }
    }

    void OnSkinChanged(Events.Skins.SkinChanged data) {
        // Skin types other than hat, color and character are ignored.
        if(data.type == "hat") {
            SetHeadgearSkin(SkinsManager.instance.GetCurrentSkin("hat"));
        } else if(data.type == "color") {
            SetColor(SkinsManager.instance.GetCurrentSkin("color"));
        } else if(data.type == "character") {
            SetCharacterModel(SkinsManager.instance.GetCurrentSkin("character").GetPrefab().GetComponent<CharacterModel>().ID);
        }
    }

    void SetHeadgearSkin(UnlockableSkin skin) {
        Transform headgearContainer = activeCharacterModel.Animator.GetBoneTransform(HumanBodyBones.Head).Find("Headgear");
        //Clean former headgear
        for (int i = 0; i < headgearContainer.childCount; i++) {
            Utils.DGameObject.DestroySafe(headgearContainer.GetChild(i).gameObject);
        }
        Instantiate(skin.GetPrefab(), headgearContainer);
    }

    void SetColor(Color color) {
        // Each call makes a new copy, and every renderer slot under Model that still refers to the
        // current originalMaterial is swapped for it.
        Material material = new Material(originalMaterial);
        for (int i = 0; i < transform.Find("Model").childCount; i++) {
            SkinnedMeshRenderer[] skinnedMeshRenderers = transform.Find("Model").GetChild(i).GetComponentsInChildren<SkinnedMeshRenderer>();

            Utils.DColor.SetMaterialColor(material, color);
            for (int j = 0; j < skinnedMeshRenderers.Length; j++) {
                Material[] materials = skinnedMeshRenderers[j].sharedMaterials;
                for (int k = 0; k < materials.Length; k++) {
                    if (materials[k] == originalMaterial) {
                        materials[k] = material;
                    }
                }
                skinnedMeshRenderers[j].sharedMaterials = materials;
            }
        }
        // The copy becomes the reference the next call looks for; without this a second recolor
        // would find no matching slots.
        originalMaterial = material;
    }

    void SetCharacterModel(string id) {
        // For the same model nothing changes, and a model without a Headgear container is also
        // left in place.
        if (id == activeCharacterModel.ID) {
            return;
        }

        Transform headgearContainer = activeCharacterModel.Animator.GetBoneTransform(HumanBodyBones.Head).Find("Headgear");
        if (headgearContainer == null) {
            return;
        }
        activeCharacterModel.gameObject.SetActive(false);
        // If no entry matches id, the old model stays hidden and activeCharacterModel is
        // unchanged.
        for (int i = 0; i < characterModels.Length; i++) {
            if (id == characterModels[i].ID) {
                characterModels[i].gameObject.SetActive(true);
                // Only active bodies are found, including those of the model just enabled; making
                // them kinematic keeps physics from moving the display model.
                Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();
                foreach (Rigidbody body in bodies) {
                    body.isKinematic = true;
                }

                activeCharacterModel = characterModels[i];

                Transform newHeadgearContainer = activeCharacterModel.Animator.GetBoneTransform(HumanBodyBones.Head).Find("Headgear");
                // Hats move to the new model's Headgear, keeping local placement through
                // SetParent(..., false). Each move shrinks the list, so the first child is moved
                // once per hat.
                for (int j = headgearContainer.childCount; j > 0; j--) {
                    headgearContainer.GetChild(0).SetParent(newHeadgearContainer, false);
                }
            }
        }
    }

    void SetColor(UnlockableSkin skin) {
        // Takes the color of the skin prefab's MeshRenderer shared material.
        SetColor(skin.GetPrefab().GetComponent<MeshRenderer>().sharedMaterial.color);
    }
}
