/*
 * Drives an assignment list screen for one status tab. It reads the current AssignmentStatus's
 * assignments from the local database into DbAssignments, optionally syncs them with the remote
 * assignment service, and turns DbAssignments into date or postal-number groups in
 * AssignmentGroups for the view. OnLoadItems sets AssignmentStatus, and the API sync, filter, sort
 * sheet and grouping all read that status and the DbAssignments snapshot. Loading, refreshing and
 * filtering end in GroupAssignments, as does a valid sort choice, so DbAssignments must be
 * refreshed before grouping. Grouping without an explicit order falls back to a default chosen per
 * status.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Notifications;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Preferences;
using Pelsalio.Logistics.Apps.PickUp.Models;
using Pelsalio.Logistics.Apps.PickUp.Resources.Languages;
using Pelsalio.Logistics.Apps.PickUp.Services.Assignments;

using Microsoft.AppCenter.Crashes;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Pelsalio.Logistics.Apps.PickUp.ViewModels.Assignments
{
    public class AssignmentsViewModel : Shared.BaseViewModel
    {
        #region variables

        /// <summary>
        /// Compared with Assignment.Status in MapAssignmentToViewModel to pick the collected icon,
        /// colour and date.
        /// </summary>
        private const int CollectedStatus = 2;

        private LayoutState _currentState;
        private ObservableRangeCollection<AssignmentGroupViewModel> _assignmentGroups;
        private string _filter;

        /// <summary>
        /// Both services are resolved from DependencyService on every access rather than held in a
        /// field.
        /// </summary>
        IAssignmentService _assignmentService => DependencyService.Get<IAssignmentService>();
        IBarcodeService _barcodeService => DependencyService.Get<IBarcodeService>();

        /// <summary>
        /// Snapshot of the last local read for AssignmentStatus and a filter. It starts as an empty
        /// list so Any() and the LINQ queries work before the first load.
        /// </summary>
        internal IEnumerable<Assignment> DbAssignments = new List<Assignment>();
        /// <summary>
        /// Set only by OnLoadItems. It selects the database query, the API call, the last-call key,
        /// the sort sheet's options and the default grouping.
        /// </summary>
        internal TabAssignmentStatusEnum AssignmentStatus = TabAssignmentStatusEnum.Assigned;

        #endregion

        #region commands & properties

        public ICommand LoadItemsCommand { get; }
        public ICommand AssignmentTapped { get; }
        public ICommand ChangeSortOrderCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand FilterCommand { get; }
        public LayoutState CurrentState
        {
            get => _currentState;
            set => SetProperty(ref _currentState, value);
        }
        public ObservableRangeCollection<AssignmentGroupViewModel> AssignmentGroups
        {
            get => _assignmentGroups;
            set => SetProperty(ref _assignmentGroups, value);
        }
        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        #endregion

        #region constructors

        public AssignmentsViewModel()
        {
            AssignmentGroups = new ObservableRangeCollection<AssignmentGroupViewModel>();
            // Positional arguments are a !IsBusy canExecute, no exception callback, no return to
            // the captured context, and no overlapping executions.
            LoadItemsCommand = new AsyncCommand<TabAssignmentStatusEnum>(OnLoadItems, () => !IsBusy, null, false, false);
            // Overlapping executions are refused, so a second tap while navigation is pending does
            // not start another navigation.
            AssignmentTapped = new AsyncCommand<AssignmentItemViewModel>(OnAssignmentSelected, allowsMultipleExecutions: false);
            ChangeSortOrderCommand = new AsyncCommand(ChangeSortOrder);
            RefreshCommand = new AsyncCommand(OnRefresh, () => !IsBusy, null, false, false);
            FilterCommand = new AsyncCommand(OnFilterCommand, () => !IsBusy, null, false, false);
        }

        /// <summary>
        /// Rereads the local rows with the current Filter, then regroups with the status's default
        /// order. A sort picked earlier from the sheet is not reapplied here.
        /// </summary>
        private async Task OnFilterCommand()
        {
            await GetAssignmentsFromDatabase(Filter);
            await GroupAssignments();
        }

        #endregion

        #region methods

        /// <summary>
        /// Shows cached rows first, then syncs from the API only when needed, and finally groups
        /// whatever DbAssignments holds.
        /// </summary>
        private async Task OnLoadItems(TabAssignmentStatusEnum assignmentStatus)
        {
            IsBusy = true;
            try
            {
                CurrentState = LayoutState.Loading;
                AssignmentStatus = assignmentStatus;
                // The first read is unfiltered because the filter argument defaults to an empty
                // string.
                await GetAssignmentsFromDatabase();

                // If groups are already on screen, the loading state is dropped so that list stays
                // visible while the sync runs.
                if (AssignmentGroups.Any())
                { CurrentState = LayoutState.None; }

                // The API is skipped only when local rows exist and this status's call was
                // recorded less than an hour ago. For example, a last run 30 minutes before UtcNow
                // sets apiCallOk to false, while an empty local table always allows the call.
                bool apiCallOk = true;
                if(DbAssignments.Any())
                {
                    // The key names the status tab, so each tab has its own one-hour window; it
                    // must match the key written in GetAssignmentsFromApi.
                    string apiMethod = $"GetAssignmentsAsync?{Enum.GetName(typeof(TabAssignmentStatusEnum), assignmentStatus)}";
                    ApiExecution apiExecution = await App.Database.GetLastApiCall(apiMethod);
                    if(apiExecution is not null && apiExecution.LastRun > DateTime.UtcNow.AddHours(-1))
                    { apiCallOk = false; }
                }

                if (HasInternet && apiCallOk)
                {
                    await GetAssignmentsFromApi();
                    // GetAssignmentsFromApi already reloads with Filter, but this second read is
                    // unfiltered, so the grouped result here ignores Filter.
                    await GetAssignmentsFromDatabase();
                }

                await GroupAssignments();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                await ErrorNotification.ShowAsync();
            }
            // These lines sit after the catch, so the loading state and busy flag are reset
            // whether the load succeeded or the error was only reported.
            CurrentState = LayoutState.None;
            IsBusy = false;
        }

        /// <summary>
        /// Calls the API directly, without the HasInternet check or the one-hour limit used by
        /// OnLoadItems. The diff inside relies on DbAssignments already holding this status's local
        /// rows.
        /// </summary>
        private async Task OnRefresh()
        {
            IsBusy = true;

            await GetAssignmentsFromApi();
            await GroupAssignments();

            IsBusy = false;
        }

        /// <summary>
        /// Replaces DbAssignments wholesale with the rows for AssignmentStatus that match the
        /// filter.
        /// </summary>
        private async Task GetAssignmentsFromDatabase(string filter = "")
        {
            DbAssignments = await App.Database.GetAssignmentsAsync(AssignmentStatus, filter);
        }

        /// <summary>
        /// Syncs the local table with the API for AssignmentStatus. It removes rows the API no
        /// longer returns, inserts or updates the rest, and refreshes each row's scanned-bin count.
        /// Errors are tracked and shown, not rethrown.
        /// </summary>
        public async Task GetAssignmentsFromApi()
        {
            try
            {
                string apiMethod = $"GetAssignmentsAsync?{Enum.GetName(typeof(TabAssignmentStatusEnum), AssignmentStatus)}";

                IEnumerable<Assignment> apiAssignments = await _assignmentService.GetAssignmentsAsync(AssignmentStatus);
                // A null result skips the whole sync, and no last call is recorded. An empty list
                // counts as a real answer and leads to every local row of this status being
                // deleted below.
                if (apiAssignments is not null)
                {
                    // The service-level delete is skipped for the Collected tab. The local delete
                    // further down still runs for every status.
                    if (AssignmentStatus != TabAssignmentStatusEnum.Collected)
                    {
                        // Lazy query: it is evaluated during the foreach against the DbAssignments
                        // snapshot, which does not change until the final reload.
                        IEnumerable<Assignment> assignmentsToDelete = DbAssignments.Where(dbAssignment => !apiAssignments.Any(apiAssignment => apiAssignment.Id == dbAssignment.Id));

                        foreach (Assignment assignmentToDelete in assignmentsToDelete)
                        { await _assignmentService.DeleteAssignmentAsync(assignmentToDelete.Id); }
                    }

                    // Written before the upserts, so the one-hour window starts even if a later
                    // insert or update throws.
                    await App.Database.AddLastApiCall(apiMethod);

                    foreach (Assignment assignment in apiAssignments)
                    {
                        // If the assignment is new, insert it.
                        // Otherwise update it.
                        if (!DbAssignments.Any(a => a.Id == assignment.Id))
                        { await App.Database.AddAssignmentAsync(assignment); }
                        else
                        { await App.Database.UpdateAssignmentAsync(assignment); }
                        
                        // The scanned count is the number of barcodes stored for the assignment.
                        // For example, 3 barcodes give NumberOfBinsScanned 3, and a null result
                        // gives 0.
                        IEnumerable<Barcode> barcodesByAssignment = await _barcodeService.GetBarcodesByAssignmentIdAsync(assignment.Id);
                        assignment.NumberOfBinsScanned = barcodesByAssignment is null ? 0 : barcodesByAssignment.Count();
                        // The assignment is updated again to get the true value for the barcodes as these are asynchronous.
                        await App.Database.UpdateAssignmentAsync(assignment);
                    }

                    // Removes local rows whose Id is absent from the API list. With an empty API
                    // list every row in the snapshot is deleted.
                    foreach (Assignment assignment in DbAssignments)
                    {
                        if (!apiAssignments.Any(a => a.Id == assignment.Id))
                        { await App.Database.DeleteAssignmentAsync(assignment.Id); }
                    }

                    // DbAssignments is reloaded, with the user's filter, so callers that group
                    // next see the inserted, updated and removed rows.
                    await GetAssignmentsFromDatabase(Filter);
                }
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                await ErrorNotification.ShowAsync();
            }
        }

        /// <summary>
        /// A null item is ignored. Name is escaped so characters such as '&amp;' or '=' cannot
        /// split the query string, for example "A&amp;B" becomes "A%26B".
        /// </summary>
        public async Task OnAssignmentSelected(AssignmentItemViewModel arg)
        {
            if (arg is null)
            { return; }

            await Shell.Current.GoToAsync($"AssignmentDetailPage?Id={arg.Id}&Name={Uri.EscapeDataString(arg.Name)}");
        }

        /// <summary>
        /// The Collected tab offers collected-date options instead of pickup-date options, while
        /// other tabs do the reverse. Order-date and postal-number options appear on every tab.
        /// </summary>
        public async Task ChangeSortOrder()
        {
            string selection = await Application.Current.MainPage.DisplayActionSheet(AppResources.SortText,
                                                                                     AppResources.CancelText,
                                                                                     null,
                                                                                     AssignmentStatus == TabAssignmentStatusEnum.Collected ? AppResources.CollectedDateDescendingText : null,
                                                                                     AssignmentStatus == TabAssignmentStatusEnum.Collected ? AppResources.CollectedDateAscendingText : null,
                                                                                     AppResources.OrderDateDescendingText,
                                                                                     AppResources.OrderDateAscendingText,
                                                                                     AssignmentStatus != TabAssignmentStatusEnum.Collected ? AppResources.PickUpDateDescendingText : null,
                                                                                     AssignmentStatus != TabAssignmentStatusEnum.Collected ? AppResources.PickUpDateAscendingText : null,
                                                                                     AppResources.PostalNumberAscendingText,
                                                                                     AppResources.PostalNumberDescendingText
                                                                                    );

            // Maps the localized button text back to a sort order. The eight texts must be
            // distinct, because the initializer adds each key and a duplicate key throws.
            Dictionary<string, SortOrderEnum> sortOrders = new()
            {
                { AppResources.CollectedDateDescendingText, SortOrderEnum.CollectedDateDescending },
                { AppResources.CollectedDateAscendingText, SortOrderEnum.CollectedDateAscending },
                { AppResources.OrderDateDescendingText, SortOrderEnum.OrderDateDescending },
                { AppResources.OrderDateAscendingText, SortOrderEnum.OrderDateAscending },
                { AppResources.PickUpDateDescendingText, SortOrderEnum.PickUpDateDescending },
                { AppResources.PickUpDateAscendingText, SortOrderEnum.PickUpDateAscending },
                { AppResources.PostalNumberAscendingText, SortOrderEnum.PostalNumberAscending },
                { AppResources.PostalNumberDescendingText, SortOrderEnum.PostalNumberDescending },
            };

            // Cancel, a dismissed sheet (null) or any text not in the map leaves the current
            // grouping unchanged.
            if (selection != null && sortOrders.ContainsKey(selection))
            { await GroupAssignments(sortOrders[selection]); }
        }

        /// <summary>
        /// Builds the group list from DbAssignments. It sorts, keeps at most
        /// Settings.MaxAssignments rows in total, and groups by a display key, so a cap of 50 with
        /// 80 rows groups only the first 50 in sort order.
        /// </summary>
        internal async Task GroupAssignments(SortOrderEnum? sortOrder = default)
        {
            IEnumerable<IGrouping<string, Assignment>> sortedEnumerable = null;
            string description = string.Empty;
            
            // With no explicit order, Collected defaults to collected date descending and Open to
            // order date descending. Any other status stays null and takes the else branch below,
            // which sorts by planned pickup date descending.
            if(!sortOrder.HasValue)
            {
                if (AssignmentStatus == TabAssignmentStatusEnum.Collected)
                { sortOrder = SortOrderEnum.CollectedDateDescending; }
                else if (AssignmentStatus == TabAssignmentStatusEnum.Open)
                { sortOrder = SortOrderEnum.OrderDateDescending; }
            }

            if (sortOrder.HasValue)
            {
                switch (sortOrder)
                {
                    case SortOrderEnum.PickUpDateAscending:
                        description = AppResources.PickUpDateText;
                        // Rows without a planned pickup date are dropped before sorting, so they
                        // never appear under this order. The null branch in the key is therefore
                        // never taken.
                        sortedEnumerable = DbAssignments.Where(a => a.PlannedPickupDate.HasValue)
                                                        .OrderBy(a => a.PlannedPickupDate)
                                                        .Take(Settings.MaxAssignments)
                                                        .GroupBy(a => a.PlannedPickupDate.HasValue ? a.PlannedPickupDate.Value.ToString("dd.MM.yyyy") : null);
                        break;

                    case SortOrderEnum.PostalNumberAscending:
                        description = AppResources.PostalNumberText;
                        // Sorting and group keys use PostalNo padded to four characters. For
                        // example, "123" is shown as "0123".
                        sortedEnumerable = DbAssignments.OrderBy(a => a.PostalNo.PadLeft(4, '0')).Take(Settings.MaxAssignments).GroupBy(a => a.PostalNo.PadLeft(4, '0'));
                        break;

                    case SortOrderEnum.PostalNumberDescending:
                        description = AppResources.PostalNumberText;
                        sortedEnumerable = DbAssignments.OrderByDescending(a => a.PostalNo.PadLeft(4, '0')).Take(Settings.MaxAssignments).GroupBy(a => a.PostalNo.PadLeft(4, '0'));
                        break;

                    case SortOrderEnum.CollectedDateDescending:
                        description = AppResources.CollectedDateText;
                        // Only rows with a PickupDate are kept. GroupBy keeps the groups in the
                        // order their keys first appear, so groups run newest day first.
                        sortedEnumerable = DbAssignments.Where(a => a.PickupDate.HasValue)
                                                        .OrderByDescending(a => a.PickupDate)
                                                        .Take(Settings.MaxAssignments)
                                                        .GroupBy(a => a.PickupDate.HasValue ? a.PickupDate.Value.ToString("dd.MM.yyyy") : null);
                        break;

                    case SortOrderEnum.CollectedDateAscending:
                        description = AppResources.CollectedDateText;
                        sortedEnumerable = DbAssignments.Where(a => a.PickupDate.HasValue)
                                                        .OrderBy(a => a.PickupDate)
                                                        .Take(Settings.MaxAssignments)
                                                        .GroupBy(a => a.PickupDate.HasValue ? a.PickupDate.Value.ToString("dd.MM.yyyy") : null);
                        break;

                    case SortOrderEnum.OrderDateDescending:
                        description = AppResources.OrderDateText;
                        // Keys are the day, month and year with literal dots. Rows with different
                        // times on the same day share one group, ordered by the full OrderDate
                        // inside it.
                        sortedEnumerable = DbAssignments.OrderByDescending(a => a.OrderDate)
                                                        .Take(Settings.MaxAssignments)
                                                        .GroupBy(a => a.OrderDate.ToString("dd.MM.yyyy"));
                        break;

                    case SortOrderEnum.OrderDateAscending:
                        description = AppResources.OrderDateText;
                        sortedEnumerable = DbAssignments.OrderBy(a => a.OrderDate)
                                                        .Take(Settings.MaxAssignments)
                                                        .GroupBy(a => a.OrderDate.ToString("dd.MM.yyyy"));
                        break;

                    // Also handles PickUpDateDescending, which has no case of its own and matches
                    // the null-order fallback below.
                    default:
                        description = AppResources.PickUpDateText;
                        sortedEnumerable = DbAssignments.Where(a => a.PlannedPickupDate.HasValue)
                                                        .OrderByDescending(a => a.PlannedPickupDate)
                                                        .Take(Settings.MaxAssignments)
                                                        .GroupBy(a => a.PlannedPickupDate.HasValue ? a.PlannedPickupDate.Value.ToString("dd.MM.yyyy") : null);
                        break;
                }
            }
            else
            {
                description = AppResources.PickUpDateText;
                sortedEnumerable = DbAssignments.Where(a => a.PlannedPickupDate.HasValue)
                                                .OrderByDescending(a => a.PlannedPickupDate)
                                                .Take(Settings.MaxAssignments)
                                                .GroupBy(a => a.PlannedPickupDate.HasValue ? a.PlannedPickupDate.Value.ToString("dd.MM.yyyy") : null);
            }

            List<AssignmentGroupViewModel> tempAssignmentGroups = new();

            foreach (IGrouping<string, Assignment> grouping in sortedEnumerable)
            {
                List<AssignmentItemViewModel> assignmentCards = new();

                foreach (Assignment assignment in grouping)
                {
                    AssignmentItemViewModel assignmentItemModel = MapAssignmentToViewModel(assignment);
                    assignmentCards.Add(assignmentItemModel);
                }
                // The header joins the order's label and the key, for example the postal label
                // followed by ": 0123".
                tempAssignmentGroups.Add(new AssignmentGroupViewModel($"{description}: {grouping.Key}", assignmentCards));
            }

            // When both the old and the new lists are empty, the UI update is skipped, so no
            // needless Clear notification is raised.
            if (AssignmentGroups.Any() || tempAssignmentGroups.Any())
            {
                // The update is queued to the UI thread, because the commands do not return to the
                // captured context. The method can therefore return before the view has changed.
                Device.BeginInvokeOnMainThread(() =>
                {
                    AssignmentGroups.Clear();
                    AssignmentGroups.AddRange(tempAssignmentGroups, NotifyCollectionChangedAction.Add);
                });
            }

            // Nothing else is awaited, so this only satisfies the async signature.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Chooses the icon and colour from the status and the counts. Collected with scans gives
        /// the first glyph. Not collected with scans or bags without barcode gives the second
        /// glyph. All other cases, including collected with no scans, give the third glyph.
        /// </summary>
        internal static AssignmentItemViewModel MapAssignmentToViewModel(Assignment assignment)
        {
            string glypIcon;
            if(assignment.Status == CollectedStatus && assignment.NumberOfBinsScanned > 0)
            { glypIcon = "&#xf058;"; }
            else if (assignment.Status != CollectedStatus && (assignment.NumberOfBinsScanned > 0 || assignment.NumberOfBagsWithoutBarcode > 0))
            { glypIcon = "&#xf192;"; }
            else
            { glypIcon = "&#xf111;"; }

            Color iconColor;
            // Colour rules differ from the icon rules: any collected row is green. For example,
            // Status 2 with 0 scans gets the third glyph but the GreenColor resource, while
            // another status with 0 scans and 2 bags gets the second glyph in YellowColor.
            if(assignment.Status == CollectedStatus)
            { iconColor = (Color)Application.Current.Resources["GreenColor"]; }
            else if (assignment.NumberOfBinsScanned + assignment.NumberOfBagsWithoutBarcode > 0)
            { iconColor = (Color)Application.Current.Resources["YellowColor"]; }
            else
            { iconColor = (Color)Application.Current.Resources["TextColor"]; }

            // The shown PickupDate is the actual date when collected and the planned date
            // otherwise, with default(DateTime) when missing. The scanned figure adds bags without
            // barcode, so 3 scans plus 2 bags show as 5.
            return new AssignmentItemViewModel
            {
                Id = assignment.Id,
                Name = assignment.StoreName,
                Address = assignment.Address,
                PostalNo = assignment.PostalNo.PadLeft(4, '0'),
                PostalAddress = assignment.PostalAddress,
                HasComment = !string.IsNullOrWhiteSpace(assignment.OrderInfo),
                GlypIcon = glypIcon,
                IconColor = iconColor,
                PickupDate = assignment.Status == CollectedStatus ? assignment.PickupDate.GetValueOrDefault() : assignment.PlannedPickupDate.GetValueOrDefault(),
                NumberOfBins = assignment.NumberOfBins,
                NumberOfBinsScanned = assignment.NumberOfBinsScanned + assignment.NumberOfBagsWithoutBarcode
            };
        }
        #endregion

    }
}
