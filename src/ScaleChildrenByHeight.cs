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
    /// height keeps its scale.
    /// </summary>
    void Update()
    {
        if (rt.rect != rect)
        {
            rect = rt.rect;
            foreach (Transform tx in transform)
            {
                RectTransform ctx = tx.GetComponent<RectTransform>();
                if (ctx == null || ctx.rect.height == 0)
                {
                    continue;
                }
                float s = rect.height / ctx.rect.height;
                tx.localScale = new Vector3(s, s, 1);
            }
        }
    }
}
