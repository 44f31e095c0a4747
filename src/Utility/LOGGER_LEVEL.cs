using UnityEngine;

namespace SelvoVik 
{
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
