/*
 * A fixed grid of three rows by two columns. It rebuilds its cells whenever its binding context
 * becomes a NewTaskGridModel. Each form gets a NewTaskCellView that is bound to that form and
 * given the model's tap callback.
 */
using System;
using System.Collections.Generic;
using Roam.Data.Model;
using Xamarin.Forms;

namespace Roam.View.Pages.NewTask
{
    public class NewTaskGridView : Grid
    {
        public NewTaskGridView()
        {
            RowSpacing = 20;
            ColumnSpacing = 20;
            Padding = new Thickness(20, 0, 20, 40);

            // Three rows times two columns gives six slots, the page size used by
            // NewTaskGridModel.
            for (var i = 0; i < 3; i++)
            {
                RowDefinitions.Add(new RowDefinition());
            }

            for(var i = 0; i < 2; i++)
            {
                ColumnDefinitions.Add(new ColumnDefinition());
            }
        }

        /// <summary>
        /// Fills the grid left to right, then top to bottom. For example, the fifth form (index 4)
        /// lands in column 0, row 2.
        /// </summary>
        private void CreateNewTaskGrid(IEnumerable<AlvovexForm> listOfTasks, Action<AlvovexForm> cellTappedAction)
        {
            var currentColumnIndex = 0;
            var currentRowIndex = 0;

            // Clearing first keeps cells from an earlier binding context out of the new layout.
            Children.Clear();

            foreach (var task in listOfTasks)
            {
                Children.Add(new NewTaskCellView(cellTappedAction){BindingContext =  task}, currentColumnIndex, currentRowIndex);
                currentColumnIndex++;
                if (currentColumnIndex == 2)
                {
                    currentColumnIndex = 0;
                    currentRowIndex++;
                }
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context type leaves the existing cells in place.
            if (BindingContext is NewTaskGridModel newTaskGridModel)
            {
                CreateNewTaskGrid(newTaskGridModel.TasksList, newTaskGridModel.CellTappedAction);
            }
        }
    }
}
