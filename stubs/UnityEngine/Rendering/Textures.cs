// Stand-in for UnityEngine's textures, sprites, GL and Graphics: sizes and values are kept; there are no pixels on a GPU.
namespace UnityEngine {
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture {
        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
            name = "";
        }
    }

    public class RenderTexture : Texture {
        bool created;

        /// <summary>The colour the texture was last cleared to.</summary>
        internal Color contents = new Color(0f, 0f, 0f, 0f);

        static RenderTexture() => Engine.Resetting += () => active = null;

        public RenderTexture(int width, int height, int depth) {
            this.width = width;
            this.height = height;
            this.depth = depth;
            name = "";
        }

        /// <summary>The render target that GL calls act on.</summary>
        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public bool Create() => created = true;

        public void Release() => created = false;

        public bool IsCreated() => created;
    }

    public sealed class Sprite : Object {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>Left, bottom, right and top border sizes in pixels.</summary>
        public Vector4 border { get; private set; }
        public Bounds bounds {
            get {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var centre = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(centre, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);

        /// <summary>pivot is given relative to the rect (0..1), as in Unity, and read back in pixels.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) {
            if (texture == null) {
                Debug.LogError("Sprite.Create: texture is null");
                return null;
            }
            return new Sprite {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border,
                name = texture.name
            };
        }
    }

    public static class GL {
        /// <summary>Clears the active render texture to the colour; with none active it clears the screen, which keeps nothing.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) => Clear(clearDepth, clearColor, backgroundColor, 1f);

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) {
            var target = RenderTexture.active;
            if (clearColor && target != null) target.contents = backgroundColor;
        }
    }

    public static class Graphics {
        /// <summary>Copies the source's contents into the destination; a material's shader effect is not drawn.</summary>
        public static void Blit(Texture source, RenderTexture dest) {
            if (dest != null && source is RenderTexture rt) dest.contents = rt.contents;
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
    }
}
