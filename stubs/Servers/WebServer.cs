// Stand-in for the game's web servers (licence checks, payment switch, lobby chat room, island
// exchange), on 127.0.0.1 at the port given on the command line. Plain and in memory. The licence
// server refuses every key: nothing it says unlocks the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public partial class WebServer
{
	readonly HttpListener listener = new HttpListener();
	readonly object gate = new object();

	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
		new WebServer().Start(port);
		Console.WriteLine("Serving on http://127.0.0.1:" + port + "/");
		Thread.Sleep(Timeout.Infinite);
	}

	public void Start(int port)
	{
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		new Thread(() =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext c;
				try { c = listener.GetContext(); } catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Serve(c));
			}
		}) { IsBackground = true }.Start();
	}

	public void Stop() => listener.Stop();

	void Serve(HttpListenerContext c)
	{
		var fields = new Dictionary<string, string>();
		foreach (string k in c.Request.QueryString.AllKeys) if (k != null) fields[k] = c.Request.QueryString[k];
		if (c.Request.HasEntityBody)
		{
			var form = HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd());
			foreach (string k in form.AllKeys) if (k != null) fields[k] = form[k];
		}
		string page;
		lock (gate) page = Answer(c.Request.Url.AbsolutePath, fields, c.Request.RemoteEndPoint.Address.ToString(), c.Request.Url.Query);
		byte[] body = Encoding.UTF8.GetBytes(page ?? "");
		c.Response.StatusCode = page == null ? 404 : 200;
		c.Response.OutputStream.Write(body, 0, body.Length);
		c.Response.Close();
	}

	// The page for a path, or null when there is none.
	public string Answer(string path, Dictionary<string, string> fields, string caller, string query)
	{
		string file = path.Substring(path.LastIndexOf('/') + 1);
		if (path.Contains("/pppelmfhustyeurmnv/"))
			return file == "SQLCheckDates.php" ? "Error. There is no purchase from this email address" : "";
		if (path == "/Payment/UseExpressCheckout.txt") return "false";
		return Lobby(path, file, fields, caller, query);
	}

}
