/*
 * Runs typed command lines through UniTerminal. Execute returns a message and a success flag;
 * command errors, thrown exceptions, unknown commands and malformed arguments come back as
 * failures, the last with a usage line. ShowAllItems and listtilecontents open popups that stack
 * in one popup view. Opening the console moves InputManager to the UI map and disables gameplay
 * actions until it closes. Suggestions complete command names and arguments, and a server-only
 * command fails until the peer starts networking.
 */
using UnityEngine.InputSystem;
using Xunit;
using ZenleVia.PlanetFactory.Example;
using ZenleVia.UnityUtils.Input;
using ZenleVia.Util.UniTerminal;

namespace ZenleVia.PlanetFactory.Tests
{
    public class ConsoleTests : GameTest
    {
        /// <summary>
        /// xUnit constructs the class anew for every test, so this call runs before each test
        /// starts.
        /// </summary>
        public ConsoleTests() => PopupView.ForgetPopupOfEarlierWorld();

        [Fact]
        public void TypedLinesAreAnsweredWithFailuresForErrorsExceptionsAndBadInput()
        {
            Boot();
            // A command that reports its own error comes back as that message with success false.
            Assert.Equal(("This is an command error.", false), UniTerminal.Execute("error"));

            var (message, success) = UniTerminal.Execute("exception");
            Assert.False(success);
            // A command that throws does not escape Execute; the failure message carries the
            // exception's text.
            Assert.Contains("THIS COMMAND IS INVALID", message);

            // Every argument error ends with the command's usage line, so the expected messages
            // below append it.
            const string usage = " Usage: SetPlanetRotationSpeed <playerID> <speed>";
            Assert.Equal(("Unknown command 'no_such_command'.", false), UniTerminal.Execute("no_such_command"));
            Assert.Equal(("Missing argument 'speed'." + usage, false), UniTerminal.Execute("SetPlanetRotationSpeed 0"));
            // playerID is parsed as a UInt64, so a word fails with the argument's name and the bad
            // value.
            Assert.Equal(("Argument 'playerID': 'zero' is not a valid UInt64." + usage, false), UniTerminal.Execute("SetPlanetRotationSpeed zero 1"));
            Assert.Equal(("Too many arguments." + usage, false), UniTerminal.Execute("SetPlanetRotationSpeed 0 1 2"));
        }

        [Fact]
        public void ShowAllItemsAndListTileContentsOpenPopupsListingThem()
        {
            BootAndHost();
            // Each command succeeds, and a frame is stepped so its popup can open before the next
            // one is run.
            Assert.True(UniTerminal.Execute("ShowAllItems").Success);
            Step();
            Assert.True(UniTerminal.Execute("listtilecontents").Success);
            Step();

            // The tile-contents popup, opened last, shows first, and its close label reads "Close
            // (1)" while the item-database popup waits behind it.
            var popup = PopupView.Find();
            Assert.Equal("Tile Contents", popup.Title);
            Assert.Contains("Tile 0:", popup.Content);
            Assert.Contains("ResourceFeature (ID: 101, Name: ", popup.Content);
            Assert.Equal("Close (1)", popup.CloseText);
            popup.Close.Click();
            Step();

            // After closing, the same popup object shows the item database's listing.
            Assert.Equal("Item Database", popup.Title);
            Assert.Contains("Name: Rocket, Internal Name: rocket, Categories: Weapon, Max Stack Size: 10", popup.Content);
            Assert.Contains("Internal Name: iron_ore", popup.Content);
            Assert.Empty(Errors);
        }

        [Fact]
        public void OpeningTheConsoleSwitchesToTheUiMapAndClosingRestoresBuildInput()
        {
            var player = BootAndHost();
            InputDevice.Press("<Keyboard>/b");
            Step();
            InputDevice.Release("<Keyboard>/b");
            Step();
            Assert.IsType<BuildMode>(player.ActionStack.CurrentAction);
            // Build mode enables the Rotate action of the Player map.
            Assert.True(InputManager.Instance["Rotate"].enabled);

            // The switch takes effect right away, so the map and Rotate are checked without
            // stepping a frame.
            UniTerminal.SetOpen(true);
            Assert.Equal("UI", InputManager.Instance.CurrentActionMap.name);
            Assert.False(InputManager.Instance["Rotate"].enabled);
            // Typing Esc into the console does not leave build mode.
            InputDevice.Press("<Keyboard>/escape");
            Step();
            InputDevice.Release("<Keyboard>/escape");
            Step();
            // Esc pressed while the console is open goes to the UI map, so the player stays in
            // BuildMode.
            Assert.IsType<BuildMode>(player.ActionStack.CurrentAction);

            UniTerminal.SetOpen(false);
            // Closing returns to the Player map with Rotate enabled again, so Esc now leaves build
            // mode.
            Assert.Equal("Player", InputManager.Instance.CurrentActionMap.name);
            Assert.True(InputManager.Instance["Rotate"].enabled);
            InputDevice.Press("<Keyboard>/escape");
            Step();
            InputDevice.Release("<Keyboard>/escape");
            Step(2);
            Assert.IsNotType<BuildMode>(player.ActionStack.CurrentAction);
        }

        [Fact]
        public void SuggestionsComeFromTheCommandsProviders()
        {
            BootAndHost();
            string me = UserCredentials.Username;
            // The command-name match ignores case and returns the name in its declared casing.
            Assert.Equal(new[] { "SetPlanetRotationSpeed" }, UniTerminal.GetSuggestions("setplanetrot"));
            // An empty first argument suggests the hosting player's id, 0.
            Assert.Equal(new[] { "0" }, UniTerminal.GetSuggestions("SetPlanetRotationSpeed "));
            // The second argument filters speed values by the typed prefix "1", giving 1, 10 and
            // 15 in order.
            Assert.Equal(new[] { "1", "10", "15" }, UniTerminal.GetSuggestions("SetPlanetRotationSpeed 0 1"));
            Assert.Equal(new[] { "rocket" }, UniTerminal.GetSuggestions("test_attack "));
            Assert.Equal(new[] { me }, UniTerminal.GetSuggestions("test_attack rocket "));
            // test_attack takes two arguments, so a third position gets no suggestions.
            Assert.Empty(UniTerminal.GetSuggestions("test_attack rocket x "));
            Assert.Equal(new[] { me }, UniTerminal.GetSuggestions("destroy_tile "));
        }

        [Fact]
        public void ServerOnlyCommandIsRefusedUntilThisPeerServes()
        {
            Boot();
            // With no network started the command is refused, and the message mentions the server.
            var (message, success) = UniTerminal.Execute("weaponmanager_toggle_bypass_validation");
            Assert.False(success);
            Assert.Contains("server", message);

            // After GameHost.Start(server: false) and one frame, the same command succeeds and
            // turns bypass validation on.
            GameHost.Start(server: false);
            Step();
            Assert.Equal(("Bypass validation is now enabled.", true), UniTerminal.Execute("weaponmanager_toggle_bypass_validation"));
        }
    }
}
