/*
 * At Start, sets the required UI Shadow's effect color to the selected character's color at index
 * characterColorId.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Shadow))]
public class UseCharacterColorsShadow : MonoBehaviour
{
    public int characterColorId;

    void Start()
    {
        Color characterColor = GameControllerSingletone.Instance.GetCharacterInfo(GameControllerSingletone.Instance.GetSelectedCharacterName()).characterColors[characterColorId];
        GetComponent<UnityEngine.UI.Shadow>().effectColor = characterColor;
    }

}
