/*
 * Draws the path in the editor: each descendant transform is a node, taken in hierarchy order.
 * Each node gets a wire sphere of radius 3, and consecutive nodes are joined by lines when
 * drawLine is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathScript : MonoBehaviour
{
    Transform[] path;
    public Color rayColor;
    public bool drawLine = true;

    void OnDrawGizmos()
    {
        Gizmos.color = rayColor;
        // The path is rebuilt on every gizmo draw, so hierarchy edits show up at once.
        // Grandchildren are included as nodes too.
        Transform[] pathTransforms = GetComponentsInChildren<Transform>();
        List<Transform> nodes = new List<Transform>(pathTransforms);
        // GetComponentsInChildren returns this object's own transform first, and that entry is
        // removed so only descendants become nodes.
        nodes.RemoveAt(0);
        path = nodes.ToArray();
        for (int i = 0; i < path.Length; i++)
        {
            Vector3 drawPosition = path[i].position;
            if (i > 0)
            {
                Vector3 previousPosition = path[i - 1].position;
                if (drawLine) Gizmos.DrawLine(previousPosition, drawPosition);
            }
            Gizmos.DrawWireSphere(drawPosition, 3);
        }
    }
}
