/*
 * Batches analytics messages and sends them after a quiet period. Static Send wraps a category and
 * raw JSON data into one message, queues it and restarts a two-second timer. When the timer
 * expires, Update sends all queued messages in one request, or flushes AnaliticStorage if the
 * queue is empty. While idle, Update arms the timer whenever that storage holds data and the
 * network is not busy.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using CmdNet;

namespace theGame
{
	public class TimeSendAnalytic : TheGameComponent
	{
		private const float MaxTime = 2f;

		private bool _isNeedSendAnalytic;
		private float _timeToSendAnalytic;

		private readonly List<string> _analyticMessages = new List<string>();

		// Update is called once per frame
		void Update ()
		{
			if(!_isNeedSendAnalytic)
			{
				if(!AnaliticStorage.IsEmpty() && !Net.IsBusy())
				{
					_isNeedSendAnalytic = true;
					_timeToSendAnalytic = 0f;
				}
				return;
			}

			_timeToSendAnalytic += Time.deltaTime;

			if(_timeToSendAnalytic > MaxTime)
			{
				_timeToSendAnalytic = 0f;
				_isNeedSendAnalytic = false;

				if(_analyticMessages.Count > 0)
				{
					SendAnalytic ();
				}
				else
				{
					AnaliticStorage.Send();
				}
			}
		}

		public static void Send(AnaliticsCategory category, string data)
		{
			// The data is inserted unquoted, so it must already be JSON, e.g. data {"id":1} yields
			// {"category":"<category name>", "data":{"id":1}}.
			string t_data = "{" +
			                 "\"category\":\"" + category + "\", \"data\":" + data +
			                 "}";
		
			if(TheGame.GetComponent<TimeSendAnalytic>() != null)
			{
				TheGame.GetComponent<TimeSendAnalytic>().Send(t_data);
			}
		}

		private void Send(string data)
		{
			_analyticMessages.Add(data);
			
			_timeToSendAnalytic = 0;
			_isNeedSendAnalytic = true;
		}

		/// <summary>
		/// Sends the analytic.
		/// </summary>
		/// <param name="sendSingleMessage">
		/// sendSingleMessage - Отправлять одним запросом или каждое сообщение отдельным
		/// </param>
		private void SendAnalytic(bool sendSingleMessage = true)
		{
			if(sendSingleMessage)
			{
				// Messages are comma-joined into one array, e.g. two messages give
				// {"payload":[m1,m2]}.
				string t_echoData = "{\"payload\":[";
				for (int i = 0; i < _analyticMessages.Count; ++i)
				{
					t_echoData += _analyticMessages[i];
					if(i + 1 < _analyticMessages.Count)
					{
						t_echoData += ",";
					}
				}
				t_echoData += "]}";
				
				CmdAnalitics t_cmd = new CmdAnalitics(t_echoData);
				t_cmd.DoIt();
			}
			else
			{
				for (int i = 0; i < _analyticMessages.Count; ++i)
				{
					string t_echoData = "{" +
									"\"payload\":" + _analyticMessages[i] +
									"}";
					
					CmdAnalitics t_cmd = new CmdAnalitics(t_echoData);
					t_cmd.DoIt();
				}
			}
			
			// The queue is emptied in both modes once the commands have been issued.
			_analyticMessages.Clear();
		}
	}
}
