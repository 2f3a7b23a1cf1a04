/*
 * Holds a bool Response that both constructors start at true, plus an optional Collider2D that the
 * first constructor leaves null.
 */
using UnityEngine;

public class QueryEventContext : EventContextBase {
    public QueryEventContext(MyBehaviour source) : base(source) {
        Response = true;
    }

    public QueryEventContext(MyBehaviour source, Collider2D coll) : base(source) {
        Response = true;
        ColliderParam = coll;
    }

    public bool Response;
    public Collider2D ColliderParam;
}
