/*
 * Runs a timed color-guessing round on the slime. Init picks a correct and a wrong swatch, wires
 * them to the guess buttons, puts a copy of the slime material with a fresh texture on the
 * renderer and shows the panel. A button press runs OnGuessMade, which scores the guess, spends
 * one guess from a budget kept in player prefs and starts GuessSlimeAnimation. There, dragging
 * paints a disk that turns into a color built from the correct hue, and an automatic spiral ends
 * the reveal. OnGuessFinalize, also registered with the Slimer, clears isGuessActive, which ends
 * that loop, and destroys the round's material and texture.
 */
using Lean;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuessingGame : MonoBehaviour
{
    /// <summary>
    /// Caps banked guesses; GetAvailableGuessCount never returns more, however long since the last
    /// charge.
    /// </summary>
    const int MAX_AVAILABLE_GUESSES = 1;
    /// <summary>
    /// Minutes needed to earn one guess.
    /// </summary>
    const int GUESS_MINUTES = 20;

    Slimer slimer;

    GameObject MainPanel;
    GameObject StirExamplePanel;
    Transform GuessColorOptions;
    Slider ProgressSlider;

    /// <summary>
    /// Set only once Init reaches its end and cleared by OnGuessFinalize; it makes finalizing run
    /// once and stops GuessSlimeAnimation's loop.
    /// </summary>
    bool isGuessActive = false;
    /// <summary>
    /// "init" until a guess is scored, then "correct" or "wrong"; sent with the cancel and done
    /// events.
    /// </summary>
    string guessStatus;
    int prevFrameRate;

    void Awake()
    {
        Transform canvasTransform = GameObject.Find("Canvas").transform;
        MainPanel = GameUtils.FindDeepChild(canvasTransform, "GuessPanel").gameObject;
        MainPanel.SetActive(false);
        // The swatches stay hidden; Init only reads their colors and names.
        GuessColorOptions = GameUtils.FindDeepChild(canvasTransform, "GuessColorOptions");
        GuessColorOptions.gameObject.SetActive(false);
        ProgressSlider = GameUtils.FindDeepChild(MainPanel, "ProgressSlider").GetComponent<Slider>();
        StirExamplePanel = GameUtils.FindDeepChild(MainPanel, "StirExamplePanel");
    }

    void Start()
    {
        slimer = GetComponent<Slimer>();
        // Lets the Slimer end the round through the same path the cancel and done handlers use.
        slimer.RegisterActivityFinalization(OnGuessFinalize);
    }

    public void Init()
    {
        guessStatus = "init";
        slimer.EnableSlimeGraphics();

        // Change slime and its colors
        string[] guessSlimeNames = new string[] { "__guess" };

        AppTimer.Instance.Start(TimerSection.challengeTime);

        // The wrong swatch is never the correct one or a neighbor, with the list treated as
        // circular. With eight swatches and ccorrect 5, cwrong draws 0..4 and 4 moves to 7,
        // leaving {0,1,2,3,7}; ccorrect 7 gives 1..5 and ccorrect 0 gives 2..6. The shifts need at
        // least four swatches.
        int ccorrect = Random.Range(0, GuessColorOptions.childCount);
        int cwrong = Random.Range(0, GuessColorOptions.childCount - 3);
        if (ccorrect == GuessColorOptions.childCount - 1)
        {
            cwrong++;
        } else if (ccorrect == 0)
        {
            cwrong += 2;
        } else if (cwrong >= ccorrect - 1)
        {
            cwrong += 3;
        }

        Image imageCorrect = GuessColorOptions.GetChild(ccorrect).GetComponent<Image>();
        Image imageWrong = GuessColorOptions.GetChild(cwrong).GetComponent<Image>();

        Transform guessColors = GameUtils.FindDeepChild(MainPanel, "GuessColors").transform;
        // cguess is 0 or 1, so the correct color goes on child 0 or 1 of GuessColors and every
        // other button gets the wrong one.
        int cguess = Random.Range(0, 2);
        for (int ix = 0; ix < guessColors.childCount; ix++)
        {
            Button button = guessColors.GetChild(ix).GetComponent<Button>();
            if (button == null)
            {
                continue;
            }

            // Drops listeners from an earlier round so a tap calls OnGuessMade once.
            button.onClick.RemoveAllListeners();

            Image imageGuess = ix == cguess ? imageCorrect : imageWrong;
            button.interactable = true;
            // imageGuess is declared inside the loop, so each lambda keeps its own button's color.
            button.onClick.AddListener(() => OnGuessMade(imageCorrect, imageGuess));
            GameUtils.FindDeepChild(button.transform, "Color").GetComponent<Image>().color = imageGuess.color;
            GameUtils.FindDeepChild(button.transform, "Text").GetComponent<Text>().text = imageGuess.name;
        }
        slimer.ChangeSlime(guessSlimeNames[Random.Range(0, guessSlimeNames.Length)]);

        Renderer rend = GetComponent<Renderer>();
        // A failed check returns before the material swap, leaving isGuessActive false and the
        // panel hidden, though the timer, buttons and slime change have already run.
        if (rend.materials.Length != 1)
        {
            Debug.LogError("Expected material count is 1");
            return;
        }
        if (rend.material.mainTexture == null)
        {
            Debug.LogError("Missing texture");
            return;
        }
        if (rend.material.mainTexture.width != 512 || rend.material.mainTexture.height != 512)
        {
            Debug.LogError("Expected main texture dimensions are 512x512");
            return;
        }

        // A copy, so OnGuessFinalize can destroy it; 2450 is Unity's alpha-test queue, matching
        // the cutout tag, and offset and scale are reset so the UVs span the whole texture.
        Material guessMat = Instantiate(rend.material);
        guessMat.name = "GuessMaterial";
        guessMat.SetOverrideTag("RenderType", "TransparentCutout");
        guessMat.renderQueue = 2450;
        guessMat.mainTextureOffset = Vector2.zero;
        guessMat.mainTextureScale = Vector2.one;

        // Made readable and 256x256 because GuessSlimeAnimation rewrites these pixels and builds
        // its target colors at that size.
        var tex = GameUtils.TextureToReadable(Resources.Load<Texture>("Textures/GuessTheColor"));
        tex.name = "__user";
        TextureScaler.scale(tex, 256, 256, false, false, FilterMode.Trilinear);
        guessMat.mainTexture = tex;

        rend.material = guessMat;
        slimer.Bowl.SetActive(true);

        // Caps the frame rate during the round. The reveal timing follows Time.deltaTime, but the
        // spiral follows the frame count. The previous rate comes back when the round ends.
        prevFrameRate = Application.targetFrameRate;
        Application.targetFrameRate = 30;
        isGuessActive = true;
        slimer.DisableMainUI();
        slimer.MainCamera.orthographicSize = slimer.initialCameraSize * 2;
        MainPanel.SetActive(true);
        GameUtils.FindDeepChild(MainPanel, "GuessColorStartPanel").SetActive(true);
        GameUtils.FindDeepChild(MainPanel, "StirSlimePanel").SetActive(false);
        GameUtils.FindDeepChild(MainPanel, "GuessCorrectPanel").SetActive(false);
        GameUtils.FindDeepChild(MainPanel, "GuessWrongPanel").SetActive(false);

        System.TimeSpan sinceLastGuess = System.DateTime.UtcNow.Subtract(LastGuessTime);
        Slimer.AnalyticsEvent("GuessStart",
            new Dictionary<string, object> {
                { "MinutesSinceLast", sinceLastGuess.TotalMinutes},
            });
    }

    public void OnGuessMade(Image imageCorrect, Image imageGuess)
    {
        Transform guessColors = GameUtils.FindDeepChild(MainPanel, "GuessColors").transform;
        for (int ix = 0; ix < guessColors.childCount; ix++)
        {
            Button button = guessColors.GetChild(ix).GetComponent<Button>();
            if (button == null)
            {
                continue;
            }
            button.interactable = false;
        }

        GameUtils.FindDeepChild(MainPanel, "GuessedColor").GetComponent<Image>().color = imageGuess.color;
        float hue = GameUtils.GetColorHue(imageCorrect.color);
        float guessHue = GameUtils.GetColorHue(imageGuess.color);
        guessStatus = hue == guessHue ? "correct" : "wrong";

        ChargeGuess();

        StartCoroutine(GuessSlimeAnimation(hue, guessHue));
    }

    /// <summary>
    /// Stored under the "LastChallengeTime" key and moved in 20-minute steps. With nothing stored
    /// it reads as one day ago, so a new player has a guess available.
    /// </summary>
    System.DateTime LastGuessTime
    {
        get { return GameUtils.GetPrefsDate("LastChallengeTime", System.DateTime.UtcNow.AddDays(-1)); }
        set { GameUtils.SetPrefsDate("LastChallengeTime", value); }
    }

    public int GetAvailableGuessCount()
    {
        var now = System.DateTime.UtcNow;
        var timeSince = now - LastGuessTime;

        // Whole minutes over 20, clamped to 0..1: 45 minutes gives 2 and returns 1, 15 gives 0,
        // and a future cursor gives a negative count that clamps to 0.
        int ret = ((int)timeSince.TotalMinutes) / GUESS_MINUTES;
        return Mathf.Clamp(ret, 0, MAX_AVAILABLE_GUESSES);
    }

    public int GetSecondsToNextGuess()
    {
        var now = System.DateTime.UtcNow;
        var timeLeft = LastGuessTime - now;
        var guessSec = 60f * GUESS_MINUTES;

        // Seconds until the cursor is 20 minutes old, clamped to 0..1200. Five minutes ago gives
        // -300 + 1200 = 900; a cursor ahead of now still shows at most 1200.
        int ret = (int)timeLeft.TotalSeconds + (int)guessSec;
        return Mathf.Clamp(ret, 0, (int)guessSec);
    }

    public void CreditGuess()
    {
        // Moving the cursor back 20 minutes grants one guess; right after a charge to now,
        // GetAvailableGuessCount returns 1 again.
        LastGuessTime = LastGuessTime.AddMinutes(-GUESS_MINUTES);
    }

    void ChargeGuess()
    {
        var now = System.DateTime.UtcNow;
        // Caps banked time at one guess, then spends one. An hour ago becomes 20 minutes ago, then
        // now, so the next guess is 20 minutes off; 10 minutes ago becomes 10 minutes ahead, a
        // 30-minute wait.
        if (LastGuessTime < now.AddMinutes(-GUESS_MINUTES))
        {
            LastGuessTime = now.AddMinutes(-GUESS_MINUTES);
        }
        LastGuessTime = LastGuessTime.AddMinutes(GUESS_MINUTES);
    }

    public void OnGuessDiscovered(float hue, float guessHue)
    {
        GameUtils.FindDeepChild(MainPanel, "StirSlimePanel").SetActive(false);
        if (hue == guessHue)
        {
            GameUtils.FindDeepChild(MainPanel, "GuessCorrectPanel").SetActive(true);
        } else
        {
            GameUtils.FindDeepChild(MainPanel, "GuessWrongPanel").SetActive(true);
        }
    }

    public void OnGuessCancel()
    {
        // Finalizing returns false and does nothing if the round already ended; the event and
        // FunShow run either way.
        OnGuessFinalize();
        Slimer.AnalyticsEvent("GuessCancel",
            new Dictionary<string, object> {
                { "guessStatus", guessStatus },
            });
        slimer.FunShow();
    }

    public void OnGuessDone()
    {
        OnGuessFinalize();
        Slimer.AnalyticsEvent("GuessDone",
            new Dictionary<string, object> {
                { "guessStatus", guessStatus },
            });
        slimer.FunShow();
    }

    bool OnGuessFinalize()
    {
        if (!isGuessActive)
        {
            return false;
        }

        // Clearing the flag first also ends GuessSlimeAnimation's loop on its next frame, which
        // restores the slime settings.
        isGuessActive = false;
        Application.targetFrameRate = prevFrameRate;
        // The round's material and texture copies are dropped; the slime's own material comes
        // back right after.
        Material guessMat = GetComponent<Renderer>().material;
        Destroy(guessMat.mainTexture);
        Destroy(guessMat);
        MainPanel.SetActive(false);
        slimer.Bowl.SetActive(false);
        return true;
    }

    IEnumerator GuessSlimeAnimation(float hue, float guessHue)
    {
        // Saved here and restored in finally, whether the loop breaks on a finished round or
        // completes the spiral.
        float prevMovementConstraint = slimer.relativeMovementConstraint;
        float prevPhysicsSpeed = slimer.physicsSpeed;
        bool prevIsFixedDuringSwipe = slimer.isFixedDuringSwipe;
        try
        {
            slimer.relativeMovementConstraint = 0.04f;
            slimer.isFixedDuringSwipe = false;
            slimer.physicsSpeed = Mathf.Max(prevPhysicsSpeed, 0.38f);
            GameUtils.FindDeepChild(MainPanel, "StirSlimePanel").SetActive(true);
            GameUtils.FindDeepChild(MainPanel, "GuessColorStartPanel").SetActive(false);
            ProgressSlider.value = 0;
            StirExamplePanel.SetActive(true);

            // Target colors are built at 512x512, the array length SetPixels needs, then scaled to
            // 256x256. This gives finalPixels the guess texture's layout, so ix + jx * txWidth
            // indexes both.
            var finalTx = new Texture2D(512, 512, TextureFormat.ARGB32, false);
            Color[] finalPixels = new Color[slimer.defaultHSVs.Length];
            slimer.ChangeArrayHueSaturation(finalPixels, hue, 0, 0);
            finalTx.SetPixels(finalPixels);
            TextureScaler.scale(finalTx, 256, 256, false, false, FilterMode.Trilinear);
            finalPixels = finalTx.GetPixels();
            Destroy(finalTx);

            Renderer rend = GetComponent<Renderer>();
            Texture2D guessTx = (Texture2D)rend.material.mainTexture;
            Color[] pixels = guessTx.GetPixels();
            int txWidth = guessTx.width;
            int txHeight = guessTx.height;

            // Seconds of dragging, which drive every phase: painting starts past 5, color fades in
            // over the next 10, and from 16 the spiral runs.
            float diskTimeProgress = 0;

            int frame = 0;
            const float MAX_SPIRAL_FRAMES = 145f;
            const float INIT_DURATION = 5f;
            const float FADE_DURATION = 10f;
            const int RADIUS = 25;
            const int FADE_RADIUS = (int)(RADIUS * 0.6f);
            const int SQR_FADE_RADIUS = FADE_RADIUS * FADE_RADIUS;
            while (frame < MAX_SPIRAL_FRAMES)
            {
                if (!isGuessActive)
                {
                    break;
                }

                if (slimer.IsEditorKey(KeyCode.LeftShift))
                {
                    diskTimeProgress += 5;
                }

                LeanFinger leanFinger = null;
                // Only the first finger not begun over the UI counts, and only on frames it moved,
                // so progress grows only while dragging.
                if (diskTimeProgress < INIT_DURATION + FADE_DURATION + 1)
                {
                    if (LeanTouch.Fingers.Count > 0)
                    {
                        if (!LeanTouch.Fingers[0].StartedOverGui)
                        {
                            leanFinger = LeanTouch.Fingers[0];
                            if (leanFinger.DeltaScreenPosition.magnitude == 0)
                            {
                                // Cursor did not really move, discard the input
                                leanFinger = null;
                            }
                        }
                    }
                } else
                {
                    if (frame < MAX_SPIRAL_FRAMES)
                    {
                        if (frame == 0)
                        {
                            OnGuessDiscovered(hue, guessHue);
                        }
                        // Over 145 spiral frames x falls from 144 to 0, so the radius shrinks from
                        // almost half the screen width to zero over about eight turns, ending at
                        // the screen center.
                        leanFinger = new LeanFinger();
                        float x = MAX_SPIRAL_FRAMES - 1 - frame;
                        float radius = Mathf.Pow(x / MAX_SPIRAL_FRAMES, 0.7f) * Screen.width * 0.5f;
                        float degree = Mathf.Pow(x / MAX_SPIRAL_FRAMES, 0.3f) * 8 * Mathf.PI * 2;
                        leanFinger.ScreenPosition = new Vector2(Screen.width / 2f + Mathf.Cos(degree) * radius,
                            Screen.height / 2f + Mathf.Sin(degree) * radius);
                        frame++;
                    }
                }

                if (leanFinger != null)
                {
                    StirExamplePanel.SetActive(false);
                    float cameraDistance = Vector3.Distance(transform.position, Camera.main.transform.position);
                    // Projects the finger to the slime's depth and normalizes against the mesh
                    // bounds, so 0..1 spans the slime.
                    Vector3 cursorPos = transform.InverseTransformPoint(leanFinger.GetWorldPosition(cameraDistance));
                    cursorPos.z = 0;
                    float xprogress = (cursorPos.x - slimer.mesh.bounds.min.x) / slimer.mesh.bounds.size.x;
                    float yprogress = (cursorPos.y - slimer.mesh.bounds.min.y) / slimer.mesh.bounds.size.y;

                    // Only spiral frames push the physics grid. The 3x3 cells around the cursor
                    // lose v, weighted 1 at the center, 1/2 on edges and about 0.41 on corners;
                    // clamping to 1..xmax-2 keeps them inside the grid.
                    if (frame > 0)
                    {
                        Vector3 v = new Vector3(xprogress - 0.5f, yprogress - 0.5f, 1.2f) * 0.3f;
                        int x = Mathf.Clamp(Mathf.RoundToInt(xprogress * (slimer.xmax - 1)), 1, slimer.xmax - 2);
                        int y = Mathf.Clamp(Mathf.RoundToInt(yprogress * (slimer.ymax - 1)), 1, slimer.ymax - 2);
                        for (int ix = -1; ix <= 1; ix++)
                        {
                            for (int jx = -1; jx <= 1; jx++)
                            {
                                slimer.vecData[slimer.vi(x + jx, y + ix)].velocity -= v / (1 + Mathf.Sqrt(jx * jx + ix * ix));
                            }
                        }
                    }

                    int px = Mathf.RoundToInt((txWidth - 1) * xprogress);
                    int py = Mathf.RoundToInt((txHeight - 1) * yprogress);

                    // The loop bounds clip the 25-texel disk at the texture edges, so a cursor off
                    // the texture paints nothing.
                    if (diskTimeProgress > INIT_DURATION)
                    {
                        int xend = Mathf.Min(txWidth, px + RADIUS + 1);
                        int yend = Mathf.Min(txHeight, py + RADIUS + 1);
                        for (int ix = Mathf.Max(0, px - RADIUS); ix < xend; ix++)
                        {
                            for (int jx = Mathf.Max(0, py - RADIUS); jx < yend; jx++)
                            {
                                int dist = RADIUS * RADIUS - (ix - px) * (ix - px) - (jx - py) * (jx - py);
                                if (dist < 0)
                                {
                                    continue;
                                }
                                int ixp = ix + jx * txWidth;
                                float influence;
                                if (frame == 0)
                                {
                                    // Full influence within 20 texels (dist above 225), then
                                    // linear down to 0 at 25. At 22 texels dist is 141, giving
                                    // 0.63, or 0.38 while dragging.
                                    influence = (dist > SQR_FADE_RADIUS) ? 1 : 0.6f * dist / SQR_FADE_RADIUS;
                                } else
                                {
                                    influence = (dist > SQR_FADE_RADIUS) ? 1 : (float)dist / SQR_FADE_RADIUS;
                                }
                                // Opacity stays 0 until about 13.33 seconds and reaches 1 at 15,
                                // so the disk paints white first, then fades to the target. A
                                // target red of 0.2 at opacity 0.5 pulls toward 1 - 0.8 * 0.5 =
                                // 0.6.
                                float opacity = Mathf.Max(0, Mathf.Clamp((diskTimeProgress - INIT_DURATION) / FADE_DURATION, 0, 1) * 6 - 5);

                                pixels[ixp].r = pixels[ixp].r * (1 - influence) + (1 - (1 - finalPixels[ixp].r) * opacity) * influence;
                                pixels[ixp].g = pixels[ixp].g * (1 - influence) + (1 - (1 - finalPixels[ixp].g) * opacity) * influence;
                                pixels[ixp].b = pixels[ixp].b * (1 - influence) + (1 - (1 - finalPixels[ixp].b) * opacity) * influence;
                            }
                        }
                    }
                    diskTimeProgress += Time.deltaTime;

                    guessTx.SetPixels(pixels);
                    guessTx.Apply();
                } else
                {
                    // Without input, progress advances on its own only past 90%, so from 13.5
                    // seconds the round finishes without more dragging.
                    if (diskTimeProgress / (INIT_DURATION + FADE_DURATION) > 0.9f)
                    {
                        diskTimeProgress += Time.deltaTime;
                    }
                }
                ProgressSlider.value = diskTimeProgress / (INIT_DURATION + FADE_DURATION);

                yield return null;
            }
        }
        finally
        {
            slimer.relativeMovementConstraint = prevMovementConstraint;
            slimer.isFixedDuringSwipe = prevIsFixedDuringSwipe;
            slimer.physicsSpeed = prevPhysicsSpeed;
            slimer.DisableFingers();
        }
    }
}
