using UnityEngine;
using Xunit;

/// <summary>
/// A run in the MainMenu scene as the example host builds it.
/// </summary>
public class RunTests
{
    [Fact]
    public void PlayStartsARun()
    {
        TestApp.Start();
        MainMenuScene.PlayButton.onClick.Invoke();
        EngineHost.RunSeconds(3f);

        Assert.True(MainMenuScene.GameController.IsPlaying());
        Assert.Equal(0, EngineHost.ExceptionCount);
    }
}
