/*
 * Empty MonoBehaviour that defines no behavior of its own.
 */
using UnityEngine;

public class ChallengesMenuListElement : MonoBehaviour 
{
}
