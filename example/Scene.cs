/*
 * Rebuilds the game's objects in code: UI panels and buttons under a canvas, plus top-level
 * camera, monster parts, bowl and slime, with fields and click listeners set as the scene file
 * would set them. Top-level objects are kept in roots so that the next Load can destroy them.
 * Adding a MonoBehaviour runs its Awake at once, so the order of steps matters. The Slime's
 * Renderer and texture must exist before Slimer is added, and the fields set afterwards are read
 * only from Start on. Start runs in the single frame at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lean;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the hierarchy that the scripts look up, with the names they use and linked as the
/// Inspector would link them; engine scenes are not written.
/// </summary>
public static class Scene
{
    static readonly List<GameObject> roots = new List<GameObject>();
    public static GameObject Canvas;
    public static GameObject Slime;

    /// <summary>
    /// Drops the previous scene, builds this one and runs one frame (Awake, Start), as Unity does.
    /// </summary>
    public static void Load()
    {
        // Destroying a root also removes its children and unregisters their behaviours. Clearing
        // the fingers keeps a touch from an earlier scene from acting on the new one.
        roots.ForEach(UnityEngine.Object.Destroy);
        roots.Clear();
        LeanTouch.Fingers.Clear();
        // The screen matches the 1080x1920 canvas, and camera conversions from screen to world use
        // these values.
        Screen.width = 1080;
        Screen.height = 1920;

        Canvas = Ui("Canvas", null, 1080, 1920);
        GameObject mainUI = Ui("MainUI", Canvas);
        Button guessButton = Button("GuessButton", mainUI);
        Button monsterButton = Button("MonsterButton", mainUI);

        GameObject guessPanel = Ui("GuessPanel", Canvas);
        // GuessColors is nested inside a GuessColorStartPanel created inline, and is 600x200.
        GameObject guessColors = Ui("GuessColors", Ui("GuessColorStartPanel", guessPanel), 600, 200, typeof(ResizeChildrenByHeight));
        foreach (string name in new[] { "Guess1", "Guess2" })
        {
            // Each guess button gets two children, Color with an Image and Text with a Text.
            Button guess = Button(name, guessColors);
            Ui("Color", guess.gameObject, 0, 0, typeof(Image));
            Ui("Text", guess.gameObject, 0, 0, typeof(Text));
        }
        GameObject stirPanel = Ui("StirSlimePanel", guessPanel);
        Ui("StirExamplePanel", stirPanel);
        Ui("ProgressSlider", stirPanel, 0, 0, typeof(Slider));
        Ui("GuessedColor", stirPanel, 0, 0, typeof(Image));
        Button correctDone = Button("DoneButton", Ui("GuessCorrectPanel", guessPanel));
        // The two DoneButtons share a name and differ only by parent panel, and both call
        // OnGuessDone.
        Button wrongDone = Button("DoneButton", Ui("GuessWrongPanel", guessPanel));
        Button cancelButton = Button("CancelButton", guessPanel);

        GameObject options = Ui("GuessColorOptions", Canvas);
        string[] colorNames = { "Red", "Yellow", "Green", "Cyan", "Blue", "Magenta" };
        for (int i = 0; i < colorNames.Length; i++)
        {
            // The hue steps by 1/6 from 0, giving full red, yellow, green, cyan, blue and magenta.
            // For example, i = 1 gives hue 1/6, which is (1, 1, 0).
            Ui(colorNames[i], options, 0, 0, typeof(Image)).GetComponent<Image>().color = Color.HSVToRGB(i / 6f, 1, 1);
        }
        Button closeButton = Button("CloseButton", Ui("MonsterPanel", Canvas, 1080, 100, typeof(ScaleChildrenByHeight)));

        // These are top-level objects, not under Canvas, so the show command does not list them.
        Add("MonsterEye", null);
        Add("MonsterMouth", null, typeof(Animator));
        GameObject camera = Add("Main Camera", null, typeof(Camera));
        // The Slime sits at the origin, so the camera distance used in Slimer.Update is 10.
        camera.transform.localPosition = new Vector3(0, 0, -10);
        GameObject bowl = Add("Bowl", null);
        // The Bowl starts inactive.
        bowl.SetActive(false);

        Slime = Add("Slime", null, typeof(Renderer));
        // This must come before AddComponent<Slimer>, because Slimer.Awake keeps this renderer's
        // material.
        Slime.GetComponent<Renderer>().material.mainTexture = Resources.Load<Texture>("Slimes/default");
        Slimer slimer = Slime.AddComponent<Slimer>();
        // These fields are set after Slimer's Awake has already run. They are first read in Start
        // or later, for example MainCamera in Start.
        slimer.Bowl = bowl;
        slimer.SlimeChildren = Add("SlimeChildren", null);
        slimer.MainCamera = camera.GetComponent<Camera>();
        slimer.MainUI = mainUI;
        GuessingGame guessing = Slime.AddComponent<GuessingGame>();
        MonsterSlime monster = Slime.AddComponent<MonsterSlime>();
        // All three AudioSources sit on the Slime itself, so GetComponent<AudioSource> there would
        // return only the first one, stretch.
        monster.audioStretch = Sound("stretch");
        monster.audioYawn = Sound("yawn");
        monster.audioOuch = Sound("ouch");

        // The CloseButton's two listeners run in the order added: monster.OnClose first, then
        // slimer.FunShow.
        guessButton.onClick.AddListener(guessing.Init);
        monsterButton.onClick.AddListener(monster.Init);
        correctDone.onClick.AddListener(guessing.OnGuessDone);
        wrongDone.onClick.AddListener(guessing.OnGuessDone);
        cancelButton.onClick.AddListener(guessing.OnGuessCancel);
        closeButton.onClick.AddListener(monster.OnClose);
        closeButton.onClick.AddListener(slimer.FunShow);

        // This frame runs Start on every active behaviour; Slimer then records the camera's size
        // of 5.
        MonoBehaviour.RunFrame();
    }

    static GameObject Add(string name, GameObject parent, params Type[] components)
    {
        var obj = new GameObject(name, components);
        if (parent == null)
        {
            roots.Add(obj);
        } else
        {
            obj.transform.SetParent(parent.transform);
        }
        return obj;
    }

    static GameObject Ui(string name, GameObject parent, float width = 0, float height = 0, params Type[] components)
    {
        // Adding RectTransform to the list makes the new object's transform a RectTransform, whose
        // size is set next.
        GameObject obj = Add(name, parent, components.Append(typeof(RectTransform)).ToArray());
        obj.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        return obj;
    }

    static Button Button(string name, GameObject parent)
    {
        // Every button is 200x100.
        GameObject obj = Ui(name, parent, 200, 100, typeof(Button));
        return obj.GetComponent<Button>();
    }

    /// <summary>
    /// A silent one-second clip: placeholder sound.
    /// </summary>
    static AudioSource Sound(string name)
    {
        AudioSource source = Slime.AddComponent<AudioSource>();
        source.clip = AudioClip.Create(name, 44100, 1, 44100, false);
        return source;
    }
}
