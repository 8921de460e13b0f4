/*
 * Forwards the parent Character's trigger contacts to crafting with a CraftPiece or, failing that,
 * to passing a CraftableBridge; unlike the collector, it checks no game state.
 */
using UnityEngine;

public class CharacterCraftor : MonoBehaviour
{
    private Character character;
    void Start()
    {
        character = GetComponentInParent<Character>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponentInParent<CraftPiece>())
            character.Craft(other.GetComponentInParent<CraftPiece>());
        else if (other.GetComponentInParent<CraftableBridge>())
            character.PassBridgeDoor(other.GetComponentInParent<CraftableBridge>());
    }
}
