/*
 * Assigns the sprite that ResStorage returns for _filename to the SpriteRenderer, which happens at
 * Start when loadOnAwake is set, or when Load is called.
 */
using UnityEngine;

internal class SpriteLoader : ExtMonoBeh
{
	[SerializeField] private SpriteRenderer _sprite;
	[SerializeField] private string _filename;
	[SerializeField] private bool loadOnAwake;

	void Start()
	{
		if (loadOnAwake)
			Load();
	}

	public void Load()
	{
		_sprite.sprite = ResStorage.GetSprite(_filename);
	}

}
