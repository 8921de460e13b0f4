/*
 * Turns the core init event and the level start, win and fail events into journey milestones.
 * Because Journey sends each name only once, each milestone fires only the first time its event
 * happens.
 */
using UnityEngine;
using Events;

public class JourneyDefaultEvents : MonoBehaviour
{
    void Start()
    {
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
        EventManager.instance.AddListener<Events.Progression.Start>(this, OnStart);
        EventManager.instance.AddListener<Events.Progression.Win>(this, OnWin);
        EventManager.instance.AddListener<Events.Progression.Fail>(this, OnFail);
    }

    void OnInit()
    {
        Journey.Send("LoadingDone");
    }

    void OnStart()
    {
        Journey.Send("LevelStart");

        // Also queued once the "CommonLevel" value asked from MessageManager passes 1.
        if (MessageManager.instance.AskInt("CommonLevel") > 1)
        {
            Journey.Send("StartLevel_0002");
        }
    }

    void OnWin()
    {
        Journey.Send("LevelWin");
    }

    void OnFail()
    {
        Journey.Send("LevelFail");
    }
}
