/*
 * Shows one form as a tappable tile, and a tap passes that form to the caller's callback. The
 * constructor first styles the frame. It then wraps the callback in a debounced command and builds
 * a two-row grid whose image and label bind to the form's Icon and Name. Finally it attaches a tap
 * recognizer that runs the command.
 */
using System;
using System.Windows.Input;
using Roam.Data.Model;
using Roam.Styles;
using Roam.Utils;
using Roam.View.Controls;
using Xamarin.Forms;

namespace Roam.View.Pages.NewTask
{
    /// <summary>
    /// Rounded tile showing one form's icon and name; the binding context must be a AlvovexForm.
    /// </summary>
    public class NewTaskCellView : Frame
    {
        private ICommand _tappedCommand;
        public ICommand TappedCommand
        {
            get => _tappedCommand;
            set
            {
                // Assigning the same command again, or null over null, raises no PropertyChanged.
                if (Equals(_tappedCommand, value))
                {
                    return;
                }

                _tappedCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The cellTappedAction callback receives whatever form is bound to the tile at tap time,
        /// and it may be null.
        /// </summary>
        public NewTaskCellView(Action<AlvovexForm> cellTappedAction)
        {
            Padding = 0;
            HasShadow = false;
            CornerRadius = 10;
            BorderColor = Carousel.BorderColor;
            BackgroundColor = Carousel.TileBackgroundColor;
            // Debounced so that rapid taps open the form only once; the completion source
            // re-enables it.
            TappedCommand = new DebouncedCommand(tcs =>
            {
                // When cellTappedAction is null, nothing opens but the completion source is still
                // set below. Any binding context other than null or an AlvovexForm makes the cast
                // throw.
                cellTappedAction?.Invoke((AlvovexForm) BindingContext);
                // The result is set as soon as the callback returns, so any asynchronous work the
                // callback starts is not waited for.
                tcs.SetResult(true);
            });

            // Two equal star rows split the height evenly, with the icon in row 0 by default and
            // the name in row 1.
            var cellContent = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(0.5, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.5, GridUnitType.Star)}
                },
                RowSpacing = 5,
                Padding = new Thickness(15, 25, 15, 10),
                Children =
                {
                    new Image
                    {
                        // The icon is scaled to fit row 0 without cropping or distortion.
                        Aspect = Aspect.AspectFit,
                        VerticalOptions = LayoutOptions.Fill
                    }
                    .Bind(Image.SourceProperty, "Icon"),
                    new CustomLabel
                    {
                        TextColor = CellStyles.FieldValueTextColor,
                        FontFamily = Font.RobotoFont.Regular,
                        FontSize = CellStyles.FieldValueFontSize,
                        MaxLines = 2,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                    .Bind(Label.TextProperty, "Name")
                    .SetGridRow(1)
                }
            };

            // The recognizer captures the command created above, so assigning TappedCommand later
            // does not change what a tap runs.
            cellContent.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = TappedCommand,
                NumberOfTapsRequired = 1
            });

            // Because the frame has zero padding, the grid fills the tile and the whole tile
            // responds to taps.
            Content = cellContent;
        }
    }
}
