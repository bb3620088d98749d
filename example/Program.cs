/*
 * Loads the scene, logs a test summary, then turns each line of standard input into a button
 * press, a simulated finger, some frames, a resize or a printed view of the scene. Touch puts a
 * LeanFinger into LeanTouch.Fingers only while its frames run, so the scripts see it during those
 * frames alone. Frames, Click and size all advance the game through MonoBehaviour.RunFrame.
 * Visible walks the active objects under the canvas in depth-first order, and both Click and Show
 * use it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lean;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: loads the scene, then takes one command a line from standard input,
/// hands touches and button clicks to the scripts and runs the frames.
/// </summary>
public static class Host
{
    public static void Main()
    {
        Scene.Load();
        Debug.Log("Product tests: " + new ProductTester().GetTestSummaryString());
        string line;
        // Reading ends at end of input, which ends the program.
        while ((line = Console.ReadLine()) != null)
        {
            Execute(line);
        }
    }

    public static void Execute(string line)
    {
        // With RemoveEmptyEntries, a blank line gives an empty array, and FirstOrDefault then
        // gives null, which the null case ignores.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Parses word i with the invariant culture, so decimals always use a dot. A missing word
        // throws IndexOutOfRangeException and a non-number throws FormatException, and Main does
        // not catch either.
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "click":
                Click(words[1]);
                break;
            case "tap":
                // Start and end are the same point and the time is zero, so Frames runs exactly
                // one frame with Tap set.
                Touch(new Vector2(Number(1), Number(2)), new Vector2(Number(1), Number(2)), 0, true);
                break;
            case "drag":
                // For example, "drag 0 0 100 0 0.5" at a deltaTime of 1/60 gives 30 frames, with t
                // = i/29, so x goes from 0 to 100 in steps of about 3.45.
                Touch(new Vector2(Number(1), Number(2)), new Vector2(Number(3), Number(4)), Number(5), false);
                break;
            case "wait":
                // The callback does nothing, so only frames pass: "wait 1" at 1/60 runs 60 frames.
                Frames(Number(1), t => { });
                break;
            case "size":
                // FindDeepChild also finds inactive objects and returns the first match depth
                // first. An unknown name gives null, and GetComponent then throws.
                GameUtils.FindDeepChild(Scene.Canvas, words[1]).GetComponent<RectTransform>().sizeDelta = new Vector2(Number(2), Number(3));
                MonoBehaviour.RunFrame();
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("Commands: click NAME, tap X Y, drag X1 Y1 X2 Y2 S, wait S, size NAME W H, show");
                break;
        }
    }

    /// <summary>
    /// Presses the active, interactable button of that name, then runs a frame.
    /// </summary>
    static void Click(string name)
    {
        // Only active objects are searched, in depth-first order. A shared name such as DoneButton
        // therefore presses the first one that is active and interactable.
        Button button = Visible(Scene.Canvas.transform, 0).Select(shown => shown.tx.GetComponent<Button>())
            .FirstOrDefault(found => found != null && found.name == name && found.interactable);
        if (button == null)
        {
            Console.WriteLine("No active button " + name);
            return;
        }
        button.onClick.Invoke();
        MonoBehaviour.RunFrame();
    }

    /// <summary>
    /// A finger goes down at from, moves evenly to to over that many seconds of frames, and lifts.
    /// </summary>
    static void Touch(Vector2 from, Vector2 to, float seconds, bool tap)
    {
        // Index stays 0 and StartedOverGui stays false, so every simulated finger has the same
        // index.
        var finger = new LeanFinger { StartScreenPosition = from, ScreenPosition = from, Tap = tap };
        LeanTouch.Fingers.Add(finger);
        Frames(seconds, t =>
        {
            // The old position is saved first so that the per-frame delta measures this frame's
            // step. On the first frame both positions equal from, so the delta is zero.
            finger.LastScreenPosition = finger.ScreenPosition;
            finger.ScreenPosition = new Vector2(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t);
        });
        // The finger is removed after its last frame, so from the next frame on the scripts see no
        // finger.
        LeanTouch.Fingers.Remove(finger);
    }

    /// <summary>
    /// Runs that many seconds of frames (at least one), each after beforeFrame(t), t going 0 to 1.
    /// </summary>
    static void Frames(float seconds, Action<float> beforeFrame)
    {
        // For example, 0.5 s at 1/60 gives 30 frames. A time of 0, or 0.005 (0.3 rounds to 0),
        // still gives one frame.
        int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Time.deltaTime));
        for (int i = 0; i < frames; i++)
        {
            // With several frames, t runs from exactly 0 to exactly 1, so a drag ends on its
            // target. A single frame uses t = 0 and stays at the start.
            beforeFrame(frames > 1 ? i / (frames - 1f) : 0);
            MonoBehaviour.RunFrame();
        }
    }

    /// <summary>
    /// Yields each active child with its depth (0 for direct children), then its descendants. It
    /// never descends into an inactive object, so a whole inactive branch is skipped.
    /// </summary>
    static IEnumerable<(Transform tx, int depth)> Visible(Transform parent, int depth)
    {
        foreach (Transform tx in parent)
        {
            if (tx.gameObject.activeSelf)
            {
                yield return (tx, depth);
                foreach (var shown in Visible(tx, depth + 1))
                {
                    yield return shown;
                }
            }
        }
    }

    static void Show()
    {
        foreach (var (tx, depth) in Visible(Scene.Canvas.transform, 0))
        {
            // Each level of depth indents by two spaces.
            string line = new string(' ', 2 * depth) + tx.name;
            Text text = tx.GetComponent<Text>();
            Image image = tx.GetComponent<Image>();
            Slider slider = tx.GetComponent<Slider>();
            Button button = tx.GetComponent<Button>();
            var rect = tx as RectTransform;
            line += text == null ? "" : " text \"" + text.text + "\"";
            line += image == null ? "" : " colour " + Format(image.color);
            line += slider == null ? "" : " value " + slider.value.ToString("0.00", CultureInfo.InvariantCulture);
            line += button == null ? "" : button.interactable ? " [button]" : " [button, disabled]";
            // Objects that Scene gives no size have a sizeDelta of zero, so no size is printed for
            // them.
            line += rect == null || rect.sizeDelta == Vector2.zero ? "" : $" size {rect.sizeDelta.x}x{rect.sizeDelta.y}";
            // Only the x scale is printed, with up to two decimals.
            line += tx.localScale == Vector3.one ? "" : $" scale {tx.localScale.x:0.##}";
            Console.WriteLine(line);
        }

        // The cast needs the slime's texture to be a Texture2D. If the texture file was missing,
        // the cast gives null and GetPixels throws.
        var tex = (Texture2D)Scene.Slime.GetComponent<Renderer>().material.mainTexture;
        Color[] pixels = tex.GetPixels();
        // Averages each channel over all pixels and ignores alpha. For example, pixels (1,0,0) and
        // (0,0,1) give (0.5,0,0.5), which prints as (128, 0, 128).
        var mean = new Color(pixels.Average(c => c.r), pixels.Average(c => c.g), pixels.Average(c => c.b));
        Console.WriteLine($"Slime texture {tex.name} {tex.width}x{tex.height}, mean colour {Format(mean)}");
        foreach (Transform child in Scene.Slime.GetComponent<Slimer>().SlimeChildren.transform)
        {
            Vector3 p = child.position;
            Console.WriteLine($"  riding on it: {child.name} at ({p.x:0.00}, {p.y:0.00}, {p.z:0.00})");
        }
    }

    static string Format(Color c)
    {
        // Scales 0..1 channels to 0..255 with rounding, and leaves out alpha.
        return $"({Mathf.RoundToInt(c.r * 255)}, {Mathf.RoundToInt(c.g * 255)}, {Mathf.RoundToInt(c.b * 255)})";
    }
}
