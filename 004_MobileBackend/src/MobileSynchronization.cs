/*
 * Runs a background loop that uploads locally modified SQLite rows to the server and stores the
 * updates the server sends back. The static constructor starts an endless task that waits on one
 * shared SyncState, held in a WaitableValue, whose needToSynchronize, synchronizingNow and paused
 * flags are changed by the public methods. ScheduleUpload debounces requests,
 * WaitUntilSynchronizationCompleted forces a round and waits for it, and the pause methods stop
 * new rounds. Each round runs SynchronizeImpl: GetAllModifiedData collects changes, the service
 * call returns updates, ConvertServerToMobile maps each update onto a local row, and the saved
 * revision then advances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Configuration;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using JetBrains.Annotations;
using MobileBackend.Common;
using MobileBackend.Synchronization;
using MobileBackend.UserData;
using SQLite;
using static SolvoVia.Dictionaries;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace MobileBackend
{
  public static class MobileSynchronization
  {
    /// <summary>
    /// Starts with needToSynchronize set, so the first loop iteration syncs right away unless it is
    /// paused.
    /// </summary>
    static readonly WaitableValue<SyncState> syncState = new WaitableValue<SyncState>(new SyncState().NeedToSynchronize(true));
    // Normally we would have state machines in modular ways. As we intend to eventually use these classes
    // as part of portable code that gets shipped to any number of client platforms, having state machines be modular
    // gets problematic as it involves rigid contracts between client side and backend.
    static Stopwatch scheduleUploadTime;
    /// <summary>
    /// Non-null only while a debounce task from ScheduleUpload is pending.
    /// </summary>
    [CanBeNull] static Task scheduleUploadTask = null;
    /// <summary>
    /// Both are captured by RegisterUiRefreshCallback and read by PostRefreshUi.
    /// </summary>
    static SynchronizationContext uiCallbackContext = null;
    static Action _uiRefreshFunction = null;

    static MobileSynchronization()
    {
      // The loop never exits, and each iteration runs at most one sync round.
      Task.Run(async () =>
      {
        // Wait on some conditions, then synchronize 
        long nextRequestDelaySeconds = 0;
        // Doubles after each failure outside unit tests, capped at 180 s (1, 2, 4 … 128, 180), and
        // resets to 1 after a success.
        int retryDelaySeconds = 1;
        while (true) {
          {
            try {
              Func<SyncState, SyncState> startSynchronizing = (s) => s.NeedToSynchronize(false).SynchronizingNow(true);
              // Waits up to the server-supplied delay for a requested, unpaused sync. If that wait
              // does not succeed, the second wait starts a round as soon as sync is not paused, so
              // the delay works as a polling interval.
              if (!await syncState.Condition((s) => s.needToSynchronize && !s.paused, startSynchronizing, TimeSpan.FromSeconds(nextRequestDelaySeconds))) {
                await syncState.Condition((s) => {
                  if (s.paused)
                    Logger.Info("Sync is paused, waiting to resume");
                  return !s.paused;
                }, startSynchronizing).ConfigureAwait(false);
              }
              // Both waits apply startSynchronizing, so a running round must be flagged and
              // unpaused here.
              AlpDebug.Verify(!syncState.value.paused && syncState.value.synchronizingNow);
              Logger.Debug("Starting sync, state: {0}", syncState);
              var syncResp = await SynchronizeImpl().ConfigureAwait(false);
              nextRequestDelaySeconds = syncResp.nextRequestDelaySeconds;
              // A long poll interval under a debugger in unit tests keeps rounds from firing on
              // their own while stepping.
              if (AlpDebug.IsDebuggerAttached && Platform.isUnitTest)
                nextRequestDelaySeconds = 600;
              Logger.Debug("Sync complete, state: {0}", syncState);
              syncState.Update((s) => s.SynchronizingNow(false));
              retryDelaySeconds = 1;
            } catch (Exception e) {
              // Re-flags the request so the next iteration retries after the backoff, and clears
              // synchronizingNow so waiters are not stuck. nextRequestDelaySeconds keeps its
              // previous value.
              syncState.Update((s) => s.NeedToSynchronize(true).SynchronizingNow(false));
              Logger.Error("Sync failed. Waiting {0} seconds to retry. Exception: {1}", retryDelaySeconds, e);
              await Task.Delay(TimeSpan.FromSeconds(retryDelaySeconds)).ConfigureAwait(false);
              if (!Platform.isUnitTest)
                retryDelaySeconds = Math.Min(retryDelaySeconds * 2, 180);
            }
          }
        }
      });
    }

    /// <summary>
    /// Collects, for each database type that has a base type marked with SynchronizableAttribute,
    /// all rows modified after the last synchronization time.
    /// </summary>
    internal async static Task<List<BaseDatabaseObject>> GetAllModifiedData()
    {
      var result = new List<BaseDatabaseObject>();
      foreach (var databaseType in SqliteDatabase.allDatabaseTypes) {
        // Takes the last such type from GetBaseTypes(true). Types without the attribute are
        // skipped.
        var synchronizableType = databaseType.GetBaseTypes(true).LastOrDefault((bt) => bt.GetCustomAttribute<SynchronizableAttribute>() != null);
        if (synchronizableType == null)
          continue;
        var tableName = await SqliteDatabase.UseSqlLite((s) => s.GetMapping(databaseType).TableName).ConfigureAwait(false);

        var synchronizationTime = (await SynchronizationStatus.instance.ConfigureAwait(false)).lastSynchronizationTime;

        var foundData = await SqliteDatabase.QueryAsync(databaseType, "Select * from " + tableName + " Where modificationDate > @0", synchronizationTime).ConfigureAwait(false);
        foreach (var userObject in foundData) {
          {
            // Clock is messed up on the device
            if (userObject.modificationDate > SystemDate.now && UserProfile.Retrieve().isLoggedIn)
              SqliteDatabase.Store(userObject);
          }
        }
        // If we are not yet logged in, do not synchronize anything besides the user profile.
        if (!UserProfile.Retrieve().isLoggedIn)
          foundData = foundData.Where((o) => !(o is UserProfile)).ToList();

        // Each row is cloned as that synchronizable base type, so the server receives that type
        // and not the local database type.
        result.AddRange(foundData.Select(userObject => (BaseDatabaseObject)userObject.CloneAs(synchronizableType.AsType(), true)));
      }
      return result;
    }

    /// <summary>
    /// Returns null when the server type does not match exactly one local database type.
    /// </summary>
    [ItemCanBeNull]
    internal async static Task<BaseDatabaseObject> ConvertServerToMobile([NotNull] BaseDatabaseObject obj)
    {
      var updateType = obj.GetType().GetTypeInfo();
      var dbType = SqliteDatabase.allDatabaseTypes.Where((t) => updateType.IsAssignableFrom(t.GetTypeInfo())).ToArray();

      if (!AlpDebug.Verify(dbType.Length == 1))
        return null;
      // The factory returns null, so no row is created. An existing row receives a shallow copy of
      // the server fields, and otherwise a new instance of the local type is cloned from the
      // server object.
      var objFromDb = await SqliteDatabase.GetOrCreate(dbType[0], obj.databasePrimaryKey, () => null).ConfigureAwait(false);
      if (objFromDb != null) {
        CloningVat.ShallowCopyInto(obj, objFromDb);
        return objFromDb;
      }
      return (BaseDatabaseObject)obj.CloneAs(dbType[0], false);
    }

    /// Schedules synchronization to take place within a bit of time; if requested several times in a row, ensures
    /// only one upload happens, and that there is a timeout.
    public async static Task ScheduleUpload()
    {
      // Each call restarts the stopwatch, but only the first call starts the task. Calls at 0 ms
      // and 800 ms raise the flag once, about 1.8–2.1 s after the first call, because the task
      // polls every 334 ms until 1000 ms pass without a new call.
      scheduleUploadTime = Stopwatch.StartNew();
      if (scheduleUploadTask == null) {
        scheduleUploadTask = Task.Run(async () => {
          while (scheduleUploadTime.ElapsedMilliseconds < 1000)
            await Task.Delay(334);
          // Cleared before the flag is raised, so a later call opens a new debounce window.
          scheduleUploadTask = null;
          // Asynchronously request for application to synchronize
          syncState.Update((s) => s.NeedToSynchronize(true));
        });
      }
    }

    async static Task<SyncResponse> SynchronizeImpl()
    {
      // Captured before reading the data, so rows edited during the round get a later
      // modificationDate and are picked up by the next round.
      var synchronizationStartTime = SystemDate.now;
      var modifiedData = await GetAllModifiedData().ConfigureAwait(false);
      var synchronizationStatus = await SynchronizationStatus.instance.ConfigureAwait(false);
      Logger.Info("Sending {0} modified items to the server, last seen revision is {1}.", modifiedData.Count, synchronizationStatus.lastSynchronizationServerRevision);

      var serverResponse = await ISynchronizationService.instance.Synchronize(synchronizationStatus.lastSynchronizationServerRevision, modifiedData).ConfigureAwait(false);
      
      Logger.Info("Server SyncResponse: item updates - {0}; revision - {1}", serverResponse.updates.Count, serverResponse.serverRevision);
      foreach (var obj in serverResponse.updates) {
        if (obj is UserProfileData) {
          var newUserProfile = (UserProfileData)obj;
          // A profile for a different user or branding is skipped entirely and is not stored.
          if (AlpDebug.VerifyFails(newUserProfile.registrationData.userId == UserProfile.Retrieve().registrationData.userId) ||
            AlpDebug.VerifyFails(newUserProfile.registrationData.publisherBranding == UserProfile.Retrieve().registrationData.publisherBranding))
            continue;
          OnUserProfileUpdate(UserProfile.Retrieve(), newUserProfile);
        }
        // Until the initial resources are available, only profile data is stored, except in unit
        // tests.
        if (Platform.isUnitTest || MobileResourceDownload.Initial.isResourcesAlreadyAvailable || obj is UserProfileData) {
          var objFromDb = await ConvertServerToMobile(obj).ConfigureAwait(false);
          if (objFromDb == null)
            continue;
          // Stops stored server data from counting as a local modification and being uploaded
          // again.
          objFromDb.disableModificationTracking = true;

          SqliteDatabase.Store(objFromDb);
        }
      }
      if (MobileResourceDownload.Initial.isResourcesAlreadyAvailable) {
        var hasProgressUpdates = serverResponse.updates.Any((u) => u is LearningItemProgressData || u is SubjectUserData);
        if (hasProgressUpdates)
            await LearningItemProgress.PracticeCache.Reset().ConfigureAwait(false);
      }
      // Whenever updates arrive from the server, we have to reload certain things. At minimum, anything that shows user progress, i.e. reload the home menu.
      if (serverResponse.updates.Any())
        PostRefreshUi();
      // The time and revision advance only when something moved and resources are available.
      // Otherwise the next round resends from the old revision.
      if (serverResponse.updates.Any() || modifiedData.Any()) {
        if (Platform.isUnitTest || MobileResourceDownload.Initial.isResourcesAlreadyAvailable) {
          synchronizationStatus.Update(synchronizationStartTime, serverResponse.serverRevision);
        }
      }

      return serverResponse;
    }

    private static void OnUserProfileUpdate(UserProfile currentUserProfile, UserProfileData newUserProfile)
    {
      // A changed company triggers a resource download that runs in the background and is not
      // awaited.
      if (newUserProfile.company != null && !newUserProfile.company.Equals(currentUserProfile.company)) {
        Task.Run(async () => {
          await RefreshCompanyResources(currentUserProfile.registrationData.publisherBranding, newUserProfile.company).ConfigureAwait(false);
        });
      }
      // A profile without a native language is merged with the current registration data before it
      // is stored.
      if (newUserProfile.registrationData.nativeLanguage == Language.NULL)
        newUserProfile.registrationData = currentUserProfile.registrationData.MergeWith(newUserProfile.registrationData);
    }

    public static async Task RefreshCompanyResources(PublisherBranding branding, Company company)
    {
      await MobileResourceDownload.Initial.DownloadCompanyResources(branding, company).ConfigureAwait(false);

      // Runs after the download so the next company lookup sees the new resources.
      Company.ResetCache();
    }

    public async static Task WaitUntilSynchronizationCompleted()
    {
      // Pending writes go to SQLite first so the forced round can find them.
      await SqliteDatabase.FlushSqlWrites().ConfigureAwait(false);

      Logger.Debug("Flushing sync information, sync state: {0}", syncState);
      syncState.Update((s) => s.NeedToSynchronize(true).Paused(false));
      var timeout = TimeSpan.FromSeconds(AlpDebug.IsDebuggerAttached ? 600 : 30);
      // Waits until no round is running and no request is pending. On timeout only unit tests
      // throw, and elsewhere the method returns normally.
      if (! await syncState.Condition((s) => !s.synchronizingNow && !s.needToSynchronize, timeout).ConfigureAwait(false)) {
        if (Platform.isUnitTest)
          throw new TimeoutException(string.Format("Synchronization wait time exceeded timeout value of {0}. Aborting..", timeout));
      }
      Logger.Debug("Done flushing sync information, sync state: {0}", syncState);
    }

    public static void PostRefreshUi()
    {
      if (_uiRefreshFunction != null) {
        if (uiCallbackContext != null) {
          // Runs the callback on the registering thread's context when one was captured, and
          // otherwise on the thread pool.
          uiCallbackContext.Post((_) => _uiRefreshFunction(), null);
        } else {
          Task.Run(() => _uiRefreshFunction());
        }
      }
    }

    public static void RegisterUiRefreshCallback(Action uiRefreshFunction)
    {
      // Call this from the UI thread so its context is captured. A null context leaves refreshes
      // on the thread pool.
      uiCallbackContext = SynchronizationContext.Current;
      _uiRefreshFunction = uiRefreshFunction;
    }

    internal async static Task PauseSync()
    {
      await SqliteDatabase.FlushSqlWrites().ConfigureAwait(false);
      // Sets paused once no round is running, waiting up to 120 s for a current round to finish.
      await syncState.Condition((s) => !s.synchronizingNow, (s) => s.Paused(true), TimeSpan.FromSeconds(120)).ConfigureAwait(false);
      Logger.Debug("Paused synchronization, sync state: {0}", syncState);
    }

    public async static Task OnHomeScreenShown()
    {
      syncState.Update((s) => s.Paused(false));
    }

    public async static Task OnHomeScreenHidden()
    {
      // Fire-and-forget, so hiding the screen does not wait for the pause.
      PauseSync().NoAwait();
    }

    /// <summary>
    /// A mutable state object whose setters return this so calls can be chained. Update lambdas
    /// change this same instance.
    /// </summary>
    class SyncState
    {
      public bool synchronizingNow;
      public bool needToSynchronize;
      public bool paused;
      public SyncState SynchronizingNow(bool v)
      {
        synchronizingNow = v;
        return this;
      }
      public SyncState NeedToSynchronize(bool v)
      {
        needToSynchronize = v;
        return this;
      }

      public SyncState Paused(bool v)
      {
        paused = v;
        return this;
      }
      public override string ToString()
      {
        return String.Format("synchronizingNow: {0}, needToSynchronize: {1}, paused: {2}", synchronizingNow, needToSynchronize, paused);
      }
    }
  }
}
