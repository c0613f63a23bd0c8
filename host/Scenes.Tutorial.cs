using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial: a battle map without the landing map (the practice match starts the player at
/// its start position), with the tutorial's prompts on the HUD canvas. Each prompt holds its
/// objective text (src/Data/Tutorial.json); the end prompt holds the two closing labels, one for a
/// first run and one for a replay. The player counter shows only from the fight on. The start
/// position and the zone's start lie at the arena's centre.
/// </summary>
public static partial class Scenes
{
	[Serializable]
	class TutorialPrompt
	{
		public string name;
		public string parent;
		public string text;
	}

	[Serializable]
	class TutorialPrompts
	{
		public TutorialPrompt[] prompts;
	}

	static void BuildTutorial()
	{
		BuildMatch(typeof(TutorialManager), typeof(TutorialArena));
		TutorialManager tutorial = UnityEngine.Object.FindObjectOfType<TutorialManager>();
		UIManager ui = UnityEngine.Object.FindObjectOfType<UIManager>();
		UnityEngine.Object.DestroyImmediate(ui.GetComponentInChildren<SpawnSelector>(true).gameObject);

		Transform canvas = ui.GetComponentInChildren<Canvas>(true).transform;
		foreach (TutorialPrompt prompt in JsonUtility.FromJson<TutorialPrompts>(Data("Tutorial.json")).prompts)
		{
			Transform parent = string.IsNullOrEmpty(prompt.parent) ? canvas : Wiring.Get<GameObject>(tutorial, prompt.parent).transform;
			GameObject panel = Wiring.Child(prompt.name, parent, false);
			Wiring.Add<Text>(prompt.name, panel.transform).text = prompt.text;
			Wiring.Set(tutorial, prompt.name, panel);
		}

		GameObject counter = Wiring.Get<Text>(ui, "playerCountRemaining").gameObject;
		counter.SetActive(false);
		Wiring.Set(tutorial, "playerCounter", counter);
	}
}
