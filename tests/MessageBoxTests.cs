using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MessageBoxManagerTests
{
	static UIButtonController MakeButton(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.AddComponent<BoxCollider>();
		UIButtonController button = go.AddComponent<UIButtonController>();
		GameObject label = new GameObject("Label");
		label.transform.parent = go.transform;
		button.label = label.AddComponent<UILabel>();
		return button;
	}

	static MessageBoxManager BuildManager()
	{
		MessageBoxManager manager = null;
		EngineHost.Reset();
		EngineHost.RegisterScene("Test", () =>
		{
			GameObject root = new GameObject("UIRoot");
			GameObject template = new GameObject("MessageBox");
			template.SetActive(false);
			template.transform.parent = root.transform;
			MessageBoxController box = template.AddComponent<MessageBoxController>();
			box.captionLabel = new GameObject("Caption").AddComponent<UILabel>();
			box.captionLabel.transform.parent = template.transform;
			box.messageLabel = new GameObject("Message").AddComponent<UILabel>();
			box.messageLabel.transform.parent = template.transform;
			box.buttonPanel = new GameObject("ButtonPanel");
			box.buttonPanel.transform.parent = template.transform;
			box.buttonLeft = MakeButton(box.buttonPanel, "ButtonLeft");
			box.buttonCenter = MakeButton(box.buttonPanel, "ButtonCenter");
			box.buttonRight = MakeButton(box.buttonPanel, "ButtonRight");
			box.tint = MakeButton(template, "Tint");
			manager = new GameObject("MessageBoxManager").AddComponent<MessageBoxManager>();
			manager.messageBoxTemplate = template;
			manager.boxRoot = root;
		});
		EngineHost.LoadFirstScene();
		EngineHost.RunFrames(1);
		return manager;
	}

	[Fact]
	public void ClickedButtonAnswersTheHandlerWithItsNameAndTheContent()
	{
		MessageBoxManager manager = BuildManager();
		List<ResultEventArgs> results = new List<ResultEventArgs>();
		int id = manager.Show("Caption", "Text", "No", null, "Yes", (s, e) => results.Add(e), true, "content");
		MessageBoxController box = Array.Find((MessageBoxController[])UnityEngine.Object.FindObjectsOfType(typeof(MessageBoxController)), b => b.GetInstanceID() == id);
		Assert.NotNull(box);
		Assert.Equal("Caption", box.captionLabel.text);
		Assert.True(box.buttonLeft.IsVisible);
		Assert.False(box.buttonCenter.IsVisible);
		Assert.Equal("Yes", box.buttonRight.Text);
		UICamera.Click(box.buttonRight.gameObject);
		EngineHost.RunFrames(1);
		Assert.Single(results);
		Assert.Equal("ButtonRight", results[0].ClikedButton);
		Assert.Equal("content", results[0].Content);
		Assert.True(box == null);
	}
}
