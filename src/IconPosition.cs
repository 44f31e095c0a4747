using UnityEngine;

namespace SelvoVik 
{
	// Configuration and Settings

	/// <summary>
	/// Icon position.
	/// </summary>
	public enum IconPosition
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}
}
