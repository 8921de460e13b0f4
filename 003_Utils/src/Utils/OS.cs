/*
 * Platform helpers that open the app's store page or rating page for the store chosen by
 * App.GetTargetStore, and that read the Android API level. Google Play and the App Store are
 * opened through URLs. Other stores are reached by building an Android intent through JNI and
 * starting it from Unity's current activity, with a fallback when that launch throws.
 * GetAndroidApiLevel reads Build.VERSION.SDK_INT through JNI and returns 0 on failure.
 */
using System;
using UnityEngine;

//! \addtogroup Utils
//! @{
//! \file
//! Contains common utility functions for operating system related functions
//! \addtogroup DOS
//! @{
namespace Utils
{
    //! A collection of common and useful operating system related utility functions.
    public static class OS
    {
        public static bool IsGameInstalled(string packageName)
        {
            return false;
        }

        /// <summary>
        /// iosAppStoreSuffix is appended unchanged to the App Store app path.
        /// </summary>
        public static void OpenStorePage(string iosAppStoreSuffix = "")
        {
            if ((App.GetTargetStore()) == App.Store.GOOGLE_PLAY)
            {
                Application.OpenURL("market://details?id=" + Application.identifier);
                return;
            }

            if ((App.GetTargetStore()) == App.Store.APP_STORE)
            {
                Application.OpenURL("https://apps.apple.com/app/" + iosAppStoreSuffix);
                return;
            }

            // Stores not handled above get a JNI-built intent; the Intent and Uri classes are
            // loaded so the switch can set the action, the data URI and the target package.
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");

            switch ((App.GetTargetStore()))
            {
                case App.Store.CAFE_BAZAAR:
                    intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_VIEW"));
                    intentObject.Call<AndroidJavaObject>("setData", uriClass.CallStatic<AndroidJavaObject>("parse", "bazaar://details?id=" + Application.identifier));
                    // Setting the package limits the intent to that store's app instead of any
                    // handler of the scheme.
                    intentObject.Call<AndroidJavaObject>("setPackage", "com.farsitel.bazaar");
                    break;
                case App.Store.MYKET:
                    intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_VIEW"));
                    intentObject.Call<AndroidJavaObject>("setData", uriClass.CallStatic<AndroidJavaObject>("parse", "myket://details?id=" + Application.identifier));
                    intentObject.Call<AndroidJavaObject>("setPackage", "ir.mservices.market");
                    break;
            }

            try
            {
                // startActivity is called on UnityPlayer.currentActivity, the activity hosting the
                // game.
                AndroidJavaClass currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                currentActivity.GetStatic<AndroidJavaObject>("currentActivity").Call("startActivity", intentObject);


            }
            catch (Exception)
            {
                 // If the launch throws, the same store's page is opened as a web URL instead.
                 switch ((App.GetTargetStore()))
                 {
                     case App.Store.CAFE_BAZAAR:
                         Application.OpenURL("https://cafebazaar.ir/app/" + Application.identifier + "/");
                         break;
                     case App.Store.MYKET:
                         Application.OpenURL("https://myket.ir/app/" + Application.identifier);
                         break;
                 }

            }
        }

        public static void OpenRatePage(bool seamless = false)
        {
            // The Rate event is sent before any branch, so it is recorded even if opening the page
            // fails.
            Journey.Send("Rate");
            if ((App.GetTargetStore()) == App.Store.GOOGLE_PLAY)
            {
                Application.OpenURL("market://details?id=" + Application.identifier);
                return;
            }

            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");

            switch ((App.GetTargetStore()))
            {
                case App.Store.CAFE_BAZAAR:
                    // This store's rating intent uses ACTION_EDIT, unlike the ACTION_VIEW used for
                    // its store page.
                    intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_EDIT"));
                    intentObject.Call<AndroidJavaObject>("setData", uriClass.CallStatic<AndroidJavaObject>("parse", "bazaar://details?id=" + Application.identifier));
                    intentObject.Call<AndroidJavaObject>("setPackage", "com.farsitel.bazaar");
                    break;
                case App.Store.MYKET:
                    intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_VIEW"));
                    // Uses the comment path of the store's scheme instead of the details path used
                    // for the store page.
                    intentObject.Call<AndroidJavaObject>("setData", uriClass.CallStatic<AndroidJavaObject>("parse", "myket://comment?id=" + Application.identifier));
                    intentObject.Call<AndroidJavaObject>("setPackage", "ir.mservices.market");
                    break;
            }

            try
            {
                AndroidJavaClass currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                currentActivity.GetStatic<AndroidJavaObject>("currentActivity").Call("startActivity", intentObject);


            }
            catch (Exception)
            {
                switch ((App.GetTargetStore()))
                {
                    case App.Store.CAFE_BAZAAR:
                        // With no web fallback here, the failure is reported to the player through
                        // UiManagerBase.main.
                        UiManagerBase.main.Invoke("ShowMessage", new object[] {"Bazaar is not installed on your device"});
                        break;
                    case App.Store.MYKET:
                        UiManagerBase.main.Invoke("ShowMessage", new object[] { "Myket is not installed on your device"});
                        break;
                }
            }
            
        }

        public static int GetAndroidApiLevel()
        {
            try
            {
                // The using block disposes the JNI class reference once SDK_INT has been read.
                using (var ver = new AndroidJavaClass("android.os.Build$VERSION")) {
                    return ver.GetStatic<int>("SDK_INT");
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Exception while trying to get Android API level: " + e.ToString());
            }
            // Reached only after an exception, so 0 means the level could not be read.
            return 0;
        }
    }
}
//! @}
//! @}
