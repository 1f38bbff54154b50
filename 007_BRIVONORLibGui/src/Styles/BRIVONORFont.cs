/*
 * Shared Arial fonts in six sizes, each offered as regular and bold. Sizes are given in pixels
 * rather than points. Each Font is created once and shared, so disposing one would break every
 * other user; AxisScaleBase uses Bold.L for its scale marks.
 */
using System.Drawing;

namespace BRIVONOR.Lib.Gui.Styles
{
  public static class BRIVONORFont
  {
    /// <summary>
    /// The nested classes read this on first use; touching this static field first runs this
    /// class's initializer, so Family is already set.
    /// </summary>
    private static readonly string Family = "Arial";
    
    public static class Regular
    {
      public static readonly Font XS = new Font(Family, 10, FontStyle.Regular, GraphicsUnit.Pixel);
      public static readonly Font S = new Font(Family, 11, FontStyle.Regular, GraphicsUnit.Pixel);
      public static readonly Font M = new Font(Family, 12, FontStyle.Regular, GraphicsUnit.Pixel);
      public static readonly Font L = new Font(Family, 14, FontStyle.Regular, GraphicsUnit.Pixel);
      public static readonly Font XL = new Font(Family, 16, FontStyle.Regular, GraphicsUnit.Pixel);
      public static readonly Font XXL = new Font(Family, 20, FontStyle.Regular, GraphicsUnit.Pixel);
    }

    /// <summary>
    /// Same pixel sizes as Regular: 10, 11, 12, 14, 16 and 20.
    /// </summary>
    public static class Bold
    {
      public static readonly Font XS = new Font(Family, 10, FontStyle.Bold, GraphicsUnit.Pixel);
      public static readonly Font S = new Font(Family, 11, FontStyle.Bold, GraphicsUnit.Pixel);
      public static readonly Font M = new Font(Family, 12, FontStyle.Bold, GraphicsUnit.Pixel);
      public static readonly Font L = new Font(Family, 14, FontStyle.Bold, GraphicsUnit.Pixel);
      public static readonly Font XL = new Font(Family, 16, FontStyle.Bold, GraphicsUnit.Pixel);
      public static readonly Font XXL = new Font(Family, 20, FontStyle.Bold, GraphicsUnit.Pixel);
    }
  }
}
