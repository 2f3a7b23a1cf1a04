/*
 * Each frame, places this object by mapping the main camera's position, clamped between
 * MaxCameraPosition and MinCameraPosition, linearly onto the range from MaxObjectPosition to
 * MinObjectPosition.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class SceneryMovement : MyBehaviour {
    public Vector2 MaxObjectPosition, MinObjectPosition;
    public Vector2 MaxCameraPosition, MinCameraPosition;
    public Transform MainCameraObject;

    public override void Start()
    {
        base.Start();
        MainCameraObject = ProCamera2D.Instance.transform;
    }

    public override void PausableUpdate()
    {
        base.PausableUpdate();

        Vector3 pos = Vector3.zero;
        // Keeps the object's own depth.
        pos.z = transform.localPosition.z;

        float delta, abs, lys;
        delta = MinCameraPosition.y - MaxCameraPosition.y;
        abs = Mathf.Abs(delta);
        lys = (MainCameraObject.position.y - MaxCameraPosition.y);
        // Multiplying by the sign of the range lets it run in either direction; lys ends up as a 0
        // to 1 fraction. With a camera y range of 0 to 10, an object range of 0 to -2 and the
        // camera at 5, pos.y is -1.
        lys *= Mathf.Sign(delta);
        if (lys < 0)
            lys = 0;
        if (lys > abs)
            lys = abs;
        // A zero-width range has already clamped lys to 0.
        if (abs > 0f)
            lys /= abs;

        float objDelta = (MinObjectPosition.y - MaxObjectPosition.y);
        pos.y = MaxObjectPosition.y + objDelta * lys;


        delta = MinCameraPosition.x - MaxCameraPosition.x;
        abs = Mathf.Abs(delta);
        lys = (MainCameraObject.position.x - MaxCameraPosition.x);
        lys *= Mathf.Sign(delta);
        if (lys < 0)
            lys = 0;
        if (lys > abs)
            lys = abs;
        if (abs > 0f)
            lys /= abs;
        else
            lys = 0;

        objDelta = (MinObjectPosition.x - MaxObjectPosition.x);
        pos.x = MaxObjectPosition.x + objDelta * lys;

        transform.localPosition = pos;
    }
}
