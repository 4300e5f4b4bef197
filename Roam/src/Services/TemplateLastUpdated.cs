using System;
using System.Globalization;
using Roam.Data;
using Roam.Data.Model;

namespace Roam.Services
{
    /// <summary>
    /// The times of the newest template modification and deletion downloaded so far, from which
    /// the next template request is built. A time never stored means everything is requested.
    /// </summary>
    public abstract class TemplateLastUpdated
    {
        private readonly IRepository _repository;
        private readonly RoamSetting _lastModifiedSetting;
        private readonly RoamSetting _lastDeletedSetting;
        private DateTime? _lastModified;
        private DateTime? _lastDeleted;

        protected TemplateLastUpdated(IRepository repository, RoamSetting lastModifiedSetting, RoamSetting lastDeletedSetting,
            DateTime? lastModified, DateTime? lastDeleted)
        {
            _repository = repository;
            _lastModifiedSetting = lastModifiedSetting;
            _lastDeletedSetting = lastDeletedSetting;
            _lastModified = lastModified;
            _lastDeleted = lastDeleted;
        }

        public bool AllModificationsRequired() => _lastModified == null;

        public bool AllDeletionsRequired() => _lastDeleted == null;

        /// <summary>
        /// Null when all modifications are required; otherwise the time in ISO 8601 form.
        /// </summary>
        public string ModificationsRequiredFrom() => Format(_lastModified);

        public string DeletionsRequiredFrom() => Format(_lastDeleted);

        public bool LocalDatesNotInitialised() => _lastModified == null && _lastDeleted == null;

        /// <summary>
        /// A null time keeps the one stored before.
        /// </summary>
        public void SetLastUpdated(DateTime? lastModified, DateTime? lastDeleted)
        {
            _lastModified = lastModified ?? _lastModified;
            _lastDeleted = lastDeleted ?? _lastDeleted;
            _repository.SaveSetting(_lastModifiedSetting, _lastModified);
            _repository.SaveSetting(_lastDeletedSetting, _lastDeleted);
        }

        private static string Format(DateTime? value) => value?.ToString("o", CultureInfo.InvariantCulture);
    }
}
