/*
 * Wire fills a component's unset inspector fields by walking the fields declared on each type from
 * the runtime type up to MonoBehaviour. GameObject and Transform fields get a bare child, and
 * fields whose type matches widgetTypes get a child from Widget. Widget adds the component along
 * with the parts it needs, and wires controls in turn until depth runs out. Labels made this way
 * take the shared font. The other helpers set private serialized fields, register prefab templates
 * as resources, and build buttons that send a message or change panel.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static SceneTable;

// The widgets a menu controller binds through its inspector fields: each unset field of a widget type gets a child
// object of the field's name holding that widget (buttons and fields get their own parts the same way).
public static class MenuWidgets
{
	/// <summary>
	/// These are matched with IsAssignableFrom, so a field of any subclass counts, for example a
	/// UILabel field through UIWidget.
	/// </summary>
	static readonly Type[] widgetTypes =
	{
		typeof(UIWidget), typeof(UIControl), typeof(UICheckbox), typeof(UISlider), typeof(UIGrid), typeof(Collider), typeof(UIImageButton),
		typeof(UITweenContainer), typeof(IconTextFieldController), typeof(UIDraggablePanel), typeof(UIDragPanelContents), typeof(UIPanel),
		typeof(PadControllerClick), typeof(PadPanelController), typeof(UIButtonMessage), typeof(TweenPosition),
		typeof(TweenScale), typeof(TweenAlpha), typeof(TweenColorAlfa), typeof(FriendsDeckCard), typeof(Animation), typeof(AtlasArraySprite), typeof(ParticleSystem), typeof(com.fenbenix.td.gui.UIRepositioner),
	};

	internal static UIFont font;

	public static T Wire<T>(T c, int depth = 2) where T : Component
	{
		for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Private fields without SerializeField are skipped, and so are readonly fields of
				// any visibility.
				if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.IsInitOnly)
					continue;
				if (f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || f.Name.EndsWith("Pref") || f.Name == "padController")
					continue;
				object value = f.GetValue(c);
				// Assigned references are kept, but Unity's null check also treats a destroyed
				// object as unset, so that field gets replaced.
				if (value is UnityEngine.Object o && o != null)
					continue;
				Type ft = f.FieldType;
				if (ft == typeof(GameObject))
					f.SetValue(c, Obj(f.Name, c.gameObject));
				else if (ft == typeof(Transform))
					f.SetValue(c, Obj(f.Name, c.gameObject).transform);
				else if (!ft.IsAbstract && widgetTypes.Any(w => w.IsAssignableFrom(ft)))
					f.SetValue(c, Widget(f.Name, c.gameObject, ft, depth));
			}
		}
		return c;
	}

	public static Component Widget(string name, GameObject parent, Type type, int depth = 2)
	{
		GameObject go = Obj(name, parent);
		if (typeof(UIControl).IsAssignableFrom(type) || typeof(UICheckbox).IsAssignableFrom(type) || typeof(UIImageButton).IsAssignableFrom(type))
			go.AddComponent<BoxCollider>();
		if (typeof(UIDraggablePanel).IsAssignableFrom(type))
			go.AddComponent<UIPanel>();
		// A field typed Collider gets a BoxCollider, which still fits the field.
		if (typeof(Collider).IsAssignableFrom(type))
			type = typeof(BoxCollider);
		if (type == typeof(AtlasArraySprite))
			go.AddComponent<UISprite>();
		Component w = go.AddComponent(type);
		// The font is null until it is set, so labels built before then have no font.
		if (w is UILabel label)
			label.font = font;
		if (w is com.fenbenix.td.gui.UIRepositioner repositioner)
			NoPositions(repositioner);
		if (w is UISlider slider)
			slider.foreground = Add<UISlicedSprite>("Foreground", go).transform;
		// With the default depth of 2, a control made by Wire is wired at depth 1 and its own
		// controls at depth 0, and controls made at depth 0 stay unwired.
		if (depth > 0 && (w is UIControl || w is IconTextFieldController || w is FriendsDeckCard))
			Wire(w, depth - 1);
		return w;
	}

	// A repositioner with nothing to move.
	public static com.fenbenix.td.gui.UIRepositioner NoPositions(com.fenbenix.td.gui.UIRepositioner repositioner)
	{
		Private(repositioner, "_Positions", new com.fenbenix.td.gui.UIRepositioner.PositionInfo[0]);
		return repositioner;
	}

	// An inspector field the component keeps private (serialized), as the scene sets it.
	public static void Private(Component c, string field, object value)
	{
		// GetField on the runtime type finds only private fields that this type declares itself,
		// not those of a base class; an unknown name returns null and SetValue then throws.
		c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, value);
	}

	public static T Widget<T>(string name, GameObject parent, int depth = 2) where T : Component
	{
		return (T)Widget(name, parent, typeof(T), depth);
	}

	// A template kept out of the scene: Instantiate clones it live, the original never runs.
	public static GameObject Prefab(string name, Action<GameObject> build)
	{
		GameObject go = new GameObject(name);
		build(go);
		EngineHost.RegisterResource("MenuPrefabs/" + name, go);
		return go;
	}

	// A button that sends functionName to target when clicked, as NGUI's UIButtonMessage does.
	public static GameObject MessageButton(string name, GameObject parent, GameObject target, string functionName)
	{
		GameObject go = Obj(name, parent);
		go.AddComponent<BoxCollider>();
		UIButtonMessage message = go.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = functionName;
		return go;
	}

	public static UIButtonChangePanel PanelButton(string name, GameObject parent, UIPanelManager manager, string panelName, string backName = null)
	{
		// An existing child of that name is reused along with its collider, and only a missing
		// child or collider is created.
		GameObject go = parent.transform.Find(name) != null ? parent.transform.Find(name).gameObject : Obj(name, parent);
		if (go.GetComponent<Collider>() == null)
			go.AddComponent<BoxCollider>();
		UIButtonChangePanel button = go.AddComponent<UIButtonChangePanel>();
		button.panelManager = manager;
		button.panelName = panelName;
		button.backName = backName;
		return button;
	}
}
