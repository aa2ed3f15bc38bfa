/*
 * Models a filter expression as a binary tree of FilterDef nodes: a clause compares a field named
 * in LHS.Item1 with the value in RHS, and a logical node joins a child in LHS.Item2 with another
 * FilterDef in RHS, or negates that child alone. And, Or and Not make the current node the left
 * child of a new root, so chains grow leftward. Traverse walks the tree children-first, checking
 * each node with IsValid, and ISerializable support writes the tree and rebuilds it, resolving RHS
 * values that arrive as JSON tokens. FilterException carries the filter text, and
 * JsonCreationConverter lets subclasses pick a concrete type when reading JSON.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Reflection;

namespace Zalmevik.Dravonex.Data
{
	[Serializable]
	public class FilterDef : ISerializable
	{
		/// <summary>
		/// Order matters: OpLogicalMax and OpClauseMax are range bounds, not operations, and
		/// IsLogical and IsClause compare numerically, so a new logical operator must sit before
		/// OpLogicalMax and a new comparison between the two bounds.
		/// </summary>
		public enum FilterOp
		{
			OpUnknown = 0,
			OpAnd,
			OpOr,
			OpNot,
			OpLogicalMax,
			OpEqual,
			OpNotEqual,
			OpLessThan,
			OpLessThanEqual,
			OpGreaterThan,
			OpGreaterThanEqual,
			OpLike,
			OpNotLike,
			OpBetween,
			OpClauseMax
		}

		public FilterOp Operation
		{
			get;
			set;
		}

		/// <summary>
		/// A clause sets only Item1, the field name; a logical node sets only Item2, its left
		/// child.
		/// </summary>
		public Tuple<string, FilterDef> LHS
		{
			get;
			set;
		}

		/// <summary>
		/// Holds the comparison value for a clause (a Tuple&lt;object, object&gt; of bounds for
		/// OpBetween), the right child for OpAnd and OpOr, and null for OpNot.
		/// </summary>
		public object RHS
		{
			get;
			set;
		}

		/// <summary>
		/// Returns the params array itself, so BuildIndexValue(1, "a") yields a two-element
		/// object[] that can be passed as a single RHS value.
		/// </summary>
		public static object[] BuildIndexValue(params object[] values)
		{
			return values;
		}

		public FilterDef()
		{
			this.Operation = FilterOp.OpUnknown;
			this.LHS = null;
			this.RHS = null;
		}

		public bool IsLogical()
		{
			return this.Operation > FilterOp.OpUnknown && this.Operation < FilterOp.OpLogicalMax;
		}

		public bool IsClause()
		{
			return this.Operation > FilterOp.OpLogicalMax && this.Operation < FilterOp.OpClauseMax;
		}

		/// <summary>
		/// Checks this node only; children are checked as Traverse reaches them. A node holding
		/// OpUnknown or either bound value is never valid.
		/// </summary>
		public bool IsValid()
		{
			if (IsLogical()) {
				switch (this.Operation)
				{
					case FilterOp.OpNot:
					{
						return this.LHS != null && this.LHS.Item2 != null && this.RHS == null;
					}
				}
				return this.LHS != null && this.LHS.Item2 != null && this.RHS != null && this.RHS is FilterDef;
			}

			if (IsClause()) {
				switch (this.Operation)
				{
					case FilterOp.OpBetween:
					{
						return this.LHS != null && !string.IsNullOrEmpty(this.LHS.Item1) && this.RHS != null && this.RHS is Tuple<object, object>;
					}
				}
				return this.LHS != null && !string.IsNullOrEmpty(this.LHS.Item1);
			}

			return false;
		}

		/// <summary>
		/// Children-first fold: for a logical node, func receives the node, then the result from
		/// LHS.Item2, then the result from RHS (default for OpNot); a clause gets two defaults. An
		/// invalid node anywhere in the tree throws FilterException with that node's text.
		/// </summary>
		public T Traverse<T>(Func<FilterDef, T, T, T> func)
		{
			if (!IsValid())
				throw new FilterException("Invalid Filter in Traverse.", ToString());

			T result = default(T);

			if (IsClause()) {
				result = func(this, default(T), default(T));
			} else {
				T rhs = LHS.Item2.Traverse<T>(func);
				T lhs = RHS != null ? ((FilterDef) RHS).Traverse<T>(func) : default(T);
				result = func(this, rhs, lhs);
			}

			return result;
		}

		/// <summary>
		/// Visits children before their parent, so for a.And(b) the order is a, b, then the OpAnd
		/// node.
		/// </summary>
		public void Traverse(Action<FilterDef> action)
		{
			if (!IsValid())
				throw new FilterException("Invalid Filter in Traverse.", ToString());

			if (IsClause()) {
				action(this);
			} else {
				LHS.Item2.Traverse(action);
				if (RHS != null) {
					((FilterDef) RHS).Traverse(action);
				}
				action(this);
			}
		}

		public static FilterDef Create(string lhs, FilterOp op, object rhs)
		{
			return Clause(lhs, op, rhs);
		}

		public static FilterDef Create(Enum lhs, FilterOp op, object rhs) {
			return Clause(lhs.ToString(), op, rhs);
		}

		public static FilterDef Clause(string lhs, FilterOp op, object rhs)
		{
			return new FilterDef
			{
				LHS = new Tuple<string, FilterDef>(lhs, null),
				Operation = op,
				RHS = rhs
			};
		}

		public static FilterDef Clause(Enum lhs, FilterOp op, object rhs)
		{
			return Clause(lhs.ToString(), op, rhs);
		}

		/// <summary>
		/// Leaves the receiver unchanged and returns a new root, so x.And(y).Or(z) builds ((x AND
		/// y) OR z).
		/// </summary>
		public FilterDef And(FilterDef rhs)
		{
			return new FilterDef
			{
				LHS = new Tuple<string, FilterDef>(null, this),
				Operation = FilterOp.OpAnd,
				RHS = rhs
			};
		}

		public FilterDef And(string lhs, FilterOp op, object rhs)
		{
			return And(Clause(lhs, op, rhs));
		}

		public FilterDef And(Enum lhs, FilterOp op, object rhs) {
			return And(Clause(lhs.ToString(), op, rhs));
		}

		public FilterDef Or(FilterDef rhs)
		{
			return new FilterDef
			{
				LHS = new Tuple<string, FilterDef>(null, this),
				Operation = FilterOp.OpOr,
				RHS = rhs
			};
		}

		public FilterDef Or(string lhs, FilterOp op, object rhs)
		{
			return Or(Clause(lhs, op, rhs));
		}

		public FilterDef Or(Enum lhs, FilterOp op, object rhs) {
			return Or(Clause(lhs.ToString(), op, rhs));
		}

		public FilterDef Not()
		{
			return new FilterDef
			{
				LHS = new Tuple<string, FilterDef>(null, this),
				Operation = FilterOp.OpNot,
				RHS = null
			};
		}

		/// <summary>
		/// Recurses into children; age &gt; 18 ANDed with age &lt; 65 prints as ((age OpGreaterThan
		/// 18) OpAnd (age OpLessThan 65)).
		/// </summary>
		public override string ToString()
		{
			var rhsstr = "null";
			if (RHS != null) {
				if (RHS is Tuple<object, object>) {
					var tuple = (Tuple<object, object>) RHS;
					rhsstr = "[(" + (tuple.Item1 == null ? "null" : tuple.Item1.ToString()) + "), (" + (tuple.Item2 == null ? "null" : tuple.Item2.ToString()) + ")]";
				} else {
					rhsstr = RHS.ToString();
				}
			}

			var lhsstr = "null";
			if (LHS != null) {
				if (!string.IsNullOrEmpty(LHS.Item1)) {
					lhsstr = LHS.Item1;
				} else if (LHS.Item2 != null) {
					lhsstr = LHS.Item2.ToString();
				}
			}

			return string.Format("({0} {1} {2})", lhsstr, Operation, rhsstr);
		}

		/// <summary>
		/// Stores the operator by name and, for a logical node, the left child as a nested
		/// FilterDef in place of the tuple; the protected constructor reads back the same three
		/// keys.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info != null) {
				info.AddValue("op", Operation.ToString());
				if (LHS == null) {
					info.AddValue("lhs", null, typeof(Tuple<string, FilterDef>));
				} else if (IsLogical()) {
					info.AddValue("lhs", LHS.Item2, typeof(FilterDef));
				} else {
					info.AddValue("lhs", LHS.Item1, typeof(string));
				}
				info.AddValue("rhs", RHS, RHS == null ? typeof(object) : RHS.GetType());
			}
		}

		/// <summary>
		/// The operator has to be read first, because IsLogical decides whether "lhs" is a child
		/// filter or a field name. A part that fails to read becomes OpUnknown or null without
		/// throwing, so a damaged payload gives a node that IsValid rejects.
		/// </summary>
		protected FilterDef(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");
			
			Operation = FilterOp.OpUnknown;
			try { 
				Operation = (FilterOp) Enum.Parse(typeof(FilterOp), info.GetString("op"));
			} catch (Exception) {
				// Leave Unknown
			}

			LHS = null;
			try {
				if (IsLogical()) {
					LHS = Tuple.Create<string, FilterDef>(null, (FilterDef) info.GetValue("lhs", typeof(FilterDef)));
				} else {
					LHS = new Tuple<string, FilterDef>(info.GetString("lhs"), null);
				}
			} catch (Exception) {
				LHS = null;
			}

			RHS = null;
			try {
				RHS = info.GetValue("rhs", typeof(object));

				// Each step below runs only while RHS is still a token: a plain value, then a
				// FilterDef whose operator parsed, a tuple with Item1 or Item2, an
				// element-by-element array, and finally a DataEntity; any step that throws is
				// skipped.
				if (RHS is JToken) {
					// RHS is still stored in a JSON format. Figure out what is should be deserialized to...
					var serializer = new JsonSerializer();
					RHS = serializer.Deserialize(new JTokenReader((JToken)RHS));

					if (RHS is JToken) {
						// Still a token, try for FilterDef.
						try
						{
							var def = serializer.Deserialize<FilterDef>(new JTokenReader((JToken)RHS));
							// A token that is not a filter comes back as a FilterDef with
							// OpUnknown, so that result is discarded.
							if (def.Operation != FilterOp.OpUnknown)
								RHS = def;
						}
						catch (Exception) 
						{ }
					}

					if (RHS is JToken) {
						// Still a token, try for Tuple.
						try
						{
							var tupleObject = RHS as JObject;
							if (tupleObject != null && (tupleObject["Item1"] != null || tupleObject["Item2"] != null))
								RHS = serializer.Deserialize<Tuple<object, object>>(new JTokenReader((JToken)RHS));
						}
						catch (Exception) 
						{ }
					}

					var array = RHS as JArray;
					if (array != null) {
						// Handle possible native type arrays.
						try {
							RHS = array.Select<JToken, object>((v) => serializer.Deserialize(new JTokenReader(v))).ToArray();
						} catch (Exception)
						{ }
					}

					if (RHS is JToken) {
						// Still a token, try for entities.
						try
						{
							RHS = serializer.Deserialize<DataEntity>(new JTokenReader((JToken)RHS));
						}
						catch (Exception)
						{ }
					}
				}
			} catch (Exception) {
				RHS = null;
			}
		}
	}

	[Serializable]
	public class FilterException : Exception, ISerializable
	{
		/// <summary>
		/// The setter turns null into an empty string, so Filter never returns null.
		/// </summary>
		private string m_filter = "";
		public string Filter {
			get {
				return m_filter;
			}
			set {
				m_filter = value == null ? "" : value;
			}
		}

		public FilterException(string filter = "")
		{
			Filter = filter;
		}

		public FilterException(string message, string filter = "")
		: base(message)
		{
			Filter = filter;
		}

		public FilterException(string message, Exception inner, string filter = "")
		: base(message, inner)
		{
			Filter = filter;
		}

		protected FilterException(SerializationInfo info,
			StreamingContext context)
		: base(info, context)
		{
			Filter = info.GetString("Filter");
		}

		public override void GetObjectData(SerializationInfo info,
			StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Filter", Filter);
		}

		public override string Message
		{
			get
			{
				// Adds the filter text on its own indented line only when it holds more than
				// whitespace.
				if (String.IsNullOrWhiteSpace(Filter)) {
					return base.Message;
				} else {
					return base.Message + "\n  Filter: " + Filter;
				}
			}
		}
	}

	public abstract class JsonCreationConverter<T> : JsonConverter
	{
		/// <summary>
		/// Create an instance of objectType, based properties in the JSON object
		/// </summary>
		/// <param name="objectType">type of object expected</param>
		/// <param name="jObject">
		/// contents of JSON object that will be deserialized
		/// </param>
		/// <returns></returns>
		protected abstract Type GetType(Type objectType, JObject jObject);

		public override bool CanConvert(Type objectType)
		{
			return (typeof(T).IsAssignableFrom(objectType));
		}

		/// <summary>
		/// Loads the whole JSON object, asks the subclass's GetType for the concrete type, creates
		/// it through its parameterless constructor with Activator, then lets the serializer fill
		/// its properties.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Load JObject from stream
			JObject jObject = JObject.Load(reader);

			// Create target object based on JObject
			Type desiredType = GetType(objectType, jObject);
			object target = Activator.CreateInstance(desiredType);

			// Populate the object properties
			serializer.Populate(jObject.CreateReader(), target);

			return target;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}
	}
}
