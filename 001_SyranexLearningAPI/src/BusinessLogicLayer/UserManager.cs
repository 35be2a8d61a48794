using System;
using System.Collections.Generic;
using Syranex.Core.Entities;
using Syranex.Core;
using UnityEngine;
using Syranex.LearningAPI.Network;
using System.Collections;
using System.Linq;
using Syranex.LearningAPI;
using Syranex.LearningAPI.Util;

namespace Syranex.LearningAPI.BusinessLogicLayer
{
	public class UserManager : AManager
	{
		/// <summary>
		/// Cache of the current player. It is null until GetCurrentPlayer, SetCurrentPlayer or
		/// SaveCurrentPlayer fills it, and nothing here clears it.
		/// </summary>
		private Player _player;

		public UserManager ()
		{
		}

		/// <summary>
		/// Sends a sign-up request only and stores nothing locally; SaveUser is the local
		/// counterpart. As in the other requests, language is derived from the device's system
		/// language name.
		/// </summary>
		internal WWW CreateUser (string email, string password)
		{
			Hashtable @params = new Hashtable ();
			@params.Add ("email", email);
			@params.Add ("password", password);
			@params.Add ("language", Constants.GetLanguage (Application.systemLanguage.ToString ()));

			return ExecuteRequest<Hashtable>("user", @params);
		}

		/// <summary>
		/// Builds a User from values the caller supplies, stores it through Save with true as the
		/// second argument, and returns it. isAnonymous is kept as an int flag.
		/// </summary>
		internal User SaveUser(string id, string email, string password, int isAnonymous)
		{
			User user = new User () { id = id, Email = email, Password = password, anonymous = isAnonymous, Language = Constants.GetLanguage (Application.systemLanguage.ToString ()) };
			
			Save (user, true);
			
			return user;
		}

		/// <summary>
		/// Grade travels as a string here, while SavePlayer takes it as an int. The device's unique
		/// identifier and operating system string go out as token and mobileVersion.
		/// </summary>
		internal WWW CreatePlayer (string userId, String nickname, String grade, String gender)
		{
			Hashtable @params = new Hashtable ();
			@params.Add ("username", nickname);
			@params.Add ("userId", userId);
			@params.Add ("grade", grade);
			@params.Add ("gender", gender);
			@params.Add ("token", SystemInfo.deviceUniqueIdentifier);
			@params.Add ("mobileVersion", SystemInfo.operatingSystem);
			@params.Add ("language", Constants.GetLanguage (Application.systemLanguage.ToString ()));

			return ExecuteRequest<Hashtable>("user/addplayer", @params);
		}

		/// <summary>
		/// The current system language is sent on every update, so a change of device language is
		/// pushed with the next call.
		/// </summary>
		internal WWW UpdateUser(User user)
		{
			Hashtable @params = new Hashtable ();
			@params.Add ("email", user.Email);
			@params.Add ("password", user.Password);
			@params.Add ("language", Constants.GetLanguage (Application.systemLanguage.ToString ()));
			@params.Add ("id", user.id);
			
			return ExecuteRequest<Hashtable> ("user/updateuser", @params);
		}

		/// <summary>
		/// Local counterpart of CreatePlayer; unlike SaveCurrentPlayer, it leaves the cached
		/// current player untouched.
		/// </summary>
		internal Player SavePlayer (string userId, string id, String nickname, int grade, String gender)
		{
			Player player = new Player () { UserId = userId, id = id, Nickname = nickname, Grade = grade, Gender = gender };

			Save (player, true);

			return player;
		}

		/// <summary>
		/// skip is sent as 1 when skipsignup is true and as 0 when it is false.
		/// </summary>
		internal WWW Login (string email, string password, bool skipsignup)
		{
			Hashtable @params = new Hashtable ();
			@params.Add ("email", email);
			@params.Add ("password", password);
			@params.Add ("language", Constants.GetLanguage (Application.systemLanguage.ToString ()));
			@params.Add ("skip", Convert.ToInt32 (skipsignup));

			return ExecuteRequest<Hashtable>("user/login", @params);
		}

		/// <summary>
		/// Sends the whole profile as a DTO turned into a Hashtable by helper.ToHashtable.
		/// defaultSubtopicId carries the player's subtopicId, and the device token and OS string
		/// are refreshed on each call.
		/// </summary>
		internal WWW UpdatePlayer (Player player)
		{
			Syranex.Core.Entities.DTO.UpdatePlayerDTO dto = new Syranex.Core.Entities.DTO.UpdatePlayerDTO ()
			{
				gender = player.Gender,
				grade = player.Grade,
				playerId = player.id,
				userId = player.UserId,
				username = player.Nickname,
				language = Constants.GetLanguage(Application.systemLanguage.ToString()),
				token = SystemInfo.deviceUniqueIdentifier,
				mobileVersion = SystemInfo.operatingSystem,
				defaultSubtopicId = player.subtopicId
			};

			return ExecuteRequest<Hashtable> ("user/updateplayer", helper.ToHashtable<Syranex.Core.Entities.DTO.UpdatePlayerDTO> (dto));
		}

		internal WWW ResetPassword (string email)
		{
			Syranex.Core.Entities.DTO.ResetPasswordDTO dto = new Syranex.Core.Entities.DTO.ResetPasswordDTO ()
			{ 
				Email = email
			};

			return ExecuteRequest<Hashtable> ("user/reset", helper.ToHashtable (dto));
		}

		/// <summary>
		/// Uses no skip and no count, so every match is returned. An empty list comes back as is;
		/// only a null result from the data context becomes an exception.
		/// </summary>
		internal List<Player> GetPlayers (System.Linq.Expressions.Expression<Func<Player, bool>> predicate)
		{
			var data = _dataContext.Get<Player> (predicate, 0);
			if (data == null) {
				throw new Exception ("Players not found");
			}
			return data;
		}

		public Player GetCurrentPlayer ()
		{
			// Returns the cached player without reading PlayerPrefs again, so a changed stored id
			// has no effect until SetCurrentPlayer runs.
			if (_player != null) {
				return _player;
			}

			// PlayerPrefs.GetString returns an empty string for a missing key, which the empty
			// check catches.
			var playerId = PlayerPrefs.GetString ("syranex_playerId");
			if (playerId == null || playerId == "") {
				throw new Exception ("Default playerId not found");
			}
			Log.write (PlayerPrefs.GetString ("syranex_playerId"));
			var data = _dataContext.Get<Player> (x => x.id == playerId, 0);
			if (data == null) {
				throw new Exception ("Default players not found");
			}

			// If several stored players share the id, the first one the query returns is used.
			var player = data.FirstOrDefault ();

			if (player == null) {
				throw new Exception ("Default player not found");
			}
			_player = player;

			return _player;

		}

		/// <summary>
		/// Same lookup as GetCurrentPlayer, but it always reads PlayerPrefs and the store again and
		/// replaces any cached player.
		/// </summary>
		public void SetCurrentPlayer ()
		{
			string playerId = PlayerPrefs.GetString ("syranex_playerId");
			if (playerId == null || playerId == "") {
				throw new Exception ("Default playerId not found");
			}

			var data = _dataContext.Get<Player> (x => x.id == playerId, 0);
			if (data == null) {
				throw new Exception ("Default player not found");
			}

			var player = data.FirstOrDefault ();

			if (player == null) {
				throw new Exception ("Default player not found");
			}

			_player = player;
		}

		internal void SaveCurrentPlayer (Player player)
		{
			// The cache is set before saving, so GetCurrentPlayer returns this object even if the
			// save step throws.
			_player = player;

			Save (player, true);
		}
	}
}
