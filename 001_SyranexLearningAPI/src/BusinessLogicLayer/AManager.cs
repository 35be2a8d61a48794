/*
 * Base for managers: the constructor binds the shared DataContext instance, through which all
 * reads and saves go. The current user is found by the id stored in player preferences, and
 * backend requests go to the configured base address plus an action path.
 */
using Syranex.Core;
using Syranex.Core.Entities;
using Syranex.LearningAPI.DataLayer;
using Syranex.LearningAPI.Network;
using System;
using System.Linq;
using UnityEngine;

namespace Syranex.LearningAPI.BusinessLogicLayer
{
	public abstract class AManager
	{
		/// <summary>
		/// Database
		/// </summary>
		internal DataContext      _dataContext;
		internal JsonHelper       helper = new JsonHelper();

		public AManager()
		{
			_dataContext = DataContext.Instance;
		}

		internal User GetCurrentUser() 
		{
			string userId = PlayerPrefs.GetString("syranex_userId");
			// An unset preference gives an empty id here, so both null and empty are rejected
			// before the lookup.
			if(userId == null || userId == "")
			{	
				throw new Exception("Default userId not found");
			}
			var users = _dataContext.Get<User>(x => x.id.Equals(userId) );
			if(users == null || !users.Any())
			{
				throw new Exception("Default user not found");
			}

			// If several stored users share the id, only the first is returned.
			return users.FirstOrDefault();
		} 

		internal void Save<T> (T item, bool updateexisting = true) where T:ADbObject
		{
			_dataContext.Save<T>(item, updateexisting);
		}

		public T Get<T>(string id) where T:ADbObject
		{
			// Returns null when no stored item has the id.
			return _dataContext.Get<T>(x => x.id.Equals(id)).FirstOrDefault();
		}
			
		// The backend's base address with a trailing slash; the setting SYRANEX_BACKEND_URL overrides Constants.BackendAddress.
		internal static string URL_WITH_CONTROLLER { get { var url = Environment.GetEnvironmentVariable("SYRANEX_BACKEND_URL"); return (string.IsNullOrEmpty(url) ? Constants.BackendAddress : url).TrimEnd('/') + "/"; } }

		// The statistics upload passes two more flags, which no request reads.
		internal WWW ExecuteRequest<T>(string action, T requestbody, params bool[] flags) where T:System.Collections.ICollection
		{
			// The action is appended after the trailing slash, so action "stats" gives the base
			// address followed by "stats".
			return Backend.Query<T>(URL_WITH_CONTROLLER + action, requestbody);
		}
	}

}
