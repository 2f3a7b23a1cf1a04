/*
 * Declares an empty event type and its context, whose three controller fields, for enemy, player
 * and secondary PC movement, all start null.
 */
using UnityEngine;

public class RequestMovementControllerEvent : EventBase
{

}

public class RequestMovementControllerEventContext : EventContextBase
{
    public EnemyMovementController EnemyController;
    public PlayerControllerMovement PlayerController;
    public SecondaryPCMovementController PCController;
    public RequestMovementControllerEventContext(MyBehaviour source): base(source)
    {

    }
}
