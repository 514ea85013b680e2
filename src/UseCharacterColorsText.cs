/*
 * At Start, sets the required UI Text's color to the selected character's color at index
 * characterColorId.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Text))]
public class UseCharacterColorsText : MonoBehaviour
{
    public int characterColorId;

    void Start()
    {
        Color characterColor = GameControllerSingletone.Instance.GetCharacterInfo(GameControllerSingletone.Instance.GetSelectedCharacterName()).characterColors[characterColorId];
        GetComponent<UnityEngine.UI.Text>().color = characterColor;
    }
}
