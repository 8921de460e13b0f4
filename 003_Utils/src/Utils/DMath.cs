using UnityEngine;

//! \addtogroup Utils
//! @{
//! \file
//! Contains common math utility functions
//! \addtogroup DMath DMath: Math utility functions
//! @{
namespace Utils
{
    //! A collection of common math utility functions.
    public static class DMath
    {
        /// <summary>
        /// True when a and b differ by less than epsilon
        /// </summary>
        public static bool Equals(float a, float b, float epsilon)
        {
            return Mathf.Abs(a - b) < epsilon;
        }

        /// <summary>
        /// World bounds of the renderers of target, and of its children when includeChildren is
        /// set. A target without renderers gives zero-size bounds at its position.
        /// </summary>
        public static Bounds GetBounds(this GameObject target, bool includeChildren = true)
        {
            Renderer[] renderers = includeChildren ? target.GetComponentsInChildren<Renderer>(true) : target.GetComponents<Renderer>();
            if (renderers.Length == 0)
            {
                return new Bounds(target.transform.position, Vector3.zero);
            }

            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
            return bounds;
        }

        /// <summary>
        /// The scale multiplier that makes bounds fit inside target on every axis
        /// </summary>
        public static float GetFitScaleMultiplier(Bounds bounds, Bounds target)
        {
            float multiplier = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                if (bounds.size[i] > 0)
                {
                    multiplier = Mathf.Min(multiplier, target.size[i] / bounds.size[i]);
                }
            }
            return multiplier == float.MaxValue ? 1 : multiplier;
        }

        /// <summary>
        /// The local scale that makes target fit inside the bounds of sizeHelper
        /// </summary>
        public static Vector3 GetFitScale(this GameObject target, GameObject sizeHelper)
        {
            return target.transform.localScale * GetFitScaleMultiplier(GetBounds(target), GetBounds(sizeHelper));
        }

        /// <summary>
        /// The position that puts the center of target's bounds on center
        /// </summary>
        public static Vector3 GetCenteredPosition(this GameObject target, Vector3 center)
        {
            return target.transform.position + center - GetBounds(target).center;
        }

        /// <summary>
        /// Rotates v counterclockwise by degrees
        /// </summary>
        public static Vector2 RotateVector(Vector2 v, float degrees)
        {
            float radians = degrees * Mathf.Deg2Rad;
            float sin = Mathf.Sin(radians);
            float cos = Mathf.Cos(radians);
            return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
        }
    }
}
//! @}
//! @}
