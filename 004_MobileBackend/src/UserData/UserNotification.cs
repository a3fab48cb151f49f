/*
 * Keeps user notifications in the local SQLite database in step with the synchronization service.
 * DownloadAndSynchronize first marks stored notifications as removed when their conditions no
 * longer hold. It then sends the ids of stored config-sourced notifications to the service and
 * stores each returned notification that is new and passes IsActive. Removal is a soft delete that
 * sets the flag and stores the row again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolvoVia.Common;
using SolvoVia.Content;
using SolvoVia.Synchronization;
using SolvoVia.UserData;
using JetBrains.Annotations;
using MobileBackend.ExerciseContent;
using static SolvoVia.UserData.UserNotificationData;

namespace MobileBackend.UserData
{
  public class UserNotification : UserNotificationData
  {
    public static async Task<List<UserNotification>> GetAllActive()
    {
      // The query filters on removedIndexed rather than removed.
      return await SqliteDatabase.GetAllWhere<UserNotification>(n => !n.removedIndexed).ConfigureAwait(false);
    }

    private static async Task<List<UserNotification>> GetAll()
    {
      return await SqliteDatabase.GetAll<UserNotification>().ConfigureAwait(false);
    }

    [UsedImplicitly]
    public UserNotification() // for the serialization
    {
    }

    public UserNotification(NotificationId id, string title, string description, NotificationButton[] buttons, UserNotificationConditions conditions)
      : base(id, title, description, buttons, conditions)
    {
    }

    public void Remove()
    {
      removed = true;
      // Storing again persists the flag; the row itself stays in the database.
      SqliteDatabase.Store(this);
    }

    private static async Task ValidateActiveNotifictaions()
    {
      var userProfile = UserProfile.Retrieve();
      // GetAll includes already-removed rows, so they are checked again and, if inactive, stored
      // again as removed.
      var notifications = await GetAll().ConfigureAwait(false);
      foreach (var notification in notifications)
      {
        if (!IsActive(notification, userProfile))
          notification.Remove();
      }
    }

    public static async Task DownloadAndSynchronize()
    {
      try
      {
        await ValidateActiveNotifictaions().ConfigureAwait(false);
        var allNotifications = await GetAll().ConfigureAwait(false);
        // Removed rows are included here, so a dismissed config notification counts as shown and
        // is not recreated.
        var shownNotificationIds = allNotifications.Where(n => n.source == NotificationSource.CONFIG).Select(n => n.id).ToHashSet();
        var userProfile = UserProfile.Retrieve();
        var notifications = await ISynchronizationService.instance.GetUserNotifications(userProfile, shownNotificationIds).ConfigureAwait(false);
        foreach (var notification in notifications)
        {
          // The inner try lets one failing notification be logged without stopping the rest. The
          // outer catch logs any other failure, so the method does not throw to its caller.
          try
          {
            if (shownNotificationIds.Contains(notification.id))
              continue;

            if (IsActive(notification, userProfile))
            {
              var notif = FromNotificationConfig(notification);
              SqliteDatabase.Store(notif);
              Logger.Info("Created new user notifictaion, id '{0}'", notif.id);
            }
          }
          catch (System.Exception e)
          {
            Logger.Error("Cannot verify user notification {0}: {1}", notification.id, e);
          }
        }
      }
      catch (System.Exception e)
      {
        Logger.Error("Cannot synchronize user notifications: {0}", e);
      }
    }

    private static UserNotification FromNotificationConfig(UserNotificationData notification)
    {
      return new UserNotification(notification.id, notification.title, notification.description, notification.buttons, notification.conditions);
    }

    public static bool IsActive(UserNotificationData notification, UserProfile userProfile)
    {
      var condition = notification.conditions;
      if (condition == null)
        return true;

      if (!condition.IsActive(userProfile))
        return false;

      // When the condition names a subject, that subject id must appear among the subjects read
      // locally.
      if (condition.subjectId != null && Subject.ReadAll().Select(s => s.subjectId).Contains(condition.subjectId) == false)
        return false;

      return true;
    }
  }
}
