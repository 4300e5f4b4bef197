/*
 * Stores one option of a lookup as an SQLite row keyed by Id and indexed by LookupId, with
 * property-change notification added. FromDto builds these rows from parsed DTOs, ToRecordSpecific
 * copies an option into a per-record form, and ValueComparer treats options with the same Value as
 * equal.
 */
using System;
using System.Collections.Generic;
using PropertyChanged;
using Roam.MobileBpdParsers.DataTransferObjects;
using Roam.Utils;
using SQLite;

namespace Roam.Data.Model
{
    [AddINotifyPropertyChangedInterface]
    public class AlvovexLookupValue
    {
        [PrimaryKey]
        public string Id { get; set; }

        public string Value { get; set; }
        public string Label { get; set; }

        public int OrderNo { get; set; }

        [Indexed]
        public string LookupId { get; set; }

        public string LayoutsToShow { get; set; }

        public bool IsHidden { get; set; }

        /// <summary>
        /// Kept in memory only; the table has no column for it.
        /// </summary>
        [Ignore] public bool IsSelected { get; set; }

        public AlvovexRecordLookupValue ToRecordSpecific(string recordId)
        {
            // LayoutsToShow, IsHidden and IsSelected are not carried over; only the listed fields
            // plus recordId reach the copy.
            return new AlvovexRecordLookupValue()
            {
                Value = Value,
                Id = Id,
                Label = Label,
                LookupId = LookupId,
                OrderNo = OrderNo,
                RecordId = recordId
            };
        }

        public static AlvovexLookupValue FromDto(LookupValueDto lookupValueDto, string lookupId)
        {
            // Guid.NewGuid runs on every call, and Id and LookupId are set before SimpleMapper.Map
            // copies the DTO onto the result.
            var result = new AlvovexLookupValue() {Id = Guid.NewGuid().ToString(), LookupId = lookupId};
            SimpleMapper.Map(lookupValueDto, result);
            return result;
        }

        public class ValueComparer : IEqualityComparer<AlvovexLookupValue>
        {
            public bool Equals(AlvovexLookupValue x, AlvovexLookupValue y)
            {
                // Id, Label and OrderNo are ignored, so two options both valued "A" count as one.
                return x != null && y != null && x.Value == y.Value;
            }

            public int GetHashCode(AlvovexLookupValue obj)
            {
                return obj.Value.GetHashCode();
            }
        }
    }
}
