// Stand-in for Spine's attachments and path constraints (not the Spine runtime): Attachment, PointAttachment, BoundingBoxAttachment,
// PathConstraint, PathConstraintData and PositionMode. They keep their values; nothing is computed on a mesh.
namespace Spine
{
    public abstract class Attachment
    {
        public string Name { get; private set; }

        protected Attachment(string name) { Name = name; }

        public override string ToString() { return Name; }
    }

    public class PointAttachment : Attachment
    {
        public float X { get; set; }
        public float Y { get; set; }

        public PointAttachment(string name, float x = 0f, float y = 0f) : base(name)
        {
            X = x;
            Y = y;
        }
    }

    public class BoundingBoxAttachment : Attachment
    {
        // Local polygon as x,y pairs.
        public float[] Vertices { get; set; }

        public BoundingBoxAttachment(string name, params float[] vertices) : base(name)
        {
            Vertices = vertices ?? new float[0];
        }
    }

    /// <summary>
    /// Spine's PositionMode also has Fixed with value 0, but here only Percent is declared, so a
    /// new PathConstraintData holds the unnamed value 0.
    /// </summary>
    public enum PositionMode { Percent = 1 }

    public class PathConstraintData
    {
        public string Name { get; private set; }
        public PositionMode PositionMode { get; set; }
        public float Position { get; set; }
        public float RotateMix { get; set; } = 1f;
        public float TranslateMix { get; set; } = 1f;

        public PathConstraintData(string name) { Name = name; }

        public override string ToString() { return Name; }
    }

    public class PathConstraint
    {
        public float position, rotateMix, translateMix;

        public PathConstraintData Data { get; private set; }
        public float Position { get { return position; } set { position = value; } }
        public float RotateMix { get { return rotateMix; } set { rotateMix = value; } }
        public float TranslateMix { get { return translateMix; } set { translateMix = value; } }

        public PathConstraint(PathConstraintData data)
        {
            Data = data;
            position = data.Position;
            rotateMix = data.RotateMix;
            translateMix = data.TranslateMix;
        }

        public override string ToString() { return Data.Name; }
    }
}
