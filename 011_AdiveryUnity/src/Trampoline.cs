/*
 * Bounces the player once: on the first entry by a PlayerCharacter it changes the player's stage
 * by stageChangeCount, makes them jump to the LandPoint child and plays the bounce animation.
 */
using UnityEngine;

public class Trampoline : MonoBehaviour
{
    [SerializeField]
    int stageChangeCount;

    bool used;

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponentInParent<PlayerCharacter>())
        {
            if (used)
            {
                return;
            }
            used = true;
            PlayerCharacter player = other.GetComponentInParent<PlayerCharacter>();
            player.ChangeStage(stageChangeCount, true);
            player.Jump(transform.Find("LandPoint").position);
            GetComponent<Animator>().SetTrigger("bounce");
        }
    }

}
