/*
 * Picks a texture variant name from system memory when the singleton is created: 0 gives medium,
 * above 900 high, below 260 low, and anything else medium. Example: 512 gives medium. Spritesheet
 * appends this name to bundle names.
 */
using UnityEngine;

public class TextureQuality : Singleton <TextureQuality> {

	public string variantName { get; private set; }

	public TextureQuality() {
		int mem = UnityEngine.SystemInfo.graphicsMemorySize;
		int sysMem = UnityEngine.SystemInfo.systemMemorySize;
		UnityEngine.Debug.Log("Graphics Mem: " + mem + "; Sys mem: " + sysMem);
		if (sysMem == 0) {//standalone, might not need more RAM...
			this.variantName = "medium";
		}
		else if (sysMem > 900) {
			this.variantName = "high";
		}
		else if (sysMem < 260) {
			this.variantName = "low";
		}
		else {
			this.variantName = "medium";
		}
		UnityEngine.Debug.Log("Texture Quality: " + this.variantName);
	}
}
