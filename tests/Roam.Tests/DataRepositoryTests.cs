using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Roam.Conditions;
using Roam.Data;
using Roam.Data.Model;
using Roam.MobileBpdParsers;
using Roam.RestApi.DataTransferObjects;
using Roam.Services;
using Xunit;

namespace Roam.Tests
{
    public class DataRepositoryTests
    {
        private const string FormXml = @"<Object type=""form"" uid=""F_ID"" name=""Inspection"">
  <Object type=""page"" uid=""P_ID"" name=""Main"">
    <Object type=""layout"" uid=""L_ID"">
      <Object type=""field"" uid=""SITE_ID""><Attribute name=""Description"" value=""Site""/><Attribute name=""FieldTypeId"" value=""1""/><Attribute name=""InputTypeId"" value=""1""/><Attribute name=""AttributeId"" value=""bms_site""/></Object>
      <Object type=""field"" uid=""DUE_ID""><Attribute name=""Description"" value=""Due""/><Attribute name=""FieldTypeId"" value=""9""/><Attribute name=""AttributeId"" value=""bms_due""/></Object>
      <Object type=""field"" uid=""AREA_ID""><Attribute name=""Description"" value=""Area""/><Attribute name=""FieldTypeId"" value=""-11""/><Attribute name=""LookupFieldFormId"" value=""LIST_ID""/><Attribute name=""LookupFieldFilterId"" value=""FILTER_ID""/></Object>
    </Object>
  </Object>
</Object>";

        private readonly IRepository _repository = DataTestDatabase.AppRepository;
        private readonly string _id = Guid.NewGuid().ToString("N");

        private AlvovexForm SaveForm()
        {
            var security = new Dictionary<string, FormDefinitionSecurityDto>
            {
                ["F" + _id] = new FormDefinitionSecurityDto { ComponentSecurity = new CreateableSecurityInfoDto { IsCreateable = true } }
            };
            new FormDefinitionService(_repository).SaveForm(FormParser.Parse(FormXml.Replace("_ID", _id), security, "hash1"));
            return _repository.GetForm("F" + _id);
        }

        private AlvovexRecord SaveRecord(AlvovexForm form, string site, string due)
        {
            var record = _repository.NewRecord(form, null);
            foreach (var (fieldId, value) in new[] { ("SITE" + _id, site), ("DUE" + _id, due) })
            {
                var recordValue = _repository.GetRecordValue(record, _repository.GetFormField(fieldId));
                recordValue.Value = value;
                _repository.Update(recordValue);
            }
            return record;
        }

        [Fact]
        public void ParsedFormAndRecordValuesAreSavedReadBackAndDeleted()
        {
            var form = SaveForm();
            var record = SaveRecord(form, "North", "20240315");

            Assert.Equal(("Inspection", "hash1", true), (form.Name, form.Hash, form.IsCreatable));
            Assert.Equal(new[] { RoamFormFieldType.Text, RoamFormFieldType.Date, RoamFormFieldType.ComponentLookup },
                _repository.GetFields("F" + _id).Select(f => f.FieldType));
            var site = _repository.GetRecordValue(record, _repository.GetFormField("SITE" + _id));
            Assert.Equal(("North", true, true), (site.Value, site.IsDirty, site.CanWrite));

            _repository.DeleteSavedRecord(record);
            Assert.Null(_repository.GetRecordValue(record, site.Field).Value);
        }

        [Fact]
        public void ConditionIsEvaluatedAgainstTheStoredRecord()
        {
            var form = SaveForm();
            var record = SaveRecord(form, "North", null);

            Assert.True(_repository.IsConditionTrue(record.Id, Condition.FromXml(@"<Condition lhs=""bms_site"" op=""eq"" type=""text"" rhs=""north""/>")));
            Assert.False(_repository.IsConditionTrue(record.Id, Condition.FromXml(@"<Condition lhs=""bms_site"" op=""eq"" type=""text"" rhs=""South""/>")));

            // Comparing with another field by "in" gives the same answer for values held in memory.
            var sameSite = SaveRecord(form, "North", "north");
            var values = _repository.GetFields("F" + _id).Select(f => _repository.GetRecordValue(sameSite, f)).ToList();
            var attribute = Condition.FromXml(@"<Condition lhs=""bms_site"" op=""in"" type=""attrib"" rhs=""bms_due""/>");
            Assert.True(_repository.IsConditionTrue(sameSite.Id, attribute));
            Assert.True(_repository.IsConditionTrue(sameSite.Id, values, attribute));
        }

        [Fact]
        public void RecordIsSerialisedForUpload()
        {
            var form = SaveForm();
            var record = SaveRecord(form, "North", "20240315");
            IList<JProperty> subformRecords = new List<JProperty>();

            var json = (JObject) record.ToJsonThreadSafe(form, null, ref subformRecords, _repository, null).Value;

            Assert.Equal("North", (string) json["SITE" + _id]["value"]);
            Assert.Equal("P" + _id, (string) json["SITE" + _id]["pageId"]);
            Assert.Equal((1036399L << 32).ToString(), (string) json["DUE" + _id]["value"]);
        }

        [Fact]
        public void RepeatedFilterSyncKeepsOneDynamicChildAndCurrentObjectFilterRuns()
        {
            var form = SaveForm();
            var record = SaveRecord(form, "North", null);
            var condition = $@"<Condition lhs=""bms_FK_abcdefg_1"" op=""eq"" type=""object"" rhs="".FORMFIELD_SITE{_id}""/>";

            _repository.SetFilterCondition("FILTER" + _id, condition);
            _repository.SetFilterCondition("FILTER" + _id, condition);

            Assert.Single(_repository.GetDynamicChildFields(_repository.GetFormField("SITE" + _id)));
            var area = _repository.GetFormField("AREA" + _id);
            area.LookupFilterCondition = @"<Condition lhs=""ASSOCIATIVE_bms_FK_abcdefg_1"" op=""eq"" type=""object"" rhs="".CURRENT_OBJ_ID""/>";
            Assert.Empty(_repository.GetReferentialDataWithLocation(record.Id, area));
        }
    }
}
