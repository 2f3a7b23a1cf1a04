// Jobs 1-2: the host's first scene boots to the main menu, and the keys move through the menus.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class StartJobTests : IDisposable
{
    readonly int errors;

    public StartJobTests()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid()));
        Engine.Reset();
        errors = Engine.ExceptionCount;
    }

    public void Dispose() { Engine.Reset(); }

    static string Press(string key, int frames)
    {
        StandInInput.Press(key);
        Engine.Run(frames);
        return FirstScene.Show();
    }

    [Fact]
    public void BootShowsTheMainMenu()
    {
        FirstScene.Boot();

        string shown = FirstScene.Show();
        Assert.Equal(GUIControl.GameViewMode.MainMenu, GameControl.Instance.ViewMode);
        Assert.Contains("Screen: MainMenuScreenController", shown);
        Assert.Contains("Start game", shown);
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    [Fact]
    public void KeysMoveTheSelectionOpenTheStartGameScreenAndGoBack()
    {
        FirstScene.Boot();

        Press("DownArrow", 1);
        var first = EventSystem.current.currentSelectedGameObject;
        Assert.NotNull(first);
        Press("DownArrow", 1);
        Assert.NotSame(first, EventSystem.current.currentSelectedGameObject);
        Press("UpArrow", 1);
        Assert.Same(first, EventSystem.current.currentSelectedGameObject);

        string start = Press("Return", 60);
        Assert.Contains("Screen: StartGameScreenController", start);
        Assert.DoesNotContain("Screen: MainMenuScreenController", start);
        Assert.Equal(3, start.Split("EMPTY SLOT").Length - 1);

        string back = Press("Escape", 60);
        Assert.Contains("Screen: MainMenuScreenController", back);
        Assert.DoesNotContain("Screen: StartGameScreenController", back);
        Assert.Equal(errors, Engine.ExceptionCount);
    }
}
