// The start: the host's first scene boots to the main menu, its texts in the language the game announces, and the
// keys move through the menus.
using GALDEVIO.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static TestSetup;

public class StartJobTests : JobTests
{
    readonly int errors = Engine.ExceptionCount;

    [Fact]
    public void BootShowsTheMainMenu()
    {
        FirstScene.Boot();

        string shown = FirstScene.Show();
        Assert.Equal(GUIControl.GameViewMode.MainMenu, GameControl.Instance.ViewMode);
        Assert.Contains("Screen: MainMenuScreenController", shown);
        Assert.Equal(AvailableLanguages.ENGLISH_GB, LanguageManager.instance.GetCurrentLanguage);
        Assert.Contains("Start game", shown);   // the English text file's, in place of the host's "START GAME"
        Assert.Equal(errors, Engine.ExceptionCount);
    }

    [Fact]
    public void KeysMoveTheSelectionOpenTheStartGameScreenAndGoBack()
    {
        FirstScene.Boot();

        Press("DownArrow", 1);
        var first = EventSystem.current.currentSelectedGameObject;
        Assert.NotNull(first);
        // Moving the focus on leaves a button hovered: the panel shows the second button's focus, not none.
        var panel = Object.FindObjectOfType<GALDEVIO.UI.MainMenuScreenController>().GetComponent<Animator>();
        panel.ResetTrigger("DisableFocus");
        Press("DownArrow", 1);
        Assert.NotSame(first, EventSystem.current.currentSelectedGameObject);
        Assert.True(panel.GetBool("SecondFocus"));
        Assert.False(panel.GetBool("DisableFocus"));
        Press("UpArrow", 1);
        Assert.Same(first, EventSystem.current.currentSelectedGameObject);

        Press("Return", 60);
        string start = FirstScene.Show();
        Assert.Contains("Screen: StartGameScreenController", start);
        Assert.DoesNotContain("Screen: MainMenuScreenController", start);
        Assert.Equal(3, start.Split("EMPTY SLOT").Length - 1);

        Press("Escape", 60);
        string back = FirstScene.Show();
        Assert.Contains("Screen: MainMenuScreenController", back);
        Assert.DoesNotContain("Screen: StartGameScreenController", back);
        Assert.Equal(errors, Engine.ExceptionCount);
    }
}
