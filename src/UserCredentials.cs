/*
 * Keeps the local user's name and id in static properties backed by PlayerPrefs. Awake loads the
 * saved name, defaulting to "Player", and the setter saves any new name at once.
 */
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
	public class UserCredentials : MonoBehaviour
	{
		[SerializeField]
		private bool randomizeOnStart = true;

		private static string _username;
		public static Guid UserID { get; set; }
		public static string Username
		{
			get => _username;
			set
			{
				_username = value;
				PlayerPrefs.SetString("Username", _username);
				PlayerPrefs.Save();
			}
		}

		private void Awake()
		{
			_username = PlayerPrefs.GetString("Username", "Player");

			string user = PlayerPrefs.GetString("UserID", string.Empty);

			// With randomizeOnStart true, the default, every Awake generates and stores a new id,
			// replacing any saved one.
			if (string.IsNullOrEmpty(user) || randomizeOnStart)
			{
				UserID = Guid.NewGuid();
				PlayerPrefs.SetString("UserID", UserID.ToString());
				PlayerPrefs.Save();
			}
			else
			{
				UserID = new Guid(user);
			}
		}
	}
}
