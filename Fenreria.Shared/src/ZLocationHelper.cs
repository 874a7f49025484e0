/*
 * Keeps a list of excluded Z positions, comparing values only after rounding them to a given
 * number of decimal places (three by default). Adding skips values that already match after
 * rounding. Removing deletes only the first entry that matches. Both change the list they are
 * given and return that same list. Matching uses the same round-then-compare rule in
 * ContainsZLocation and ZLocationsAreEqual.
 */
using System;
using System.Collections.Generic;

namespace Fenreria.Shared
{
   public static class ZLocationHelper
   {
      public const int DEFAULT_Z_PRECISION = 3;

      public static IList<double> AddToExcludeList(double zLocation,
                                 IList<double> excludeList,
                                 int precision = DEFAULT_Z_PRECISION)
      {
         // With precision 3, adding 1.2341 when 1.234 is already present does nothing, because
         // both values round to 1.234.
         if (!ContainsZLocation(excludeList, zLocation, precision))
         {
            excludeList.Add(zLocation);
         }
         return excludeList;
      }

      public static bool ContainsZLocation(this IEnumerable<double> excludedLocations, double zLocation,
                                 int precision = DEFAULT_Z_PRECISION)
      {
         var result = false;
         // Rounding both sides to the same precision is what makes nearby values count as equal.
         double targetZ = Math.Round(zLocation, precision);

         foreach (double zInList in excludedLocations)
         {
            // double.Epsilon is the smallest positive double, so this check only passes when the
            // two rounded values are exactly equal.
            if (Math.Abs(Math.Round(zInList, precision) - targetZ) <= double.Epsilon)
            {
               result = true;
               break;
            }
         }

         return result;
      }

      public static IList<double> RemoveFromExcludeList(double zLocation,
                                 IList<double> excludeList,
                                 int precision = DEFAULT_Z_PRECISION)
      {
         // Stops after the first match, so if the list holds several entries that round to the
         // same value, only one of them is removed.
         foreach (double key in excludeList)
         {
            if (ZLocationsAreEqual(zLocation, key, precision))
            {
               // The break right after Remove ends the loop before it reads from the changed list
               // again.
               excludeList.Remove(key);
               break;
            }
         }
         return excludeList;
      }

      public static bool ZLocationsAreEqual(double zLocation, double key,
                                       int precision = DEFAULT_Z_PRECISION)
      {
         var zLocationForDict = Math.Round(zLocation, precision);
         // For example, with precision 3, 2.5004 and 2.4996 both round to 2.5 and count as equal,
         // but 2.5006 rounds to 2.501 and does not.
         return Math.Abs(Math.Round(key, precision) - zLocationForDict) <= double.Epsilon;
      }
   }
}
