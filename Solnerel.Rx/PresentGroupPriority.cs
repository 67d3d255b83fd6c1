/*
 * Priority levels for groups of presented items, numbered from 0 to 2.
 */
namespace Solnerel.Rx {
  internal enum PresentGroupPriority {
    TemporaryNotification = 0,
    Notification = 1,
    NoInterest = 2
  }

}
