// Stand-in for Unity's UnityEngine.Sprite (not Unity): a named rectangle of a texture with pivot and pixels-per-unit; bounds are computed from them.
namespace UnityEngine
{
    public enum SpriteMeshType { Tight = 1 }

    public sealed class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }          // in pixels, from the rect's bottom-left
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }         // left, bottom, right, top, in pixels
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, default);
        /// <summary>
        /// This stub ignores extrude and meshType, while Unity uses them to build the sprite's
        /// mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite
            {
                name = texture != null ? texture.name : "",
                texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), border = border
            };
        }
    }
}
