/*
 * At Start, sets the required UI Outline's effect color to the selected character's color at index
 * characterColorId.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Outline))]
public class UseCharacterColorsOutline : MonoBehaviour
{
    public int characterColorId;

    void Start()
    {
        Color characterColor = GameControllerSingletone.Instance.GetCharacterInfo(GameControllerSingletone.Instance.GetSelectedCharacterName()).characterColors[characterColorId];
        GetComponent<UnityEngine.UI.Outline>().effectColor = characterColor;
    }

}
