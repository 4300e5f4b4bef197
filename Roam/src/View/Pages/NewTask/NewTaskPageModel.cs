/*
 * Supplies the New Task page with pages of main forms. Each page feeds one NewTaskGridView. The
 * grids are rebuilt from the repository only when the local reference-data timestamp differs from
 * the one seen last. Tapping a form opens it modally.
 */
using System.Collections.Generic;
using System.Linq;
using Roam.Data.Model;
using Roam.Data;
using Roam.Utils;
using Roam.Services;

namespace Roam.View.Pages.NewTask
{
    public class NewTaskPageModel : BaseToolbarModel
    {
        private readonly IRepository _repository;
        private readonly INavigationService _navigationService;
        private IEnumerable<NewTaskGridModel> _newTaskGrids;
        /// <summary>
        /// Starts null, so the first check loads unless the repository also returns null.
        /// </summary>
        private System.DateTimeOffset? _lastDataUpdate;

        public IEnumerable<NewTaskGridModel> NewTaskGrids
        {
            get => _newTaskGrids;
            private set
            {
                // Lists are compared by reference, so each freshly built list raises a change.
                if (Equals(NewTaskGrids, value))
                {
                    return;
                }

                _newTaskGrids = value;
                OnPropertyChanged(nameof(NewTaskGrids));
            }
        }

        public NewTaskPageModel(IRepository repository, INavigationService navigationService, ILinkCountService linkCountService) : base(linkCountService)
        {
            _repository = repository;
            _navigationService = navigationService;
            Title = AppResources.NewTask;

            // Loads at construction; OnAppearing then reloads only after the reference data has
            // changed.
            UpdateNewTaskGrids();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            UpdateNewTaskGrids();
        }

        /// <summary>
        /// Update the main forms when the local data version changes.
        /// </summary>
        private void UpdateNewTaskGrids()
        {
            var lastReferenceDataUpdateLocalTime = _repository.GetLastReferenceDataUpdateLocalTime();
            // If both values are null, no forms are loaded and NewTaskGrids stays null.
            if (_lastDataUpdate != lastReferenceDataUpdateLocalTime)
            {
                _lastDataUpdate = lastReferenceDataUpdateLocalTime;
                var mainForms = _repository.GetMainForms().ToList();
                NewTaskGrids = NewTaskGridModel.GetListOfNewTaskGridModelsAccordingToGridDefinition(mainForms, HandleCellTapped);
            }
        }

        private void HandleCellTapped(AlvovexForm form)
        {
            // The form opens with whatever record is currently being edited for it, and without
            // animation. The push is not awaited.
            var record = form.GetCurrentlyEditedRecord();
            _navigationService.PushModalAsync(new FormPage(form, record), false);
        }
    }
}
