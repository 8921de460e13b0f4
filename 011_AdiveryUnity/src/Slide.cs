/*
 * Carries the player along a spline once: the first trigger entry by a PlayerCharacter parents the
 * player to the follower and starts it, and OnComplete stops it and returns the player to the
 * level.
 */
using Dreamteck.Splines;
using UnityEngine;

public class Slide : MonoBehaviour
{
    [SerializeField]
    SplineFollower follower;

    /// <summary>
    /// Set on the first entry and never cleared, so each slide runs only once.
    /// </summary>
    bool used;
    bool follow;
    PlayerCharacter player;

    SplineFollower playerFollower;

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponentInParent<PlayerCharacter>())
        {
            if (used)
            {
                return;
            }
            used = true;
            follow = true;
            player = other.GetComponentInParent<PlayerCharacter>();
            player.SlideStarted();
            player.transform.SetParent(follower.transform);
            follower.follow = true;
        }
    }

    public void OnComplete()
    {
        follower.follow = false;
        follow = false;
        // player is null until the trigger has fired, so this call needs an entry to have happened
        // first.
        player.SlideCompleted();
        player.transform.parent = LevelGenerator.instance.LevelStages[0].transform.parent.parent;
        player.transform.position = follower.transform.position;
    }

    void Update()
    {
        // Children are pinned to the follower's origin every frame so the player rides exactly on
        // the spline point.
        for (int i = 0; i < follower.transform.childCount; i++)
        {
            follower.transform.GetChild(i).localPosition = Vector3.zero;
        }
    }

}
