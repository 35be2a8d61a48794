/*
 * Base MonoBehaviour for the API's UI components. It routes error and status messages through one
 * ShowErrorMessage event, so a host UI subscribes once to display them. If no handler is attached,
 * the message is only logged or dropped.
 */
using Syranex.LearningAPI.Util;
using UnityEngine;


namespace Syranex.LearningAPI.UI
{
    public class MonoUI : MonoBehaviour
    {
        public delegate void ShowErrorHandler(string message, bool isError);
        public event ShowErrorHandler ShowErrorMessage;

        protected virtual void OnError(string message, bool error = true)
        {
            Log.write("OnError called, message =" + message, Log.LOG_TYPE.INFO);
            if (ShowErrorMessage != null)
                ShowErrorMessage(message, error);
        }

        /// <summary>
        /// Returns false and raises the event only when Unity reports no reachability at all.
        /// Carrier or local network access both count as connected.
        /// </summary>
        public bool CheckConnection()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                if (ShowErrorMessage != null)
                    ShowErrorMessage("Please check your internet connection", true);

                Log.write("CheckConnection Event rised", Log.LOG_TYPE.INFO);

                return false;
            }

            return true;
        }

    }
}
