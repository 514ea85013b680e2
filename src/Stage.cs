using UnityEngine;

/// <summary>
/// An asset listing pattern group variants with a minimum and maximum length, both defaulting to
/// one.
/// </summary>
[CreateAssetMenu(fileName = "New Stage", menuName = "DashingAshes/Stage")]
public class Stage : ScriptableObject
{
    [Space(10)]
    public PatternGroup[] variants;

    public int minLength = 1;
    public int maxLength = 1;
}
