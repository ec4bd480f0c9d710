// The lobby chat room (/RacingRoom/) and the island exchange (/IslandRacer/) of the web stand-in.
using System;
using System.Collections.Generic;
using System.Text;

public partial class WebServer
{
	class User { public string Name; public int Joined; public DateTime Seen; }
	class Line { public int Id; public string Poster, Text; }

	readonly Dictionary<int, User> users = new Dictionary<int, User>();
	readonly List<Line> lines = new List<Line>();
	readonly Dictionary<string, string> islands = new Dictionary<string, string>();
	int nextUser = 2, nextLine, nextIsland = 1000;
	public TimeSpan UserTimeout = TimeSpan.FromSeconds(30);

	static int Id(Dictionary<string, string> f, string key) => f.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : 0;

	string Lobby(string path, string file, Dictionary<string, string> fields, string caller, string query)
	{
		fields.TryGetValue("blab_name", out string blabName);
		fields.TryGetValue("gameID", out string gameID);
		switch (path)
		{
			case "/IslandRacer/servers.txt":
				return "127.0.0.1\n23466\n127.0.0.1\n50005\n127.0.0.1\n10746\n127.0.0.1\n10737";
			case "/RacingRoom/MyIP.php":
				return caller;
			case "/RacingRoom/blab.php":
				int id = nextUser++;
				users[id] = new User { Name = blabName ?? "", Joined = nextLine, Seen = DateTime.UtcNow };
				return "<html>\n<head>\n<title>Racing Room</title>\n<script>\nvar ajx_name='" + blabName + "';\nvar ajx_last=" + nextLine + ";\nvar ajx_zone=0;\najx_user=parseInt('" + id + "');\n</script>\n</head>\n</html>";
			case "/RacingRoom/aroom.php":
				return Room(fields);
			case "/RacingRoom/logout.php":
				users.Remove(Id(fields, "name"));
				return "";
			case "/RacingRoom/login.php":
				foreach (var u in new List<KeyValuePair<int, User>>(users))
					if (u.Value.Name.Substring(u.Value.Name.IndexOf('#') + 1) == blabName) users.Remove(u.Key);
				return "";
			case "/IslandRacer/getid.php":
				return (nextIsland++).ToString();
			case "/IslandRacer/addisland.php":
				islands[gameID ?? ""] = fields.TryGetValue("data", out string data) ? data : "";
				return "Island " + gameID + " stored";
			case "/IslandRacer/getisland.php":
				return islands.TryGetValue(gameID ?? "", out string island) ? island : null;
			case "/IslandRacer/deleteisland.php":
				islands.Remove(gameID ?? "");
				return "";
		}
		return null;
	}

	// Updates the poster, adds its line, and answers LASTID^MESSAGES^USERS.
	string Room(Dictionary<string, string> fields)
	{
		int id = Id(fields, "ajx_user");
		fields.TryGetValue("ajx_name", out string name);
		if (!users.TryGetValue(id, out User me) && id != 1)
			users[id] = me = new User { Name = name ?? "", Joined = nextLine };
		if (me != null)
		{
			me.Name = name ?? me.Name;
			me.Seen = DateTime.UtcNow;
		}
		if (fields.TryGetValue("ajx_line", out string text) && text != "")
			lines.Add(new Line { Id = ++nextLine, Poster = name ?? "", Text = text.Replace("|", "/").Replace("^", " ") });
		foreach (var u in new List<KeyValuePair<int, User>>(users))
			if (DateTime.UtcNow - u.Value.Seen > UserTimeout) users.Remove(u.Key);
		int after = Math.Max(Id(fields, "ajx_last"), me != null ? me.Joined : nextLine);
		var answer = new StringBuilder().Append(nextLine).Append('^');
		foreach (Line l in lines)
			if (l.Id > after) answer.Append(l.Id).Append('*').Append(l.Poster).Append('*').Append(l.Text).Append('|');
		answer.Append('^');
		foreach (var u in users)
			answer.Append(u.Value.Name).Append('*').Append(u.Key).Append('|');
		return answer.ToString();
	}
}
