using UnityEngine;

[ExecuteInEditMode()]
public class ScaleChildrenByHeight : MonoBehaviour
{
    RectTransform rt;
    Rect rect;

    void Start()
    {
        rt = GetComponent<RectTransform>();
        rect = new Rect();
    }

    /// <summary>
    /// Scales each child to this height, using the child's own rect height. A child with zero
    /// height gets an infinite scale.
    /// </summary>
    void Update()
    {
        if (rt.rect != rect)
        {
            rect = rt.rect;
            foreach (Transform tx in transform)
            {
                RectTransform ctx = tx.GetComponent<RectTransform>();
                if (ctx == null)
                {
                    continue;
                }
                float s = rect.height / ctx.rect.height;
                tx.localScale = new Vector3(s, s, 1);
            }
        }
    }
}
