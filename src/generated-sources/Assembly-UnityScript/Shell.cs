public class Shell
{
	// Runs the program and returns its output.
	public static string shell(string command, string arguments)
	{
		return Boo.Lang.Builtins.shell(command, arguments);
	}
}
