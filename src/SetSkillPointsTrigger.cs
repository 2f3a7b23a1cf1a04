/// <summary>
/// Gives skill stars once, then asks listeners to refresh skill requests and skill info.
/// </summary>
public class SetSkillPointsTrigger : SystemHubBase 
{
	public int TotalStarCount;
	public int TargetMaxStackSize;

	public bool Taken = false;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter);
	}

	void OnAreaEnter(EventContextBase context)
	{
		if (Taken)
			return;
		
		var cont=context as AreaEventContext;
		if (cont.IsEntering)
		{
			// Set first so that re-entering never applies the stars again.
			Taken=true;

			SkillManager.Instance.SetStars(TotalStarCount, TargetMaxStackSize);
			// One context is shared by both notifications, with no path selected.
			var cnt=new RequestSkillsEventContext(this,SkillControl.SkillPath.Unselected);

			Notify<RequestSkillsEvent>(cnt);
			Notify<UpdateSkillInfos>(cnt);
			
		}
	}
}
