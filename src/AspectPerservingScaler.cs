/*
 * Keeps a UI element square, setting both sides each frame to HeightFraction of the screen height;
 * for example, 0.1 at 1080 pixels gives 108 by 108.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

[ExecuteInEditMode]
public class AspectPerservingScaler : MyBehaviour
{
    public float HeightFraction;
    
    public float Value
    {
        get { return HeightFraction * Screen.height; }
    }

    public override void Update()
    {
        base.Update();
        (transform as RectTransform).sizeDelta = new Vector2(HeightFraction * Screen.height, HeightFraction * Screen.height);
    }
}
