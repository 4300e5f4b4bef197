/*
 * Base view model for one search field: it keeps the form field and exposes its name, plus an icon
 * and icon size that raise change notifications. Subclasses supply the criteria list, view type
 * and clearing, from which this class derives whether a value is set and a text summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Roam.Data.Model;

namespace Roam.View.Pages.RecordSearchPage.SearchFields
{
  public abstract class BaseSearchFieldModel : ISearchFieldModel, INotifyPropertyChanged
  {
    protected readonly AlvovexFormField FormField;

    private string _fieldIcon;
    private double _fieldIconSize;

    public abstract IList<BaseSearchCriteriaModel> CriteriaList { get; }
    public string FieldName { get; }

    public string FieldIcon
    {
      get => _fieldIcon;
      set
      {
        // Returning early on an equal value means unchanged assignments raise no PropertyChanged.
        if (string.Equals(_fieldIcon, value)) return;
        _fieldIcon = value;
        OnPropertyChanged(nameof(FieldIcon));
      }
    }

    public double FieldIconSize
    {
      get => _fieldIconSize;
      set
      {
        if (_fieldIconSize == value) return;
        _fieldIconSize = value;
        OnPropertyChanged(nameof(FieldIconSize));
      }
    }

    public string ComponentFieldId => FormField.ComponentFieldId;

    public abstract Type ViewType { get; }

    /// <summary>
    /// A null list or null entries give false; "== true" turns the null from "?." into false.
    /// </summary>
    public bool ValueIsSet => CriteriaList?.Any(c => c?.QueryValue != null) == true;

    /// <summary>
    /// For criteria with values "a", null, "b" this yields "a, b"; a null list yields an empty
    /// string.
    /// </summary>
    public virtual string SelectedValueDescription =>
      string.Join(", ", CriteriaList?.Where(c => c?.QueryValue != null).Select(c => c.QueryValue) ?? Enumerable.Empty<string>());

    /// <summary>
    /// Each read builds a new Command around ClearValue.
    /// </summary>
    public ICommand ClearValueCommand => new Xamarin.Forms.Command(ClearValue);

    /// <summary>
    /// Empties what was entered, so the field adds no criteria.
    /// </summary>
    protected abstract void ClearValue();

    protected BaseSearchFieldModel(AlvovexFormField formField, string fieldIcon = null, int fieldIconSize = 22)
    {
      FormField = formField;
      // formField.Name is read here, so a null formField throws.
      FieldName = formField.Name;
      FieldIcon = fieldIcon;
      FieldIconSize = fieldIconSize;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
