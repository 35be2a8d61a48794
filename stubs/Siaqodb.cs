// Stand-in for the Siaqodb object database (namespaces Sqo, Sqo.Attributes, Sqo.Exceptions), plain:
// each stored type is one JSON file (<path>/<type full name>.json, public fields and properties) written
// on every change; every call takes one lock, so the managers' background threads may use it.
// Stored objects that hold objects with a [UniqueConstraint] member (an identity, e.g. a subtopic's
// questions and templates) also store those in their own type's file, when not stored yet, so they can be
// queried by their type. Queries return fresh copies, as an object database materialises them.
// No licensing is modelled: SetLicense accepts the call and does nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Sqo.Attributes
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class UniqueConstraintAttribute : Attribute { }

	/// <summary>
	/// This stub builds no index for members marked [Index], so every lookup scans the whole table,
	/// whereas Siaqodb keeps an index for them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class IndexAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class MaxLengthAttribute : Attribute
	{
		public MaxLengthAttribute(int maxLength) { MaxLength = maxLength; }
		public int MaxLength { get; private set; }
	}
}

namespace Sqo.Exceptions
{
	public class UniqueConstraintException : Exception
	{
		public UniqueConstraintException(string message) : base(message) { }
	}
}

namespace Sqo
{
	public static class SiaqodbConfigurator
	{
		public static void SetLicense(string licenseKey) { }
	}

	public class Siaqodb : IDisposable
	{
		static readonly object Gate = new object();
		static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

		readonly string path;
		readonly Dictionary<Type, List<object>> tables = new Dictionary<Type, List<object>>();

		public Siaqodb(string path)
		{
			this.path = path;
			Directory.CreateDirectory(path);
		}

		/// <summary>
		/// This stub ignores maxSize and maxTypes, so nothing limits how large the files grow or
		/// how many types are stored.
		/// </summary>
		public Siaqodb(string path, long maxSize, int maxTypes) : this(path) { }

		public void StoreObject(object obj)
		{
			lock (Gate)
			{
				var clash = UniqueClash(obj);
				if (clash != null)
					throw new Exceptions.UniqueConstraintException(string.Format("{0}.{1} must be unique", obj.GetType().Name, clash.Name));
				Table(obj.GetType()).Add(Copy(obj));
				Write(obj.GetType());
				WriteNested(obj);
			}
		}

		public IQueryable<T> Query<T>()
		{
			// The query loads copies of all stored objects of the type at once and filters them in
			// memory with LINQ to Objects. Siaqodb's own LINQ provider instead evaluates the
			// conditions in the database.
			return LoadAll<T>().AsQueryable();
		}

		public IList<T> LoadAll<T>()
		{
			lock (Gate)
				return Table(typeof(T)).Select(x => (T)Copy(x)).ToList();
		}

		public bool UpdateObjectBy(string fieldName, object obj)
		{
			lock (Gate)
			{
				var table = Table(obj.GetType());
				var member = Member(obj.GetType(), fieldName);
				var value = member.GetValue(obj);
				int i = table.FindIndex(x => Equals(member.GetValue(x), value));
				if (i < 0)
					return false;
				table[i] = Copy(obj);
				Write(obj.GetType());
				WriteNested(obj);
				return true;
			}
		}

		public bool DeleteObjectBy(string fieldName, object obj)
		{
			return Delete(obj.GetType(), new Dictionary<string, object> { { fieldName, Member(obj.GetType(), fieldName).GetValue(obj) } }) > 0;
		}

		public int DeleteObjectBy<T>(Dictionary<string, object> criteria)
		{
			return Delete(typeof(T), criteria);
		}

		public void Close()
		{
			lock (Gate)
				tables.Clear();
		}

		public void Dispose()
		{
			Close();
		}

		int Delete(Type type, Dictionary<string, object> criteria)
		{
			lock (Gate)
			{
				var members = criteria.ToDictionary(c => Member(type, c.Key), c => c.Value);
				int removed = Table(type).RemoveAll(x => members.All(c => Equals(c.Key.GetValue(x), c.Value)));
				if (removed > 0)
					Write(type);
				return removed;
			}
		}

		void WriteNested(object obj)
		{
			var changed = new HashSet<Type>();
			StoreNested(obj, changed);
			foreach (var type in changed)
				Write(type);
		}

		// Stores the identity-bearing objects held in obj's members (arrays and lists included) that are not stored yet.
		void StoreNested(object obj, HashSet<Type> changed)
		{
			foreach (var m in Members(obj.GetType()))
			{
				var value = m.GetValue(obj);
				var items = value is IDictionary || value is string ? null : value is IEnumerable ? ((IEnumerable)value).Cast<object>() : new[] { value };
				foreach (var item in items ?? Enumerable.Empty<object>())
				{
					if (item == null || item is string || item.GetType().IsValueType)
						continue;
					if (Members(item.GetType()).Any(IsUnique) && UniqueClash(item) == null)
					{
						Table(item.GetType()).Add(Copy(item));
						changed.Add(item.GetType());
					}
					StoreNested(item, changed);
				}
			}
		}

		MemberInfo UniqueClash(object obj)
		{
			var table = Table(obj.GetType());
			foreach (var m in Members(obj.GetType()).Where(IsUnique))
			{
				var value = m.GetValue(obj);
				if (value != null && table.Any(x => Equals(m.GetValue(x), value)))
					return m.Info;
			}
			return null;
		}

		static bool IsUnique(Accessor m)
		{
			return m.Info.IsDefined(typeof(Attributes.UniqueConstraintAttribute), true);
		}

		List<object> Table(Type type)
		{
			List<object> table;
			if (!tables.TryGetValue(type, out table))
			{
				table = new List<object>();
				if (File.Exists(FileOf(type)))
					foreach (var e in JsonSerializer.Deserialize<List<JsonElement>>(File.ReadAllText(FileOf(type))))
						table.Add(e.Deserialize(type, Options));
				tables[type] = table;
			}
			return table;
		}

		void Write(Type type)
		{
			var json = "[" + string.Join(",", Table(type).Select(x => JsonSerializer.Serialize(x, type, Options))) + "]";
			File.WriteAllText(FileOf(type), json);
		}

		string FileOf(Type type)
		{
			return Path.Combine(path, type.FullName + ".json");
		}

		static object Copy(object obj)
		{
			return JsonSerializer.Deserialize(JsonSerializer.Serialize(obj, obj.GetType(), Options), obj.GetType(), Options);
		}

		static Accessor Member(Type type, string name)
		{
			var m = Members(type).FirstOrDefault(x => x.Info.Name == name);
			if (m == null)
				throw new ArgumentException(type.Name + " has no field " + name);
			return m;
		}

		static IEnumerable<Accessor> Members(Type type)
		{
			foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
				yield return new Accessor { Info = f, GetValue = f.GetValue };
			foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(x => x.CanRead && x.GetIndexParameters().Length == 0))
				yield return new Accessor { Info = p, GetValue = p.GetValue };
		}

		class Accessor
		{
			public MemberInfo Info;
			public Func<object, object> GetValue;
		}
	}
}
