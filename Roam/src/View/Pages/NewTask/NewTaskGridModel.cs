/*
 * Splits a list of forms into pages of at most six, one NewTaskGridModel per page. Every page
 * shares the same tap callback.
 */
using Roam.Data.Model;
using Roam.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Roam.View.Pages.NewTask
{
    public class NewTaskGridModel
    {
        /// <summary>
        /// Each page holds at most six forms, which fills the three-by-two NewTaskGridView.
        /// </summary>
        public IEnumerable<AlvovexForm> TasksList { get; set; }
        public Action<AlvovexForm> CellTappedAction { get; }

        public NewTaskGridModel(IList<AlvovexForm> tasksList, Action<AlvovexForm> cellTappedAction)
        {
            TasksList = tasksList;
            CellTappedAction = cellTappedAction;
        }

        /// <summary>
        /// Page i skips i*6 forms and takes up to six. For example, with 14 forms page 2 skips 12
        /// and holds the last 2, if GetPageCount returns 3.
        /// </summary>
        public static IList<NewTaskGridModel> GetListOfNewTaskGridModelsAccordingToGridDefinition(List<AlvovexForm> tasks, Action<AlvovexForm> cellTappedAction)
        {
            // Must match the cell count of NewTaskGridView, which has 3 rows and 2 columns.
            const int gridMaximumCellSize = 6;

            var pageCount = MathUtils.GetPageCount(tasks.Count, gridMaximumCellSize);

            var gridList = new List<NewTaskGridModel>();
            for (var i = 0; i < pageCount; i++)
            {
                var gridModel = new NewTaskGridModel(tasks
                    .Skip(i * gridMaximumCellSize)
                    .Take(gridMaximumCellSize)
                    .ToList(),
                    cellTappedAction);
                gridList.Add(gridModel);
            }

            return gridList;
        }

    }
}
