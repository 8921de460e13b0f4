using System;

namespace AdiveryUnity
{

    /// <summary>
    /// Data passed with an ad reward callback.
    /// </summary>
    public class AdiveryReward : EventArgs
    {
        /// <summary>
        /// The ID of the Ad placement where the request has been executed.
        /// </summary>
        public string PlacementId;

        /// <summary>
        /// It's true when the Ad has been watched entirely while it's false when has been skipped.
        /// </summary>
        public bool IsRewarded;
    }

    /// <summary>
    /// Data passed when an ad fails to load.
    /// </summary>
    public class AdiveryError : EventArgs
    {
        /// <summary>
        /// The ID of the Ad placement where the request has been executed.
        /// </summary>
        public string PlacementId;

        /// <summary>
        /// The reason why the loading has failed.
        /// </summary>
        public string Reason;
    }
}
