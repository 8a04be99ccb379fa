/*
 * Keeps named GUI components and GameObjects in two dictionaries so other code can look them up,
 * set them up, add to them, refresh them or open them by name. Gained turns a resource reward into
 * a floating increment effect. IncComponent is the base for such effects and splits an amount into
 * a few parts.
 */
using UnityEngine;
using System.Collections.Generic;
using theGame;

namespace Gui
{
	public class GuiScene : TheGameComponent
	{
		Dictionary<string, GuiComponent> _guiComponents = new Dictionary<string, GuiComponent>();
		Dictionary<string,GameObject> _gameObjects = new Dictionary<string,GameObject>();		
		
		void Start () {
		}
	
		void Update () {
	
		}
	
		public void UpdateInformationComponent(string nameComponent, int count)
		{
			
		}
		
		public void Clear()
		{
			_guiComponents.Clear();
			_gameObjects.Clear();
		}
		
		public void AddGuiComponent(string nameComponent, GuiComponent component)
		{
			// The first entry for a name is kept. Later adds with the same name are ignored.
			if (!_guiComponents.ContainsKey(nameComponent))
			{
				_guiComponents.Add(nameComponent, component);
			}
		}

		public GuiComponent GetGuiComponent(string nameComponent)
		{
			// Unknown names return null. The Add, Init and ShowWindow helpers do nothing for them.
			return _guiComponents.ContainsKey(nameComponent) ? _guiComponents[nameComponent] : null;
		}
		
		public void AddToGuiComponent(string nameComponent, int count)
		{
			if (_guiComponents.ContainsKey(nameComponent))
			{
				_guiComponents[nameComponent].Add(count);
			}
		}
	
		public void InitDataToGuiComponent(string nameComponent, int count)
		{
			if (_guiComponents.ContainsKey(nameComponent))
			{
				_guiComponents[nameComponent].Init(count);
			}
		}
	
		public void Refresh()
		{
			foreach(var kvp in _guiComponents)
			{
				kvp.Value.Refresh();
			}
		}
	
		public void ShowWindow(string nameComponent)
		{
			if (_guiComponents.ContainsKey(nameComponent))
			{
				_guiComponents[nameComponent].ShowWindow();
			}
		}

		public void AddGameObjectComponent(string nameComponent, GameObject go)
		{
			if ( !_gameObjects.ContainsKey(nameComponent)  )
			{
				_gameObjects.Add(nameComponent, go );
			}
		}
	
		public GameObject GetGameObjectComponent(string nameComponent)
		{
			if ( _gameObjects.ContainsKey(nameComponent)  )
			{
				return _gameObjects[nameComponent];
			}
		
			return null;
		}

		public void Gained(string nameComponent, string typeVal, int val)
		{
			if ( typeVal == "xp")
			{


			}
		}

		public void Gained(Vector3 pos, Vector2 size, DbRes res)
		{
			// The checks run in order: experience, gold, IsReal (diamond), then reputation, which
			// only logs. The first match decides, and anything else becomes an item effect.
			if ( res.IsExpa)
			{
				TheGame.GetComponent<IncComponents>().AddComponent(new IncXp( pos, size, res.Val));
			}else
			if ( res.IsGold)
			{
				TheGame.GetComponent<IncComponents>().AddComponent(new IncGold( pos, size, res.Val)); 
			}else
			if ( res.IsReal)
			{
				TheGame.GetComponent<IncComponents>().AddComponent(new IncDiamond( pos, size, res.Val)); 
			}else
			if ( res.IsRepa)
			{
				Debug.Log("Add reputation");
			}else
			{
				TheGame.GetComponent<IncComponents>().AddComponent(new IncThing( pos, size, res)); 
			}
		}
	}
}
	
	
	
public class IncComponent
{
	public virtual void Update()
	{
		
	}
	
	/// <summary>
	/// Splits count into up to four equal parts plus a remainder part. For example, 10 gives
	/// 2,2,2,2,2 and 7 gives 1,1,1,1,3, while 3 gives 1,1,1. A count of 1, 0 or below gives a
	/// single entry of that count.
	/// </summary>
	protected List<int> GetCounts(int count)
	{
		List<int> result = new List<int>();
		
		if ( count > 1)
		{
			int parts = (count >=4)? 4 : count; 
			int delta = count/parts;
			int rest = count -delta*parts;
			
			for ( int i = 0; i < parts; i++)
			{
				result.Add(delta);
			}
			if ( rest > 0)
			{
				result.Add(rest);
			}
		}else
		{
			result.Add(count);
		}
		
		return result;
	}
	
}
