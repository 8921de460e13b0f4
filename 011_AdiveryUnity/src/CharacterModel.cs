/*
 * Serialized holder for a character model's id, collectible attach points and animator. On start,
 * a skin model that is not a preview turns every child rigidbody kinematic so physics no longer
 * moves its parts; other models keep their rigidbodies unchanged.
 */
using UnityEngine;

public class CharacterModel : MonoBehaviour
{
    [SerializeField]
    private string id;
    [SerializeField]
    private bool isSkin;
    [SerializeField]
    private bool isSkinPreview;
    [SerializeField]
    private Transform collectiblesParent;
    [SerializeField]
    private Transform collectiblesBackupParent;
    [SerializeField]
    private Animator animator;

    public string ID { get { return id; } }
    public Transform CollectiblesParent { get { return collectiblesParent; } }
    public Transform CollectiblesBackupParent { get { return collectiblesBackupParent; } }
    public Animator Animator { get { return animator; } }

    void Start()
    {
        if (!isSkin)
            return;

        if (isSkinPreview)
            return;

        Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody rigidbody in rigidbodies)
            rigidbody.isKinematic = true;
    }
}
