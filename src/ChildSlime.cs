using UnityEngine;

/// <summary>
/// An object that rides on the slime at one vertex of its grid.
/// </summary>
public class ChildSlime
{
    GameObject obj;
    int ix;
    int xmax;
    float scale;
    float zdelta;
    float zrotation;

    /// <summary>
    /// ix is the vertex in a grid whose rows are xmax long. zdelta is added to z, so a negative one
    /// is nearer the camera. autoColor is passed as false by every caller and is not applied.
    /// </summary>
    public ChildSlime(GameObject obj, int ix, int xmax, float scale, bool autoColor, float zdelta, float zrotation)
    {
        this.obj = obj;
        this.ix = ix;
        this.xmax = xmax;
        this.scale = scale;
        this.zdelta = zdelta;
        this.zrotation = zrotation;
    }

    /// <summary>
    /// Puts the object at its vertex, turned by zrotation plus the tilt of its row there.
    /// </summary>
    public void Update(Vector3[] newPos)
    {
        int rowStart = ix - ix % xmax;
        Vector3 left = newPos[Mathf.Max(rowStart, ix - 1)];
        Vector3 right = newPos[Mathf.Min(rowStart + xmax - 1, ix + 1)];
        float tilt = Mathf.Atan2(right.y - left.y, right.x - left.x) * Mathf.Rad2Deg;
        obj.transform.localPosition = newPos[ix] + new Vector3(0, 0, zdelta);
        obj.transform.localEulerAngles = new Vector3(0, 0, zrotation + tilt);
        obj.transform.localScale = new Vector3(scale, scale, scale);
    }

    public void Destroy()
    {
        Object.Destroy(obj);
    }
}
