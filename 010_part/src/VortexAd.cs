/*
 * Plays one promotional video with its game name and reports its impression and click through
 * VortexAdManager. The manager calls Init, then activates the object and calls Show. The
 * impression is sent one real second after Show, or at an earlier click, whichever comes first.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Shows vortex ad and call's VortexAdManager.OnClick when user clicks on it
/// 
/// Makes changes to GameObject
/// Show() -> Starts Video Playback, Shows Ad
/// OnClick() -> Calls VortexAdManager.OnClick(), Hides Ad
/// </summary>
public class VortexAd : MonoBehaviour
{
  VortexAdManager.VortexAdData            vortexAdData;
  bool                                    impressionComplete;

  public void Init(VortexAdManager.VortexAdData vortexAdData)
  {
    this.vortexAdData     = vortexAdData;

    VideoPlayer video     = transform.Find("VideoParent").Find("Video").GetComponent<VideoPlayer>();
    video.Stop();
    video.url             = VortexAdManager.GetAdFileLocation(vortexAdData.adId);

    // Paints the video's target texture white so the previous ad's last frame is not seen before
    // playback starts.
    ClearRenderTexture(video.targetTexture);
  }

  public void Show()
  {
    StopAllCoroutines();

    StartCoroutine(ShowInternal());
  }

  IEnumerator ShowInternal()
  {
    impressionComplete  = false;
    transform.Find("Name").GetComponent<TextMeshProUGUI>().text = vortexAdData.gameName;
    transform.Find("VideoParent").Find("Video").GetComponent<VideoPlayer>().Play();

    yield return new WaitForSecondsRealtime(1f);

    if (false == impressionComplete)
    {
      VortexAdManager.OnImpression(vortexAdData);
      impressionComplete = true;
    }
  }

  public void OnClick()
  {
    // Cleared after the first click, so further clicks do nothing until Init is called again.
    if (null == vortexAdData)
    {
      return;
    }
    
    // A click before the one-second mark still sends the impression first.
    if (false == impressionComplete)
    {
      VortexAdManager.OnImpression(vortexAdData);
      impressionComplete = true;
    }
    
    VortexAdManager.instance.OnClick(vortexAdData);
    vortexAdData = null;
  }

  void Update()
  {
    // Hides the ad on any frame once no-ads has been bought.
    if(IapManager.instance.IsNoAdsPurchased())
    {
      gameObject.SetActive(false);
    }
  }

  void ClearRenderTexture(RenderTexture renderTexture)
  {
    RenderTexture activeRt  = RenderTexture.active;
    RenderTexture.active    = renderTexture;
    GL.Clear(true, true, Color.white);
    RenderTexture.active    = activeRt;
  }
}
