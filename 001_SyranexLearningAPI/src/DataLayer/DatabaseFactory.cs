/*
 * Provides one process-wide Siaqodb database at the path "database" under the current working
 * directory. Instance uses double-checked locking on syncRoot with a volatile field, so the
 * constructor, which opens the database, runs only once. CloseDatabase closes the database, and
 * GetDatabase returns null after that.
 */
using System;
using Syranex.Core.Entities;
using Sqo;
using Syranex.LearningAPI;
using Syranex.LearningAPI.Util;
using System.IO;

namespace Syranex.LearningAPI.DataLayer
{
	sealed class DatabaseFactory
	{
		private static Siaqodb _db;
		
		private static string _path
		{
			get
			{
				return string.Format ("{0}{1}database", Environment.CurrentDirectory, Path.DirectorySeparatorChar);
			}
		}
		
		private DatabaseFactory ()
		{
			SiaqodbConfigurator.SetLicense("YOUR_SIAQODB_LICENSE_KEY");
			_db = new Siaqodb (_path);
		}
		
		private static volatile DatabaseFactory instance;
		private static object syncRoot = new Object ();
		
		internal static DatabaseFactory Instance {
			get {
				if (instance == null) {
					lock (syncRoot) {
						if (instance == null)
							instance = new DatabaseFactory ();
					}
				}					
				return instance;
			}
		}

		internal Siaqodb GetDatabase ()
		{
			return _db;
		}

		internal void CloseDatabase ()
		{
			if (_db != null) {
				_db.Close ();
				_db = null;
			}
		}
	}
}
