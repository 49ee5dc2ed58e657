namespace DALTEDOR
{
	/// <summary>
	/// SUT button numbers of the keypad: columns 1-3 of the desk's 8-wide grid, rows 1-4, with
	/// star, 0 and hash in the bottom row.
	/// </summary>
	public enum enumButtonStr
	{
		ptz_tp_1 = 1, ptz_tp_2 = 2, ptz_tp_3 = 3,
		ptz_tp_4 = 9, ptz_tp_5 = 10, ptz_tp_6 = 11,
		ptz_tp_7 = 17, ptz_tp_8 = 18, ptz_tp_9 = 19,
		ptz_tp_stern = 25, ptz_tp_0 = 26, ptz_tp_hash = 27
	}

	/// <summary>
	/// Keypad digits of the star and hash keys.
	/// </summary>
	public enum enumButtonNum
	{
		numStern = 10,
		numRaute = 11
	}

	/// <summary>
	/// Actions picked in SutSidePanelUserControlAsk.
	/// </summary>
	public enum e_SUTSELECT
	{
		CLEAR = 0,
		CAMERA = 1,
		EVENT = 2,
		POSITION = 3
	}
}
