/*
 * Singleton that builds the background scenery. On each Init event it destroys the previous
 * Islands object and places 60 pooled buildings under a new one; SetIslandsZ later slides that
 * parent so the nearest island lands at a given z. CreateDecorations puts three decorations on a
 * sphere below an island's origin, at random spots kept apart from that Island's decorations list,
 * but only when the current world has decorations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

public class EnvironmentController : MonoBehaviour
{
    public static EnvironmentController instance;

    void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    void Start()
    {
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
    }

    public List<GameObject> islands;

    GameObject islandsParent;

    public void SetIslandsZ(float z)
    {
        var min = float.MaxValue;
        for (int i = 0; i < islands.Count; i++)
        {
            if (islands[i].transform.position.z < min)
            {
                min = islands[i].transform.position.z;
            }
        }

        // Example: if the smallest island world z is 12 and z is 40, the parent is placed at (0,
        // 0, 28). That overwrites any earlier x and y, and it uses world positions that may
        // already include a previous shift.
        islandsParent.transform.position = (z - min) * Vector3.forward;
    }

    const int ISLANDS_COUNT = 10;
    const float ISLAND_MIN_Y = -8;
    const float ISLAND_MAX_Y = -5.6f;

    void OnInit()
    {
        if (islandsParent)
        {
            islandsParent.DestroySafe();
        }

        islandsParent = new GameObject("Islands");
        islandsParent.transform.SetParent(transform);
        islands = new List<GameObject>();

        // x is drawn in -60 to 60 and then pushed 7 further from zero, so every island sits at
        // least 7 units off the center line. y lies in the -8 to -5.6 band shifted down by 50.
        for (int i = 0; i < 60; i++)
        {
            var pos = new Vector3()
            {
                x = Random.Range(-60f, 60f),
                y = Random.Range(ISLAND_MIN_Y, ISLAND_MAX_Y) - 50,
                z = Random.Range(0f, 200f),
            };
            pos.x += pos.x < 0 ? -7 : 7;

            var scale = Random.Range(1f, 2f);
            var size = new Vector3(scale, scale, Random.Range(1f, 1.2f));

            var island = LevelPool.instance.GetBuilding(islandsParent.transform);
            island.transform.localPosition = pos;
            // Width and depth are five times the random scale, and height is a random value from
            // 75 to 125.
            island.transform.localScale = new Vector3(scale * 5, Random.Range(75f, 125f), scale * 5);
            islands.Add(island);
        }
    }

    const int DECORATION_COUNT = 3;
    const float DECORATION_SIZE = 4;
    const float DECORATION_SIZE_VARIATION = 1f;
    const float MIN_DECORATIONS_DISTANCE = 6.6000004f;

    public void CreateDecorations(Transform parent, float radius)
    {
        if (!RoadMapManager.instance.DoesCurrentWorldHaveDecoration())
        {
            return;
        }

        for (int i = 0; i < DECORATION_COUNT; i++)
        {
            var decoration = CreateNewDecoration(parent, radius);
            decoration.transform.SetParent(parent);
        }
    }

    GameObject CreateNewDecoration(Transform parent, float radius)
    {
        Vector3 localPosition;
        // Draws candidate spots until one is at least MIN_DECORATIONS_DISTANCE from every entry in
        // the parent's Island decorations list. The parent must therefore carry an Island
        // component.
        do
        {
            localPosition = GetRandomDecorationPosition(radius);
        } while (IsPositionOccupied(parent.GetComponent<Island>(), localPosition));

        var instance = RoadMapManager.instance.GetCurrentWorldDecorationInstance();
        instance.transform.SetParent(parent);

        instance.transform.localPosition = localPosition;
        instance.transform.eulerAngles = new Vector3(0, Random.Range(0f, 360f), 0);
        // Scale is 4 times a factor between 0.5 and 1.5, which gives 2 to 6.
        var scale = DECORATION_SIZE * (1 + Random.Range(-0.5f, 0.5f));
        instance.transform.localScale = new Vector3(scale, scale, scale);

        var colliders = instance.GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = true;
        }

        return instance;
    }

    Vector3 GetRandomDecorationPosition(float radius)
    {
        // Picks a point on a sphere of the given radius centered at (0, -radius, 0), so the origin
        // is its top. An elevation of 45 to 90 degrees gives a ring radius r·cos and a height of
        // -r + r·sin, and a random heading then spins that ring radius around Y. At 90 degrees the
        // point is the origin itself.
        var pos = Vector3.zero;
        pos.y += -radius;
        var verticalAngle = Random.Range(45f, 90f);
        pos.x += radius * Mathf.Cos(verticalAngle * Mathf.Deg2Rad);
        pos.y += radius * Mathf.Sin(verticalAngle * Mathf.Deg2Rad);
        var angle = Random.Range(0f, 360);
        var y = pos.x;
        pos.x = y * Mathf.Sin(angle * Mathf.Deg2Rad);
        pos.z = y * Mathf.Cos(angle * Mathf.Deg2Rad);

        return pos;
    }

    /// <summary>
    /// The candidate is a local offset, so it is compared with the decorations' localPosition
    /// values.
    /// </summary>
    bool IsPositionOccupied(Island island, Vector3 position)
    {
        var decorations = island.decorations;
        for (int i = 0; i < decorations.Count; i++)
        {
            if (Vector3.Distance(decorations[i].transform.localPosition, position) <
                MIN_DECORATIONS_DISTANCE)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Always returns 0.
    /// </summary>
    public int GetProgress()
    {
        return 0;
    }
}
