/*
 * Joins any number of values into one comma-separated line and sends it to Unity's error log.
 * Assert is an extension on bool that logs only when the condition is false, and it uses a fixed
 * message when no values are given.
 */
using System.Text;
using Debug = UnityEngine.Debug;

public static class DDebug
{
    public static void LogError(params object[] args)
    {
        Debug.LogError(GetLogText(args));
    }

    public static void EditorLogError(params object[] args)
    {
    }

    private static string GetLogText(params object[] args)
    {
        var builder = new StringBuilder();
        // Every argument except the last gets a trailing comma and space, so LogError("x", 5) logs
        // "x, 5" with no separator after the final value.
        for (var i = 0; i < args.Length - 1; i++)
        {
            builder.Append(args[i] + ", ");
        }

        builder.Append(args[args.Length - 1]);

        return builder.ToString();
    }

    public static void Assert(this bool condition, params object[] args)
    {
        if (!condition)
        {
            if (args == null || args.Length == 0)
            {
                LogError("Assert failed.");
            }
            else
            {
                LogError(args);
            }
        }
    }
}
