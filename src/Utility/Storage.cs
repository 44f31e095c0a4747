/*
 * Persisted state with a single installed flag, false until set.
 */
using UnityEngine;
using LitJson;

namespace SelvoVik
{
	class Storage
	{
		public bool installed;

		public Storage() {
			installed = false;
		}
	}
}
