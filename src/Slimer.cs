using Lean;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// The slime: a grid of xmax by ymax vertices that fingers push and that springs back to its rest
/// shape, carrying the objects that ride on it. It also switches the slime's look and the main UI
/// between activities.
/// </summary>
public class Slimer : MonoBehaviour
{
    public struct VertexData
    {
        public Vector3 velocity;
    }

    /// <summary>
    /// Width and height of the slime at rest, in world units, centred on its transform.
    /// </summary>
    const float SIZE = 5f;
    const float SPRING = 0.1f;
    const float DAMPING = 0.9f;

    // Set in the scene.
    public GameObject Bowl;
    public GameObject SlimeChildren;
    public Camera MainCamera;
    public GameObject MainUI;

    public int xmax = 25;
    public int ymax = 25;
    public float physicsSpeed = 0.25f;
    public float relativeMovementConstraint = 0.1f;
    public bool isFixedDuringSwipe = true;

    public float initialCameraSize;
    public Mesh mesh;
    public Vector3[] newPos;
    public VertexData[] vecData;
    public List<ChildSlime> children;
    /// <summary>
    /// The HSV of each pixel of the 512x512 default slime texture.
    /// </summary>
    public Vector3[] defaultHSVs;

    Vector3[] restPos;
    Material slimeMaterial;
    List<System.Func<bool>> activityFinalizations = new List<System.Func<bool>>();
    HashSet<int> disabledFingers = new HashSet<int>();

    public int xmid
    {
        get { return xmax / 2; }
    }

    public int vi(int x, int y)
    {
        return y * xmax + x;
    }

    void Awake()
    {
        restPos = new Vector3[xmax * ymax];
        for (int y = 0; y < ymax; y++)
        {
            for (int x = 0; x < xmax; x++)
            {
                restPos[vi(x, y)] = new Vector3((x / (xmax - 1f) - 0.5f) * SIZE, (y / (ymax - 1f) - 0.5f) * SIZE, 0);
            }
        }
        newPos = (Vector3[])restPos.Clone();
        vecData = new VertexData[restPos.Length];
        mesh = new Mesh();
        mesh.vertices = newPos;

        Color[] pixels = GameUtils.TextureToReadable(Resources.Load<Texture>("Slimes/default")).GetPixels();
        defaultHSVs = new Vector3[pixels.Length];
        for (int i = 0; i < pixels.Length; i++)
        {
            float h, s, v;
            Color.RGBToHSV(pixels[i], out h, out s, out v);
            defaultHSVs[i] = new Vector3(h, s, v);
        }
        slimeMaterial = GetComponent<Renderer>().material;
    }

    void Start()
    {
        initialCameraSize = MainCamera.orthographicSize;
    }

    void Update()
    {
        float cameraDistance = Vector3.Distance(transform.position, MainCamera.transform.position);
        disabledFingers.RemoveWhere(index => !LeanTouch.Fingers.Exists(finger => finger.Index == index));
        foreach (LeanFinger finger in LeanTouch.Fingers)
        {
            if (finger.StartedOverGui || disabledFingers.Contains(finger.Index))
            {
                continue;
            }
            Vector3 pos = transform.InverseTransformPoint(finger.GetWorldPosition(cameraDistance, MainCamera));
            int x = Mathf.RoundToInt((pos.x / SIZE + 0.5f) * (xmax - 1));
            int y = Mathf.RoundToInt((pos.y / SIZE + 0.5f) * (ymax - 1));
            if (x < 0 || x >= xmax || y < 0 || y >= ymax)
            {
                continue;
            }
            int i = vi(x, y);
            if (isFixedDuringSwipe)
            {
                newPos[i] = new Vector3(pos.x, pos.y, newPos[i].z);
                vecData[i].velocity = Vector3.zero;
            } else
            {
                vecData[i].velocity += finger.GetDeltaWorldPosition(cameraDistance, MainCamera);
            }
        }

        float maxOffset = relativeMovementConstraint * SIZE;
        for (int i = 0; i < newPos.Length; i++)
        {
            vecData[i].velocity = (vecData[i].velocity + (restPos[i] - newPos[i]) * SPRING) * DAMPING;
            Vector3 offset = newPos[i] + vecData[i].velocity * physicsSpeed - restPos[i];
            if (offset.magnitude > maxOffset)
            {
                offset = offset.normalized * maxOffset;
            }
            newPos[i] = restPos[i] + offset;
        }
        mesh.vertices = newPos;
        if (children != null)
        {
            children.ForEach(child => child.Update(newPos));
        }
    }

    /// <summary>
    /// Each registered finalization closes its activity when the slime switches to another.
    /// </summary>
    public void RegisterActivityFinalization(System.Func<bool> finalization)
    {
        activityFinalizations.Add(finalization);
    }

    public void EnableSlimeGraphics()
    {
        GetComponent<Renderer>().enabled = true;
        SlimeChildren.SetActive(true);
    }

    /// <summary>
    /// Closes the running activity, drops the riding objects and shows the slime's own material
    /// with the texture Slimes/name.
    /// </summary>
    public void ChangeSlime(string name)
    {
        activityFinalizations.ForEach(finalize => finalize());
        if (children != null)
        {
            children.ForEach(child => child.Destroy());
            children.Clear();
        }
        slimeMaterial.mainTexture = Resources.Load<Texture>("Slimes/" + name);
        GetComponent<Renderer>().material = slimeMaterial;
    }

    public void ChangeToSavedSlime()
    {
        ChangeSlime(PlayerPrefs.GetString("SlimeName", "default"));
    }

    public void DisableMainUI()
    {
        MainUI.SetActive(false);
    }

    /// <summary>
    /// Back to free play.
    /// </summary>
    public void FunShow()
    {
        ChangeToSavedSlime();
        MainUI.SetActive(true);
        MainCamera.orthographicSize = initialCameraSize;
    }

    /// <summary>
    /// The fingers down now stop acting on the slime until they are lifted.
    /// </summary>
    public void DisableFingers()
    {
        LeanTouch.Fingers.ForEach(finger => disabledFingers.Add(finger.Index));
    }

    public bool IsEditorKey(KeyCode key)
    {
#if UNITY_EDITOR
        return Input.GetKey(key);
#else
        return false;
#endif
    }

    /// <summary>
    /// Each pixel from defaultHSVs with the given hue, and its saturation and value moved by the
    /// other two.
    /// </summary>
    public void ChangeArrayHueSaturation(Color[] pixels, float hue, float saturation, float value)
    {
        for (int i = 0; i < pixels.Length; i++)
        {
            Vector3 hsv = defaultHSVs[i];
            pixels[i] = Color.HSVToRGB(hue, Mathf.Clamp01(hsv.y + saturation), Mathf.Clamp01(hsv.z + value));
        }
    }

    public static void AnalyticsEvent(string name, Dictionary<string, object> data)
    {
        Analytics.CustomEvent(name, data);
    }
}
