/*
 * Asset holding one prefab per bottom-button type, picked by StartMenu, plus the normal and
 * grayscale materials for unlocked and locked buttons.
 */
using UnityEngine;

public class StartMenuConfig : ScriptableObject
{
  public GameObject rateButtonPrefab;
  public GameObject challengesButtonPrefab;
  public GameObject skinsButtonPrefab;
  public GameObject idleButtonPrefab;
  public GameObject rouletteButtonPrefab;
  public GameObject rewardButtonPrefab;
  public GameObject missionsButtonPrefab;

  public Material DefaultUiMaterial;
  public Material GrayscaleUiMaterial;
}
