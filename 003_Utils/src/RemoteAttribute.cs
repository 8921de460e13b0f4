using System;

/// <summary>
/// Marks a public field that RemoteConfigSyncManager fills from the remote config value of key.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class RemoteAttribute : Attribute
{
    public readonly string key;

    public RemoteAttribute(string key)
    {
        this.key = key;
    }
}
