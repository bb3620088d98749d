/*
 * Tests two layout components by setting a panel's size and running one frame with
 * MonoBehaviour.RunFrame. ResizeChildrenByHeight makes each child square at the panel's height,
 * and only when that height changes. ScaleChildrenByHeight scales RectTransform children so that
 * their height fills the panel. It leaves children that have no RectTransform alone.
 */
using UnityEngine;
using Xunit;

public class LayoutTests
{
    static RectTransform Child(GameObject parent, params System.Type[] components)
    {
        var child = new GameObject("Child", components);
        child.transform.SetParent(parent.transform);
        // The child is returned as a RectTransform, so callers pass typeof(RectTransform) among
        // the components.
        return child.GetComponent<RectTransform>();
    }

    [Fact]
    public void ResizeMakesChildrenSquareOnceTheHeightChanges()
    {
        var panel = new GameObject("Panel", typeof(RectTransform), typeof(ResizeChildrenByHeight));
        RectTransform child = Child(panel, typeof(RectTransform));
        panel.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 200);
        MonoBehaviour.RunFrame();
        // A 600×200 panel gives a 200×200 child, because the side comes from the height.
        Assert.Equal(new Vector2(200, 200), child.sizeDelta);

        // The manual size survives the next frame because the panel height is unchanged.
        child.sizeDelta = new Vector2(10, 10);
        MonoBehaviour.RunFrame();
        Assert.Equal(new Vector2(10, 10), child.sizeDelta);

        panel.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 150);
        MonoBehaviour.RunFrame();
        // Changing the height to 150 resizes the child again, to 150×150.
        Assert.Equal(new Vector2(150, 150), child.sizeDelta);
    }

    [Fact]
    public void ScaleFitsChildrenToTheHeightAndSkipsPlainTransforms()
    {
        var panel = new GameObject("Panel", typeof(RectTransform), typeof(ScaleChildrenByHeight));
        RectTransform child = Child(panel, typeof(RectTransform));
        child.sizeDelta = new Vector2(50, 100);
        var plain = new GameObject("Plain");
        plain.transform.SetParent(panel.transform);

        panel.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 300);
        MonoBehaviour.RunFrame();
        // Panel height 300 over child height 100 gives a scale of 3 on x and y, while z stays 1.
        Assert.Equal(new Vector3(3, 3, 1), child.localScale);
        Assert.Equal(Vector3.one, plain.transform.localScale);
    }
}
