/*
 * Keeps every child square, each side equal to this RectTransform's height, recomputed only when
 * the rect changes, in edit mode as well as play.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class ResizeChildrenByHeight : MonoBehaviour
{
    RectTransform rt;
    Rect rect;

    void Start () {
        rt = GetComponent <RectTransform>();
        rect = new Rect();
    }
	
	void Update () {
        if (rt.rect != rect)
        {
            rect = rt.rect;
            foreach (Transform tx in transform)
            {
                RectTransform ctx = tx.GetComponent<RectTransform>();
                ctx.sizeDelta = new Vector2(rect.height, rect.height);
            }
        }
	}
}
