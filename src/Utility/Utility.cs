using System;
using System.IO;
using System.Security.Cryptography;
using LitJson;
using UnityEngine;

namespace SelvoVik
{
	static class Utility 
	{
		internal static string storagePath = Application.persistentDataPath+ "/" + Constants.storageFileName;

		/// <summary>
		/// Save storage in to text file
		/// </summary>
		/// <param name="storage">Storage.</param>
		internal static void SaveStorage(Storage storage)
		{
			var json = JsonMapper.ToJson(storage);
			Debug.Log("Save storage jsonString "+ json);
			File.WriteAllText(storagePath, json);
		}

		/// <summary>
		/// Load storage if exist, load default storage if not yet exists
		/// </summary>
		internal static Storage LoadStorage()
		{
			var storage = new Storage();
			var jsonString = "";

			Debug.Log(storagePath);
			if(!File.Exists(storagePath))
			{
				return storage;
			}
			using (StreamReader sr = File.OpenText(storagePath)) 
			{
				string s = String.Empty;
				while ((s = sr.ReadLine()) != null) {
					jsonString += s;
				}
			}
			Debug.Log("Installed jsonString"+ jsonString);
			storage = JsonMapper.ToObject<Storage>(jsonString);
			return storage;
		}
	}
}
