/*
 * A pickup that rolls one of three effects in Init and applies it to a Character in DoAction:
 * collector scale 3 for five seconds, speed multiplied by 1.2 for five seconds, or 5 or 10 extra
 * blocks. Both timers wait in realtime seconds, so they are not affected by Time.timeScale.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class PowerUp : MonoBehaviour
{
    [SerializeField] private GameObject magnetObject;
    [SerializeField] private GameObject speedObject;
    [SerializeField] private GameObject bonusObject;

    private bool isMagnet;
    private bool isSpeed;
    private bool isBonus;
    private int bonusCount;

    /// <summary>
    /// Expects a child named "Model"; the bonus label is written even when the bonus object is
    /// hidden.
    /// </summary>
    public void Init()
    {
        transform.Find("Model").gameObject.SetActive(true);
        Randomize();
        
        magnetObject.SetActive(isMagnet);
        speedObject.SetActive(isSpeed);
        bonusObject.SetActive(isBonus);
        bonusObject.GetComponentInChildren<TextMeshPro>(true).text = $"+ {bonusCount}";
    }

    private void Randomize()
    {
        // Range(0,3) returns 0, 1 or 2, so each effect has an equal chance.
        switch (Random.Range(0, 3))
        {
            case 0:
                isMagnet = true;
                return;
            case 1:
                isSpeed = true;
                return;
            default:
                isBonus = true;
                // Range(1,3) returns 1 or 2, so the bonus is 5 or 10.
                bonusCount = Random.Range(1, 3) * 5;
                return;
        }
    }

    public void DoAction(Character character)
    {
        // Hides only the Model child, so this object stays active and its coroutines can still
        // undo the effect.
        transform.Find("Model").gameObject.SetActive(false);
        
        if (isMagnet)
        {
            StartCoroutine(SetCharacterCollectorScale(character));
        }
        
        if (isSpeed)
        {
            StartCoroutine(SetCharacterSpeed(character));
        }
        
        if (isBonus)
        {
            character.AddExtraBlocks(bonusCount, true);
        }
    }

    private IEnumerator SetCharacterSpeed(Character character)
    {
        character.MultiplySpeed(1.2f);
        
        yield return new WaitForSecondsRealtime(5);

        // Calls MultiplySpeed with no argument to undo the boost.
        character.MultiplySpeed();
    }

    private IEnumerator SetCharacterCollectorScale(Character character)
    {
        character.SetCollectorScale(3);
        
        yield return new WaitForSecondsRealtime(5);

        character.SetCollectorScale(1);
    }
}
