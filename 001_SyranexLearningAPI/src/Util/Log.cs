/*
 * Prints one line to the Unity console with local time, level, code and message, separated by " |
 * "; the level defaults to INFO and the code to 0.
 */
using System;
using UnityEngine;

namespace Syranex.LearningAPI.Util
{
    class Log : MonoBehaviour
    {
        public enum LOG_TYPE { 
            INFO,
            WARNING,
            ERROR
        }
        public static void write(string log, LOG_TYPE type = LOG_TYPE.INFO, int code = 0)
        {
            print(DateTime.Now.ToString() + " | " + type + " | " + code + " | " + log);
        }
    }
}
