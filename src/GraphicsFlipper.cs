/*
 * Mirrors the graphics by turning 180 degrees about Y when facing changes; DefaultRight tells
 * whether zero rotation already faces right.
 */
using UnityEngine;

public class GraphicsFlipper : MyBehaviour {
    public bool DefaultRight = true;

    public override void Awake() {
        base.Awake();
        Subscribe<FacingChangesEvent>(OnFacingChanges);
    }

    private void OnFacingChanges(EventContextBase context) {
        FacingChangesContext tmp = context as FacingChangesContext;
        if(tmp.FacingRight == true) {
            transform.localRotation = Quaternion.Euler(0f, DefaultRight ? 0 : 180, 0);
        } else {
            transform.localRotation = Quaternion.Euler(0f, DefaultRight ? 180 : 0, 0);
        }
    }
}
