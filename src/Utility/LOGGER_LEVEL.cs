using UnityEngine;

namespace SelvoVik 
{
	// Configuration and Settings

	/// <summary>
	/// In order to show debug information more freedom,
	/// the logger level has set for developer custom their log.
	/// </summary>
	internal enum LOGGER_LEVEL
	{
		NONE,
		RELEASE,
		INFO,
		DEBUG
	}
}
