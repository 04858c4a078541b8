// Stand-in for the game's remote server: answers the actions that have no local processor from the profiles it is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class GameServer : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly string protocol, resources;
	readonly object gate = new object();
	// The profiles it was sent, by Id; current is the one the player plays.
	readonly Dictionary<string, JObject> profiles = new Dictionary<string, JObject>();
	readonly List<JObject> events = new List<JObject>(), purchases = new List<JObject>();
	readonly Dictionary<string, int> received = new Dictionary<string, int>();
	readonly Dictionary<string, string> loginTypes = new Dictionary<string, string>();
	// The day each profile last had its daily loot.
	readonly Dictionary<string, DateTime> dailyDays = new Dictionary<string, DateTime>();
	string current, loginType;
	DateTime? today;
	Thread thread;

	public string Url { get; private set; }

	public GameServer(string url, string protocol = "014", string resources = null)
	{
		Url = url.EndsWith("/") ? url : url + "/";
		this.protocol = protocol;
		this.resources = resources ?? Path.Combine(AppContext.BaseDirectory, "Resources", "TextResources", "XML");
		listener.Prefixes.Add(Url);
	}

	// Arguments: the address (else the preferences' serverUrl), the protocol, the events file (else events.txt beside it).
	public static int Main(string[] args)
	{
		string url = args.Length > 0 ? args[0] : PreferencesUrl("serverUrl");
		using (GameServer server = new GameServer(url, args.Length > 1 ? args[1] : "014"))
		{
			server.AddEvents(args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "events.txt"));
			server.Start();
			Console.WriteLine("[server] listening on " + server.Url);
			Thread.Sleep(Timeout.Infinite);
		}
		return 0;
	}

	public static string PreferencesUrl(string name)
	{
		XDocument preferences = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "TextResources", "XML", "preferences.xml"));
		return preferences.Descendants("item").First(i => (string)i.Attribute("name") == name).Value;
	}

	public void Start()
	{
		listener.Start();
		thread = new Thread(Serve) { IsBackground = true };
		thread.Start();
	}

	public void Dispose()
	{
		listener.Close();
	}

	// A server event the ping reports from now on (a test's own call).
	public void AddEvent(string name, string currency, int price, DateTime end, string item = "None")
	{
		lock (gate)
			events.Add(new JObject { ["id"] = events.Count + 1, ["name"] = name, ["enabled"] = true, ["currency"] = currency, ["price"] = price,
				["endTime"] = new DateTimeOffset(end).ToUnixTimeMilliseconds(), ["item"] = item });
	}

	// A purchase finished on the server that the ping reports until the game says it processed it (a test's own call).
	public void FinishPurchase(string productId, string paymentId, string status = "completed")
	{
		lock (gate)
			purchases.Add(new JObject { ["productId"] = productId, ["paymentId"] = paymentId, ["status"] = status });
	}

	// The events of a file, one a line: name, currency, price, hours from now to its end, item ('#' starts a comment).
	public void AddEvents(string file)
	{
		foreach (string line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
		{
			string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			AddEvent(parts[0], parts[1], int.Parse(parts[2]), DateTime.UtcNow.AddHours(double.Parse(parts[3], System.Globalization.CultureInfo.InvariantCulture)), parts[4]);
		}
	}

	// The server's clock: today's date, unless a test's own call sets the day.
	public DateTime Today
	{
		get { return today ?? DateTime.Today; }
		set { today = value.Date; }
	}

	public int Received(string action)
	{
		lock (gate)
			return received.TryGetValue(action, out int n) ? n : 0;
	}

	// A field of the profile the player plays, as the last sync sent it.
	public string Held(string field)
	{
		lock (gate)
			return current == null ? null : Field(profiles[current], field);
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			string type = context.Request.QueryString["at"];
			string body = new StreamReader(context.Request.InputStream).ReadToEnd();
			string data = System.Web.HttpUtility.ParseQueryString(body)["data"];
			string answer;
			lock (gate)
			{
				received[type ?? ""] = Received(type ?? "") + 1;
				answer = Answer(type, data == null ? null : JObject.Parse(data));
			}
			Console.WriteLine("[server] " + type + " => " + (answer == null ? "404" : answer.Length > 200 ? answer.Substring(0, 200) + "..." : answer));
			context.Response.StatusCode = answer == null ? 404 : 200;
			byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	string Answer(string type, JObject action)
	{
		string param = action == null ? null : (string)action["param"];
		JObject held = current == null ? null : profiles[current];
		switch (type)
		{
			case "OfflineLogin":
				if ((string)action["protocol"] != protocol)
					return Result(type, new JProperty("error", new JObject { ["id"] = 3, ["msg"] = "#ERROR_PROTOCOL_VERSION", ["context"] = protocol }));
				loginType = (string)action["authType"];
				JObject ret = new JObject { ["session"] = Guid.NewGuid().ToString("N"), ["unsync"] = false };
				if (held != null)
				{
					// A client that never synced is offered the profile held here; one whose copy differs is told so.
					string hash = (string)action["syncHash"];
					ret["unsync"] = hash != Field(held, "SyncHash");
					ret["level"] = int.Parse(Field(held, "Level") ?? "1");
					ret["exp"] = int.Parse(Field(held, "Exp") ?? "0");
					ret["progressLevel"] = Field(held, "ProgressLevel");
					if (string.IsNullOrEmpty(hash))
						ret["profiles"] = new JArray(Description(held));
				}
				return Result(type, new JProperty("ret", ret));
			case "OfflinePing":
				return Result(type, new JProperty("events", new JArray(events)), new JProperty("purchases", new JArray(purchases)));
			case "Sync":
				JObject profile = JObject.Parse(param);
				string id = Field(profile, "Id");
				if (string.IsNullOrEmpty(id))
					id = Guid.NewGuid().ToString("N");
				SetField(profile, "Id", id);
				SetField(profile, "SyncHash", Guid.NewGuid().ToString("N"));
				profiles[id] = profile;
				loginTypes[id] = loginType;
				current = id;
				JObject diff = new JObject { ["name"] = "Profile", ["children"] = new JArray(Node("Id", id), Node("SyncHash", Field(profile, "SyncHash"))) };
				foreach (JObject node in Daily(id, profile))
				{
					Child(profile, (string)node["name"])?.Remove();
					((JArray)profile["children"]).Add(node);
					((JArray)diff["children"]).Add(node.DeepClone());
				}
				return Result(type, new JProperty("diff", diff));
			case "SetProfile":
				if (param == null || !profiles.ContainsKey(param))
					return Result(type, new JProperty("error", new JObject { ["id"] = 6, ["msg"] = "Unknown profile" }));
				current = param;
				return Result(type);
			case "OfflineGetProfile":
				if (held == null)
					return Result(type, new JProperty("error", new JObject { ["id"] = 6, ["msg"] = "Unknown profile" }));
				return Result(type, new JProperty("diff", held));
			case "PurchaseProcessed":
				purchases.RemoveAll(p => (string)p["paymentId"] == param);
				return Result(type);
			case "GetStaticResource":
				string file = Path.Combine(resources, Path.GetFileName(param ?? "") + ".xml");
				return File.Exists(file) ? File.ReadAllText(file) : null;
			case "Statistics":
			case "Report":
			case "PushDeviceToken":
			case "PushDeviceTokenAndroid":
			case "InviteFriends":
			case "FacebookLoginByInvite":
			case "GetFriends":
			case "GetExternalFriends":
			case "InviteExternalFriends":
				return Result(type);
			default:
				return null;
		}
	}

	// A profile's first sync of a day gives it a daily loot (one Silver1 card) and the day of the bonus: the next of the
	// DailyBonusManager's five days (after the fifth, the first) the day after the last, else the first.
	JObject[] Daily(string id, JObject profile)
	{
		if (dailyDays.TryGetValue(id, out DateTime last) && last == Today)
			return new JObject[0];
		int day = last == Today.AddDays(-1) ? (int.Parse(Field(profile, "DailyProgress") ?? "0") + 1) % 5 : 0;
		dailyDays[id] = Today;
		return new[] { new JObject { ["name"] = "Daily", ["children"] = new JArray(Node("Type", "LootGame"), new JObject { ["name"] = "Cards", ["action"] = "Set",
			["children"] = new JArray(new JObject { ["name"] = "Card", ["children"] = new JArray(Node("Id", Guid.NewGuid().ToString("N")), Node("Key", "Silver1")) }) }) },
			Node("DailyProgress", day.ToString()) };
	}

	static string Result(string type, params JProperty[] parts)
	{
		JObject result = new JObject { ["type"] = type };
		foreach (JProperty part in parts)
			result.Add(part);
		return result.ToString(Formatting.None);
	}

	JObject Description(JObject profile)
	{
		return new JObject { ["type"] = loginTypes[Field(profile, "Id")], ["id"] = Field(profile, "Id"), ["exp"] = int.Parse(Field(profile, "Exp") ?? "0"), ["progressLevel"] = Field(profile, "ProgressLevel") };
	}

	static JObject Node(string name, string data)
	{
		return new JObject { ["name"] = name, ["data"] = data };
	}

	static JObject Child(JObject profile, string name)
	{
		return (profile["children"] as JArray)?.OfType<JObject>().FirstOrDefault(c => (string)c["name"] == name);
	}

	static string Field(JObject profile, string name)
	{
		JObject child = Child(profile, name);
		return child == null ? null : (string)child["data"];
	}

	static void SetField(JObject profile, string name, string data)
	{
		JObject child = Child(profile, name);
		if (child == null)
			((JArray)profile["children"]).Insert(0, Node(name, data));
		else
			child["data"] = data;
	}
}
