/*
 * Opens the game's Instagram profile and shares either a fresh screenshot or a bundled icon with a
 * store-specific download text. Each public entry returns at once while inProgress is set, and
 * each coroutine clears the flag at its end, so only one action runs at a time. Opening Instagram
 * tries the app link first and falls back to the web page. Screenshot sharing drives
 * ScreenshotManager and waits on its capturing flag.
 */
using System.Collections;
using UnityEngine;
using Utils;

public class SocialManager : MonoBehaviour
{
    public static SocialManager instance;

    private bool inProgress;

    /// <summary>
    /// Set when the application is paused and reset just before the app link opens. It tells
    /// whether that link sent the game to the background.
    /// </summary>
    private bool gameLostFocus;

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            gameLostFocus = true;
        }
    }

    public void OpenInstagram(System.Action callback = null)
    {
        // A call made while another action is running is dropped, and its callback is not invoked.
        if (inProgress)
        {
            return;
        }
        inProgress = true;

        Analytics.SendInstagram();

        StartCoroutine(OpenInstagramInternal(callback));
    }

    public void ShareScreenshot()
    {
        if (inProgress)
        {
            return;
        }
        inProgress = true;

        Analytics.SendShare();

        StartCoroutine(ShareScreenshotInternal());
    }

    public void ShareSimple()
    {
        if (inProgress)
        {
            return;
        }
        inProgress = true;

        Analytics.SendShare();

        StartCoroutine(ShareSimpleInternal());
    }

    private IEnumerator OpenInstagramInternal(System.Action callback)
    {
        gameLostFocus = false;

        Application.OpenURL("instagram://user?username=" + App.GetInstagramId());
        yield return new WaitForSecondsRealtime(1); ;
        // If the game was not paused within one realtime second, the app link is treated as not
        // opened and the web profile opens instead.
        if (!gameLostFocus)
        {
            Application.OpenURL("https://www.instagram.com/" + App.GetInstagramId() + "/");
            yield return new WaitForSecondsRealtime(0.5f);
        }

        yield return new WaitForSecondsRealtime(0.3f);

        // The callback runs after the final 0.3-second wait, on either path.
        callback?.Invoke();
        inProgress = false;
    }

    private IEnumerator ShareSimpleInternal()
    {
        string iconRelativePath = "Icon.jpg";

        // If the icon is missing from streaming assets, the flag is cleared and nothing is shared.
        if (!DFile.StreamingAssetExists(iconRelativePath))
        {
            inProgress = false;
            yield break;
        }

        string iconPath_Custom = "SharePictures/Icon.jpg";
        // The icon is copied into persistent storage, and the full path of that copy is passed to
        // ShareImage.
        DFile.CopyFromStreamingToPersistent(iconRelativePath, iconPath_Custom);
        string iconPath = DFile.GetPersistentDataPath(iconPath_Custom);

        // This wait uses scaled time, so with timeScale at 0 sharing stalls here.
        yield return new WaitForSeconds(0.2f);

        DSocial.ShareImage(iconPath, GetShareTitle(), GetShareSubject(), GetShareText());

        inProgress = false;
    }

    private IEnumerator ShareScreenshotInternal()
    {
        // Waiting for the end of the frame lets the capture start after the current frame has
        // rendered.
        yield return new WaitForEndOfFrame();

        ScreenshotManager.instance.Capture();

        while (ScreenshotManager.instance.IsCapturing())
        {
            yield return new WaitForEndOfFrame();
        }

        // The path read here is the one ScreenshotManager set when the capture it just finished
        // completed.
        DSocial.ShareImage(ScreenshotManager.instance.GetLastScreenshotPath(), GetShareTitle(), GetShareSubject(), GetShareText());

        inProgress = false;
    }

    private static string GetShareTitle()
    {
        return "Share " + Application.productName;
    }

    private static string GetShareSubject()
    {
        return Application.productName;
    }

    /// <summary>
    /// The hashtag is the product name with spaces removed, so Ab Cd gives #AbCd. Any store not
    /// listed gets the Google Play link.
    /// </summary>
    private static string GetShareText()
    {
        string productId = Application.productName.Replace(" ", "");
        string shareText = "Have you ever played " + Application.productName + "?\nDownload it for free from here:";

        switch (App.GetTargetStore())
        {
            case App.Store.GOOGLE_PLAY:
                shareText += "\nhttps://play.google.com/store/apps/details?id=" + Application.identifier;
                shareText += "\n\n#" + productId;
                break;
            case App.Store.APP_STORE:
                shareText += "\nhttps://apps.apple.com/app/id" + App.GetIOSAppId();
                shareText += "\n\n#" + productId;
                break;
            case App.Store.CAFE_BAZAAR:
                shareText += "\nhttps://cafebazaar.ir/app/?id=" + Application.identifier + "&ref=share";
                shareText += "\n\n#" + productId;
                break;
            case App.Store.MYKET:
                shareText += "\nhttps://myket.ir/app/" + Application.identifier + "/";
                shareText += "\n\n#" + productId;
                break;
            default:
                shareText += "\nhttps://play.google.com/store/apps/details?id=" + Application.identifier;
                shareText += "\n\n#" + productId;
                break;
        }

        return shareText;
    }
}
