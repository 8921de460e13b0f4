using UnityEngine;
using NativeShareNamespace;

//! \addtogroup Utils
//! @{
//! \file
//! Contains functions for sharing contents
//! \addtogroup DSocial
//! @{
namespace Utils
{
    //! \brief A collection of common social media utilities.
    /// <remarks>
    /// Requires NativeShare asset for mobile platforms.
    /// </remarks>
    public static class DSocial
    {
        /// <param name="path">Image to be shared</param>
        /// <param name="title">loosely titles the window to share into (used on desktop)</param>
        /// <param name="subject">subject of share</param>
        /// <param name="text">text of image share</param>
        public static void ShareImage(string path, string title, string subject, string text)
        {
#if UNITY_ANDROID || UNITY_IOS
            new NativeShare()
                .AddFile(path)
                .SetTitle(title)
                .SetSubject(subject)
                .SetText(text)
                .Share();
#endif
        }
    }
}
//! @}
//! @}
