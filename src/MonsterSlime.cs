/*
 * Shows the slime as a monster whose cloned eyes and mouth ride on its mesh and react to touch
 * with sounds. Awake hides the templates and panel. Init switches the slime, builds the features
 * and starts RunAnimation on the Slimer, so the coroutine belongs to that component. OnClose
 * clears isActive, which ends the loop on its next frame, and restores the saved slime.
 */
using Lean;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MonsterSlime : MonoBehaviour
{
    public AudioSource audioStretch;
    public AudioSource audioYawn;
    public AudioSource audioOuch;
    Slimer slimer;

    bool isActive;

    GameObject MainPanel;
    GameObject MonsterEye;
    GameObject MonsterMouth;

    GameObject Eye1;
    GameObject Eye2;
    GameObject Mouth;

    float paintHue;

    void Awake()
    {
        Transform canvasTransform = GameObject.Find("Canvas").transform;
        MonsterEye = GameObject.Find("MonsterEye");
        MonsterEye.SetActive(false);
        MonsterMouth = GameObject.Find("MonsterMouth");
        MonsterMouth.SetActive(false);
        MainPanel = GameUtils.FindDeepChild(canvasTransform, "MonsterPanel").gameObject;
        MainPanel.SetActive(false);
    }

    void Start()
    {
        slimer = GetComponent<Slimer>();
    }

    public void Init()
    {
        Application.targetFrameRate = 30;
        slimer.EnableSlimeGraphics();

        slimer.ChangeSlime("__monster");
        CreateChildObjects();

        slimer.DisableMainUI();
        isActive = true;
        MainPanel.SetActive(true);
        slimer.StartCoroutine(RunAnimation());
    }

    public void OnClose()
    {
        isActive = false;
        MainPanel.SetActive(false);
        slimer.ChangeToSavedSlime();
    }

    IEnumerator RunAnimation()
    {
        float lastTouch = Time.time;
        try
        {
            while (isActive)
            {
                bool isStretch = false;
                bool isTap = false;
                bool isYawn = false;
                foreach (LeanFinger finger in LeanTouch.Fingers)
                {
                    if (finger.StartedOverGui)
                    {
                        continue;
                    }

                    // A finger counts as a stretch once it is more than a fifth of the screen
                    // width from its start. Any finger not begun over the UI, moving or not,
                    // resets the idle clock.
                    if ((finger.StartScreenPosition - finger.ScreenPosition).magnitude > Screen.width * 0.2f)
                    {
                        isStretch = true;
                    }
                    if (finger.Tap)
                    {
                        isTap = true;
                    }
                    lastTouch = Time.time;
                }

                // After five seconds with no such finger the monster yawns. lastTouch is reset
                // even when the yawn sound is already playing, so the next try comes five seconds
                // later.
                if (Time.time - lastTouch > 5f)
                {
                    isYawn = true;
                }

                if (isStretch && PlayAudio(audioStretch))
                {
                    Mouth.GetComponent<Animator>().SetTrigger("Open");
                }
                if (isTap && PlayAudio(audioOuch))
                {
                    Mouth.GetComponent<Animator>().SetTrigger("Open");
                }
                if (isYawn)
                {
                    lastTouch = Time.time;
                    if (PlayAudio(audioYawn))
                    {
                        Mouth.GetComponent<Animator>().SetTrigger("Open");
                    }
                }
                yield return null;
            }
        }
        finally
        {
            slimer.DisableFingers();
        }
    }

    /// <summary>
    /// Plays only when the source is idle, at a random pitch from 1.4 to 1.8, and reports whether
    /// it started, so the mouth opens only with a new sound.
    /// </summary>
    bool PlayAudio(AudioSource audio)
    {
        if (!audio.isPlaying)
        {
            audio.pitch = Random.Range(1.4f, 1.8f);
            audio.Play();
            return true;
        }
        return false;
    }

    public void CreateChildObjects()
    {
        // Destroys the previous features so repeated calls don't stack them.
        if (slimer.children != null)
        {
            foreach (ChildSlime child in slimer.children)
            {
                child.Destroy();
            }
            slimer.children.Clear();
        }

        var clist = new List<ChildSlime>(3);
        // The eyes sit a tenth of the grid width either side of the middle column at a third of
        // the height, and the mouth sits on the middle column at a quarter; with xmax 50 the eyes
        // are 5 columns out.
        int ix1 = slimer.vi(slimer.xmid + slimer.xmax / 10, slimer.ymax / 3);
        int ix2 = slimer.vi(slimer.xmid - slimer.xmax / 10, slimer.ymax / 3);
        int ix3 = slimer.vi(slimer.xmid, slimer.ymax / 4);

        Eye1 = Clone(MonsterEye);
        Eye2 = Clone(MonsterEye);
        Mouth = Clone(MonsterMouth);

        clist.Add(CreateChild(Eye1, ix1, 1f, -0.7f, 0));
        clist.Add(CreateChild(Eye2, ix2, 1f, -0.8f, 180));
        clist.Add(CreateChild(Mouth, ix3, 1f, -0.52f, 0));
        slimer.children = clist;
        
        Resources.UnloadUnusedAssets();
    }

    ChildSlime CreateChild(GameObject obj, int ix, float scale, float zdelta, float zrotation)
    {
        var child = new ChildSlime(obj, ix, slimer.xmax, scale, false, zdelta, zrotation);
        // Places the child on the current mesh positions straight away.
        child.Update(slimer.newPos);
        return child;
    }

    GameObject Clone(GameObject obj)
    {
        // The templates were deactivated in Awake, so each clone is switched on after parenting
        // under SlimeChildren.
        var obj2 = Instantiate(obj, slimer.SlimeChildren.transform);
        obj2.SetActive(true);
        return obj2;
    }
}
