#region Using

using System;

#endregion

namespace BRIVONOR.Lib
{
   /// <summary>
   /// Helper class with name spaced 'static' methods. No instances of this 
   /// class will be usually generated.
   /// </summary>
   public class Helper
   {
      /// <summary>
      /// Sets string while checking previous string.
      /// </summary>
      /// <param name="old">Old string.</param>
      /// <param name="set">String to be set.</param>
      /// <returns>True if <paramref name="old"/> is not equal to <paramref name="set"/> or previous was null.</returns>
      public static bool SetString(ref string old, string set)
      {
         // Returns true exactly when the stored value changes. Null to null returns false.
         // Non-null to null returns true and stores null, because Equals(null) is false.
         if (old == null)
         {
            if (set == null)
            {
               return false;
            }
            else
            {
               old = set;
               return true;
            }
         }
         else
         {
            if (!old.Equals(set))
            {
               old = set;
               return true;
            }
            else
            {
               return false;
            }
         }
      }
   }
}
