/*
 * Fixed pixel measures: a spacing scale and standard button sizes.
 */
using System.Drawing;

namespace BRIVONOR.Lib.Gui.Styles
{
  public class BRIVONORSize
  {
    // extra small, small, medium, large, extra large, extra extra large
    public static readonly int XS = 6;
    /// <summary>
    /// Each step is about 1.66 times the previous one, e.g. 10 to 17 to 28.
    /// </summary>
    public static readonly int S = 10;
    public static readonly int M = 17;
    public static readonly int L = 28;
    public static readonly int XL = 46;
    public static readonly int XXL = 77;

    public static class Button
    {
      public static readonly Size L = new Size(54, 54);
      public static readonly Size Radio = new Size(32, 32);
      public static readonly Size Checkbox = new Size(24, 24);
    }
  }
}
