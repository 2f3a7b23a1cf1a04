/*
 * Maps origin waypoints to lists of target waypoints by name, in one table for the regular grid
 * and one for the aerial grid. Names are edited as strings. When a battle is entered, each name is
 * looked up in Battle.NavMesh and the waypoints found are cached in TargetWaypoints, which is
 * cleared again when the battle ends. GetMapping returns the entry for an origin name.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class BattleArenaBossTable : MyBehaviour {

	[Serializable]
	public class WaypointMapping
	{
		public string WaypointName;
		public List<string> TargetNames;
		/// <summary>
		/// Runtime cache filled from TargetNames on battle entry and not saved. Names that fail to
		/// resolve are left out, so its indices need not match TargetNames.
		/// </summary>
		[NonSerialized]
		public List<NavigationMesh2D.Waypoint> TargetWaypoints;

		//These are editor controls, but they still have to serialize I guess.
		public bool EditorFoldout;
		public bool EditorListFoldout;
		public Color TargetColor;

		public WaypointMapping()
		{
			TargetNames = new List<string>(); TargetWaypoints = new List<NavigationMesh2D.Waypoint>();
		}

		public void AddWaypoint(string name)
		{
			TargetNames.Add(name);
		}

	}

	public BattleSystemHub Battle;

	public List<WaypointMapping> OriginPoints;
	public List<WaypointMapping> FlightOriginPoints;

	public override void Start()
	{
		base.Start();

		// Falls back to a BattleSystemHub on the same object when none is assigned.
		if (Battle == null)
		{
			Battle = gameObject.GetComponent<BattleSystemHub>();
		}
	}

	protected override void SubscribeForEvents()
	{
		base.SubscribeForEvents();

		Subscribe<BattleEnteredEvent>(OnBattleEntered);
		Subscribe<BattleEndsEvent>(OnBattleEnd);
	}

	private void OnBattleEnd(EventContextBase context)
	{
		for (int i = 0; i < OriginPoints.Count; i++)
		{
			OriginPoints[i].TargetWaypoints.Clear();
		}
		for (int i = 0; i < FlightOriginPoints.Count; i++)
		{
			FlightOriginPoints[i].TargetWaypoints.Clear();
		}
	}

	private void OnBattleEntered(EventContextBase context)
	{
		for (int i = 0; i < OriginPoints.Count; i++)
		{
			for (int m = 0; m < OriginPoints[i].TargetNames.Count; m++)
			{
				// Ground origins are looked up as Regular waypoints, while the flight table below
				// uses Aerial.
				NavigationMesh2D.Waypoint point = Battle.NavMesh.GetWaypointByName(OriginPoints[i].TargetNames[m], NavigationMesh2D.WaypointType.Regular);
				if (point == null)
				{
					Debug.Log("Point " + OriginPoints[i].TargetNames[m] + " in Boss table not found.");
					continue;
				}

				OriginPoints[i].TargetWaypoints.Add(point);
			}
		}

		for (int i = 0; i < FlightOriginPoints.Count; i++)
		{
			for (int m = 0; m < FlightOriginPoints[i].TargetNames.Count; m++)
			{
				NavigationMesh2D.Waypoint point = Battle.NavMesh.GetWaypointByName(FlightOriginPoints[i].TargetNames[m], NavigationMesh2D.WaypointType.Aerial);
				if (point == null)
				{
					Debug.Log("Point " + FlightOriginPoints[i].TargetNames[m] + " in Boss table not found.");
					continue;
				}

				FlightOriginPoints[i].TargetWaypoints.Add(point);
			}
		}
	}

	public WaypointMapping GetMapping(string name, bool flightGrid = false)
	{
		List<WaypointMapping> gridToUse = flightGrid ? FlightOriginPoints : OriginPoints;

		for (int i = 0; i < gridToUse.Count; i++)
		{
			// The comparison is case-sensitive, the first matching entry wins, and null means
			// there is no mapping.
			if (string.Compare(gridToUse[i].WaypointName, name) == 0)
				return gridToUse[i];
		}

		return null;
	}
}
