/*
 * A spinning obstacle that turns a full circle every half second in an endless loop. Each frame it
 * knocks down every character from LevelGenerator that is within 1.2 units of it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;

public class Dummy : MonoBehaviour
{
    void Start()
    {
        transform.DORotate(new Vector3(0, 360, 0), 0.5f, RotateMode.FastBeyond360).SetLoops(-1).SetEase(Ease.Linear);
    }

    void Update()
    {
        var characters = LevelGenerator.instance.GetAllCharacters();
        for (int i = 0; i < characters.Count; i++)
        {
            if (Vector3.Distance(characters[i].transform.position, transform.position) < 1.2f)
            {
                characters[i].SetKnockDown(transform.position);
            }
        }
    }
}
