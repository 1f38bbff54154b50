/*
 * Shared palette of fixed colours, each built with the three-argument Color.FromArgb, so alpha is
 * always 255 and every entry is opaque; AxisScaleBase, for example, takes Grey1 as its default
 * background and Black for its text.
 */
using System.Drawing;

namespace BRIVONOR.Lib.Gui.Styles
{
  public static class BRIVONORColor
  {
    public static readonly Color Black = Color.FromArgb(0, 0, 0);
    public static readonly Color White = Color.FromArgb(255, 255, 255);
    /// <summary>
    /// The grey steps get darker as the number rises, from 221 in Grey1 down to 77 in Grey6.
    /// </summary>
    public static readonly Color Grey1 = Color.FromArgb(221, 221, 221);
    public static readonly Color Grey2 = Color.FromArgb(192, 192, 192);
    public static readonly Color Grey3 = Color.FromArgb(150, 150, 150);
    public static readonly Color Grey4 = Color.FromArgb(128, 128, 128);
    public static readonly Color Grey5 = Color.FromArgb(119, 119, 119);
    public static readonly Color Grey6 = Color.FromArgb(77, 77, 77);
    public static readonly Color Green1 = Color.FromArgb(0, 208, 0);
    public static readonly Color Mint1 = Color.FromArgb(188, 241, 207);
    public static readonly Color Mint2 = Color.FromArgb(199, 255, 219);
    public static readonly Color Blue1 = Color.FromArgb(150, 186, 206);
    public static readonly Color BRIVONORRed = Color.FromArgb(250, 0, 0);

    /// <summary>
    /// Static initializers run in textual order, so Black must stay declared above these aliases,
    /// or they would receive an empty Color.
    /// </summary>
    public static readonly Color AppBackground = Black;
    public static readonly Color DefaultText = Black;

    /// <summary>
    /// Each defect kind gets its own distinct colour so the kinds can be told apart.
    /// </summary>
    public static readonly Color SplashDefect = Color.FromArgb(255, 0, 0);
    public static readonly Color StructureDefect = Color.FromArgb(255, 255, 0);
    public static readonly Color StreakDefect = Color.FromArgb(0, 255, 0);
    public static readonly Color HazingDefect = Color.FromArgb(120, 120, 255);
    public static readonly Color BarcodeDefect = Color.FromArgb(100, 0, 200);
    public static readonly Color ColorMonitoringDefect = Color.FromArgb(0, 255, 255);
    public static readonly Color RepeatLengthMonitoring = Color.FromArgb(130, 50, 0);
    public static readonly Color Remastering = Color.FromArgb(0, 0, 255);
    public static readonly Color UnknownDefect = Color.FromArgb(150, 0, 255);
  }
}
