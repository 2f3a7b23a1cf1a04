using FacepunchClient = Facepunch.Steamworks.Client;

/// <summary>
/// The game's view of the Steam connection: Online while a valid Facepunch client exists, else
/// Offline. AchievementTracker waits for Online before it reads stats or sets achievements.
/// </summary>
public static class SteamClient
{
    public enum ClientStatus
    {
        Offline,
        Online,
    }

    public static ClientStatus Status
    {
        get
        {
            FacepunchClient client = FacepunchClient.Instance;
            return (client != null && client.IsValid) ? ClientStatus.Online : ClientStatus.Offline;
        }
    }
}
