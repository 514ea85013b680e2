/*
 * Gathers the PlayerController components under this object and shows one of their game objects at
 * a time. The characters list is filled lazily on first access, and that access also clears each
 * controller's Active flag. currentCharacter defaults to the first one found. Start hides every
 * character and then shows the current one. SelectCharacter swaps the shown object by matching
 * characterName.
 */
using UnityEngine;
using Characters.Controllers;

public class CharacterContainer : MonoBehaviour
{
    private PlayerController[] _characters;

    public PlayerController[] characters
    {
        get
        {
            if(_characters == null)
            {
                // The result is cached, so objects deactivated later stay in the list. Start
                // depends on this when it deactivates them all.
                _characters = GetComponentsInChildren<PlayerController>();

                foreach (var character in _characters)
                {
                    character.Active = false;
                }
            }
            return _characters;
        }
    }

    private PlayerController _currentCharacter;
    public PlayerController currentCharacter
    {
        get
        {
            if (_currentCharacter == null)
            {
                // Falls back to the first child controller. If none were found, indexing the empty
                // array throws.
                _currentCharacter = characters[0];
            }
            return _currentCharacter;
        }
        private set
        {
            _currentCharacter = value;
        }
    }

    private void Start()
    {
        foreach (var character in characters)
        {
            character.Active = false;
            character.gameObject.SetActive(false);
        }
        currentCharacter.gameObject.SetActive(true);
    }

    public void SelectCharacter(string characterName)
    {
        PlayerController newCharacter = FindCharacter(characterName);

        if (newCharacter == null)
        {
            Debug.LogError("Error! Couldn't find character with name '" + characterName + "'.");
            return;
        }

        // The old object is deactivated before the new one is activated. Selecting the current
        // character's own name turns the same object off and then on again.
        currentCharacter.gameObject.SetActive(false);
        
        newCharacter.gameObject.SetActive(true);
        currentCharacter = newCharacter;
    }

    public PlayerController FindCharacter(string characterName)
    {
        foreach (var character in characters)
        {
            // Names are compared exactly, and when names are duplicated the first match wins.
            if (character.characterName == characterName)
                return character;
        }

        return null;
    }
}
