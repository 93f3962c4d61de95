/*
 * Keeps the list of menu background names and the current index as static state for the whole
 * process, shared by every main menu. Initialize builds the list once, and the other methods need
 * it to have run.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Services.Platform;
using Game.Util;
using UnityEngine;
using TMPro;

namespace Game.UI {
public static class MenuBackgroundUtil {
	public static List<string> backgrounds = new List<string>();
	public static int currentIndex = -1;

	public static bool HasMultipleBackgrounds {
		get { return backgrounds.Count > 1; }
	}

	public static void Initialize()
	{
		// An index other than -1 means the list is already built; this guard stops the base entry
		// from being added twice.
		if (currentIndex != -1) {
			return;
		}

		backgrounds.Add("Background");

		var packids = Game.serv.platform.FindAllInstalledPacks();
		foreach (var packid in packids) {
			switch (packid) {
			case PackID.Preorder:
				backgrounds.Add("Preorder");
				break;
			default:
				Logger.Warning("Unexpected pack id: " + packid);
				break;
			}
		}
		
		// Reversing puts pack backgrounds ahead of the base one. With the preorder pack installed,
		// the list becomes Preorder, Background, and index 0 shows Preorder.
		backgrounds.ReverseInPlace();

		currentIndex = 0;
	}

	public static void ShowBackgroundImage(GameObject container, bool instant)
	{
		var selectedBG = backgrounds[currentIndex];
		foreach (Transform child in container.transform) {
			// Children are matched by name, and every child that does not match is hidden.
			child.gameObject.SetActive(child.name == selectedBG);
		}
	}

	public static void SwitchToNextBackgroundImage(GameObject container)
	{
		// Wraps around, e.g. with two backgrounds the index goes 0, 1, 0.
		currentIndex = (currentIndex + 1) % backgrounds.Count;
		ShowBackgroundImage(container, true);
	}

	public static string MakeImageRotatorTextLabel()
	{
		var indices = Enumerable.Range(0, backgrounds.Count);
		// Uses a filled dot for the current index and hollow dots for the rest, e.g. two
		// backgrounds at index 1 give "◦ •".
		var labels = indices.Select(i => (i == currentIndex) ? "•" : "◦").ToArray();
		return string.Join(" ", labels);
	}
}
}
