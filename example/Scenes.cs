// Registers the example host's scene builders under the names the scripts load.
using UnityEngine;

public static class Scenes
{
    public static void Register()
    {
        EngineHost.RegisterScene(MainMenuScene.SceneName, MainMenuScene.Build);
        EngineHost.RegisterScene("CharacterSelection", CharacterSelectionScene.Build);
    }
}
