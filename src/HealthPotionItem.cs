/*
 * Potion item that runs the base pickup and then calls the player's OnPotionPickup.
 */
using UnityEngine;



[CreateAssetMenu(fileName = "HealthPotion", menuName = "Items/Health Potion")]
public class HealthPotionItem : Item
{
    public override void OnItemPickUp(PlayerSystemHub player)
    {
        base.OnItemPickUp(player);
        player.OnPotionPickup();
    }
}
