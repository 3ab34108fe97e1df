// Stand-in for the Parse Unity SDK 1.x (namespace Parse): an in-process store of objects by class name, kept in a file (filled from ParseSeed.json
// when there is none); the logged-in user is kept on the device; each call first reaches the SDK's API host through HttpClient, and tasks finish off the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse
{
	// The "server": rows by class name, guarded by one lock. Query results and saves are copies, as over a network.
	public static class ParseClient
	{
		internal static readonly object s_Lock = new object();
		static Dictionary<string, List<ParseObject>> s_Classes;
		static int s_NextId;
		static HttpClient s_Http;
		static System.Net.IWebProxy s_HttpProxy;

		// The server's rows: under persistentDataPath, or in the folder GAME_SERVER_PATH names.
		static string ServerFile
		{
			get { return Path.Combine(Environment.GetEnvironmentVariable("GAME_SERVER_PATH") ?? Application.persistentDataPath, "ParseServer.json"); }
		}

		// The logged-in user, kept on the device as the SDK does.
		static string UserFile
		{
			get { return Path.Combine(Application.persistentDataPath, "ParseUser.json"); }
		}

		/// <summary>
		/// Opens the server of this run: its rows file, or ParseSeed.json (beside the program) when there is none;
		/// CurrentUser is the user saved on the device, if any.
		/// </summary>
		public static void Reset()
		{
			lock (s_Lock)
			{
				s_Classes = new Dictionary<string, List<ParseObject>>();
				s_NextId = 0;
				foreach (ParseObject obj in Read(File.Exists(ServerFile) ? ServerFile : Path.Combine(AppContext.BaseDirectory, "ParseSeed.json")))
				{
					if (obj.ObjectId == null)
					{
						obj.ObjectId = (s_NextId + 1).ToString("D10");
						obj.CreatedAt = obj.UpdatedAt = DateTime.UtcNow;
					}
					s_NextId = Math.Max(s_NextId, int.Parse(obj.ObjectId));
					Rows(obj.m_ClassName).Add(obj);
				}
				ParseUser.m_CurrentUser = File.Exists(UserFile) ? (ParseUser)Read(UserFile).First() : null;
			}
		}

		internal static void Open()
		{
			lock (s_Lock)
				if (s_Classes == null)
					Reset();
		}

		// A file of rows by class name; "_id", "_created_at", "_updated_at", "_password" and "_auth_data_facebook" hold what is not a field.
		static List<ParseObject> Read(string _path)
		{
			List<ParseObject> objects = new List<ParseObject>();
			using (JsonDocument file = JsonDocument.Parse(File.ReadAllText(_path)))
			{
				foreach (JsonProperty table in file.RootElement.EnumerateObject())
				{
					foreach (JsonElement row in table.Value.EnumerateArray())
					{
						ParseObject obj = table.Name == "_User" ? new ParseUser() : new ParseObject(table.Name);
						foreach (JsonProperty field in row.EnumerateObject())
							obj.m_Data[field.Name] = FromJson(field.Value);
						obj.ObjectId = (string)Take(obj, "_id");
						obj.CreatedAt = Date(Take(obj, "_created_at"));
						obj.UpdatedAt = Date(Take(obj, "_updated_at"));
						ParseUser user = obj as ParseUser;
						if (user != null)
						{
							user.m_Password = (string)Take(obj, "_password");
							user.m_FacebookId = (string)Take(obj, "_auth_data_facebook");
						}
						objects.Add(obj);
					}
				}
			}
			return objects;
		}

		static object Take(ParseObject _obj, string _key)
		{
			object value = _obj.Value(_key);
			_obj.m_Data.Remove(_key);
			return value;
		}

		static DateTime? Date(object _value)
		{
			return _value == null ? (DateTime?)null : DateTime.Parse((string)_value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
		}

		static Dictionary<string, object> ToRow(ParseObject _obj)
		{
			Dictionary<string, object> row = new Dictionary<string, object>(_obj.m_Data);
			row["_id"] = _obj.ObjectId;
			row["_created_at"] = _obj.CreatedAt;
			row["_updated_at"] = _obj.UpdatedAt;
			ParseUser user = _obj as ParseUser;
			if (user != null)
			{
				row["_password"] = user.m_Password;
				row["_auth_data_facebook"] = user.m_FacebookId;
			}
			return row;
		}

		static void Write(string _path, Dictionary<string, IEnumerable<Dictionary<string, object>>> _tables)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_path));
			File.WriteAllText(_path, JsonSerializer.Serialize(_tables));
		}

		// Saves the user on the device and makes it CurrentUser.
		internal static ParseUser KeepUser(ParseUser _user)
		{
			lock (s_Lock)
			{
				Write(UserFile, new Dictionary<string, IEnumerable<Dictionary<string, object>>> { { "_User", new[] { ToRow(_user) } } });
				return ParseUser.m_CurrentUser = _user;
			}
		}

		// A call reaches the SDK's API host first, through HttpClient and so the machine's proxy, as WWW does; when it cannot,
		// the task faults with ConnectionFailed, as the SDK's does offline.
		internal static Task Call(Action _work)
		{
			return Task.Run(async () => { await Reach(); _work(); });
		}

		internal static Task<T> Call<T>(Func<T> _work)
		{
			return Task.Run(async () => { await Reach(); return _work(); });
		}

		static async Task Reach()
		{
			HttpClient http;
			lock (s_Lock)
			{
				if (s_Http == null || s_HttpProxy != HttpClient.DefaultProxy)
				{
					s_HttpProxy = HttpClient.DefaultProxy;
					s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
				}
				http = s_Http;
			}
			try
			{
				using (HttpResponseMessage answer = await http.GetAsync("http://api.parse.com/1/"))
					answer.EnsureSuccessStatusCode();
			}
			catch (Exception e)
			{
				throw new ParseException(ParseException.ErrorCode.ConnectionFailed, "connection failed: " + e.Message);
			}
		}

		static object FromJson(JsonElement _value)
		{
			long whole;
			switch (_value.ValueKind)
			{
				case JsonValueKind.String: return _value.GetString();
				case JsonValueKind.Number: return _value.TryGetInt64(out whole) ? (object)whole : _value.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Array: return _value.EnumerateArray().Select(FromJson).ToList();
				default: return null;
			}
		}

		internal static List<ParseObject> Rows(string _className)
		{
			lock (s_Lock)
			{
				Open();
				List<ParseObject> rows;
				if (!s_Classes.TryGetValue(_className, out rows))
					s_Classes[_className] = rows = new List<ParseObject>();
				return rows;
			}
		}

		// Stores the objects, then writes the server's rows file once.
		internal static void Save(params ParseObject[] _objs)
		{
			lock (s_Lock)
			{
				DateTime now = DateTime.UtcNow;
				foreach (ParseObject obj in _objs)
				{
					List<ParseObject> rows = Rows(obj.m_ClassName);
					if (obj.ObjectId == null)
					{
						obj.ObjectId = (++s_NextId).ToString("D10");
						obj.CreatedAt = now;
					}
					else
						rows.RemoveAll(o => o.ObjectId == obj.ObjectId);
					obj.UpdatedAt = now;
					rows.Add(obj.Copy());
					if (obj == ParseUser.m_CurrentUser)
						KeepUser((ParseUser)obj);
				}
				Write(ServerFile, s_Classes.ToDictionary(t => t.Key, t => t.Value.Select(ToRow)));
			}
		}

		internal static void Fetch(ParseObject _obj)
		{
			lock (s_Lock)
			{
				ParseObject row = Rows(_obj.m_ClassName).FirstOrDefault(o => o.ObjectId != null && o.ObjectId == _obj.ObjectId);
				if (row == null)
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "no object with id " + _obj.ObjectId);
				_obj.m_Data = row.Copy().m_Data;
				_obj.UpdatedAt = row.UpdatedAt;
			}
		}

		// Lists (List<int>, string[], ...) are kept as List<object>, as the SDK sends them.
		internal static object Store(object _value)
		{
			if (_value is IEnumerable && !(_value is string) && !(_value is byte[]))
				return ((IEnumerable)_value).Cast<object>().ToList();
			return _value;
		}

		// Reads a stored value as the caller's type: numbers between sizes, base64 text as byte[], lists item by item.
		internal static object Convert(object _value, Type _type)
		{
			if (_value == null)
				return null;
			if (_type.IsGenericType && _value is IEnumerable && !(_value is string))
			{
				// A new list each read, so the caller's changes stay out of the object
				Type item = _type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
				foreach (object o in (IEnumerable)_value)
					list.Add(Convert(o, item));
				if (_type.IsInstanceOfType(list))
					return list;
			}
			if (_type.IsInstanceOfType(_value))
				return _value;
			if (_type == typeof(byte[]) && _value is string)
				return System.Convert.FromBase64String((string)_value);
			if (_type.IsPrimitive && IsNumber(_value))
				return System.Convert.ChangeType(_value, _type, CultureInfo.InvariantCulture);
			throw new InvalidCastException("cannot read " + _value.GetType().Name + " as " + _type.Name);
		}

		static bool IsNumber(object _value)
		{
			return _value is int || _value is long || _value is float || _value is double || _value is short || _value is byte || _value is decimal;
		}

		internal static bool Same(object _a, object _b)
		{
			if (IsNumber(_a) && IsNumber(_b))
				return System.Convert.ToDouble(_a) == System.Convert.ToDouble(_b);
			return Equals(_a, _b);
		}

		internal static readonly IComparer<object> s_Order = Comparer<object>.Create((a, b) =>
			IsNumber(a) && IsNumber(b) ? System.Convert.ToDouble(a).CompareTo(System.Convert.ToDouble(b)) : Comparer.DefaultInvariant.Compare(a, b));
	}

	public class ParseObject
	{
		internal string m_ClassName;
		internal Dictionary<string, object> m_Data = new Dictionary<string, object>();

		public ParseObject(string className)
		{
			m_ClassName = className;
		}

		public string ObjectId { get; internal set; }
		public DateTime? CreatedAt { get; internal set; }
		public DateTime? UpdatedAt { get; internal set; }

		public object this[string key]
		{
			get { lock (ParseClient.s_Lock) return m_Data[key]; }
			set { lock (ParseClient.s_Lock) m_Data[key] = ParseClient.Store(value); }
		}

		// As the SDK's collection-initialiser Add: sets a key that has no value yet.
		public void Add(string key, object value)
		{
			lock (ParseClient.s_Lock)
				m_Data.Add(key, ParseClient.Store(value));
		}

		public T Get<T>(string key)
		{
			lock (ParseClient.s_Lock)
				return (T)ParseClient.Convert(m_Data[key], typeof(T));
		}

		public bool TryGetValue<T>(string key, out T result)
		{
			lock (ParseClient.s_Lock)
			{
				object value;
				result = default(T);
				if (!m_Data.TryGetValue(key, out value))
					return false;
				try
				{
					result = (T)ParseClient.Convert(value, typeof(T));
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		internal object Value(string _key)
		{
			object value;
			return m_Data.TryGetValue(_key, out value) ? value : null;
		}

		internal ParseObject Copy()
		{
			lock (ParseClient.s_Lock)
			{
				ParseObject copy = (ParseObject)MemberwiseClone();
				copy.m_Data = m_Data.ToDictionary(p => p.Key, p => ParseClient.Store(p.Value));
				return copy;
			}
		}

		public Task SaveAsync()
		{
			return ParseClient.Call(() => ParseClient.Save(this));
		}

		public static ParseQuery<ParseObject> GetQuery(string className)
		{
			return new ParseQuery<ParseObject>(className);
		}
	}

	// Each Where/OrderBy/Limit gives a new query, as the SDK's queries are immutable.
	public class ParseQuery<T> where T : ParseObject
	{
		string m_ClassName;
		List<Func<ParseObject, bool>> m_Filters = new List<Func<ParseObject, bool>>();
		string m_OrderBy;
		int m_Limit = -1;

		internal ParseQuery(string _className)
		{
			m_ClassName = _className;
		}

		ParseQuery<T> With(Func<ParseObject, bool> _filter)
		{
			ParseQuery<T> query = (ParseQuery<T>)MemberwiseClone();
			query.m_Filters = new List<Func<ParseObject, bool>>(m_Filters);
			if (_filter != null)
				query.m_Filters.Add(_filter);
			return query;
		}

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			return With(o => ParseClient.Same(o.Value(key), value));
		}

		public ParseQuery<T> WhereNotEqualTo(string key, object value)
		{
			return With(o => !ParseClient.Same(o.Value(key), value));
		}

		public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values)
		{
			List<TIn> list = values.ToList();
			return With(o => list.Any(v => ParseClient.Same(o.Value(key), v)));
		}

		public ParseQuery<T> WhereExists(string key)
		{
			return With(o => o.Value(key) != null);
		}

		public ParseQuery<T> OrderBy(string key)
		{
			ParseQuery<T> query = With(null);
			query.m_OrderBy = key;
			return query;
		}

		public ParseQuery<T> Limit(int count)
		{
			ParseQuery<T> query = With(null);
			query.m_Limit = count;
			return query;
		}

		List<T> Find(bool _limit)
		{
			lock (ParseClient.s_Lock)
			{
				IEnumerable<ParseObject> rows = ParseClient.Rows(m_ClassName).Where(o => m_Filters.All(f => f(o)));
				if (m_OrderBy != null)
					rows = rows.OrderBy(o => o.Value(m_OrderBy), ParseClient.s_Order);
				if (_limit && m_Limit >= 0)
					rows = rows.Take(m_Limit);
				return rows.Select(o => (T)o.Copy()).ToList();
			}
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			return ParseClient.Call(() => (IEnumerable<T>)Find(true));
		}

		public Task<int> CountAsync()
		{
			return ParseClient.Call(() => Find(false).Count);
		}
	}

	public class ParseUser : ParseObject
	{
		internal static ParseUser m_CurrentUser;
		internal string m_Password;
		internal string m_FacebookId;

		public ParseUser() : base("_User")
		{
		}

		public static ParseUser CurrentUser
		{
			get
			{
				ParseClient.Open();
				return m_CurrentUser;
			}
		}

		public static ParseQuery<ParseUser> Query
		{
			get { return new ParseQuery<ParseUser>("_User"); }
		}

		public string Username
		{
			get { lock (ParseClient.s_Lock) return Value("username") as string; }
			set { this["username"] = value; }
		}

		public string Password
		{
			set { m_Password = value; }
		}

		internal static ParseUser Find(Func<ParseUser, bool> _match)
		{
			lock (ParseClient.s_Lock)
			{
				ParseUser user = ParseClient.Rows("_User").Cast<ParseUser>().FirstOrDefault(_match);
				return user == null ? null : (ParseUser)user.Copy();
			}
		}

		// Fails with UsernameTaken when a user has the name; otherwise stores the user and makes it CurrentUser.
		public Task SignUpAsync()
		{
			return ParseClient.Call(() =>
			{
				lock (ParseClient.s_Lock)
				{
					if (Find(u => u.Username == Username) != null)
						throw new ParseException(ParseException.ErrorCode.UsernameTaken, "username " + Username + " already taken");
					ParseClient.Save(this);
					ParseClient.KeepUser(this);
				}
			});
		}

		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			return ParseClient.Call(() =>
			{
				ParseUser user = Find(u => u.Username == username && u.m_Password == password);
				if (user == null)
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "invalid login parameters");
				return ParseClient.KeepUser(user);
			});
		}
	}

	public static class ParseFacebookUtils
	{
		// Logs in as the user linked to that Facebook id, or makes one (a random username, no fields), and makes it CurrentUser.
		public static Task<ParseUser> LogInAsync(string facebookId, string accessToken, DateTime expiration)
		{
			return ParseClient.Call(() =>
			{
				lock (ParseClient.s_Lock)
				{
					ParseUser user = ParseUser.Find(u => u.m_FacebookId == facebookId || Equals(u.Value("facebookId"), facebookId));
					if (user == null)
					{
						user = new ParseUser();
						user.Username = Guid.NewGuid().ToString("N");
						user.m_FacebookId = facebookId;
						ParseClient.Save(user);
					}
					return ParseClient.KeepUser(user);
				}
			});
		}
	}

	public static class ParseCloud
	{
		// Cloud Code is not run: the call is logged and answers default(T).
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			Debug.Log("ParseCloud." + name + ": " + string.Join(", ", parameters.Select(p =>
				p.Key + "=" + (p.Value is IEnumerable && !(p.Value is string) ? "[" + string.Join(", ", ((IEnumerable)p.Value).Cast<object>()) + "]" : p.Value))));
			return ParseClient.Call(() => default(T));
		}
	}

	public static class ParseExtensions
	{
		public static Task<T> FetchAsync<T>(this T obj) where T : ParseObject
		{
			return ParseClient.Call(() =>
			{
				ParseClient.Fetch(obj);
				return obj;
			});
		}

		public static Task SaveAllAsync<T>(this IEnumerable<T> objects) where T : ParseObject
		{
			ParseObject[] list = objects.ToArray();
			return ParseClient.Call(() => ParseClient.Save(list));
		}
	}

	public class ParseException : Exception
	{
		public enum ErrorCode
		{
			ConnectionFailed = 100,
			ObjectNotFound = 101,
			UsernameTaken = 202
		}

		public ParseException(ErrorCode code, string message) : base(message)
		{
			Code = code;
		}

		public ErrorCode Code { get; private set; }
	}
}
