/*
 * Base component holding a pieces parent and a craft piece prefab for derived crafting types.
 */
using UnityEngine;

public class Craftable : MonoBehaviour
{
    [SerializeField]
    protected Transform piecesParent;
    [SerializeField]
    protected GameObject craftPiecePrefab;
}
