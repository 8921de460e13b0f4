/*
 * UI element with no behaviour beyond the UiElement defaults.
 */
using UnityEngine;

public class Flash : UiElement
{
}
