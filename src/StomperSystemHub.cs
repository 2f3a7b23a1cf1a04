/*
 * Triggers each listed stomper on its own schedule, using time accumulated in PausableFixedUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

public class StomperSystemHub : SystemHubBase
{
    [System.Serializable]
    public class StomperInterval
    {
        public StomperMechanism StomperObject;
        public float StartTime;
        public float Interval;
        private bool Started = false;
        private int NumberOfStomps = 0;

        /// <summary>
        /// The first stomp fires once time reaches StartTime; each later one fires when the time
        /// since StartTime passes the count of later stomps by a full Interval. Example: StartTime
        /// 2 and Interval 3 stomp at 2, 5 and 8; a stomper still running when a stomp is due fires
        /// as soon as it stops, and the count keeps the schedule tied to StartTime.
        /// </summary>
        public void ProcessStomp(float time)
        {
            if (Started)
            {
                float diff = time - StartTime - NumberOfStomps * Interval;
                if (diff >= Interval)
                {
                    if (!StomperObject.IsRunning)
                    {
                        StomperObject.Stomp();
                        NumberOfStomps++;
                    }
                }
            }
            else
            {
                if (StartTime <= time)
                {
                    Started = true;
                    StomperObject.Stomp();
                }
            }
        }
    }

    public List<StomperInterval> Stompers = new List<StomperInterval>();
    private float TimePassed = 0;
    public override void PausableFixedUpdate()
    {
        base.PausableFixedUpdate();
        TimePassed += Timeline.fixedDeltaTime;
        for (int i = 0; i < Stompers.Count; i++)
            Stompers[i].ProcessStomp(TimePassed);
    }
}
