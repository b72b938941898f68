/*
 * Checks ContinuePromptScreen, a timed card driven once per Update with a player's pad states. It
 * moves from idle or Showing through Active to Out and sets LevelBaseMenu.GenericPause while it is
 * up. It closes only on a fresh A press, or on X when EnableXButton is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IxdaTra;
using Xunit;

[Collection("Game")]
public sealed class ScreenTests
{
    private readonly GameFixture fixture;

    public ScreenTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// Builds a pad state with only the given buttons down; Holding(0) means nothing is pressed.
    /// </summary>
    public static GamePadState Holding(Buttons buttons)
    {
        return new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(buttons), new GamePadDPad());
    }

    [Fact]
    public void ContinuePromptHoldsTheLevelAndClosesOnAFreshAPressOnly()
    {
        fixture.Run(delegate
        {
            PlayerBase player = LevelBaseMenu.Players[0];
            ContinuePromptScreen screen = new ContinuePromptScreen();
            screen.ResetScreen();
            Assert.False(screen.IsActive);
            // Starting from idle with Timer at 1, two updates bring the card to Active and set the
            // pause.
            screen.Timer = 1.0f;
            screen.State = GameMenuScreenCls.GMSCState.idle;

            // A held over from before the card appeared does not close it.
            player.currentGamePadState = Holding(Buttons.A);
            player.lastGamePadState = Holding(Buttons.A);
            screen.Update(player, 0);
            screen.Update(player, 0);
            Assert.Equal(GameMenuScreenCls.GMSCState.Active, screen.State);
            Assert.True(LevelBaseMenu.GenericPause);

            // Releasing A in LastState makes the A still in CurrentState a fresh press, which
            // sends the card to Out. The update after that lifts the pause, and sixty more let the
            // card finish.
            player.lastGamePadState = Holding(0);
            screen.Update(player, 0);
            Assert.Equal(GameMenuScreenCls.GMSCState.Out, screen.State);
            screen.Update(player, 0);
            Assert.False(LevelBaseMenu.GenericPause);

            for (int i = 0; i < 60; i++)
            {
                screen.Update(player, 0);
            }
            Assert.False(screen.IsActive);
        });
    }

    [Fact]
    public void ShowingCardFadesInHoldsThenGoesOut()
    {
        fixture.Run(delegate
        {
            PlayerBase player = LevelBaseMenu.Players[0];
            ContinuePromptScreen screen = new ContinuePromptScreen();
            screen.State = GameMenuScreenCls.GMSCState.Showing;
            int frames = 0;
            // The 1000-frame cap keeps a state that never leaves Showing from looping forever.
            while (screen.State == GameMenuScreenCls.GMSCState.Showing && frames < 1000)
            {
                screen.Update(player, 0);
                frames++;
            }
            Assert.Equal(1.0f, screen.Timer, 3);
            Assert.Equal(GameMenuScreenCls.GMSCState.Out, screen.State);
            // Frames times the fixed step should come to HoldTime plus 1.0 s, within 0.1 s either
            // way.
            Assert.InRange(frames * EndGameEngine.fFIXED_TIME_STEP, screen.HoldTime + 1.0f - 0.1f, screen.HoldTime + 1.0f + 0.1f);
        });
    }

    [Fact]
    public void XClosesACardOnlyWhenAllowed()
    {
        fixture.Run(delegate
        {
            PlayerBase player = LevelBaseMenu.Players[0];
            ContinuePromptScreen screen = new ContinuePromptScreen();
            screen.State = GameMenuScreenCls.GMSCState.Active;
            player.currentGamePadState = Holding(Buttons.X);
            player.lastGamePadState = Holding(0);
            screen.Update(player, 0);
            Assert.Equal(GameMenuScreenCls.GMSCState.Active, screen.State);
            // X is ignored until EnableXButton is set; after that the same fresh press closes the
            // card.
            screen.EnableXButton = true;
            screen.Update(player, 0);
            Assert.Equal(GameMenuScreenCls.GMSCState.Out, screen.State);
            // Clears the pad and the static pause flag for later tests.
            player.currentGamePadState = Holding(0);
            LevelBaseMenu.GenericPause = false;
        });
    }
}
