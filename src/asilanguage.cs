/// <summary>
/// The labels in the code are English, and English is the one language that ships, so a label is
/// its own translation and there is no table to load.
/// </summary>
public static class asilanguage
{
	public static void init()
	{
	}

	public static string gettranslation(string s)
	{
		return s;
	}
}
