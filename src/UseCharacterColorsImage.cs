/*
 * At Start, tints the required UI Image with the selected character's color at index
 * characterColorId. The color goes either into the image material's property named colorName or
 * into the image's own color.
 */
using UnityEngine;

[RequireComponent (typeof (UnityEngine.UI.Image))]
public class UseCharacterColorsImage : MonoBehaviour
{
    public int characterColorId;
    public bool useImageMaterial;
    public string colorName = "_Color";

    void Start()
    {
        // An index outside the character's color array throws here.
        Color characterColor = GameControllerSingletone.Instance.GetCharacterInfo(GameControllerSingletone.Instance.GetSelectedCharacterName()).characterColors[characterColorId];

        if (useImageMaterial)
            GetComponent<UnityEngine.UI.Image>().material.SetColor(colorName, characterColor);
        else
            GetComponent<UnityEngine.UI.Image>().color = characterColor;
    }

}
