/*
 * Debounces server saves and keeps a checksummed local copy. Save and SaveDecoration write the
 * local file at once and arm a one-second timer; when it runs out, Update sends the user data or
 * decoration model to the server. NeedSaveGame sends both models immediately and cancels pending
 * timers. CheckLoadGame verifies the local file's checksums, and LoadLocalGame applies its
 * contents to the user.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using CmdNet;

namespace theGame
{
	public class TimeSaveGame : TheGameComponent
	{
		private const float MaxTime = 1f;

		/// <summary>
		/// Reset by every Save call, so repeated calls within a second postpone the send until a
		/// full second passes with no new call.
		/// </summary>
		private float _timeToSaveGame;

		private float _timeToSaveDecoration;

		private bool _isNeedSaveGame;

		private bool _isNeedSaveDecoration;

		/// <summary>
		/// Time of the last request, handed to the model builders for both the delayed server send
		/// and the local file.
		/// </summary>
		private long _saveGameTimeStamp;

		private long _saveDecorationTimeStamp;

		private const string _salt = "SAVE_SALT_PLACEHOLDER";

		private jmSaveGame _gameData;

		// Update is called once per frame
		void Update ()
		{
			if(_isNeedSaveGame)
			{
				_timeToSaveGame += Time.deltaTime;
				if(_timeToSaveGame >= MaxTime)
				{
					_timeToSaveGame = 0;
					_isNeedSaveGame = false;
					SaveGame();
				}
			}

			if(_isNeedSaveDecoration)
			{
				_timeToSaveDecoration += Time.deltaTime;
				if(_timeToSaveDecoration >= MaxTime)
				{
					_timeToSaveDecoration = 0;
					_isNeedSaveDecoration = false;
					SaveGameDecoration();
				}
			}
		}

		private void SaveGame()
		{
			DataStorage.User.SaveReputationAndLevel();
			
			CmdSendUserData t_cmd = new CmdSendUserData();
			t_cmd.Run(null, null, DataStorage.User.GetUserDataModel(_saveGameTimeStamp));
		}

		private void SaveGameDecoration()
		{
			CmdSendUserDecoration t_cmd = new CmdSendUserDecoration();
			t_cmd.Run(null, null, DataStorage.User.GetDecorationModel(_saveDecorationTimeStamp));
		}

		public void Save()
		{
			// Read-only users get neither a delayed server send nor a local file write.
			if (DataStorage.User.ReadOnly)
				return;

			_timeToSaveGame = 0f;
			_isNeedSaveGame = true;
			_saveGameTimeStamp = Helper.TimeStamp;
			SaveLocalGame();
		}
		
		public void SaveDecoration()
		{
			_timeToSaveDecoration = 0;
			_isNeedSaveDecoration = true;
			_saveDecorationTimeStamp = Helper.TimeStamp;
			SaveLocalGame();
		}

		public void NeedSaveGame(UnityAction<string> onComplete = null)
		{
			DataStorage.User.SaveReputationAndLevel();
			
			// Both timestamps are refreshed so the two immediate sends and the local file share
			// one time value.
			_saveGameTimeStamp = _saveDecorationTimeStamp = Helper.TimeStamp;

			CmdSendUserData t_cmd = new CmdSendUserData();
			t_cmd.Run(onComplete, null, DataStorage.User.GetUserDataModel(_saveGameTimeStamp));

			CmdSendUserDecoration t_cmd2 = new CmdSendUserDecoration();
			t_cmd2.Run(null, null, DataStorage.User.GetDecorationModel(_saveDecorationTimeStamp));
			
			SaveLocalGame();
			
			// Pending delayed sends are dropped because the current state was just sent.
			_isNeedSaveDecoration = false;
			_isNeedSaveGame = false;

			_timeToSaveGame = 0f;
			_timeToSaveDecoration = 0;
		}

		public void SaveLocalGame()
		{
			jmSaveGame t_save = new jmSaveGame();
			t_save.GameData = DataStorage.User.GetUserDataModel(_saveGameTimeStamp);
			t_save.DecorationData = DataStorage.User.GetDecorationModel(_saveDecorationTimeStamp);
			// Each checksum is the MD5 of the payload text followed by the salt and
			// Net.MagicNumber; CheckLoadGame rebuilds the same string to verify it.
			t_save.GameDataCheckSum = Net.Md5Sum(t_save.GameData + _salt + Net.MagicNumber);
			t_save.DecorationDataCheckSum = Net.Md5Sum(t_save.DecorationData + _salt + Net.MagicNumber);

			StreamWriter t_stream = null;
			string t_fileName = GetFileName();
			string t_json = string.Empty;
			
			// The file is created or overwritten and holds the whole save as one JSON line, which
			// both loaders read back with a single ReadLine.
			t_stream = File.CreateText(t_fileName);
			t_json = JsonUtility.ToJson(t_save);
			t_stream.WriteLine(t_json);
			t_stream.Close();
		}

		public bool CheckLoadGame()
		{
			string t_path = GetFileName();
			string t_jsonString = string.Empty;
			
			if (File.Exists(t_path))
			{
				StreamReader t_stream = new StreamReader(t_path, Encoding.UTF8);
				t_jsonString = t_stream.ReadLine();
				t_stream.Close();
			}

			if (string.IsNullOrEmpty(t_jsonString))
				return false;

			if (t_jsonString.Length < 50)
				return false;

			try
			{
				// A parse exception makes the check return false instead of propagating.
				_gameData = JsonUtility.FromJson<jmSaveGame>(t_jsonString);
			}
			catch (Exception)
			{
				return false;
			}

			string t_checkSum = Net.Md5Sum(_gameData.GameData + _salt + Net.MagicNumber);
			string t_checkDecorationSum = Net.Md5Sum(_gameData.DecorationData + _salt + Net.MagicNumber);

			if (t_checkSum != _gameData.GameDataCheckSum)
				return false;

			if (t_checkDecorationSum != _gameData.DecorationDataCheckSum)
				return false;

			return true;
		}

		public bool LoadLocalGame()
		{
			string t_path = GetFileName();
			string t_jsonString = string.Empty;

			if (File.Exists(t_path))
			{
				StreamReader t_stream = new StreamReader(t_path);

				t_jsonString = t_stream.ReadLine();

				t_stream.Close();
			}

			if (string.IsNullOrEmpty(t_jsonString))
				return false;

			jmSaveGame t_gameData = JsonUtility.FromJson<jmSaveGame>(t_jsonString);

			if (t_gameData == null)
				return false;

			// Decoration data is applied only when SetUserDataModel does not return -1, yet the
			// method returns true either way once the file has parsed.
			if (DataStorage.User.SetUserDataModel(t_gameData.GameData) != -1)
				DataStorage.User.SetDecorationModel(t_gameData.DecorationData);

			return true;
		}
		
		private string GetFileName()
		{
			// The file sits in Unity's persistent data path, named after the application
			// identifier with a ".data" extension.
			string t_fileName = "/" + Application.identifier + ".data";
			t_fileName = Application.persistentDataPath + t_fileName;
			Debug.Log("path := " + t_fileName);
			
			return t_fileName;
		}

		public override void Init ()
		{
			base.Init ();
			
			_saveGameTimeStamp = _saveDecorationTimeStamp = Helper.TimeStamp;
		}
	}
}
