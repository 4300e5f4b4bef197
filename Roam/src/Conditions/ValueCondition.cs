/*
 * Decides whether a record meets one value condition, either in memory through Evaluate or by
 * building a query through GetQuery. Both paths read the left side from a profile property or from
 * a record value chosen by FieldId (dynamic) or ComponentFieldId. For Object conditions, both turn
 * reference-data names on the right side into unique ids through RefDataRecordProvider. The right
 * value is formatted once into _value for the query path, while Evaluate reads RighthandSide.Value
 * raw. A recursive right side goes to rollup logic instead, and a null provider yields no value or
 * no records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roam.Data.Model;
using Roam.Data.QueryBuilder;
using Roam.Utils;

namespace Roam.Conditions
{
	public class ValueCondition : Condition
	{
		/// <summary>
		/// Not anchored, so IsMatch is true when any 24-character run of this class appears
		/// anywhere in the string.
		/// </summary>
		private const string UniqueIdPattern = "[a-zA-Z0-9-_]{24}";

		/// <summary>
		/// Only GetQuery and GetProfileValueQuery read this; Evaluate formats its own right value.
		/// </summary>
		private readonly string _value;

		public ProfileValueProvider ProfileValueProvider { get; set; }

		public RollupProvider RollupProvider { get; set; }

		public RefDataRecordProvider RefDataRecordProvider { get; set; }

		public FormFieldProvider FormFieldProvider { get; set; }

		public ValueCondition(ConditionLhs lefthandSide, ConditionRhs righthandSide, ConditionType conditionType, ConditionOperator conditionOperator, bool entries)
			: base(lefthandSide, righthandSide, conditionType, conditionOperator, entries)
		{
			// GetFormattedValue reads RighthandSide, Entries and ConditionType, so it runs only
			// after the base constructor has been called.
			_value = GetFormattedValue();
		}

		public override bool Evaluate(string recordId, IEnumerable<AlvovexRecordValue> recordValues)
		{
			string recordValue;
			var rhsValue = RighthandSide?.Value;

			if (LefthandSide.IsProfileProperty)
			{
				recordValue = ProfileValueProvider?.Invoke(LefthandSide.ProfileProperty);
			}
			else
			{
				var value = LefthandSide.IsDynamic
					? recordValues.FirstOrDefault(rv => rv.FieldId == LefthandSide.FieldId)
					: recordValues.FirstOrDefault(rv => rv.ComponentFieldId == LefthandSide.Value);
				recordValue = value?.Value;

				if (ConditionType == ConditionType.Object && value != null && rhsValue != null)
				{
					var rhs = rhsValue.Split(',');
					// Names are looked up unless every comma-separated entry looks like an id, so
					// "Red,Blue" becomes the matching records' ids joined by commas, and no
					// matches leave an empty string.
					if (!rhs.All(IsUniqueId))
					{
						var records = RefDataRecordProvider?.Invoke(recordId, value.Field.Reference, rhs) ??
						              Enumerable.Empty<AlvovexRefDataRecord>();

						rhsValue = string.Join(",", records.Select(r => r.UniqueId));
					}
				}
			}

			// A recursive right side bypasses the operator switch below; only Eq and Ne are
			// accepted there.
			if (RighthandSide?.IsRecursive ?? false)
				return EvaluateRollup(recordValue, rhsValue);

			return Evaluate(recordValue, ConditionOperator, rhsValue);
		}

		private static bool IsUniqueId(string id) => System.Text.RegularExpressions.Regex.IsMatch(id, UniqueIdPattern);

		private bool EvaluateRollup(string recordValue, string rhsValue)
		{
			// The rollup provider returns the values under rhsValue and the result is plain
			// membership; a null provider gives false for Eq and true for Ne.
			var result = RollupProvider?.Invoke(rhsValue)?.Contains(recordValue) ?? Enumerable.Empty<string>().Contains(recordValue);

			switch (ConditionOperator)
			{
				case ConditionOperator.Eq:
					return result;
				case ConditionOperator.Ne:
					return !result;
				default:
					throw new InvalidOperationException("Not supported");
			}
		}

		private bool Evaluate(string recordValue, ConditionOperator conditionOperator, string rhsValue)
		{
			// Both sides are lowercased so every comparison below ignores case, including the
			// numeric and date helpers.
			recordValue = recordValue?.ToLower();
			rhsValue = rhsValue?.ToLower();

			switch (conditionOperator)
			{
				case ConditionOperator.Eq:
				{
					// A null right side means "is empty", so a null or whitespace record value
					// matches Eq and fails Ne.
					if (rhsValue == null)
						return recordValue.IsNullOrWhiteSpace();
					
					// Entry values are pipe-wrapped tokens, so "a" becomes "|a|" and matches
					// "|a|;|b|" but not "|ab|"; Object values are not wrapped.
					if (Entries)
						return recordValue?.Contains(WrapValue(rhsValue)) ?? false;

					if (ConditionType == ConditionType.Int || ConditionType == ConditionType.Double)
						return NumericEquals(recordValue, rhsValue);

					if (ConditionType == ConditionType.Date)
						return DateEquals(recordValue, rhsValue);

					return recordValue == rhsValue;
				}
				case ConditionOperator.Ne:
				{
					// Ne is the exact negation of Eq, including the null case.
					return !Evaluate(recordValue, ConditionOperator.Eq, rhsValue);
				}
				case ConditionOperator.In:
				{
					// The right side splits on commas and the record on semicolons with pipes
					// removed, so "a,b" against "|b|;|c|" is true; spaces are not trimmed.
					var rhs = rhsValue?.Split(',') ?? new string[] { };
					var lhs = recordValue?.Split(';')
						      .Select(UnwrapValue)
						      .ToArray<string>() ?? new string[] { };

					return rhs.Intersect(lhs).Any();
				}
				case ConditionOperator.Contains:
				{
					if (recordValue == null)
						return false;

					// An empty or null right side matches any non-null record value.
					return recordValue.CaseInsensitiveContains(rhsValue ?? "");
				}
				default:
					throw new InvalidOperationException("Not supported");
			}
		}

		private static bool NumericEquals(string recordValue, string rhsValue)
		{
			// Both sides must parse as doubles; if either fails, the result is false.
			if (!double.TryParse(recordValue, out var lhs)
			    || !double.TryParse(rhsValue, out var rhs))
			{
				return false;
			}

			const double epsilon = 0.000D;
			return Math.Abs(lhs - rhs) <= epsilon;
		}

		private static bool DateEquals(string recordValue, string rhsValue)
		{
			// The right side is reformatted to eight-digit year, month, day text, and the record
			// value must already be stored in that form.
			if (!DateTime.TryParse(rhsValue, out var date))
				return false;

			var rightDate = date.ToString("yyyyMMdd");
			return recordValue == rightDate;
		}

		/// <summary>
		/// Object names are resolved as in Evaluate, but the reference comes from
		/// FormFieldProvider; if no field is found, the names stay unchanged.
		/// </summary>
		public override IQueryBuilder GetQuery(string recordId, string parentId = null)
		{
			if (LefthandSide.IsProfileProperty)
			{
				return GetProfileValueQuery();
			}

			var value = _value;
			if (ConditionType == ConditionType.Object && value.HasValue())
			{
				var rhs = value.Split(',');
				if (!rhs.All(IsUniqueId))
				{
					var key = LefthandSide.IsDynamic ? LefthandSide.FieldId : LefthandSide.Value;
					var field = FormFieldProvider?.Invoke(key);
					if (field != null)
					{
						var amendments = RefDataRecordProvider?.Invoke(recordId, field.Reference, rhs) ??
						                 Enumerable.Empty<AlvovexRefDataRecord>();

						value = string.Join(",", amendments.Select(r => r.UniqueId));
					}
				}
			}

			if (RighthandSide?.IsRecursive ?? false)
			{
				return GetRollupQuery(recordId, value);
			}

			var parentPlaceholder = value != null ? @";" : null;
			// Restricts the rows to those whose RecordId equals recordId or parentId, so a value
			// on either record satisfies the condition.
			var parentSql = Query.Where(
				Query.Where(Query.Select<AlvovexRecordValue>(c => c.RecordId, "RecordValueId"), recordId,
					EqualityOperator.Equals, c => c.RecordId, op: WhereOperator.Or),
				parentId, EqualityOperator.Equals, c => c.RecordId, op: WhereOperator.Or);
			var query = Query.Where(Query.SelectTrue<AlvovexRecordValue>("RecordValue"), parentSql,
				EqualityOperator.In, c => c.RecordId);
			query = LefthandSide.IsDynamic
				? Query.Where(query, LefthandSide.FieldId,
					EqualityOperator.Equals, c => c.FieldId)
				: Query.Where(query, LefthandSide.Value,
					EqualityOperator.Equals, c => c.ComponentFieldId);

			// Entries compare with LIKE or NOT LIKE on the wrapped value; any other operator
			// throws.
			if (Entries)
				query = Query.Where(query, value, GetLikeOperator(ConditionOperator),
					c => c.Value, coalesce: parentPlaceholder);
			else if (ConditionOperator == ConditionOperator.In)
			{
				// Each choice adds "Value equals |choice|" OR "Value LIKE choice". The first
				// choice joins with And and later ones with Or; a null value adds no filter.
				var multiChoiceValues = value?.Split(',');

				var multiChoice = multiChoiceValues ?? Enumerable.Empty<string>();
				var head = false;
				var equalityOperator = GetEqualityOperator(ConditionOperator);
				foreach (var singleValue in multiChoice)
				{
					query = Query.Where(query, WrapValue(singleValue), equalityOperator,
						c => c.Value, null, parentPlaceholder, null, head
							? WhereOperator.Or
							: WhereOperator.And, head);
					query = Query.OrWhere(query, singleValue, EqualityOperator.Like, c => c.Value,
						coalesce: parentPlaceholder);

					head = true;
				}
			}
			else
				query = Query.Where(query, value, GetEqualityOperator(ConditionOperator), c => c.Value,
					GetCastType(ConditionType), parentPlaceholder);
			
			return query;
		}

		/// <summary>
		/// Takes the record's field value, finds the RefDataRecord with that UniqueId, and tests
		/// whether its HierarchyIdPath is LIKE (Eq) or NOT LIKE (Ne) the path of the rhs record
		/// with "%" appended, meaning at or below it in the hierarchy.
		/// </summary>
		private IQueryBuilder GetRollupQuery(string recordId, string rhsValue)
		{
			var selectRecordValue = Query.Where(Query.Select<AlvovexRecordValue>(c => c.Value, "RecordValue"), recordId,
				EqualityOperator.Equals, c => c.RecordId);

			selectRecordValue = LefthandSide.IsDynamic
				? Query.Where(selectRecordValue, LefthandSide.FieldId,
					EqualityOperator.Equals, c => c.FieldId)
				: Query.Where(selectRecordValue, LefthandSide.Value,
					EqualityOperator.Equals, c => c.ComponentFieldId);

			var selectRefData = Query.Where(Query.Select<AlvovexRefDataRecord>(@"HierarchyIdPath || ""%""", "SubRefData"),
				rhsValue,
				EqualityOperator.Equals, x => x.UniqueId);

			var query = Query.Where(Query.Where(Query.SelectTrue<AlvovexRefDataRecord>("RefDataRecord"), selectRefData,
					GetLikeOperator(ConditionOperator), x => x.HierarchyIdPath),
				selectRecordValue,
				EqualityOperator.Equals, x => x.UniqueId);

			return query;
		}

		private EqualityOperator GetLikeOperator(ConditionOperator conditionOperator)
		{
			switch (conditionOperator)
			{
				case ConditionOperator.Eq: return EqualityOperator.Like;
				case ConditionOperator.Ne: return EqualityOperator.NotLike;
				default: throw new ArgumentOutOfRangeException(nameof(conditionOperator), conditionOperator, null);
			}
		}

		private IQueryBuilder GetProfileValueQuery()
		{
			var rhsValue = RighthandSide?.Value;
			var rightParentId = rhsValue != null ? @";" : null;

			// Selects the profile data row whose Name is the profile property.
			var profileDataQuery = Query.Where(Query.SelectTrue<AlvovexProfileData>("ProfileData"),
				LefthandSide.ProfileProperty, EqualityOperator.Equals, pd => pd.Name);
			
			var predicate = Query
				.AndWhere(profileDataQuery.Clone(), _value, GetEqualityOperator(ConditionOperator), pd => pd.Value,
					GetCastType(ConditionType), rightParentId);
			
			// When exactly one of "right side is null" and "operator is Ne" holds, a missing
			// profile row also counts as a match. For example, Eq with null, or Ne with a value.
			if (rhsValue == null ^ ConditionOperator == ConditionOperator.Ne)
				predicate = Query.WhereNotExists(predicate, profileDataQuery, WhereOperator.Or);

			return predicate;
		}

		private string WrapValue(string value)
		{
			if (ConditionType == ConditionType.Object)
				return value;
			// Non-Object values are trimmed and wrapped, so " a " becomes "|a|".
			return $"|{value.Trim()}|";
		}

		private static string UnwrapValue(string value) => value?.Replace("|", "");

		private string GetFormattedValue()
		{
			var value = RighthandSide?.Value;
			if (value == null)
				return null;

			// Entry wrapping takes precedence over date formatting, and a date that fails to parse
			// is returned unchanged.
			if (Entries)
				return WrapValue(value);

			if (ConditionType == ConditionType.Date && DateTime.TryParse(value, out DateTime dateTime))
				return dateTime.ToString("yyyyMMdd");

			return value;
		}
	}
}
