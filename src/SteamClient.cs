using UnityEngine;

using FacepunchClient = Facepunch.Steamworks.Client;

/// <summary>
/// The game's Steam connection, held in the first scene: creates the Facepunch client for the game's app
/// when it wakes and shuts it when destroyed (on quit). Status is Online while a valid client exists,
/// else Offline. AchievementTracker waits for Online before it reads stats or sets achievements.
/// </summary>
public class SteamClient : MonoBehaviour
{
    public enum ClientStatus
    {
        Offline,
        Online,
    }

    public uint AppId = 480;

    private FacepunchClient client;

    public static ClientStatus Status
    {
        get
        {
            FacepunchClient client = FacepunchClient.Instance;
            return (client != null && client.IsValid) ? ClientStatus.Online : ClientStatus.Offline;
        }
    }

    private void Awake()
    {
        client = new FacepunchClient(AppId);
    }

    private void OnDestroy()
    {
        client.Dispose();
    }
}
