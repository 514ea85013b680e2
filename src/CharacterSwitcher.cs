/*
 * Rebuilds a character's visible model from a CharacterInfo. SetCharacterVisuals destroys the
 * previous instance and instantiates the new visuals under visualsContainer. It attaches an
 * animator driver wired to the Character3D on the character object and applies locked materials
 * when the character is unavailable. It then installs or removes the extra-life damage handler on
 * the PlayerController. That handler calls SetCharacterVisuals again with the follow-up
 * CharacterInfo, so extra lives can chain.
 */
using Characters.Base;
using Characters.Controllers;
using UnityEngine;

public class CharacterSwitcher : MonoBehaviour
{
    public GameObject character;
    public Transform visualsContainer;
    public Material lockedMaterial;

    [SerializeField]
    private GameObject oldVisuals;

    public Character3D character3D
    {
        get
        {
            return character.GetComponent<Character3D>();
        }
    }

    public PlayerController playerController
    {
        get
        {
            return character != null ? character.GetComponent<PlayerController>() : null;
        }
    }
    
    public void SetCharacterVisuals(CharacterInfo characterInfo, bool disableCharacterAnimatorController = false, bool forceUnlock = false)
    {
        if(characterInfo == null)
        {
            Debug.LogError("Can't set new character visuals, because characterInfo is null.");
            return;
        }

        // Удаление последней инкарнации в случае возможной смены внешнего вида.
        // Если этого не сделать, костюмы будут подпирать друг друга в неком сложном порядке.
        if (oldVisuals != null)
            Destroy(oldVisuals);

        var visualsObject = Instantiate<GameObject>(characterInfo.visuals, visualsContainer);

        // ======= Animator controlling =======
        var visualAnimatorController = visualsObject.AddComponent<Characters.AnimatorControllers.Character3DAnimatorController>();
        visualAnimatorController.animator = visualsObject.GetComponent<Animator>();
        visualAnimatorController.character = character3D;
        visualAnimatorController.animSpeedMultiplier_Walk = characterInfo.animSpeedMultiplier_Walk;
        // When the flag is set, the visuals are built but the driver stays disabled.
        visualAnimatorController.enabled = !disableCharacterAnimatorController;

        // ======= Locked materials =======
        if (!forceUnlock && !GameControllerSingletone.Instance.IsCharacterAvailable(characterInfo.name))
        {
            var renderer = visualsObject.GetComponentInChildren<SkinnedMeshRenderer>();
            // Only the first SkinnedMeshRenderer found in the instance receives the locked
            // materials.
            renderer.materials = characterInfo.lockedCharacterMaterials;
        }

        oldVisuals = visualsObject;

        // ======= Extra lives 2 =======
        var player = playerController;
        if (player != null && characterInfo.hasExtraLife)
        {
            player.maxHealth = 2;
            player.Health = 2;
            // The handler clears itself first so it runs only once. The recursive call below may
            // assign a new handler if the follow-up skin also has an extra life. Because that
            // assignment comes after the clear, the new handler survives.
            player.onDamageInvoke = () =>
            {
                player.onDamageInvoke = null;
                player.GiveInvincibility(1.0f);
                player.Jump(10.0f, 1.0f);
                SetCharacterVisuals(characterInfo.switchToAfterDamage, false, true);

                for (int i = 0; i < characterInfo.spawnOnSwitch.Length; i++)
                {
                    // Spawned objects take the player's pose and have no parent.
                    Instantiate(characterInfo.spawnOnSwitch[i], player.transform.position, player.transform.rotation, null);
                }
            };
        }
        else if (player != null && player.onDamageInvoke != null)
        {
            // A skin without an extra life takes back the previous skin's handler and second life.
            player.onDamageInvoke = null;
            player.maxHealth = 1;
            player.Health = 1;
        }
    }
}
