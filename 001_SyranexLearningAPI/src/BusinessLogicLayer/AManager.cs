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
			// PlayerPrefs returns an empty string for a missing key, so both null and empty mean
			// no user has been stored; either case throws rather than returning null.
			string userId = PlayerPrefs.GetString("syranex_userId");
			if(userId == null || userId == "")
			{	
				throw new Exception("Default userId not found");
			}
			var users = _dataContext.Get<User>(x => x.id.Equals(userId) );
			if(users == null || !users.Any())
			{
				throw new Exception("Default user not found");
			}

			// The query can match more than one stored record; only the first is used.
			var user = users.FirstOrDefault();
			return user;
		} 

		internal void Save<T> (T item, bool updateexisting) where T:ADbObject
		{
			_dataContext.Save<T>(item, updateexisting);
		}

		public T Get<T>(string id) where T:ADbObject
		{
			// Returns null when no record has this id, unlike GetCurrentUser, which throws.
			var s = _dataContext.Get<T>(x => x.id.Equals(id)).FirstOrDefault();
			return s;	
		}
			
		internal WWW ExecuteRequest<T>(string action, T requestbody) where T:System.Collections.ICollection
		{
			// The action is appended after a slash, so it should not start with one.
			var result = Backend.Query<T>(string.Format("{0}/{1}", "https://api.learning.example/productionv1/webresources", action), requestbody);
			return result;
		}
	}

}
