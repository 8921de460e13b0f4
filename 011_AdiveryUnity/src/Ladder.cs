/*
 * Trigger volume that starts and ends a player's ladder climb. Entering starts a climb only if the
 * player carries collectibles or this object's CraftableBridge holds pieces of the player's color,
 * and a later entry ends it. While inside, the climb also ends when the player is at or below this
 * object's height and the joystick is held downward.
 */
using UnityEngine;
using DG.Tweening;

public class Ladder : MonoBehaviour
{
    [SerializeField]
    private Collider finalBlock;

    private PlayerCharacter player;

    /// <summary>
    /// Set once an entry has been handled. While true, further entries neither start nor end a
    /// climb; OnTriggerStay and OnTriggerExit clear it.
    /// </summary>
    private bool flag;

    void OnTriggerEnter(Collider other)
    {
        if (!other.GetComponentInParent<PlayerCharacter>()) return;

        if (player && !flag)
        {
            player.EndClimbLadder();

            player = null;

            return;
        }

        if (!player && !flag)
        {
            // check if the player has crafted any pieces
            // if he didnt return null

            if (other.GetComponentInParent<PlayerCharacter>().GetCollectiblesCount() == 0
                && GetComponent<CraftableBridge>().GetConsecutiveColorCraftPiecesCount(other.GetComponentInParent<PlayerCharacter>().color) == 0)
            {
                return;
            }

            player = other.GetComponentInParent<PlayerCharacter>();

            if (player.ladderMovement != null
                && player.ladderMovement.IsActive())
            {
                return;
            }

            player.StartClimbLadder(this);
        }

        flag = true;
    }

    private void OnTriggerStay(Collider other)
    {
        if (player && flag
            && player.transform.position.y - 0.05f <= transform.position.y
            && DJoystick.Down
            && DJoystick.Get.y < 0)
        {
            player.EndClimbLadder();
            player = null;
            flag = false;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (player && flag)
        {
            if (player.ladderMovement != null
                && player.ladderMovement.IsActive())
            {
                return;
            }

            flag = false;
        }
    }

    public void ActiveBlock()
    {
        finalBlock.enabled = true;
    }
}
