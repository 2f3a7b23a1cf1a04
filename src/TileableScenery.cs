/*
 * Scrolls a strip of background tiles in parallax with the camera, moving each tile by whole strip
 * lengths so the tiles wrap around the scaled camera position.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class TileableScenery : MyBehaviour, ISceneryBehaviour {
    public ImageTile[] Tiles;
    public Transform MainCameraObject;
    public float TileSize = 25.88f;
    public float SpeedFactor = 0.1f;

    private float Modulator;

    public override void Start()
    {
        base.Start();
        MainCameraObject = ProCamera2D.Instance.transform;
        // The full strip length, which is the wrap period.
        Modulator = Tiles.Length * TileSize;
    }

    public override void PausableUpdate()
    {
        base.PausableUpdate();

        PositionTiles();
    }

    public void PositionTiles()
    {
        // pos is the parallax-scaled camera x. C# % keeps the sign of pos, and div from
        // Utilities.Div is used as the period index.
        float pos = MainCameraObject.position.x * SpeedFactor;
        float mod = pos % Modulator;
        int div = Utilities.Div(pos, Modulator);
        float minDist = 1.5f * TileSize;

        for (int a = 0; a < Tiles.Length; a++)
        {
            int balance = div;
            float at = mod - Tiles[a].Offset;
            // A tile more than 1.5 tiles from the scaled position within the period moves one
            // period toward it. With a TileSize of 10 and three tiles, the period is 30; mod 28
            // and offset 0 give at 28 > 15, so the tile is placed at (div+1)*30.
            if (Mathf.Abs(at) > minDist)
            {
                if (at > 0)
                    balance++;
                else
                    balance--;
            }

            float xPos = balance * Modulator + Tiles[a].Offset;
            Tiles[a].Object.position = new Vector3(xPos, Tiles[a].Object.position.y, Tiles[a].Object.position.z);
        }
        Vector3 vec = SceneryManager.Singleton.transform.position;
        // The scenery manager moves to the parallax position as well, keeping its y and z.
        SceneryManager.Singleton.transform.position = new Vector3(pos, vec.y, vec.z);
    }

    public void OnActivateScenery()
    {
        PositionTiles();
    }

    public void OnDeactivateScenery()
    {
        ((MonoBehaviour)SceneryManager.Singleton).transform.localPosition = Vector3.zero;
    }

    [System.Serializable]
    public class ImageTile
    {
        public Transform Object;
        public float Offset;
    }
}
