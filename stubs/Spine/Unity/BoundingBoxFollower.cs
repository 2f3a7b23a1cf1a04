// Stand-in for Spine-Unity's BoundingBoxFollower (not the Spine runtime): makes one trigger PolygonCollider2D per bounding-box
// attachment of its slot, in every skin, and each frame enables the one whose attachment the slot shows.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public class BoundingBoxFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string slotName;

        [NonSerialized] Dictionary<BoundingBoxAttachment, PolygonCollider2D> _colliderTable;
        [NonSerialized] Dictionary<BoundingBoxAttachment, string> _nameTable;
        [NonSerialized] int _builtFor;
        [NonSerialized] Slot slot;

        public Dictionary<BoundingBoxAttachment, PolygonCollider2D> colliderTable { get { Build(); return _colliderTable; } }
        public Dictionary<BoundingBoxAttachment, string> nameTable { get { Build(); return _nameTable; } }
        BoundingBoxAttachment currentAttachment;
        PolygonCollider2D currentCollider;

        void Build()
        {
            if (_builtFor == GetInstanceID()) return;
            _builtFor = GetInstanceID();
            slot = null;
            if (skeletonRenderer == null) skeletonRenderer = GetComponentInParent<SkeletonRenderer>();
            Skeleton skeleton = skeletonRenderer == null || string.IsNullOrEmpty(slotName) ? null : skeletonRenderer.Skeleton;
            if (skeleton != null) slot = skeleton.FindSlot(slotName);
            // A copied follower keeps the tables copied with it (their colliders are the copy's own).
            if (_colliderTable != null && _nameTable != null) return;
            _colliderTable = new Dictionary<BoundingBoxAttachment, PolygonCollider2D>();
            _nameTable = new Dictionary<BoundingBoxAttachment, string>();
            if (slot == null) return;
            int slotIndex = skeleton.FindSlotIndex(slotName);
            var names = new List<string>();
            for (int s = 0; s < skeleton.Data.Skins.Count; s++)
            {
                Skin skin = skeleton.Data.Skins.Items[s];
                names.Clear();
                skin.FindNamesForSlot(slotIndex, names);
                foreach (string key in names)
                {
                    var box = skin.GetAttachment(slotIndex, key) as BoundingBoxAttachment;
                    if (box == null || _colliderTable.ContainsKey(box)) continue;
                    PolygonCollider2D col = gameObject.AddComponent<PolygonCollider2D>();
                    // Spine-Unity's follower has a public isTrigger field that decides this, but
                    // here every collider is made a trigger.
                    col.isTrigger = true;
                    var pts = new Vector2[box.Vertices.Length / 2];
                    for (int i = 0; i < pts.Length; i++) pts[i] = new Vector2(box.Vertices[2 * i], box.Vertices[2 * i + 1]);
                    col.pathCount = 1;
                    col.SetPath(0, pts);
                    col.enabled = false;
                    _colliderTable.Add(box, col);
                    _nameTable.Add(box, key);
                }
            }
        }

        internal override void EngineUpdate(float deltaTime)
        {
            Build();
            if (slot == null) return;
            var box = slot.Attachment as BoundingBoxAttachment;
            if (box == currentAttachment) return;
            if (currentCollider != null) currentCollider.enabled = false;
            PolygonCollider2D col = null;
            if (box != null) _colliderTable.TryGetValue(box, out col);
            currentAttachment = col == null ? null : box;
            currentCollider = col;
            if (col != null) col.enabled = true;
        }
    }
}
