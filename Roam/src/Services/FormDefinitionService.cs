/*
 * Writes a parsed form definition into the repository and returns the set of subform ids that its
 * fields refer to. The form row is inserted first, then each section, then every field of every
 * layout in that section. Before a field is inserted, PersistRelatedFieldData stores the data its
 * type needs and sets the field's Reference to point at it. Lookups and matrices that already
 * exist in the repository are reused by id, so several fields can share one record.
 */
using System.Collections.Generic;
using System.Linq;
using Roam.Data;
using Roam.Data.Model;
using Roam.MobileBpdParsers.DataTransferObjects;
using Roam.Utils;

namespace Roam.Services
{
    public class FormDefinitionService : IFormDefinitionService
    {
        private readonly IRepository _repository;

        public FormDefinitionService(IRepository repository)
        {
            _repository = repository;
        }

        public ISet<string> SaveForm(FormDto formDto)
        {
            // A HashSet keeps each subform id once, even when several fields name the same
            // subform.
            var subformFormIds = new HashSet<string>();
            var form = AlvovexForm.FromDto(formDto);
            // IconId becomes the form's own UniqueId when icon data is present, and null
            // otherwise.
            form.IconId = DecodeAndSaveIcon(form.UniqueId, formDto.Icon);
            form.DynamicLayouts = GetDynamicLayouts(formDto);
            _repository.Insert(form);

            foreach (var section in formDto.Sections)
            {
                var formSection = AlvovexFormSection.FromDto(section, form.UniqueId);
                _repository.Insert(formSection);

                foreach (var layout in section.Layouts)
                {
                    foreach (var field in layout.Fields)
                    {
                        var formField = AlvovexFormField.FromDto(field, formSection.UniqueId, layout.UniqueId);
                        // This must run before the insert below, because it sets
                        // formField.Reference and writes the related rows that Reference points
                        // to.
                        PersistRelatedFieldData(field, formField);
                        _repository.Insert(formField);

                        // Subform ids are collected from fields of every type, not only Subform
                        // fields.
                        if (field.SubformId.HasValue())
                        {
                            subformFormIds.Add(field.SubformId);
                        }
                    }
                }
            }

            return subformFormIds;
        }

        /// <summary>
        /// Joins the non-empty DynamicLayouts values of all lookup fields with commas. For example,
        /// two lookups with "A" and "B" give "A,B", and a form with no such lookups gives an empty
        /// string.
        /// </summary>
        private static string GetDynamicLayouts(FormDto formDto)
        {
            var dynamicLayouts = formDto.GetFields().Where(f => f.Lookup?.DynamicLayouts.HasValue() == true)
                .Select(f => f.Lookup.DynamicLayouts);
            return string.Join(",", dynamicLayouts);
        }

        /// <summary>
        /// The icon bytes are saved under the form id, so the returned id doubles as the icon key.
        /// </summary>
        private string DecodeAndSaveIcon(string formId, string iconData)
        {
            if (!iconData.HasValue())
                return null;

            var icon = iconData.FromBase64ToByteArray();
            _repository.SaveFormIcon(icon, formId);
            return formId;
        }

        /// <summary>
        /// Fills formField.Reference according to the field type. Types not listed here leave
        /// Reference as FromDto set it.
        /// </summary>
        private void PersistRelatedFieldData(FormFieldDto formFieldDto, AlvovexFormField formField)
        {
            switch (formField.FieldType)
            {
                case RoamFormFieldType.Lookup:
                case RoamFormFieldType.MultiLookup:
                    formField.Reference = PersistLookupData(formFieldDto.Lookup);
                    break;
                case RoamFormFieldType.Matrix:
                    formField.Reference = PersistMatrixData(formFieldDto.Matrix, formField.Name);
                    break;
                case RoamFormFieldType.Questionnaire:
                case RoamFormFieldType.QuestionnaireTemplatePicker:
                case RoamFormFieldType.Walkthrough:
                case RoamFormFieldType.WalkthroughTemplatePicker:
                    PersistTemplateBasedTemplateKeywords(formFieldDto.TemplateBasedTemplateKeywords, formField.UniqueId);
                    formField.Reference = formFieldDto.SubformId;
                    // With a related field, Reference takes the form "subformId,relatedFieldId",
                    // for example "S1,F7".
                    if (formFieldDto.RelatedFieldId.HasValue())
                    {
                        formField.Reference = $"{formField.Reference},{formFieldDto.RelatedFieldId}";
                    }
                    break;
                case RoamFormFieldType.Subform:
                    formField.Reference = formFieldDto.SubformId;
                    break;
                case RoamFormFieldType.Location:
                    PersistLocationFields(formFieldDto, formField);
                    break;
            }
        }

        /// <summary>
        /// The latitude, longitude and address of a location are kept in hidden fields of their own
        /// that refer to it, each named by its attribute id.
        /// </summary>
        private void PersistLocationFields(FormFieldDto formFieldDto, AlvovexFormField formField)
        {
            var parts = new[]
            {
                (RoamFormFieldType.LocationLatitude, formFieldDto.LocationLatitudeField),
                (RoamFormFieldType.LocationLongitude, formFieldDto.LocationLongitudeField),
                (RoamFormFieldType.LocationAddress, formFieldDto.LocationAddressField)
            };
            // Only the attributes that have a value produce a hidden field. InsertOrReplace keyed
            // on attributeId means saving the same form again overwrites these rows instead of
            // adding new ones.
            foreach (var (type, attributeId) in parts.Where(p => p.Item2.HasValue()))
            {
                _repository.InsertOrReplace(new AlvovexFormField
                {
                    UniqueId = attributeId,
                    Name = formField.Name,
                    Type = (int)type,
                    ComponentFieldId = attributeId,
                    Reference = formField.UniqueId,
                    SectionId = formField.SectionId,
                    LayoutId = formField.LayoutId,
                    IsCreatable = formField.IsCreatable,
                    Hidden = true
                });
            }
        }

        private string PersistLookupData(LookupDto lookupDto)
        {
            if (lookupDto == null)
                return null;

            // When a lookup with this id is already stored, it is returned as it is, and its
            // values are not inserted again.
            var lookup = _repository.GetLookup(lookupDto.UniqueId);
            if (lookup != null)
            {
                return lookup.UniqueId;
            }

            lookup = AlvovexLookup.FromDto(lookupDto);
            _repository.Insert(lookup);
            foreach (var lookupValueDto in lookupDto.LookupValues)
            {
                var lookupValue = AlvovexLookupValue.FromDto(lookupValueDto, lookup.UniqueId);
                _repository.Insert(lookupValue);
            }

            return lookup.UniqueId;
        }

        private string PersistMatrixData(MatrixDto matrixDto, string name)
        {
            if (matrixDto == null)
                return null;
            // The matrix is found by the ids of its first two axes, so the DTO needs at least two
            // axes.
            var axis = matrixDto.Axis.ToArray();
            var alvovexMatrix = _repository.GetMatrix(axis[0].UniqueId, axis[1].UniqueId);
            if (alvovexMatrix != null)
            {
                return alvovexMatrix.UniqueId;
            }

            alvovexMatrix = AlvovexMatrix.FromDto(matrixDto, name);
            _repository.Insert(alvovexMatrix);
            // Each axis is inserted before its values, because the values carry the axis UniqueId.
            foreach (var matrixAxisDto in axis)
            {
                var matrixAxis = AlvovexMatrixAxis.FromDto(matrixAxisDto, alvovexMatrix.UniqueId);
                _repository.Insert(matrixAxis);
                var values = matrixAxisDto.Values.Select(axisValueDto =>
                    AlvovexMatrixValue.FromDto(axisValueDto, matrixAxis.UniqueId));
                _repository.InsertAll(values);
            }

            // Results are inserted only when the matrix is new, after all axes and values.
            var results = matrixDto.Results.Select(AlvovexMatrixResult.FromDto);
            _repository.InsertAll(results);

            return alvovexMatrix.UniqueId;
        }

        private void PersistTemplateBasedTemplateKeywords(IEnumerable<TemplateBasedTemplateKeywordDto> templateKeywordDtos, string formFieldId)
        {
            // A null keyword list inserts nothing; an empty one passes an empty sequence to
            // InsertAll.
            if (templateKeywordDtos == null)
                return;

            var templateKeywords =
                templateKeywordDtos.Select(templateKeywordDto =>
                    AlvovexQuestionnaireTemplateKeyword.FromDto(templateKeywordDto, formFieldId));
            _repository.InsertAll(templateKeywords);
        }
    }
}
