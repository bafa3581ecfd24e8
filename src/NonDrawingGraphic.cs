using UnityEngine;
using UnityEngine.UI;

public class NonDrawingGraphic : Graphic
{
    // we don't need to repaint the null canvas, so prevent 
    // Unity from making the draw call unnecessarily
    public override void SetMaterialDirty() { }
    /// <summary>
    /// Vertices are never rebuilt because nothing is drawn.
    /// </summary>
    public override void SetVerticesDirty() { }
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // An empty mesh keeps raycast hits without visible geometry.
        vh.Clear();
    }
}
