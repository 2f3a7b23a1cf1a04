using UnityEngine;

/// <summary>
/// Event raised to update HUD to the current player status
/// </summary>
public class UpdatePlayerHUD : EventBase
{
}
