// Stand-in for Spine's Skeleton, SkeletonData, Bone/BoneData, Slot/SlotData and Skin (not the Spine runtime): named bones,
// slots, skins and attachments looked up by name; the host or tests declare them through SkeletonData's Add* methods. Nothing is skinned or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class SkeletonData
    {
        // Duration given to animations that the data does not declare, so game code keeps running.
        public static float UnknownAnimationDuration = 1f;

        readonly Dictionary<string, Animation> unknown = new Dictionary<string, Animation>();

        public string Name { get; set; }
        public float Width { get; set; } = 1f;
        public float Height { get; set; } = 1f;
        public ExposedList<BoneData> Bones { get; } = new ExposedList<BoneData>();
        public ExposedList<SlotData> Slots { get; } = new ExposedList<SlotData>();
        public ExposedList<Skin> Skins { get; } = new ExposedList<Skin>();
        public Skin DefaultSkin { get; set; }
        public ExposedList<EventData> Events { get; } = new ExposedList<EventData>();
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();
        public ExposedList<PathConstraintData> PathConstraints { get; } = new ExposedList<PathConstraintData>();

        public SkeletonData()
        {
            // Spine's SkeletonData starts with no skins and a null DefaultSkin until its loader
            // fills them, but here an empty "default" skin exists and is listed in Skins from
            // construction.
            DefaultSkin = new Skin("default");
            Skins.Add(DefaultSkin);
        }

        public Animation AddAnimation(string name, float duration)
        {
            var a = new Animation(name, duration) { data = this };
            Animations.Add(a);
            return a;
        }

        public EventData AddEvent(string name)
        {
            var e = new EventData(name);
            Events.Add(e);
            return e;
        }

        // Adds a slot; attachmentName is its setup attachment, looked up in the skins.
        public SlotData AddSlot(string name, string attachmentName = null, string boneName = null)
        {
            var s = new SlotData(Slots.Count, name, FindBone(boneName)) { AttachmentName = attachmentName };
            Slots.Add(s);
            return s;
        }

        // The skin with that name, added if missing; the data starts with an empty "default" skin (DefaultSkin).
        public Skin AddSkin(string name)
        {
            Skin s = FindSkin(name);
            if (s == null) Skins.Add(s = new Skin(name));
            return s;
        }

        public PathConstraintData AddPathConstraint(string name)
        {
            var p = new PathConstraintData(name);
            PathConstraints.Add(p);
            return p;
        }

        public Animation FindAnimation(string name)
        {
            for (int i = 0; i < Animations.Count; i++) if (Animations.Items[i].Name == name) return Animations.Items[i];
            return null;
        }

        // A declared animation, or a placeholder with UnknownAnimationDuration and no events.
        internal Animation FindAnimationOrDefault(string name)
        {
            Animation a = FindAnimation(name);
            if (a != null) return a;
            string key = name ?? string.Empty;
            // Placeholders are cached per name and never added to Animations, so repeated lookups
            // of one undeclared name give the same object while FindAnimation still returns null
            // for it.
            if (!unknown.TryGetValue(key, out a)) unknown[key] = a = new Animation(key, UnknownAnimationDuration);
            return a;
        }

        public EventData FindEvent(string name)
        {
            for (int i = 0; i < Events.Count; i++) if (Events.Items[i].Name == name) return Events.Items[i];
            return null;
        }

        public BoneData FindBone(string name)
        {
            // Spine's Find methods throw ArgumentNullException for a null name, but this stub
            // returns null here, and FindAnimation, FindEvent, FindSlotIndex and FindSkin just
            // compare and return null or -1.
            if (name == null) return null;
            for (int i = 0; i < Bones.Count; i++) if (Bones.Items[i].Name == name) return Bones.Items[i];
            return null;
        }

        public int FindSlotIndex(string name)
        {
            for (int i = 0; i < Slots.Count; i++) if (Slots.Items[i].name == name) return i;
            return -1;
        }

        public Skin FindSkin(string name)
        {
            for (int i = 0; i < Skins.Count; i++) if (Skins.Items[i].Name == name) return Skins.Items[i];
            return null;
        }

        public override string ToString() { return Name ?? base.ToString(); }
    }

    /// <summary>
    /// Unlike Spine's BoneData, this one has no constructor taking index, name and parent, so
    /// Index, Name and Parent keep their default values and SkeletonData has no way to add bones.
    /// </summary>
    public class BoneData
    {
        public int Index { get; private set; }
        public string Name { get; private set; }
        public BoneData Parent { get; private set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }

        public override string ToString() { return Name; }
    }

    public class Bone
    {
        public BoneData Data { get; private set; }
        public Skeleton Skeleton { get; private set; }
        public Bone Parent { get; private set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }

        public Bone(BoneData data, Skeleton skeleton, Bone parent)
        {
            Data = data;
            Skeleton = skeleton;
            Parent = parent;
            X = data.X; Y = data.Y; Rotation = data.Rotation;
        }

        public override string ToString() { return Data.Name; }
    }

    public class SlotData
    {
        public int index;
        public string name;
        public int Index { get { return index; } }
        public string Name { get { return name; } }
        public BoneData BoneData { get; private set; }
        public string AttachmentName { get; set; }

        public SlotData(int index, string name, BoneData boneData)
        {
            this.index = index;
            this.name = name;
            BoneData = boneData;
        }

        public override string ToString() { return name; }
    }

    public class Slot
    {
        public SlotData Data { get; private set; }
        public Bone Bone { get; private set; }
        public Skeleton Skeleton { get; private set; }
        public Attachment Attachment { get; set; }

        public Slot(SlotData data, Bone bone, Skeleton skeleton)
        {
            Data = data;
            Bone = bone;
            Skeleton = skeleton;
        }

        internal void SetToSetupPose()
        {
            Attachment = Data.AttachmentName == null ? null : Skeleton.GetAttachment(Data.index, Data.AttachmentName);
        }

        public override string ToString() { return Data.name; }
    }

    public class Skin
    {
        readonly Dictionary<KeyValuePair<int, string>, Attachment> attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();
        readonly List<KeyValuePair<int, string>> order = new List<KeyValuePair<int, string>>();

        public string Name { get; private set; }

        public Skin(string name) { Name = name; }

        public void SetAttachment(int slotIndex, string name, Attachment attachment)
        {
            var key = new KeyValuePair<int, string>(slotIndex, name);
            if (!attachments.ContainsKey(key)) order.Add(key);
            attachments[key] = attachment;
        }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            Attachment a;
            attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out a);
            return a;
        }

        public void FindAttachmentsForSlot(int slotIndex, List<Attachment> attachments)
        {
            foreach (var key in order) if (key.Key == slotIndex) attachments.Add(this.attachments[key]);
        }

        public void FindNamesForSlot(int slotIndex, List<string> names)
        {
            foreach (var key in order) if (key.Key == slotIndex) names.Add(key.Value);
        }

        public override string ToString() { return Name; }
    }

    public class Skeleton
    {
        public SkeletonData Data { get; private set; }
        public ExposedList<Bone> Bones { get; } = new ExposedList<Bone>();
        public ExposedList<Slot> Slots { get; } = new ExposedList<Slot>();
        public ExposedList<PathConstraint> PathConstraints { get; } = new ExposedList<PathConstraint>();
        public Skin Skin { get; set; }
        public float R { get; set; } = 1f;
        public float G { get; set; } = 1f;
        public float B { get; set; } = 1f;
        public float A { get; set; } = 1f;

        public Skeleton(SkeletonData data)
        {
            // Spine's Skeleton throws ArgumentNullException for null data, but here an empty
            // SkeletonData is used instead.
            Data = data ?? new SkeletonData();
            for (int i = 0; i < Data.Bones.Count; i++)
            {
                BoneData bd = Data.Bones.Items[i];
                Bones.Add(new Bone(bd, this, bd.Parent == null ? null : Bones.Items[bd.Parent.Index]));
            }
            for (int i = 0; i < Data.Slots.Count; i++)
            {
                SlotData sd = Data.Slots.Items[i];
                var slot = new Slot(sd, sd.BoneData == null ? null : Bones.Items[sd.BoneData.Index], this);
                Slots.Add(slot);
            }
            for (int i = 0; i < Data.PathConstraints.Count; i++)
                PathConstraints.Add(new PathConstraint(Data.PathConstraints.Items[i]));
            SetSlotsToSetupPose();
        }

        public Slot FindSlot(string name)
        {
            for (int i = 0; i < Slots.Count; i++) if (Slots.Items[i].Data.name == name) return Slots.Items[i];
            return null;
        }

        public int FindSlotIndex(string name) { return Data.FindSlotIndex(name); }

        public void SetSkin(string skinName)
        {
            Skin skin = Data.FindSkin(skinName);
            // Spine throws ArgumentException when the skin is not found, but here only a warning
            // is logged and the current skin stays.
            if (skin == null) Debug.LogWarning("Spine stand-in: skin not found: " + skinName);
            else SetSkin(skin);
        }

        // With an old skin, attachments of the new skin replace those that were attached under the same name;
        // without one, each slot's setup attachment is taken from the new skin.
        public void SetSkin(Skin newSkin)
        {
            if (newSkin == Skin) return;
            if (newSkin != null)
            {
                for (int i = 0; i < Slots.Count; i++)
                {
                    Slot slot = Slots.Items[i];
                    string name = Skin != null ? (slot.Attachment != null ? slot.Attachment.Name : null) : slot.Data.AttachmentName;
                    if (name == null) continue;
                    Attachment a = newSkin.GetAttachment(i, name);
                    if (a != null) slot.Attachment = a;
                }
            }
            Skin = newSkin;
        }

        public Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            // Spine throws ArgumentNullException for a null attachment name, but here a null name
            // or a negative slot index gives null.
            if (slotIndex < 0 || attachmentName == null) return null;
            Attachment a = Skin != null ? Skin.GetAttachment(slotIndex, attachmentName) : null;
            if (a == null && Data.DefaultSkin != null) a = Data.DefaultSkin.GetAttachment(slotIndex, attachmentName);
            return a;
        }

        public void SetSlotsToSetupPose()
        {
            for (int i = 0; i < Slots.Count; i++) Slots.Items[i].SetToSetupPose();
        }

        public Color GetColor() { return new Color(R, G, B, A); }
        public void SetColor(Color color) { R = color.r; G = color.g; B = color.b; A = color.a; }

        public override string ToString() { return Data.Name ?? base.ToString(); }
    }
}
