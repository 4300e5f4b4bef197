/*
 * Abstract base for field views that wrap a FieldContainer as their content. It republishes the
 * container's bindable properties under this type and adds label and focus properties of its own.
 * When a derived type hands its container to SetContent, the container's properties are bound to
 * these by name. Each CLR wrapper reads and writes through GetValue and SetValue and skips the
 * write when the value is unchanged, while ControlAutomationId forwards to the automation id of
 * the container's Element.
 */
using System;
using Xamarin.Forms;
using Roam.Utils;
using System.Windows.Input;

namespace Roam.View.Pages.Fields
{
    public abstract class BaseFieldContent : ContentView
    {
        /// <summary>
        /// Each property here is produced by Copy from the FieldContainer property of the same
        /// name. SetFieldContainer later binds that FieldContainer property to the path named after
        /// the matching wrapper below.
        /// </summary>
        public static BindableProperty ShowRequiredIndicatorProperty = FieldContainer.ShowRequiredIndicatorProperty.Copy<BaseFieldContent>();
        public static BindableProperty ShowValidationErrorProperty = FieldContainer.ShowValidationErrorProperty.Copy<BaseFieldContent>();
        public static BindableProperty ValidationErrorMessageProperty = FieldContainer.ValidationErrorMessageProperty.Copy<BaseFieldContent>();
        public static BindableProperty ReadOnlyValueProperty = FieldContainer.ReadOnlyValueProperty.Copy<BaseFieldContent>();
        public static BindableProperty IconTappedCommandProperty = FieldContainer.IconTappedCommandProperty.Copy<BaseFieldContent>();
        public static BindableProperty IconProperty = FieldContainer.IconProperty.Copy<BaseFieldContent>();
        public static BindableProperty IconSizeProperty = FieldContainer.IconSizeProperty.Copy<BaseFieldContent>();
        public static BindableProperty TappedCommandProperty = FieldContainer.TappedCommandProperty.Copy<BaseFieldContent>();
        public static BindableProperty ReadOnlyTappedCommandProperty = FieldContainer.ReadOnlyTappedCommandProperty.Copy<BaseFieldContent>();
        public static BindableProperty IsActiveInReadOnlyModeProperty = FieldContainer.IsActiveInReadOnlyModeProperty.Copy<BaseFieldContent>();

        /// <summary>
        /// Null until SetFieldContainer runs; ControlAutomationId depends on it.
        /// </summary>
        private FieldContainer _fieldContainer;

        /// <summary>
        /// Reads and writes the AutomationId of the container's Element, not a bindable property.
        /// Before a container is set, or while it has no Element, the getter returns null. In that
        /// state the setter stores nothing but still raises PropertyChanged, unless the value is
        /// null.
        /// </summary>
        public string ControlAutomationId
        {
            get { return _fieldContainer?.Element?.AutomationId; }
            set
            {
                if (string.Equals(ControlAutomationId, value)) return;

                if (_fieldContainer?.Element != null)
                {
                    _fieldContainer.Element.AutomationId = value;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each wrapper compares with the current value first and returns early on a match, so a
        /// repeated value causes no SetValue and no PropertyChanged. Strings use ordinal
        /// string.Equals, so null and an empty string count as different.
        /// </summary>
        public bool ShowRequiredIndicator
        {
            get { return (bool)GetValue(ShowRequiredIndicatorProperty); }
            set
            {
                if (ShowRequiredIndicator == value) return;
                SetValue(ShowRequiredIndicatorProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ShowValidationError
        {
            get { return (bool)GetValue(ShowValidationErrorProperty); }
            set
            {
                if (ShowValidationError == value) return;
                SetValue(ShowValidationErrorProperty, value);
                OnPropertyChanged();
            }
        }

        public string ValidationErrorMessage
        {
            get { return (string)GetValue(ValidationErrorMessageProperty); }
            set
            {
                if (string.Equals(ValidationErrorMessage, value)) return;
                SetValue(ValidationErrorMessageProperty, value);
                OnPropertyChanged();
            }
        }

        public string ReadOnlyValue
        {
            get { return (string)GetValue(ReadOnlyValueProperty); }
            set
            {
                if (string.Equals(ReadOnlyValue, value)) return;
                SetValue(ReadOnlyValueProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// LabelText, UnfocusedCommand and FocusedCommand use properties registered directly on
        /// this type further down, not copies from FieldContainer, and SetFieldContainer does not
        /// bind them.
        /// </summary>
        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set
            {
                if (string.Equals(LabelText, value)) return;
                SetValue(LabelTextProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand UnfocusedCommand
        {
            get { return (ICommand)GetValue(UnfocusedCommandProperty); }
            set
            {
                if (Equals(UnfocusedCommand, value)) return;
                SetValue(UnfocusedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand FocusedCommand
        {
            get { return (ICommand)GetValue(FocusedCommandProperty); }
            set
            {
                if (Equals(FocusedCommand, value)) return;
                SetValue(FocusedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand IconTappedCommand
        {
            get { return (ICommand)GetValue(IconTappedCommandProperty); }
            set
            {
                if (Equals(IconTappedCommand, value)) return;
                SetValue(IconTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set
            {
                if (string.Equals(Icon, value)) return;
                SetValue(IconProperty, value);
                OnPropertyChanged();
            }
        }

        public int IconSize
        {
            // The getter unboxes to int, so the value stored under IconSizeProperty has to be an
            // int.
            get { return (int)GetValue(IconSizeProperty); }
            set
            {
                if (IconSize == value) return;
                SetValue(IconSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set
            {
                if (Equals(TappedCommand, value)) return;
                SetValue(TappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand ReadOnlyTappedCommand
        {
            get { return (ICommand)GetValue(ReadOnlyTappedCommandProperty); }
            set
            {
                if (Equals(ReadOnlyTappedCommand, value)) return;
                SetValue(ReadOnlyTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsActiveInReadOnlyMode
        {
            get { return (bool)GetValue(IsActiveInReadOnlyModeProperty); }
            set
            {
                if (IsActiveInReadOnlyMode == value) return;
                SetValue(IsActiveInReadOnlyModeProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Registered with a null default and one-way binding mode, with BaseFieldContent as owner.
        /// </summary>
        public static BindableProperty LabelTextProperty =
            BindableProperty.Create("LabelText", typeof(string), typeof(BaseFieldContent), null, BindingMode.OneWay);

        public static BindableProperty UnfocusedCommandProperty =
            BindableProperty.Create("UnfocusedCommand", typeof(ICommand), typeof(BaseFieldContent), null, BindingMode.OneWay);

        public static BindableProperty FocusedCommandProperty = 
            BindableProperty.Create("FocusedCommand", typeof(ICommand), typeof(BaseFieldContent), null, BindingMode.OneWay);
        

        /// <summary>
        /// Binds ten FieldContainer properties, each to the path named after the matching property
        /// of this class. The result of the Bind chain is kept for ControlAutomationId.
        /// </summary>
        protected void SetFieldContainer(FieldContainer fieldContainer)
        {         
            _fieldContainer = fieldContainer
                .Bind(FieldContainer.ShowRequiredIndicatorProperty, nameof(ShowRequiredIndicator))
                .Bind(FieldContainer.ShowValidationErrorProperty, nameof(ShowValidationError))
                .Bind(FieldContainer.ValidationErrorMessageProperty, nameof(ValidationErrorMessage))
                .Bind(FieldContainer.ReadOnlyValueProperty, nameof(ReadOnlyValue))
                .Bind(FieldContainer.IconTappedCommandProperty, nameof(IconTappedCommand))
                .Bind(FieldContainer.IconProperty, nameof(Icon))
                .Bind(FieldContainer.IconSizeProperty, nameof(IconSize))
                .Bind(FieldContainer.TappedCommandProperty, nameof(TappedCommand))
                .Bind(FieldContainer.ReadOnlyTappedCommandProperty, nameof(ReadOnlyTappedCommand))
                .Bind(FieldContainer.IsActiveInReadOnlyModeProperty, nameof(IsActiveInReadOnlyMode));
        }

        /// <summary>
        /// To be used by inheritors. Because constructors are not inherited, SetContent helper method
        /// allows us to populate Content properly whilst keeping this class abstract.
        /// </summary>
        protected void SetContent(FieldContainer fieldContainer)
        {
            // Bindings are attached before the container becomes Content, so they are in place
            // when it joins this view's tree. Calling this again binds the new container and
            // replaces the content.
            SetFieldContainer(fieldContainer);

            Content = fieldContainer;
        }
    }
}
