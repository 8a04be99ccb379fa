using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace CmdNet
{
    /// <summary>
    /// The game server's address, the access token from the last sign-in and the requests in flight.
    /// The address is the setting GAME_SERVER_URL, else http://127.0.0.1:&lt;GAME_SERVER_PORT, default 8085&gt;.
    /// After sign-in, user requests go to the login answer's shardUrl when it is given.
    /// </summary>
    public static class Net
    {
        /// <summary>
        /// Mixed into the local save's checksums (TimeSaveGame). Changing it makes every existing save fail the check.
        /// </summary>
        public const int MagicNumber = 12345;

        /// <summary>No answer came from the server (refused, unreachable, timed out).</summary>
        public const int ErrorConnection = 0;

        private const string DeviceIdKey = "NetDeviceId";

        private static readonly List<UnityWebRequest> _requests = new List<UnityWebRequest>();
        private static string _mainUrl;
        private static string _shardUrl;
        private static NetRunner _runner;

        /// <summary>The token from the last sign-in; sent with every request that needs one.</summary>
        public static string AccessToken { get; private set; }

        /// <summary>Reads the server address from the settings again and forgets the last sign-in.</summary>
        public static void ResetUrls()
        {
            string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(url))
            {
                string port = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
                url = "http://127.0.0.1:" + (string.IsNullOrEmpty(port) ? "8085" : port);
            }

            _mainUrl = url.TrimEnd('/');
            _shardUrl = null;
            AccessToken = null;
        }

        /// <summary>True while a request has been sent and its answer is not in yet.</summary>
        public static bool IsBusy()
        {
            _requests.RemoveAll(r => r.isDone);
            return _requests.Count > 0;
        }

        /// <summary>The MD5 hash of the string's UTF-8 bytes, as 32 lower-case hex digits.</summary>
        public static string Md5Sum(string text)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>This install's id, made once and kept in PlayerPrefs; the server finds the user by it.</summary>
        internal static string DeviceId
        {
            get
            {
                string id = PlayerPrefs.GetString(DeviceIdKey, string.Empty);
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString(DeviceIdKey, id);
                    PlayerPrefs.Save();
                }

                return id;
            }
        }

        internal static void SignedIn(UserLoginModel model)
        {
            AccessToken = model.accessToken;
            _shardUrl = string.IsNullOrEmpty(model.shardUrl) ? null : model.shardUrl.TrimEnd('/');
        }

        /// <summary>The full address of a path: on the main server, or on the user's shard once signed in.</summary>
        internal static string Url(string path, bool mainServer)
        {
            if (_mainUrl == null)
            {
                ResetUrls();
            }

            return (mainServer || _shardUrl == null ? _mainUrl : _shardUrl) + path;
        }

        /// <summary>Sends a request from a coroutine on the hidden runner object.</summary>
        internal static void Send(string method, string path, string body, bool withToken, bool mainServer,
            UnityAction<string> ok, UnityAction<List<int>> err)
        {
            if (!_runner)
            {
                GameObject go = new GameObject("NetRunner");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<NetRunner>();
            }

            _runner.StartCoroutine(Request(method, Url(path, mainServer), body, withToken, ok, err));
        }

        /// <summary>
        /// The answer's text goes to ok; a failure goes to err as one code: <see cref="ErrorConnection"/> when no
        /// answer came, else the HTTP status (401 for a bad or missing token).
        /// </summary>
        private static IEnumerator Request(string method, string url, string body, bool withToken,
            UnityAction<string> ok, UnityAction<List<int>> err)
        {
            UnityWebRequest request = body == null ? UnityWebRequest.Get(url) : UnityWebRequest.Put(url, body);
            request.method = method;
            request.SetRequestHeader("Content-Type", "application/json");
            if (withToken && !string.IsNullOrEmpty(AccessToken))
            {
                request.SetRequestHeader("Authorization", "Bearer " + AccessToken);
            }

            _requests.Add(request);
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                int code = request.isNetworkError ? ErrorConnection : (int)request.responseCode;
                Debug.LogWarning(method + " " + url + " failed: " + request.error);
                if (err != null)
                {
                    err(new List<int> { code });
                }
            }
            else if (ok != null)
            {
                ok(request.downloadHandler.text);
            }

            request.Dispose();
        }
    }

    /// <summary>The hidden object (kept across scenes) on which the requests' coroutines run.</summary>
    public class NetRunner : MonoBehaviour
    {
    }

    /// <summary>A request body holding one number.</summary>
    [Serializable]
    internal class NetIntValue
    {
        public int value;
    }

    /// <summary>A request body holding one string.</summary>
    [Serializable]
    internal class NetStringValue
    {
        public string value;
    }
}
