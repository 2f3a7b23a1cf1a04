/// <summary>
/// On enter events from the child area trigger, publishes a request to set the Steam achievement
/// AchievementID; on exit events, publishes a request to clear it.
/// </summary>
public class SetAchievementOnAreaEnter : SystemHubBase
{
	public string AchievementID;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter);


	}

	void OnAreaEnter(EventContextBase context)
	{
		
		var cont=context as AreaEventContext;
		if (cont.IsEntering)
		{

			Notify<SetSteamAchievementEvent>(new SteamAchievementEventContext(this,AchievementID));
		}
		else
		{

			Notify<ClearSteamAchievementEvent>(new SteamAchievementEventContext(this,AchievementID));
		}

	}

}
