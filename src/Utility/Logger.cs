/*
 * Writes prefixed messages to the Unity console, filtered by the level given to SetLevel; each
 * method logs only when the current level is at or above its own.
 */
using UnityEngine;

namespace SelvoVik
{
	static class Logger
	{
		static LOGGER_LEVEL level;

		internal static void SetLevel(LOGGER_LEVEL lvl) {
			level = lvl;
		}

		internal static void Release(string msg) 
		{
			if(level >= LOGGER_LEVEL.RELEASE) {
				LoggerMessage(msg);
			}
		}

		internal static void Info(string msg) 
		{
			if(level >= LOGGER_LEVEL.INFO) {
				LoggerMessage(msg);
			}
		}

		internal static void Debug(string msg) 
		{
			if(level >= LOGGER_LEVEL.DEBUG) {
				LoggerMessage(msg);
			}
		}

		internal static void LoggerMessage(string msg) 
		{
			UnityEngine.Debug.Log(Constants.LOGGER_PREFIX + msg);
		}
	}
}
