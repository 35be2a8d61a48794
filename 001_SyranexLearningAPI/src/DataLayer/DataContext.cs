/*
 * Wraps one shared Siaqodb object database for storing, querying, updating and deleting entities.
 * Callers reach it through the lazily created Instance, and Setup must run first because it opens
 * the static _db that the other members use. Most methods catch exceptions and only log them.
 * Failures therefore show up as a null list from Get, false from Update, 0 from Remove, or no
 * effect at all.
 */
using Sqo;
using System.Collections.Generic;
using Syranex.Core.Entities;
using System.Linq;
using System;
using Syranex.LearningAPI.Util;

namespace Syranex.LearningAPI.DataLayer
{
	class DataContext : IDisposable
	{
		private static string _path;
		
		private static DataContext instance;
		/// <summary>
		/// Static, so it is shared through the single instance and stays open until Dispose sets it
		/// to null.
		/// </summary>
		private static Siaqodb _db;

		private DataContext ()
		{
		}

		public static DataContext Instance
		{
			get 
			{
				if (instance == null)
				{
					instance = new DataContext ();
				}
        
				return instance; 
			}
		}
		
		/// <summary>
		/// Must run before any other member. Until it does, _db is null and each call fails into
		/// its catch block.
		/// </summary>
		public void Setup(string dbPath)
		{
			_path = dbPath;
			SiaqodbConfigurator.SetLicense("YOUR_SIAQODB_LICENSE_KEY");
			_db = new Siaqodb(_path, 20 * 1024 * 1024, 200);
		}

		/// <summary>
		/// Stores each item on its own. An item that fails, such as a duplicate on a unique
		/// constraint, is logged and skipped, and the rest are still stored.
		/// </summary>
		internal void SaveBatch<T> (IEnumerable<T> items)
		{
			foreach (T item in items) {

				try {
					_db.StoreObject (item);
				} catch (Sqo.Exceptions.UniqueConstraintException e) {
					Log.write(e.Message);
				} catch (Exception e) {
					Log.write(e.Message);
					Log.write(e.StackTrace);
				}
			}
		}

		internal void Save<T> (T item, bool updateexisting = true) where T: ADbObject
		{
			try {
				// An item counts as existing when any stored object of type T has the same id. It
				// is then updated by id, or left alone when updateexisting is false; otherwise it
				// is stored as new.
				if (_db.Query<T> ().Where (x => x.id == item.id) != null && _db.Query<T> ().Where (x => x.id == item.id).Any ()) {
					if (updateexisting)
					{
						_db.UpdateObjectBy ("id", item);
						Log.write("updating item with id=" + item.id);
					}
				} else {
					_db.StoreObject (item);
				}
			} catch (Sqo.Exceptions.UniqueConstraintException e) {
				Log.write(e.Message);
			}catch (Exception e) {
				Log.write(e.Message + ", db: " + (_db != null) + ", path: " + _path + ", stack trace: " + e.StackTrace);
			}
		}

		/// <summary>
		/// A null predicate loads every object of T. skip is applied before count, so skip 2 with
		/// count 3 over 10 matches gives the third to fifth items. Returns null, not an empty list,
		/// when the query throws.
		/// </summary>
		internal List<T> Get<T> (System.Linq.Expressions.Expression<Func<T, bool>> predicate, int skip = 0, int? count = null)
		{
			List<T> data = null;
			
			try {
				if (predicate == null) {
					data = new List<T> (_db.LoadAll<T> ().Skip (skip));
				} else {
					data = new List<T> (_db.Query<T> ().Where (predicate).Skip (skip));
				}

				if (count != null) {
					data = new List<T> (data.Take ((int)count));
				}
			} catch (Exception e) {
				Log.write(e.Message);
				Log.write(e.StackTrace);
			}
			
			return data;
		}

		internal bool Update<T> (string key, T value) where T: ADbObject
		{
			try {
				return _db.UpdateObjectBy (key, value);
			} catch (Exception e) {
				Log.write(e.Message);
				Log.write(e.StackTrace);
			}

			return false;
		}
		
		internal void RemoveObject (object obj)
		{
			try {
				_db.DeleteObjectBy ("id", obj);
			} catch (Exception e) {
				Log.write(e.Message);
				Log.write(e.StackTrace);
			}
		}
		
		internal int Remove<T> (Dictionary<string, object> keys)
		{
			try {
				// A null or empty key set returns -1 without touching the database, which sets it
				// apart from the 0 returned after an exception.
				if (keys == null || keys.Keys.Count == 0) {
					return -1;
				}
				
				Log.write("Deleting item with value :" + keys.LastOrDefault ());
				
				return _db.DeleteObjectBy<T> (keys);
			} catch (Exception e) {
				Log.write(e.Message + ", stack trace: " + e.StackTrace);
				
				if (e.InnerException != null)
					Log.write(e.InnerException.Message);
			}
			
			return 0;
		}

		/// <summary>
		/// Because _db is static, disposing the singleton closes the database for every caller
		/// until Setup opens it again.
		/// </summary>
		public void Dispose ()
		{
			if (_db != null) {
				_db.Dispose ();
				_db = null;
			}
		}
	}
}
