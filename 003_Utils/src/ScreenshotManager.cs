using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Saves screenshots as numbered PNG files in a Screenshots folder under persistent data storage.
/// Capture makes sure the folder exists and starts a coroutine. The coroutine picks the first free
/// name, triggers Unity's capture and waits for the file, then records its full path and clears the
/// capturing flag. Other code polls IsCapturing and then reads GetLastScreenshotPath. The backslash
/// shortcut is registered only when the shortcuts config enables screenshots.
/// </summary>
public class ScreenshotManager : MonoBehaviour
{
    public static ScreenshotManager instance;

    private const string SCREENSHOT_DIRECTORY_NAME = "Screenshots";
    private const string SCREENSHOT_FILE_NAME_PREFIX = "Screenshot-";
    private const string SCREENSHOT_FILE_EXTENSION = ".png";
    private const int OUTPUT_FILE_NAME_START_INDEX = 1;
    private const int OUTPUT_FILE_CHECK_EXISTING_CHUNK_SIZE = 10;

    /// <summary>
    /// Empty until the first capture finishes. While a new capture runs, it still holds the
    /// previous path.
    /// </summary>
    private string currentScreenshotPath = "";

    /// <summary>
    /// Set for the whole capture coroutine, including the file wait and the settle delay.
    /// </summary>
    private bool capturing = false;

    private void Start()
    {
        Singleton.Singleton.SetInstance(this, ref instance);

        if (App.GetShortcutsConfig().screenshot)
        {
            DebugShortcuts.Add(KeyCode.Backslash, "Take screenshot", Capture);
        }
    }

    public void Capture()
    {
        CheckCreateDirectory(SCREENSHOT_DIRECTORY_NAME);
        StartCoroutine(CaptureScreenshotToFileInternal());
    }

    public bool IsCapturing()
    {
        return capturing;
    }

    public string GetLastScreenshotPath()
    {
        return currentScreenshotPath;
    }

    private IEnumerator CaptureScreenshotToFileInternal()
    {
        capturing = true;

        string fileName = GetNextOutputFileName(SCREENSHOT_DIRECTORY_NAME, SCREENSHOT_FILE_NAME_PREFIX, SCREENSHOT_FILE_EXTENSION);
        string filePath = SCREENSHOT_DIRECTORY_NAME + "/" + fileName;

        if (Utils.DFile.PersistentDataExists(filePath))
        {
            Utils.DFile.DeletePersistentData(filePath);
        }

        // The relative path is resolved against persistentDataPath on mobile; elsewhere the full
        // path is given, so the capture lands where the DFile checks look.
        ScreenCapture.CaptureScreenshot(Application.isMobilePlatform ? filePath : Utils.DFile.GetPersistentDataPath(filePath));
        // CaptureScreenshot writes the file later rather than during the call, so this polls at
        // the end of each frame until the file shows up.
        while (!Utils.DFile.PersistentDataExists(filePath))
        {
            yield return new WaitForEndOfFrame();
        }

        // A bit of delay for capture to end
        yield return new WaitForSecondsRealtime(0.3f);

        currentScreenshotPath = Utils.DFile.GetPersistentDataPath(filePath);
        capturing = false;
    }

    /// <summary>
    /// Probes names 1, 11, 21 and so on until one is free, then scans upward from the start of that
    /// chunk. If files 1 to 14 exist, it probes 1, 11 and 21, then scans 12, 13, 14 and 15,
    /// returning Screenshot-15.png. With no files, 1 is free, the scan start of -8 is clamped to 1,
    /// and Screenshot-1.png is returned.
    /// </summary>
    private static string GetNextOutputFileName(string directoryPath, string namePrefix, string fileExtension)
    {
        int chunkMin = -9;
        string resultFileName;

        // find the file index of the chunk and check each file name in the chunk if exists
        do
        {
            chunkMin += OUTPUT_FILE_CHECK_EXISTING_CHUNK_SIZE;
            resultFileName = namePrefix + chunkMin + fileExtension;
        } while (Utils.DFile.PersistentDataExists(directoryPath + "/" + resultFileName));

        int loopMin = chunkMin - OUTPUT_FILE_CHECK_EXISTING_CHUNK_SIZE + 1;

        // clamp the start
        if (loopMin < OUTPUT_FILE_NAME_START_INDEX)
        {
            loopMin = OUTPUT_FILE_NAME_START_INDEX;
        }

        int childIndex = loopMin - 1;

        // loop the chunk to find the file that does not exist
        do
        {
            childIndex++;
            resultFileName = namePrefix + childIndex + fileExtension;
        } while (Utils.DFile.PersistentDataExists(directoryPath + "/" + resultFileName));

        return resultFileName;
    }

    /// <summary>
    /// The capture and existence checks assume the folder exists, so Capture calls this first.
    /// </summary>
    private static void CheckCreateDirectory(string path)
    {
        string dir = Application.persistentDataPath + "/" + path;
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
    }
}
