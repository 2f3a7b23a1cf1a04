/// <summary>
/// On each enter event from the child area trigger, asks for the scenery object matching SceneryTag
/// to be activated; exits do nothing.
/// </summary>
public class SceneryChangeTrigger : SystemHubBase {

	public string SceneryTag;

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		SubscribeAsChild<ObjectEntersOrExitsAreaEvent>(OnAreaEnter);

	}

	void  OnAreaEnter(EventContextBase context)
	{
			var cont=context as AreaEventContext;
			if (cont.IsEntering)
			{

				Notify<ActivateSceneryObjectEvent>(new SceneryEventContext(this,SceneryTag));
			}
	}

}
