// Stand-in for UnityEngine.SocialPlatforms: the project only imports the namespace, so it holds just its two scope enums.
namespace UnityEngine.SocialPlatforms {
    public enum UserScope { Global, FriendsOnly }

    public enum TimeScope { Today, Week, AllTime }
}
