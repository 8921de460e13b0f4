/*
 * Routes the parent Character's trigger contacts to three actions while the game is in the playing
 * state: collecting blocks, collecting power-ups, or picking up keys, which only player characters
 * do. Enter and stay run the same checks, so an item that is already overlapping when play starts
 * is still handled on a later physics step. A key is taken at most once: its collected flag is
 * set, the chest-room key event is raised, the inventory effect starts at the key's position, the
 * key is hidden and a light vibration plays.
 */
using UnityEngine;

public class CharacterCollector : MonoBehaviour
{
    private Character character;
    void Start()
    {
        // Looked up once; if no Character is found among the parents, both trigger handlers return
        // early.
        character = GetComponentInParent<Character>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (GameManager.instance.GetState() != GameManager.State.PLAYING)
            return;

        if (character == null)
            return;

        // Order matters here: an object carrying both a Collectible and a PowerUp is treated only
        // as a collectible, and the key checks are reached only when neither is found.
        if (other.GetComponentInParent<Collectible>())
            character.Collect(other.GetComponentInParent<Collectible>());
        else if (other.GetComponentInParent<PowerUp>())
            character.CollectPowerUp(other.GetComponentInParent<PowerUp>());
        else if (character is PlayerCharacter && other.GetComponentInParent<KeyController>() && !other.GetComponentInParent<KeyController>().collected)
        {
            // Set first so that the stay handler on the next physics step skips this key.
            other.GetComponentInParent<KeyController>().collected = true;
            GameObject key = other.GetComponentInParent<KeyController>().gameObject;
            EventManager.instance.Call<Events.ChestRoom.AddKey>(null);
            InventoryEffectsManager.instance.AddKey(key.transform.position);
            key.SetActive(false);
            VibrationManager.Light();
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (GameManager.instance.GetState() != GameManager.State.PLAYING)
            return;

        if (character == null)
            return;

        // Runs on every physics step while overlapping, so Collect and CollectPowerUp can be
        // called repeatedly for the same object.
        if (other.GetComponentInParent<Collectible>())
            character.Collect(other.GetComponentInParent<Collectible>());
        else if (other.GetComponentInParent<PowerUp>())
            character.CollectPowerUp(other.GetComponentInParent<PowerUp>());
        else if (character is PlayerCharacter && other.GetComponentInParent<KeyController>() && !other.GetComponentInParent<KeyController>().collected)
        {
            other.GetComponentInParent<KeyController>().collected = true;
            GameObject key = other.GetComponentInParent<KeyController>().gameObject;
            EventManager.instance.Call<Events.ChestRoom.AddKey>(null);
            InventoryEffectsManager.instance.AddKey(key.transform.position);
            key.SetActive(false);
            VibrationManager.Light();
        }
    }
}
