/*
 * Turns a JSON query object into a FilterDef tree. Each property becomes a filter and sibling
 * properties are ANDed: a scalar means equality, an object maps operator keys such as _gt or _btw
 * to values, and an array under _and or _or holds sub-queries. Single-key objects naming _date,
 * _timeoff or _lower are run through s_FuncMap while parsing, so "now" is fixed at the moment
 * Parse runs. Malformed input raises ArgumentException.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Zalmevik.Dravonex.Data {
	public static class JsonQueryParser {
		/// <summary>
		/// Example: {"age": {"_gt": 18, "_lt": 65}, "name": "x"} yields ((age &gt; 18 AND age &lt;
		/// 65) AND name == x).
		/// </summary>
		public static FilterDef Parse(string json)
		{
			var root = JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings {
					DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
				});
			return ParseClause(root);
		}


		public delegate object FuncDef(params object[] args);

		/// <summary>
		/// Public and mutable, so callers can add functions; a registered key is also accepted as
		/// an operator key inside a field object, where it becomes an equality test against the
		/// function's result.
		/// </summary>
		public static Dictionary<string, FuncDef> s_FuncMap = new Dictionary<string,FuncDef>() {
			{ "_date", new FuncDef(QueryFuncDate) },
			{ "_timeoff", new FuncDef(QueryFuncTimeOff) },
			{ "_lower", new FuncDef(QueryFuncToLower) }
		};

		/// <summary>
		/// Example: ["today", "-1.00:00:00"] gives midnight UTC of the previous day. The result is
		/// a UTC DateTime: a DateTimeOffset is converted, a DateTime of unspecified kind is taken
		/// as UTC, and other text is parsed with the invariant culture assuming UTC.
		/// </summary>
		public static object QueryFuncDate(params object[] args) 
		{
			// 1 Arg:  DateTime
			// 2 Args: DateTime + Offset (TimeSpan e.g. "  7.12:11:22" - 7 days, 12 hours, 11 minutes, 22 seconds)

			if ((args.Length == 0) || (args.Length > 2)) {
				throw new ArgumentException("Incorrect number of arguments for _date; expects 1 or 2.", args.Length.ToString());
			}

			DateTime result = DateTime.UtcNow;
			// Lower-casing lets "Now" or "TODAY" match the keywords below.
			String datestring = args[0].ToString().ToLower();
			if (args[0] is DateTimeOffset) {
				result = ((DateTimeOffset) args[0]).UtcDateTime;
			} else if (args[0] is DateTime) {
				DateTime parsed = (DateTime) args[0];
				result = parsed.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(parsed, DateTimeKind.Utc) : parsed.ToUniversalTime();
			} else if (datestring == "now") {
				result = DateTime.UtcNow;
			} else if (datestring == "today") {
				result = DateTime.UtcNow.Date;
			} else if (!DateTime.TryParse(datestring, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result)) {
				throw new ArgumentException("Invalid date passed to _date.", datestring);
			}

			if (args.Length == 2) {
				TimeSpan timeOff = TimeSpan.MinValue;
				if (!TimeSpan.TryParse(args[1].ToString().ToLower(), out timeOff)) {
					throw new ArgumentException("Invalid time span passed to _date.", datestring);
				}
				result += timeOff;
			}

			return result;
		}

		/// <summary>
		/// Example: "01:30" returns a TimeSpan of one hour thirty minutes; text that
		/// TimeSpan.TryParse rejects throws.
		/// </summary>
		public static object QueryFuncTimeOff(params object[] args) 
		{
			//  1 Arg:  Time Span (e.g. "  7.12:11:22" - 7 days, 12 hours, 11 minutes, 22 seconds)

			if (args.Length != 1) {
				throw new ArgumentException("Incorrect number of arguments for _timeoff; expects 1.", args.Length.ToString());
			}

			TimeSpan result = TimeSpan.MinValue;
			String timespanstring = args[0].ToString().ToLower();
			if (!TimeSpan.TryParse(timespanstring, out result)) {
				throw new ArgumentException("Invalid time span passed to _timeoff.", timespanstring);
			}

			return result;
		}

		public static object QueryFuncToLower(params object[] args) 
		{
			if (args.Length != 1) {
				throw new ArgumentException("Incorrect number of arguments for _lower; expects 1.", args.Length.ToString());
			}

			return args[0].ToString().ToLower();
		}

		/// <summary>
		/// "_??" maps to OpUnknown, so a clause built from it fails IsValid and makes Traverse
		/// throw.
		/// </summary>
		private static readonly Dictionary<string, FilterDef.FilterOp> s_stringToOp = new Dictionary<string, FilterDef.FilterOp>(){
			{ "_??", FilterDef.FilterOp.OpUnknown },
			{ "_and", FilterDef.FilterOp.OpAnd }, 
			{ "_or", FilterDef.FilterOp.OpOr }, 
			{ "_not", FilterDef.FilterOp.OpNot },
			{ "_eq", FilterDef.FilterOp.OpEqual }, 
			{ "_ne", FilterDef.FilterOp.OpNotEqual }, 
			{ "_lt", FilterDef.FilterOp.OpLessThan }, 
			{ "_le", FilterDef.FilterOp.OpLessThanEqual }, 
			{ "_gt", FilterDef.FilterOp.OpGreaterThan },
			{ "_ge", FilterDef.FilterOp.OpGreaterThanEqual },
			{ "_like", FilterDef.FilterOp.OpLike },
			{ "_btw", FilterDef.FilterOp.OpBetween }
		};

		/// <summary>
		/// Fetched from Core.ThreadContext under a fixed key, passing a delegate that builds a new
		/// JsonSerializer.
		/// </summary>
		private static JsonSerializer Serializer {
			get {
				return Core.ThreadContext.Value<JsonSerializer>("JsonQueryParser.Serializer", delegate() { return new JsonSerializer(); });
			}
		}

		/// <summary>
		/// Folds properties left to right, so {a, b, c} becomes ((a AND b) AND c); an object with
		/// no properties returns null.
		/// </summary>
		private static FilterDef ParseClause(JObject clause)
		{
			FilterDef filter = null;
			foreach (JProperty property in clause.Properties()) {
				var newFilter = ParseProperty(property);
				filter = filter == null ? newFilter : filter.And(newFilter);
			}

			return filter;
		}

		private static FilterDef ParseProperty(JProperty property)
		{
			FilterDef result = null;

			// A scalar means equality; an array is accepted only when the property name is _and or
			// _or, which ParseArray checks.
			if (property.Value is JValue) {
				result = FilterDef.Create(property.Name, FilterDef.FilterOp.OpEqual, ParseValue(property.Value));
			} else if (property.Value is JArray) {
				result = ParseArray(property.Name, (JArray) property.Value);
			} else if (property.Value is JObject) {
				foreach (JProperty op in ((JObject) property.Value).Properties()) {
					FilterDef extra = null;
					if (s_FuncMap.Keys.Contains(op.Name)) {
						object value = ParseFunction(op);
						extra = FilterDef.Create(property.Name, FilterDef.FilterOp.OpEqual, value);
					} else {
						FilterDef.FilterOp filterOp = FilterDef.FilterOp.OpUnknown;
						if (!s_stringToOp.TryGetValue(op.Name, out filterOp)) {
							throw new ArgumentException("Unexpected operation in ParseProperty.", op.Name);
						}
						// "_btw": [1, 10] becomes a clause whose RHS is Tuple(1, 10), the shape
						// IsValid requires for OpBetween.
						if (filterOp == FilterDef.FilterOp.OpBetween) {
							if (!(op.Value is JArray)) {
								throw new ArgumentException("Value for between operator is not JArray.");
							}
							var array = (JArray) op.Value;
							if (array.Count != 2) {
								throw new ArgumentException("Array for between operator does not have 2 objects.");
							}
							var tuple = new Tuple<object, object>(ParseValue(array[0]), ParseValue(array[1]));
							extra = FilterDef.Create(property.Name, FilterDef.FilterOp.OpBetween, tuple);
						} else {
							extra = FilterDef.Create(property.Name, s_stringToOp[op.Name], ParseValue(op.Value));
						}
					}
					result = result == null ? extra : result.And(extra);
				}
			} else {
				throw new ArgumentException("Unexpected token value type in ParseProperty.", property.Value.ToString());
			}

			return result;
		}

		enum ArrayMode {
			ModeUnknown,
			ModeOr,
			ModeAnd
		}

		/// <summary>
		/// Each element must be an object parsed as its own clause; the results are chained left to
		/// right with the one operator chosen here.
		/// </summary>
		private static FilterDef ParseArray(string operation, JArray clauses)
		{
			FilterDef filter = null;
			ArrayMode mode = ArrayMode.ModeUnknown;
			switch (operation) {
				case "_and":
					mode = ArrayMode.ModeAnd;
					break;
				case "_or":
					mode = ArrayMode.ModeOr;
					break;
				default:
					throw new ArgumentException("Unexpected operation in ParseArray.", operation);
			}

			foreach (var token in clauses) {
				if (!(token is JObject)) {
					throw new ArgumentException("Unexpected token type in JArray in ParseArray.", token.ToString());
				}
				var newFilter = ParseClause((JObject) token);
				if (filter == null) {
					filter = newFilter;
				} else if (mode == ArrayMode.ModeOr) {
					filter = filter.Or(newFilter);
				} else {
					filter = filter.And(newFilter);
				}
			}

			return filter;
		}

		/// <summary>
		/// A scalar becomes its CLR value; an object must have exactly one property and is run as a
		/// function call; any other token, such as an array, yields null.
		/// </summary>
		private static object ParseValue(JToken token)
		{
			object result = null;
			if (token is JValue) {
				result = Serializer.Deserialize(new JTokenReader(token));
				if (result is JToken) {
					throw new ArgumentException("Unexpected token type in ParseValue.", token.ToString());
				}
			} else if (token is JObject) {
				var properties = ((JObject) token).Properties();
				if (properties.Count() != 1) {
					throw new ArgumentException("Unexpected token in function; multiple properties.", token.ToString());
				}
				return ParseFunction(properties.First());
			}
			return result;
		}

		/// <summary>
		/// A single value becomes a one-argument call and an array gives one argument per element;
		/// objects or arrays as arguments deserialize to tokens and are rejected, so function calls
		/// cannot nest.
		/// </summary>
		private static object ParseFunction(JProperty prop)
		{
			object result = null;
			FuncDef func = null;
			if (!s_FuncMap.TryGetValue(prop.Name, out func)) {
				throw new ArgumentException("Unknown function.", prop.Name);
			}

			if (prop.Value is JValue) {
				var value = Serializer.Deserialize(new JTokenReader(prop.Value));
				if (value is JToken) {
					throw new ArgumentException("Unexpected token value in function " + prop.Name, value.ToString());
				}
				result = func(new object[] {value});
			} else if (prop.Value is JArray) {
				var jarray = (JArray)prop.Value;
				if (jarray.Count == 0) {
					throw new ArgumentException("Arguments are empty in function " + prop.Name);
				}
				var arrayParams = new object[jarray.Count];
				int i = 0;
				foreach (var token in jarray) {
					var value = Serializer.Deserialize(new JTokenReader(token));
					if (value is JToken) {
						throw new ArgumentException("Unexpected argument token value in function " + prop.Name, value.ToString());
					}
					arrayParams[i++] = value;
				}
				result = func(arrayParams);
			} else {
				throw new ArgumentException("Unexpected token type in function " + prop.Name, prop.Value.ToString());
			}

			return result;
		}
	}
}
