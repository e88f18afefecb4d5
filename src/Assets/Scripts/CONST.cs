// Names shared by the game's scripts.
public static class CONST
{
	// State names, as Bootup registers them in the StateManager.
	public static class States
	{
		public const string GameSelection = "GameSelection";
		public const string OptionsMenu = "OptionsMenu";
		public const string CarSelection = "CarSelection";
	}
}
