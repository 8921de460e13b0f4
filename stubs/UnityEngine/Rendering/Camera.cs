// Stand-in for UnityEngine.Camera: keeps its settings and does real perspective and orthographic projection against the screen size.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour {
        // Enabled cameras in the order they were enabled.
        static readonly List<Camera> enabledCameras = new List<Camera>();
        float? aspectOverride;

        static Camera() => Engine.Resetting += enabledCameras.Clear;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main => enabledCameras.FirstOrDefault(c => !c.destroyed && c.CompareTag("MainCamera"));

        internal override void EngineEnabled() {
            if (!enabledCameras.Contains(this)) enabledCameras.Add(this);
        }

        internal override void EngineDisabled() => enabledCameras.Remove(this);

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Width over height of the target unless set.</summary>
        public float aspect {
            get => aspectOverride ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => aspectOverride = value;
        }

        public void ResetAspect() => aspectOverride = null;

        //======================================================================
        // Projection: camera space looks down +z, y up; the transform's scale is ignored.
        //======================================================================

        Vector3 ToCameraSpace(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);

        Vector3 FromCameraSpace(Vector3 local) => transform.position + transform.rotation * local;

        float HalfHeightAt(float z) => orthographic ? orthographicSize : z * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position) {
            var p = ToCameraSpace(position);
            float halfH = HalfHeightAt(p.z);
            if (Mathf.Abs(halfH) < 1e-12f) return new Vector3(0.5f, 0.5f, p.z);
            return new Vector3(0.5f + 0.5f * p.x / (halfH * aspect), 0.5f + 0.5f * p.y / halfH, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) {
            float halfH = HalfHeightAt(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * halfH * aspect, (position.y - 0.5f) * 2f * halfH, position.z);
            return FromCameraSpace(local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        /// <summary>A ray from the near plane through the point; parallel to the view for an orthographic camera.</summary>
        public Ray ViewportPointToRay(Vector3 position) {
            var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var direction = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }
}
