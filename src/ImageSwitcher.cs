/*
 * Sets the sibling Image's sprite and tint to one of a list of preset entries, chosen by index.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageSwitcher : MonoBehaviour
{
    [System.Serializable]
    public class ImageSwitcherEntry
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public ImageSwitcherEntry[] states;

    private Image imageComponent;

    void Start ()
    {
        imageComponent = GetComponent<Image>();
    }

    /// <summary>
    /// stateId indexes states directly, so an index outside the array throws, and Start must have
    /// run first so that the Image is cached.
    /// </summary>
    public void SwitchTo(int stateId)
    {
        imageComponent.sprite = states[stateId].sprite;
        imageComponent.color = states[stateId].color;
    }
}
