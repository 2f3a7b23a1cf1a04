/*
 * Holds a normal and a highlighted sprite for a main menu button, with no behaviour of its own.
 */
using UnityEngine;

public class MainMenuButton : MyBehaviour
{
    public Sprite NormalButtonSprite;
    public Sprite HighlightedButtonSprite;
}
