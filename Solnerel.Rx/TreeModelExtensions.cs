/*
 * Extension helpers that walk Gtk tree models row by row and read column values. Each scan starts
 * with GetIterFirst and advances with IterNext until the last sibling. Every helper returns a
 * neutral result (false, 0, -1, an empty string, null or default) when the model is null or
 * nothing matches. Uuid and name lookups test the object stored in the item-info column. The
 * counters and string helpers read column 0, and GetEntries first picks the first column whose
 * declared type equals the requested type.
 */
using Solnerel.Device;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.Device;
using AppAndDevice;

namespace Solnerel.Rx
{
  internal static class TreeModelExtensions
  {
    private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

    /// <summary>
    /// Returns the zero-based index, or -1 when the column is not in the view.
    /// </summary>
    internal static int GetColumnIndex(this TreeView treeView, TreeViewColumn treeViewColumn)
    {
      // The counter starts at -1 and is incremented before the comparison, so the first column
      // gets index 0.
      int nr = -1;
      foreach (TreeViewColumn tvc in treeView.Columns.ToList())
      {
        nr++;
        if (tvc == treeViewColumn)
          return nr;
      }
      return -1;
    }

    internal static bool TryGetIterByUuid(this ITreeModel treeModel, string uuid, out TreeIter treeIter)
    {
      // The out parameter must be assigned before the early return. When false is returned,
      // callers should rely only on the boolean and not on the iter's contents.
      treeIter = new TreeIter();

      if (treeModel == null)
      {
        return false;
      }

      bool isIterFound = false;

      if (treeModel.GetIterFirst(out treeIter))
      {
        do
        {
          // Only rows whose item info is a ListStoreItemInfoTransmitter are compared, so other
          // item types never match even when their uuid text is equal.
          var value = treeModel.GetValue(treeIter, (int)OSD.ListStoreColumnIndex.ItemInfo);
          if (value is ListStoreItemInfoTransmitter tInfo && tInfo.Uuid == uuid)
          {
            isIterFound = true;
            break;
          }
        } while (treeModel.IterNext(ref treeIter));
      }
      return isIterFound;
    }

    internal static bool TryGetIterByName(this ITreeModel treeModel, string name, out TreeIter treeIter)
    {
      treeIter = new TreeIter();

      if (treeModel == null)
      {
        return false;
      }

      bool isIterFound = false;

      if (treeModel.GetIterFirst(out treeIter))
      {
        do
        {
          var value = treeModel.GetValue(treeIter, (int)OSD.ListStoreColumnIndex.ItemInfo);
          // Any ListStoreItemInfo is compared by name and the scan stops at the first match, so
          // with duplicate names the earliest row wins.
          if (value is ListStoreItemInfo tInfo && tInfo.Name == name)
          {
            isIterFound = true;
            break;
          }
        } while (treeModel.IterNext(ref treeIter));
      }
      return isIterFound;
    }

    internal static int ItersCount(this ITreeModel treeModel)
    {
      int counter = 0;
      if (treeModel == null)
      {
        return counter;
      }
      if (treeModel.GetIterFirst(out var iter))
      {
        do
        {
          // Counts top-level rows only, because IterNext moves across siblings without descending
          // into children.
          counter += 1;
        }
        while (treeModel.IterNext(ref iter));
      }

      return counter;
    }

    internal static int TxItersCount(this ITreeModel treeModel)
    {
      int txCounter = 0;
      if (treeModel == null)
      {
        return txCounter;
      }
      if (treeModel.GetIterFirst(out var iter))
      {
        do
        {
          // Only rows whose column 0 holds an IConnectableItem are counted, here and in the
          // aggregation counter. Rows holding anything else are counted by neither, so the two
          // results need not add up to ItersCount.
          var val = treeModel.GetValue(iter, 0);
          if (val is IConnectableItem citem && !citem.IsAggregation)
          {
            txCounter++;
          }
        }
        while (treeModel.IterNext(ref iter));
      }

      return txCounter;
    }

    internal static int AggregationItersCount(this ITreeModel treeModel)
    {
      int txCounter = 0;
      if (treeModel == null)
      {
        return txCounter;
      }
      if (treeModel.GetIterFirst(out var iter))
      {
        do
        {
          var val = treeModel.GetValue(iter, 0);
          if (val is IConnectableItem citem && citem.IsAggregation)
          {
            txCounter++;
          }
        }
        while (treeModel.IterNext(ref iter));
      }

      return txCounter;
    }

    internal static bool DoesIterExist(this ITreeModel treeModel, string name)
    {
      if (treeModel == null)
      {
        return false;
      }

      bool retVal = false;
      if (treeModel.GetIterFirst(out var iter))
      {
        do
        {
          // The as cast turns non-string values into null, so rows whose column 0 is not a string
          // never match.
          var val = treeModel.GetValue(iter, 0) as string;
          if (val != null && val == name)
          {
            retVal = true;
            break;
          }
        }
        while (treeModel.IterNext(ref iter));
      }

      return retVal;
    }

    internal static int GetIterPosition(this ITreeModel treeModel, string name)
    {
      if (treeModel == null)
      {
        return -1;
      }
      int idx = -1;
      var i = 0;
      if (treeModel.GetIterFirst(out var iter))
      {
        do
        {
          // i counts every row visited, including rows holding non-strings, so the result is the
          // row position. For example, a match on the third row returns 2.
          if (treeModel.GetValue(iter, 0) is string val && val == name)
          {
            idx = i;
            break;
          }
          i++;
        }
        while (treeModel.IterNext(ref iter));
      }

      return idx;
    }

    /// <summary>
    /// Only filter models can be refiltered. Any other model type is ignored without an error.
    /// </summary>
    internal static void Refilter(this ITreeModel treeModel)
    {
      (treeModel as TreeModelFilter)?.Refilter();
    }

    internal static T GetSubModel<T>(this ITreeModel treeModel)
    {
      return tryGetSubModel<T>(treeModel);
    }

    internal static T GetSubModel<T>(this TreeView tree)
    {
      return tryGetSubModel<T>(tree?.Model);
    }

    private static T tryGetSubModel<T>(ITreeModel treeModel)
    {
      if (treeModel == null)
      {
        return default(T);
      }

      var targetType = typeof(T);

      // Only one level is unwrapped. The model must be a TreeModelFilter whose child model's
      // runtime type is exactly T, so a subclass of T or a nested filter yields default(T).
      if (treeModel is TreeModelFilter filter && filter.Model.GetType() == targetType)
      {
        return (T)Convert.ChangeType(filter.Model, targetType);
      }
      return default(T);
    }

    internal static string GetLongestEntry(this ITreeModel treeModel)
    {
      string longestString = string.Empty;
      if (treeModel == null)
      {
        return longestString;
      }

      int longestLength = 0;

      if (treeModel.GetIterFirst(out var iter))
      {
        do
        {
          // The strict greater-than keeps the first of several equally long strings. For example,
          // "ab", "cd", "abc" gives "abc", while "ab", "cd" gives "ab".
          if (treeModel.GetValue(iter, 0) is string val && val.Length > longestLength)
          {
            longestLength = val.Length;
            longestString = val;
          }
        }
        while (treeModel.IterNext(ref iter));
      }

      return longestString;
    }

    internal static List<T> GetEntries<T>(this ITreeModel treeModel)
    {
      int targetColumn = -1;
      // A null model has zero columns here, so the loop is skipped and null is returned. Otherwise
      // the first column whose declared type converts to exactly T is chosen.
      for (int i = 0; i < (treeModel?.NColumns ?? 0); i++)
      {
        var columnType = treeModel.GetColumnType(i);
        if ((Type)columnType == typeof(T))
        {
          targetColumn = i;
          break;
        }
      }
      // Null, rather than an empty list, signals that no column has the requested type.
      if (targetColumn == -1)
      {
        return null;
      }
      // The capacity comes from ItersCount, which makes one extra full pass over the rows before
      // they are collected.
      var entries = new List<T>(treeModel.ItersCount());
      if (treeModel.GetIterFirst(out var iter))
      {
        do
        {
          if (treeModel.GetValue(iter, targetColumn) is T val)
          {
            entries.Add(val);
          }
        }
        while (treeModel.IterNext(ref iter));
      }
      return entries;
    }
  }
}
