/*
 * At Start, reads the selected character's colour at index characterColorId and writes it to the
 * renderer's colorName property in one of three ways.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class UseCharacterColorRenderer : MonoBehaviour
{
    public int characterColorId;

    public bool useSharedMaterial = false;

    public bool useMaterialPropertyBlock = true;

    public string colorName = "_Color";

    void Start()
    {
        Renderer renderer = GetComponent<Renderer>();
        // Throws if characterColorId falls outside the character's colour array.
        Color color =
            GameControllerSingletone.Instance.GetCharacterInfo(GameControllerSingletone.Instance.GetSelectedCharacterName())
                .characterColors[characterColorId];

        // The property block takes precedence over useSharedMaterial. It overrides the colour for
        // this renderer alone, without copying the material. The shared material changes every
        // renderer that uses it. The material property gives this renderer its own instance.
        if (useMaterialPropertyBlock)
        {
            MaterialPropertyBlock prop = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(prop);
            prop.SetColor(colorName, color);
            renderer.SetPropertyBlock(prop);
        }
        else if (useSharedMaterial)
        {
            renderer.sharedMaterial.SetColor(colorName, color);
        }
        else
        {
            renderer.material.SetColor(colorName, color);
        }
    }
}
