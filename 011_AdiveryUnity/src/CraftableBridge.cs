/*
 * A bridge made of child CraftPiece tiles whose blocker colliders hold back the level's player
 * each frame while the game is playing. Update opens tiles already in the player's color and,
 * while the player is on the bridge, every tile up to the nearest one. It then opens as many
 * further tiles as the player holds collectibles and blocks the rest. SetPiecesAngle must run
 * before Update or the counting helpers, because it fills the pieces list. SetCompleted recolors
 * per-bridge copies of the colored meshes' materials made in Start and shrinks both end gate doors
 * to zero width.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;
using Utils;
using Random = UnityEngine.Random;

public class CraftableBridge : Craftable
{
    public enum Direction
    {
        UP,
        FORWARD,
        RIGHT,
        LEFT,
    }

    [SerializeField] CraftableBridge.Direction direction = CraftableBridge.Direction.FORWARD;

    public int stageChangeCount = 1;

    [SerializeField] Transform start;
    [SerializeField] Transform end;
    [SerializeField] Transform endGateDoorLeft;
    [SerializeField] Transform endGateDoorRight;
    [SerializeField] List<MeshRenderer> coloredMeshes;
    public Color CompletedColor { get; private set; }
    /// <summary>
    /// Per-instance material copies made in Start, so recoloring this bridge leaves other meshes
    /// that share the original material alone.
    /// </summary>
    List<Material> coloredMeshMaterials;
    List<CraftPiece> pieces;
    public bool PlayerPassed { get; set; }
    public bool canReturn;
    public Vector3 endPosition => end.position;

    [SerializeField] NavMeshLink startLink;
    [SerializeField] NavMeshLink endLink;

    public NavMeshLink StartLink => startLink;
    public NavMeshLink EndLink => endLink;


    /// <summary>
    /// Follows list order and returns null after the last piece. A piece not in the list gets index
    /// -1, which returns the first piece.
    /// </summary>
    public CraftPiece GetNextCraftPiece(CraftPiece craftPiece)
    {
        var index = pieces.IndexOf(craftPiece);
        return index + 1 != pieces.Count ? pieces[index + 1] : null;
    }

    void Start()
    {
        coloredMeshMaterials = new List<Material>();
        for (int i = 0; i < coloredMeshes.Count; i++)
        {
            var material = new Material(coloredMeshes[i].sharedMaterial);
            coloredMeshes[i].sharedMaterial = material;
            coloredMeshMaterials.Add(material);
        }
    }

    public bool nonPlayersCanPass = true;

    void Update()
    {
        if (GameManager.instance.GetState() != GameManager.State.PLAYING)
        {
            return;
        }

        // A Ladder component on the same object opens every piece and skips the rest of the logic.
        if (GetComponent<Ladder>())
        {
            foreach (CraftPiece craftPiece in pieces)
            {
                craftPiece.blocker.enabled = false;
            }

            return;
        }

        // Once the player has passed, only the last piece's blocker changes: it opens when
        // canReturn is set and closes otherwise. The other pieces keep whatever state they last
        // had.
        if (PlayerPassed && canReturn)
        {
            pieces.Last().blocker.enabled = false;
            return;
        }

        if (PlayerPassed)
        {
            pieces.Last().blocker.enabled = true;
            return;
        }

        if (!LevelGenerator.instance.Player)
        {
            return;
        }

        var player = LevelGenerator.instance.Player;
        var craftPieceCount = player.GetCollectiblesCount();
        var color = player.color;
        var playerPosition = player.transform.position;
        // Remaining budget of collectibles, used to open tiles that are not already in the
        // player's color.
        var count = craftPieceCount;

        var minDist = float.MaxValue;
        var minIndex = -1;
        for (int i = 0; i < pieces.Count; i++)
        {
            // Distance is measured to a point half a unit along each piece's forward axis. The
            // comparison is strict, so a tie keeps the lower index.
            var craftPiecePosition = pieces[i].transform.position + 0.5f * pieces[i].transform.forward;
            if (Vector3.Distance(playerPosition, craftPiecePosition) < minDist)
            {
                minIndex = i;
                minDist = Vector3.Distance(playerPosition, craftPiecePosition);
            }
        }

        for (int i = 0; i < pieces.Count; i++)
        {
            // Example with 5 pieces, none in the player's color, and 2 collectibles held. Off the
            // bridge, pieces 0 and 1 open and 2 to 4 block. On the bridge with nearest index 2,
            // pieces 0 to 2 open for free and the 2 collectibles open 3 and 4.
            if (pieces[i].color == color || ((i <= minIndex) && player.IsOnBridge()))
            {
                pieces[i].blocker.enabled = false;
                continue;
            }

            if (count > 0)
            {
                pieces[i].blocker.enabled = false;
                count--;
            }
            else
            {
                pieces[i].blocker.enabled = true;
            }
        }
    }

    public void Spawn()
    {
    }


    public void SetPiecesAngle()
    {
        // Rebuilds pieces from the children in hierarchy order. GetNextCraftPiece and the
        // consecutive-color count depend on this order.
        pieces = new List<CraftPiece>(GetComponentsInChildren<CraftPiece>());
        if (GetComponent<Ladder>())
        {
            return;
        }
        for (int i = 0; i < pieces.Count; i++)
        {
            pieces[i].SetModelAngles();
        }
    }

    public void MakeCraftPiecesInvisible()
    {
        for (int i = 0; i < pieces.Count; i++)
        {
            pieces[i].GetComponentInChildren<MeshRenderer>().enabled = false;
        }
    }

    /// <summary>
    /// Counts matching pieces from the first one and stops at the first mismatch. For colors A, A,
    /// B, A, asking for A gives 2.
    /// </summary>
    public int GetConsecutiveColorCraftPiecesCount(Color color)
    {
        var tValue = 0;
        for (int i = 0; i < pieces.Count; i++)
        {
            if (color == pieces[i].color)
                tValue++;
            else
                return tValue;
        }

        return tValue;
    }

    public int GetColorCraftPiecesCount(Color color)
    {
        var tValue = 0;
        for (int i = 0; i < pieces.Count; i++)
        {
            if (color == pieces[i].color)
                tValue++;
        }

        return tValue;
    }

    /// <summary>
    /// Returns the active count when active is true and the inactive count otherwise. With 7 pieces
    /// of which 3 are active, this gives 3 or 4.
    /// </summary>
    public int GetActiveCraftPiecesCount(bool active)
    {
        var tValue = 0;
        for (int i = 0; i < pieces.Count; i++)
        {
            if (pieces[i].Active)
                tValue++;
        }

        if (!active)
            return pieces.Count - tValue;

        return tValue;
    }

    public void SetCompleted(Color color)
    {
        CompletedColor = color;

        for (int i = 0; i < coloredMeshMaterials.Count; i++)
        {
            coloredMeshMaterials[i].SetMaterialColor(color);
        }

        // Scaling both door halves to zero width over 0.3 s opens the end gate.
        endGateDoorLeft.DOScaleX(0, .3f).SetEase(Ease.Linear);
        endGateDoorRight.DOScaleX(0, .3f).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Records color as CompletedColor but paints the colored meshes with overrideColor.
    /// </summary>
    public void SetCompleted(Color color, Color overrideColor)
    {
        CompletedColor = color;

        for (int i = 0; i < coloredMeshMaterials.Count; i++)
        {
            coloredMeshMaterials[i].SetMaterialColor(overrideColor);
        }

        endGateDoorLeft.DOScaleX(0, .3f).SetEase(Ease.Linear);
        endGateDoorRight.DOScaleX(0, .3f).SetEase(Ease.Linear);
    }
}
