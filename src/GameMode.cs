// What the game is doing: Globals.mode is -1 on the title screen, Edit in the editor and 1 in a
// match; Globals.curGameMode is 0 for FFA, 1 for Teams, or None.
public static class GameMode {
	public const int None = -1;
	public const int Edit = 0;
}
