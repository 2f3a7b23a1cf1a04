/*
 * Serializable dialogue: a tag used for lookup plus its array of replicas.
 */
using UnityEngine;

using System;

[Serializable]
public class DialogueModel : JsonModel
{
    public string DialogueTag;
    public ReplicaModel[] DialogueReplicas;
}
