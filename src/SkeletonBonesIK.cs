/*
 * Holds references to Spine skeleton bones and the gun tip. It answers each BoneRequestEvent by
 * placing itself into the request context, so the requester reaches these bones through this
 * component.
 */
using Spine.Unity;
using UnityEngine;

public class SkeletonBonesIK : MyBehaviour
{
    public SkeletonUtility SkeletonUtility;
    public SkeletonUtilityBone HandRightTarget;
    public SkeletonUtilityBone HandLeftTarget;
    public SkeletonUtilityBone GunHandBone;
    public SkeletonUtilityBone GunTip;
    public Transform GunTipTrans;
    public SkeletonUtilityBone HipBone;
    public SkeletonUtilityBone AimPivotBone;
    public SkeletonUtilityBone WeaponSlotBone;
    public SkeletonUtilityBone HeadBone;

    protected override void SubscribeForEvents()
    {
        base.SubscribeForEvents();
        Subscribe<BoneRequestEvent>(OnBoneRequest);
    }

    void OnBoneRequest(EventContextBase context)
    {
        IKScriptRequestContext request = context as IKScriptRequestContext;
        request.SkeletonIKScript = this;
    }
}
