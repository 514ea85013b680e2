/*
 * Asset for one selectable character. It holds the visuals prefab, the materials used while the
 * character is locked, the price and currency, and the walk animation speed. It also holds an
 * optional extra life that swaps to another CharacterInfo and spawns prefabs on damage.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="NewCharacter", menuName = "ProjectAssets/Character")]
public class CharacterInfo : ScriptableObject
{
    /// <summary>
    /// The new modifier hides Object.name, so this field is separate from the asset's own name.
    /// Availability checks use this field.
    /// </summary>
    public new string name= "UNASSIGNED";
    public Color[] characterColors = { Color.white, Color.white }; // Material albedos
    public GameObject visuals;
    public Material[] lockedCharacterMaterials;

    public float cost = 1000.0f;

    public Currency currency;
    public enum Currency
    {
        InGame, USD
    }

    public float animSpeedMultiplier_Walk = 1.0f;

    public Sprite infoPanel;

    public string requiredAchievement = string.Empty;

    [Header("Extra lives")]
    public bool hasExtraLife;
    public CharacterInfo switchToAfterDamage;
    public GameObject[] spawnOnSwitch;
}
