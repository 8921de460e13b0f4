using UnityEngine;

//! \addtogroup Utils
//! @{
//! \file
//! Contains common utility functions for GameObjects
//! \addtogroup DGameobject DGameObject: Utility functions for GameObject
//! @{
namespace Utils
{
    //! A collection of common and useful GameObject utility functions.
    public static class DGameObject
    {
        /// <summary>
        /// Destroys a GameObject safely
        /// </summary>
        /// <param name="target"></param>
        public static void DestroySafe(this GameObject target)
        {
            // Any exception, such as one from a null or already destroyed target, is swallowed.
            try
            {
                // Unparenting first takes the object out of its parent's child list at once,
                // because Object.Destroy only removes it later in the frame.
                target.transform.SetParent(null);
                Object.Destroy(target);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Sets the the layer of a GameObject to argument layer recursively
        /// </summary>
        public static void SetLayer(this GameObject target, string layerName, bool recursive = true)
        {
            target.layer = LayerMask.NameToLayer(layerName);
            if (!recursive || (target.transform.childCount <= 0))
                return;
            
            for (int i = 0; i < target.transform.childCount; i++)
            {
                // Children recurse with the default recursive = true, so every descendant is set,
                // not only direct children.
                SetLayer(target.transform.GetChild(i).gameObject, layerName);
            }
        }

        ///  <summary>
        ///  Creates the full name of a game object
        ///  <remarks>Can be used to for editor purposes.</remarks>
        /// <example>
        /// Let 'Parent' and 'Child' be two GameObjects childs of 'Root'
        /// <code>
        /// GetFullName(Child) => "Root/Parent/Child"
        /// </code>
        /// </example>
        /// </summary>
        public static string GetFullName(GameObject go)
        {
            string name = go.name;
            while (go.transform.parent != null)
            {
                go = go.transform.parent.gameObject;
                name = go.name + '/' + name;
            }
            return name;
        }
        
        /// <summary>
        /// Prevents mono from calling expensive code of setting activeSelf if the GameObject is already in such state
        /// </summary>
        public static void SetActive(GameObject target, bool active)
        {
            // Checks activeSelf, not activeInHierarchy. An object hidden only by an inactive
            // parent counts as active and is left as is.
            if(target.activeSelf != active)
                target.SetActive(active);
        }
    }
}
//! @}
//! @}
