/*
 * Shows one wheel slot's won state. Init shows the dark overlay if Roulette lists the slot as
 * used, and OnSelected flashes it when the slot is won. GetGemPosition gives the gem icon's world
 * position, where the reward particles start.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0414

public class RoulettePart : MonoBehaviour
{
    private Image usedOverlay;

    public void Init(int index)
    {
        this.usedOverlay = transform.Find("UsedOverlay").GetComponent<Image>();
        // Stops a flash still running from OnSelected before the overlay is shown or hidden to
        // match the saved state.
        this.usedOverlay.DOKill();
        this.usedOverlay.gameObject.SetActive(!Roulette.instance.IsRewardAvailable(index));
    }

    public void OnSelected()
    {
        this.usedOverlay.DOKill();
        this.usedOverlay.gameObject.SetActive(true);
        this.usedOverlay.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

        // The overlay goes from clear to white in 0.05 seconds, then after 0.1 seconds fades over
        // 0.5 seconds to grey 0.2 at 70 percent alpha; DOKill stops any earlier flash first.
        this.usedOverlay.DOColor(Color.white, 0.05f)
            .SetEase(Ease.Linear)
            .SetUpdate(true)
            .OnComplete(() => {
                this.usedOverlay.DOColor(new Color(0.2f, 0.2f, 0.2f, 0.7f), 0.5f)
                    .SetEase(Ease.Linear)
                    .SetUpdate(true)
                    .SetDelay(0.1f);
            });
    }

    public Vector3 GetGemPosition()
    {
        return this.transform.Find("Gem/Icon").position;
    }

    private static Color GetGrayscale(Color color)
    {
        float avg = (color.r + color.g + color.b) / 3.0f;
        return new Color(avg, avg, avg);
    }
}
