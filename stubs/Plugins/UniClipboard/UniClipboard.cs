// Stand-in for UniClipboard: a clipboard held by this process.
public static class UniClipboard
{
	private static string text = "";

	public static string GetText()
	{
		return text;
	}

	public static void SetText(string value)
	{
		text = value ?? "";
	}
}
