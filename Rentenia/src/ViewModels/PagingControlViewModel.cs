/*
 * Keeps the current page number and page count for a list shown 8 items per page. Every navigation
 * call goes through TryJumpTo, which drops calls that the debounce helper refuses, changes the
 * page, and asks the recipient to refresh. If the recipient reports failure, the old page is put
 * back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Rentenia.Utility;
using System;
using System.Threading.Tasks;

namespace Rentenia.ViewModels
{
    public partial class PagingControlViewModel : ObservableObject
    {
        private int _pageCount = 1;

        public const int ItemPerPage = 8;

        /// <summary>
        /// The number of items to skip, for example page 3 gives (3 - 1) * 8 = 16.
        /// </summary>
        public int Offset => (CurrentPage - 1) * ItemPerPage;

        public int PageCount { get => _pageCount; private set => SetProperty(ref _pageCount, value); }

        private int _currentPage = 1;

        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                // Clamping means Next on the last page or Previous on page 1 stays on the same
                // page.
                var newValue = Math.Clamp(value, 1, PageCount);
                SetProperty(ref _currentPage, newValue);
            }
        }

        private bool _processing = false;

        public bool Processing { get => _processing; private set => SetProperty(ref _processing, value); }

        private IPagingControlRecipient? _recipient;

        public void SetRecipient(IPagingControlRecipient recipient)
        {
            _recipient = recipient;
        }

        private readonly DebounceHelper _jumpDebounceHelper = new(TimeSpan.FromSeconds(0.5));

        public void SetItemNumber(int n)
        { PageCount = Math.Max(1, 1 + (n - 1) / ItemPerPage); /* Round up */ }

        private async Task TryJumpTo(int n)
        {
            if (!_jumpDebounceHelper.TryFire())
                return;

            Processing = true;
            var oldValue = CurrentPage;
            CurrentPage = n;
            // With no recipient the new page is kept. Because of ConfigureAwait(false), the
            // rollback and the Processing reset may run off the caller's synchronization context.
            if (_recipient is not null && !await _recipient.Refresh().ConfigureAwait(false))
                CurrentPage = oldValue;

            Processing = false;
        }

        public Task First() => TryJumpTo(1);

        public Task Previous() => TryJumpTo(CurrentPage - 1);

        public Task Next() => TryJumpTo(CurrentPage + 1);

        public Task Last() => TryJumpTo(PageCount);

        public Task Refresh() => TryJumpTo(CurrentPage);
    }
}
