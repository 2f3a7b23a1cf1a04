/*
 * Runs in edit mode as well. Each Update keeps the Ferr2D path at exactly two vertices, placed at
 * the two mount points and given as offsets from this object's position, then refreshes whatever
 * depends on the path.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FerrMaterialPointFollower : MyBehaviour {
    public Transform        MountPoint1;
    public Transform        MountPoint2;

    public Ferr2D_Path      FerrPath;

    public override void Update()
    {
        if (FerrPath == null || MountPoint1 == null || MountPoint2 == null)
            return;
        var pos = transform.position;
        // A path without exactly two vertices is rebuilt. For example, a mount at (5,2,0) with
        // this object at (3,0,0) gives a vertex of (2,2,0).
        if (FerrPath.pathVerts.Count != 2)
        {
            FerrPath.pathVerts.Clear();
            FerrPath.pathVerts.Add(MountPoint1.position - pos);
            FerrPath.pathVerts.Add(MountPoint2.position - pos);
        }
        else
        {
            FerrPath.pathVerts[0] = MountPoint1.position - pos;
            FerrPath.pathVerts[1] = MountPoint2.position - pos;
        }
        FerrPath.UpdateDependants(true);

    }
}
