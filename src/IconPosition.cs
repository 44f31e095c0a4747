using UnityEngine;

namespace SelvoVik 
{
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
