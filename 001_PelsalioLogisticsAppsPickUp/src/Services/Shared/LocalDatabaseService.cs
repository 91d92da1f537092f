/*
 * Keeps the app's offline data in a local SQLite file: assignments, scanned barcodes, products,
 * barcode rules and a log of API call times. The constructor opens the connection and blocks until
 * CreateTablesAsync has run. That method wipes the file on the first launch of a new app version,
 * then creates any missing tables with their indexes. After that, each method is a query or write
 * on the one shared async connection. The product and rule setters replace the whole table, while
 * barcode writes use insert-or-replace on the primary key.
 */
using Pelsalio.Logistics.Apps.PickUp.Helpers.Enums;
using Pelsalio.Logistics.Apps.PickUp.Helpers.Preferences;
using Pelsalio.Logistics.Apps.PickUp.Models;

using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;

namespace Pelsalio.Logistics.Apps.PickUp.Services.Shared
{
    public class LocalDatabaseService : ILocalDatabaseService
    {
        /// <summary>
        /// Single connection shared by every member, opened on the path in Settings.LocalDatabase.
        /// </summary>
        private readonly SQLiteAsyncConnection _database;

        public LocalDatabaseService()
        {
            // The second argument makes sqlite-net store DateTime values as ticks, so date
            // comparisons in queries compare integers.
            _database = new SQLiteAsyncConnection(Settings.LocalDatabase, true);

            // Blocks the constructor until setup finishes, so no query runs before the tables
            // exist. Running it through Task.Run keeps the awaits off the caller's synchronization
            // context, which a direct Wait on the UI thread could deadlock on.
            Task.Run(() => CreateTablesAsync()).Wait();
        }

        /// <summary>
        /// CreateTableAsync reports Created only when it has just made the table, so each index
        /// block runs only for a new table, for example after the file was deleted.
        /// </summary>
        public async Task CreateTablesAsync()
        {
            // On the first launch after an install or update, the old file is removed so the
            // tables are rebuilt from the current model classes rather than kept in an older
            // layout.
            if (VersionTracking.IsFirstLaunchForCurrentVersion)
            {
                await DeleteDbAsync();
            }

            var result = await _database.CreateTableAsync<Assignment>();

            if (result == CreateTableResult.Created)
            {
                await _database.CreateIndexAsync<Assignment>(a => a.Id);
                await _database.CreateIndexAsync<Assignment>(a => a.Status);
            }

            await _database.CreateTableAsync<ApiExecution>();

            result = await _database.CreateTableAsync<Barcode>();

            if (result == CreateTableResult.Created)
            {
                await _database.CreateIndexAsync<Barcode>(b => b.BarCode);
                await _database.CreateIndexAsync<Barcode>(b => b.AssignmentId);
            }

            result = await _database.CreateTableAsync<Product>();

            if (result == CreateTableResult.Created)
            {
                await _database.CreateIndexAsync<Product>(p => p.Id);
                await _database.CreateIndexAsync<Product>(p => p.BarcodePrefix);
                await _database.CreateIndexAsync<Product>(p => p.BarcodeLength);
            }

            result = await _database.CreateTableAsync<BarcodeRule>();

            if (result == CreateTableResult.Created)
            {
                await _database.CreateIndexAsync<BarcodeRule>(p => p.BarcodePrefix);
                await _database.CreateIndexAsync<BarcodeRule>(p => p.BarcodeLength);
                await _database.CreateIndexAsync<BarcodeRule>(p => p.StartBagnumber);
                await _database.CreateIndexAsync<BarcodeRule>(p => p.EndBagnumber);
                await _database.CreateIndexAsync<BarcodeRule>(p => p.StartPeriod);
                await _database.CreateIndexAsync<BarcodeRule>(p => p.EndPeriod);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Closes the connection and forces garbage collection with pending finalizers before
        /// deleting, so that no open handle still holds the database file.
        /// </summary>
        private async Task DeleteDbAsync()
        {
            var fi = new System.IO.FileInfo(Settings.LocalDatabase);

            try
            {
                if (fi.Exists)
                {
                    await _database.CloseAsync();

                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    fi.Delete();
                }
            }
            catch (Exception)
            {
                // If closing or the first delete throws, the delete is tried once more. An
                // exception from this second attempt propagates to CreateTablesAsync and on to the
                // blocking constructor.
                fi.Delete();
            }
        }

        /// <summary>
        /// Returns null when no assignment has that Id.
        /// </summary>
        public async Task<Assignment> GetAssignmentAsync(string id)
        {
            return await _database.Table<Assignment>().FirstOrDefaultAsync(item => item.Id == id);
        }

        /// <summary>
        /// Narrows the table by tab and then by a case-insensitive text filter on store name, store
        /// number or postal address. The conditions build one query that runs only at ToListAsync.
        /// A status value outside the four cases adds no status condition.
        /// </summary>
        public async Task<IEnumerable<Assignment>> GetAssignmentsAsync(TabAssignmentStatusEnum assignmentStatus, string filter = "")
        {
            var results = _database.Table<Assignment>();

            // compareDate is the start of tomorrow: at 15:30 on 10 March it is 11 March 00:00.
            // Assigned includes plans before that instant, and Future includes plans from it
            // onward, so an assignment planned exactly at that midnight appears only in Future.
            var today = DateTime.Now.AddDays(1);
            var compareDate = new DateTime(today.Year, today.Month, today.Day, 0, 0, 0);

            switch (assignmentStatus)
            {
                case TabAssignmentStatusEnum.Assigned:
                    results = results.Where(a => a.Status == (int)TabAssignmentStatusEnum.Assigned && a.PlannedPickupDate < compareDate);
                    break;
                case TabAssignmentStatusEnum.Open:
                    // Open means any status other than Collected and Assigned, with no date
                    // condition.
                    results = results.Where(a => a.Status != (int)TabAssignmentStatusEnum.Collected && a.Status != (int)TabAssignmentStatusEnum.Assigned);
                    break;
                case TabAssignmentStatusEnum.Future:
                    results = results.Where(a => a.Status == (int)TabAssignmentStatusEnum.Assigned && a.PlannedPickupDate >= compareDate);
                    break;
                case TabAssignmentStatusEnum.Collected:
                    results = results.Where(a => a.Status == (int)TabAssignmentStatusEnum.Collected);
                    break;
            }

            if (!string.IsNullOrWhiteSpace(filter))
            {
                // Both sides are lowered, so a filter of "ABC" matches a store name "abc store".
                filter = filter.ToLower();

                results = results.Where(a => a.StoreName.ToLower().Contains(filter)
                                             || a.StoreNo.ToLower().Contains(filter)
                                             || a.PostalAddress.ToLower().Contains(filter));
            }

            return await results.ToListAsync();
        }

        /// <summary>
        /// Upserts by primary key: FindAsync returns null when no row has this Id, which leads to
        /// an insert; otherwise the row is overwritten. The result is the affected row count from
        /// sqlite-net.
        /// </summary>
        public async Task<int> AddAssignmentAsync(Assignment assignment)
        {
            var assignmentInDb = await _database.FindAsync<Assignment>(assignment.Id);

            if (assignmentInDb == null)
            {
                // New rows, like updated ones, get PlannedPickupDate defaulted from OrderDate, so
                // the date filters above do not meet a null planned date.
                assignment.PlannedPickupDate = assignment.PlannedPickupDate ?? assignment.OrderDate;

                return await _database.InsertAsync(assignment);
            }
            else
            {
                assignment.PlannedPickupDate = assignment.PlannedPickupDate ?? assignment.OrderDate;

                return await UpdateAssignmentAsync(assignment);
            }
        }

        public async Task<int> UpdateAssignmentAsync(Assignment assignment)
        {
            // The default is repeated here so that callers updating directly get it too; for
            // example, a null planned date with an OrderDate of 5 May is saved as 5 May.
            assignment.PlannedPickupDate = assignment.PlannedPickupDate ?? assignment.OrderDate;

            return await _database.UpdateAsync(assignment);
        }

        /// <summary>
        /// Deletes by primary key and returns 0 when no row had that Id.
        /// </summary>
        public async Task<int> DeleteAssignmentAsync(string id)
        {
            return await _database.DeleteAsync<Assignment>(id);
        }

        /// <summary>
        /// Newest run logged for the given method, or null if it was never logged; fed by
        /// AddLastApiCall.
        /// </summary>
        public async Task<ApiExecution> GetLastApiCall(string method)
        {
            return await _database.Table<ApiExecution>()
                .Where(a => a.Method == method)
                .OrderByDescending(a => a.LastRun)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Appends a new row on every call instead of updating one, so the log grows and the latest
        /// LastRun is the one GetLastApiCall finds. The time is stored in UTC.
        /// </summary>
        public async Task<int> AddLastApiCall(string method)
        {
            var api = new ApiExecution
            {
                Method = method,
                LastRun = DateTimeOffset.UtcNow
            };

            return await _database.InsertAsync(api);
        }

        /// <summary>
        /// Searches across all assignments, so a barcode scanned for any assignment counts as
        /// existing.
        /// </summary>
        public async Task<bool> BarcodeExistsAsync(string id)
        {
            var barcode = await _database.Table<Barcode>()
            .FirstOrDefaultAsync(b => b.BarCode == id);

            return barcode != null;
        }

        /// <summary>
        /// Replaces any row with the same primary key instead of failing on a duplicate.
        /// </summary>
        public async Task AddBarcodeAsync(Barcode barcode)
        {
            await _database.InsertOrReplaceAsync(barcode);
        }

        public async Task<IEnumerable<Product>> GetAllProductsAsync()
        {
            return await _database.Table<Product>().ToListAsync();
        }

        public async Task AddProductsAsync(IEnumerable<Product> products)
        {
            // Clears the table first so that it ends up holding exactly the passed products; only
            // the insert below runs inside a transaction.
            await _database.DeleteAllAsync<Product>();

            await _database.InsertAllAsync(products, runInTransaction: true);
        }

        public async Task<IEnumerable<BarcodeRule>> GetAllBarcodeRulesAsync()
        {
            return await _database.Table<BarcodeRule>().ToListAsync();
        }

        public async Task AddBarcodeRulesAsync(IEnumerable<BarcodeRule> barcodeRules)
        {
            // Same clear-then-insert replacement as for products.
            await _database.DeleteAllAsync<BarcodeRule>();

            await _database.InsertAllAsync(barcodeRules, runInTransaction: true);
        }

        public async Task<IEnumerable<Barcode>> GetBarcodesByAssignmentIdAsync(string assignmentId)
        {
            var results = _database.Table<Barcode>().Where(b => b.AssignmentId == assignmentId);

            // Newest scans come first.
            return await results.OrderByDescending(b => b.TimeStampScanned).ToListAsync();
        }

        /// <summary>
        /// Sets the status on the caller's own objects, then writes them all with OR REPLACE in one
        /// transaction, so each row is updated or added by primary key. Any failure is rethrown,
        /// wrapped around the original as the inner exception.
        /// </summary>
        public async Task UpdateBarcodesAsync(IList<Barcode> barcodes, SentToServerStatus sentToServerStatus)
        {
            try
            {
                foreach (var barcode in barcodes)
                {
                    barcode.SentToServerStatus = sentToServerStatus;
                }

                await _database.InsertAllAsync(barcodes, "OR REPLACE", runInTransaction: true);
            }
            catch (Exception e)
            {
                throw new Exception("Could not update barcodes", e);
            }
        }

        public async Task DeleteBarcodeAsync(string id, string barcode)
        {
            // Here id is the assignment id. Only the row with both this barcode and that
            // assignment is removed, so the same barcode under another assignment stays.
            await _database.Table<Barcode>().DeleteAsync(item => item.BarCode == barcode && item.AssignmentId == id);
        }

        public async Task<Barcode> GetBarcodeAsync(string id, string barcode)
        {
            return await _database.Table<Barcode>().FirstOrDefaultAsync(item => item.BarCode == barcode && item.AssignmentId == id);
        }

        public async Task DeleteBarcodesAsync(string assignmentId)
        {
            await _database.Table<Barcode>().DeleteAsync(item => item.AssignmentId == assignmentId);
        }

        /// <summary>
        /// Writes the barcodes exactly as given, with OR REPLACE in one transaction; the caller
        /// must already have set the new assignment id on each one.
        /// </summary>
        public async Task UpdateBarcodesAssignmentIdAsync(IEnumerable<Barcode> barcodes)
        {
            try
            {
                await _database.InsertAllAsync(barcodes, "OR REPLACE", runInTransaction: true);
            }
            catch (Exception e)
            {
                throw new Exception("Could not update barcodes", e);
            }
        }

        /// <summary>
        /// Empties the table mapped to T.
        /// </summary>
        public async Task DeleteAllAsync<T>()
        {
            await _database.DeleteAllAsync<T>();
        }
    }
}
