/*
 * Loads every sprite from an asset bundle chosen by a spritesheet name, then finds sprites by
 * name. The constructor maps the name to a bundle name and loads that bundle. It then fetches the
 * loaded bundle under that name plus the TextureQuality variant suffix. If the fetch returns null,
 * sprites stays null and lookups return null or false.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AssetBundles;

public class Spritesheet {

	/// <summary>
	/// Key is the bundle name and Value is the sheet name. Only Key is read here, and several names
	/// share the ui bundle.
	/// </summary>
	private static readonly Dictionary <Spritesheet.Name, KeyValuePair<string, string>> spritesheets = new Dictionary <Spritesheet.Name, KeyValuePair<string, string>>() {
		{ Spritesheet.Name.MainMenu, new KeyValuePair<string, string>("ui", "MainMenu") },
		{ Spritesheet.Name.Background, new KeyValuePair<string, string>("background", "Background") },
		{ Spritesheet.Name.UI, new KeyValuePair<string, string>("ui", "UI") },
		{ Spritesheet.Name.Shop, new KeyValuePair<string, string>("shop", "Shop") },
		{ Spritesheet.Name.Slots, new KeyValuePair<string, string>("ui", "Slots") },
		{ Spritesheet.Name.MatchResults, new KeyValuePair<string, string>("match", "MatchResults") },
		{ Spritesheet.Name.Cards, new KeyValuePair<string, string>("cards", "Cards") },
		{ Spritesheet.Name.Godfather, new KeyValuePair<string, string>("ui", "Godfather") },
	};

	private static readonly Dictionary <Spritesheet.Name, string> bundleSpritesheets = new Dictionary <Spritesheet.Name, string>() {
		{ Spritesheet.Name.MainMenu, "Textures/high/MainMenu/MainMenu" },
		{ Spritesheet.Name.Background, "Textures/high/MainMenu/Background" },
		{ Spritesheet.Name.UI, "Textures/high/MainMenu/UI" },
		{ Spritesheet.Name.Shop, "Textures/high/MainMenu/Shop" },
		{ Spritesheet.Name.Slots, "Textures/high/MainMenu/Slots" },
		{ Spritesheet.Name.MatchResults, "Textures/high/Match/MatchResults" },
		{ Spritesheet.Name.Cards, "Textures/high/Cards/Cards" },
		{ Spritesheet.Name.Godfather, "Textures/high/Godfather/Godfather" },

	};

	public enum Name {
		MainMenu = 0,
		Background,
		UI,
		Shop,
		Slots,
		MatchResults,
		Cards,
		Godfather,
	}

	private Sprite[] sprites = null;
	private Spritesheet.Name spritesheet;

	public Spritesheet(Spritesheet.Name spritesheetName) {
		this.spritesheet = spritesheetName;

		// Indexing throws KeyNotFoundException for a name missing from the table; all eight enum
		// members have an entry.
		var namepair = spritesheets[spritesheetName];
		string bundleName = namepair.Key;

		string error = null;
		AssetBundleManager.LoadBundle(bundleName);
		// Example: Name.Shop at high quality is looked up as shop.high. The error output is not
		// checked; only a null bundle stops loading.
		LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle(bundleName + this.GetQualityExtension(), out error);
		if (bundle == null) {
			return;
		}
		this.sprites = bundle.m_AssetBundle.LoadAllAssets<Sprite>();
	}

	public Sprite GetSprite(string spriteName) {
		if (this.sprites == null) {
			return null;
		}
		// SingleOrDefault returns null when no sprite matches and throws InvalidOperationException
		// when two sprites share the name.
		return this.sprites.SingleOrDefault(s => s.name == spriteName);
	}

	public bool HasSprite(string spriteName) {
		if (this.sprites == null) {
			return false;
		}
		// This uses the same matching as GetSprite, so duplicate names throw here too.
		var sprite = this.sprites.SingleOrDefault(s => s.name == spriteName);
		if (sprite == null) {
			return false;
		}
		return true;
	}

	private string GetQualityExtension() {
		return "." + Singleton<TextureQuality>.Instance.variantName;
	}
}
