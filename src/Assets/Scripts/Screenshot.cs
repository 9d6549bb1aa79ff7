/*
 * Captures the screen into numbered PNG files under Application.persistentDataPath from two
 * coroutines, one taking a plain screenshot and the other one per block while calling
 * World.PickNextScreenshotBlock, and each ends by clearing World's frame and coroutine flags
 * through Done.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class Screenshot
{
    public static IEnumerator ScreenshotCoroutine()
    {
        yield return new WaitForEndOfFrame();
        ScreenCapture.CaptureScreenshot(NextFreePath("screenshot_"));
        World.TookScreenshot = true;
        Done();
    }

    // one picture per block of the level that walking the levels focuses on (World.ScreenshottingBlocksIndex)
    public static IEnumerator ScreenshotBlockCoroutine()
    {
        yield return new WaitForEndOfFrame();
        // Past the last block nothing is captured, but Done still runs.
        if (World.ScreenshottingBlocksIndex < World.blocks.Count)
        {
            ScreenCapture.CaptureScreenshot(NextFreePath(World.currentLevelName + "_"));
            World.ScreenshottingBlocksCount++;
            World.PickNextScreenshotBlock();
        }
        Done();
    }

    static void Done()
    {
        // the next picture waits for two frames drawn after this one
        World.RenderedFrame = false;
        World.RenderedFrame2 = false;
        World.StartedScreenshotCoroutine = false;
    }

    static string NextFreePath(string prefix)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        // Counts up from 1 in four digits until a name is free: with screenshot_0001.png on disk
        // this gives screenshot_0002.png.
        int n = 1;
        string path;
        do
        {
            path = Path.Combine(Application.persistentDataPath, prefix + n.ToString("D4") + ".png");
            n++;
        } while (File.Exists(path));
        return path;
    }
}
