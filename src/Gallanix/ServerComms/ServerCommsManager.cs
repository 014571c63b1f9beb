/*
 * Each public call builds a form for one route and starts the Request coroutine, which passes the
 * parsed answer to a success callback or an error to a failure callback. Session and battle
 * results go out as events, a state save only logs failure, and a ping reports a bool. Init must
 * have loaded the settings before any request, because every URL starts with settings.serverUrl.
 */
using System;
using System.Collections;
using TelneRen.Extensions;
using TelneRen.Utils;
using UnityEngine;

namespace Gallanix.ServerComms
{
    /// <summary>
    /// Talks to the game's server, whose address comes from Resources/ServerSettings. Answers are
    /// JSON with a code: 200 is success, any other code is the server's error. A request that gets
    /// no answer fails with code 500.
    /// </summary>
    public class ServerCommsManager : MonoSingleton<ServerCommsManager>
    {
        /// <summary>
        /// Raised with the user, last save time and save read from the answer; SafeInvoke skips it
        /// when no handler is attached.
        /// </summary>
        public EventHandler<SessionArgs> OnGetSessionSuccess;
        public EventHandler<ResponseErrorArgs> OnGetSessionFailed;
        public EventHandler OnSaveBattleSuccess;
        public EventHandler<ResponseErrorArgs> OnSaveBattleFailed;

        /// <summary>
        /// One shape serves every route's answer: JsonUtility fills only the fields the JSON holds,
        /// so fields a route does not send keep 0 or null.
        /// </summary>
        [Serializable]
        private class Response
        {
            public int code;
            public string message;
            public int userId;
            public string userName;
            public long lastSaveTime;
            public string save;
        }

        private ServerSettings settings;

        public override void Init()
        {
            base.Init();

            settings = Resources.Load<ServerSettings>("ServerSettings");
        }

        public void GetSession(string user, string password)
        {
            WWWForm form = new WWWForm();
            form.AddField("username", user);
            form.AddField("password", password);

            StartCoroutine(Request("/session", form,
                response => OnGetSessionSuccess.SafeInvoke(this, new SessionArgs(response.userId, response.userName, response.lastSaveTime, response.save)),
                error => OnGetSessionFailed.SafeInvoke(this, error)));
        }

        public void SaveBattle(string userId, string level, string monsterId, string actions, float time, int players, int enemy, bool win)
        {
            WWWForm form = new WWWForm();
            form.AddField("userId", userId);
            form.AddField("level", level);
            form.AddField("monsterId", monsterId);
            form.AddField("actions", actions);
            // The invariant culture keeps the decimal point a dot whatever the device's locale,
            // e.g. 12.5 is sent as "12.5", not "12,5".
            form.AddField("time", time.ToString(System.Globalization.CultureInfo.InvariantCulture));
            form.AddField("players", players);
            form.AddField("enemy", enemy);
            form.AddField("win", win ? 1 : 0);

            StartCoroutine(Request("/battle", form,
                response => OnSaveBattleSuccess.SafeInvoke(this, EventArgs.Empty),
                error => OnSaveBattleFailed.SafeInvoke(this, error)));
        }

        /// <summary>
        /// Uploads the player's state as the user's save, stamped with saveTime.
        /// </summary>
        public void SaveState(int userId, long saveTime, string state)
        {
            WWWForm form = new WWWForm();
            form.AddField("userId", userId);
            form.AddField("saveTime", saveTime.ToString());
            form.AddField("state", state);

            // Success is ignored and a failure is only logged, so no caller learns whether the
            // save arrived.
            StartCoroutine(Request("/state", form, response => { }, error => Debug.LogWarning("State not saved: " + error.ErrorMessage)));
        }

        /// <summary>
        /// Tells whether the server answered.
        /// </summary>
        public void Ping(Action<bool> answered)
        {
            // A null form makes Request send a plain GET; an answer whose code is not 200 reports
            // false, just as a transport error does.
            StartCoroutine(Request("/ping", null, response => answered(true), error => answered(false)));
        }

        private IEnumerator Request(string route, WWWForm form, Action<Response> onSuccess, Action<ResponseErrorArgs> onFail)
        {
            // WWW sends a POST when it is given a form and a GET otherwise.
            WWW request = form == null ? new WWW(settings.serverUrl + route) : new WWW(settings.serverUrl + route, form);
            yield return request;

            if (!string.IsNullOrEmpty(request.error))
            {
                // Transport failures carry code 500, with the WWW error text as the message.
                onFail(new ResponseErrorArgs(500, request.error));
                yield break;
            }

            Response response = JsonUtility.FromJson<Response>(request.text);

            // Only code 200 counts as success; e.g. an answer with code 404 calls onFail with 404
            // and the server's message.
            if (response.code == 200)
            {
                onSuccess(response);
            }
            else
            {
                onFail(new ResponseErrorArgs(response.code, response.message));
            }
        }
    }
}
