/*
 * Collects the SectionTrigger components beneath it and, when one is entered, activates that
 * trigger's objects and deactivates other triggers' objects that the entered trigger does not also
 * list.
 */
using UnityEngine;
using System.Collections.Generic;

public class SectionsEnabler : MyBehaviour 
{
	[ReadOnlyAttribute]
	public List<SectionTrigger> Sections;
    [ReadOnlyAttribute]
    public SectionTrigger CurrentSection;

	public override void Start () 
	{
		base.Start();
		// Passing true includes triggers under inactive objects, so sections that start disabled
		// are still managed.
		var tempList = transform.GetComponentsInChildren<SectionTrigger>(true);
		if(Sections != null)
		{
			Sections.Clear();
		}
		else
		{
            Sections = new List<SectionTrigger>();
		}
		
		Sections.AddRange(tempList);
	}

	public void SectionEntered(SectionTrigger trigger)
	{
	    CurrentSection = trigger;
	    for (int i = 0; i < Sections.Count; i++)
	    {
	        if (Sections[i] == trigger)
	        {
		        for(int z=0; z<Sections[i].Sections.Count;z++)
		        {
			        Sections[i].Sections[z].SetActive(true);
		        }
	        }
	        else
	        {
		        for(int z=0; z<Sections[i].Sections.Count;z++)
		        {
			        // An object listed by both the entered trigger and another trigger stays
			        // active, whatever order the triggers are visited in.
			        if(!CurrentSection.Sections.Contains(Sections[i].Sections[z]))
			        {
				        Sections[i].Sections[z].SetActive(false);
			        }
		        }
	        }
	    }
	}
}
