using System;
using System.Drawing;
using System.Windows.Forms;
using BRIVONOR.Lib.Gui;
using BRIVONOR.Lib.Gui.Styles;
using BRIVONOR.Lib.Gui.Localization;

namespace BRIVONOR.Lib.Gui
{
  /// <summary>
  /// Base class for scales. Derived classes supply the pixel length (ScaleExtent) and the rounded
  /// interval (GetBestFittingInterval). Marks are recalculated on every change of interval,
  /// distance, layout mode or size.
  /// </summary>
  public abstract class AxisScaleBase : DialogControl
  {
    #region ------------ Mitglieder ----------------

    private int mMinimumDistance;
    private MinMaxDecimal mInterval;
    private MinMaxDecimal mRealInterval;
    private decimal[] mMarks;
    private decimal mMarkDistance;
    private StringAlignment mMarkAlignment;
    private bool mAutoLayout;
    private string mFormattingString;
    private double mValuePerPixel;
    private UnitType mUnitType;

    #endregion

    #region ------------ Defaults ----------------

    private readonly Color mDefaultBackColor = BRIVONORColor.Grey1;

    private readonly Font mDefaultScaleMarkFont = BRIVONORFont.Bold.L;

    private readonly Color mDefaultFontColor = BRIVONORColor.Black;

    private readonly Padding mDefaultPadding = new Padding(5);

    private readonly MinMaxDecimal mDefaultInterval
      = new MinMaxDecimal(0.0m, 100.0m);

    #endregion

    /// <summary>
    /// Erzeugt eine Skala, per Default eine horizontale Skala. Durch setzen des Orientation-Property
    /// kann die Skala auch vertikal werden.
    /// </summary>
    public AxisScaleBase()
    {
      mUnitType = UnitType.None;
      // RecalculateMarks calls the abstract ScaleExtent while the derived constructor body has not
      // run yet, so the override must not rely on derived fields.
      Construct();
    }

    public AxisScaleBase(UnitType unitType)
    {
      mUnitType = unitType;
      Construct();
    }

    /// <summary>
    /// Allgemeine Initialisierung, die von beiden Ctors genutzt wird.
    /// </summary>
    private void Construct()
    {
      this.AutoSize = false;
      this.BorderWidth = 0;
      this.BackColor = mDefaultBackColor;
      this.ForeColor = mDefaultFontColor;
      this.Font = mDefaultScaleMarkFont;
      this.Padding = mDefaultPadding;
      mInterval = mDefaultInterval;
      mMarkAlignment = StringAlignment.Center;
      mMinimumDistance = 20;
      mAutoLayout = true;
      mFormattingString = "F2";
      // The marks are filled at once, so Marks is never null.
      mMarks = RecalculateMarks();
    }

    #region -------------- Ereignisse -------------

    public event EventHandler AutoLayoutChanged;

    public event EventHandler MinimumDistanceChanged;

    public event EventHandler MarkDistanceChanged;

    public event EventHandler IntervalChanged;

    public event EventHandler MarkAlignmentChanged;

    public event EventHandler FormattingStringChanged;

    public event EventHandler<ScaleClickEventArgs> ScaleClick;

    #endregion

    /// <summary>
    /// Gibt zurück, oder setzt, ob die Skala automatisch bestimmt, welche Marken ihren Platz finden.
    /// </summary>
    public bool AutoLayout
    {
      get
      {
        return mAutoLayout;
      }
      set
      {
        if (mAutoLayout != value)
        {
          mAutoLayout = value;
          // The real interval depends on the layout mode, so the marks must be rebuilt.
          mMarks = RecalculateMarks();
          OnAutoLayoutChanged(EventArgs.Empty);
          this.Invalidate();
        }
      }
    }

    /// <summary>
    /// Gibt den Minimalabstand zwischen zwei Markierungen wieder, oder legt diesen fest. Default: 20.
    /// </summary>
    public int MinimumDistance
    {
      get
      {
        return mMinimumDistance;
      }
      set
      {
        if (Double.IsNaN(value))
          throw new ArgumentException("Invalid value (NaN)");
        if (Double.IsInfinity(value))
          throw new ArgumentException("Invalid value (positive or negative infinity)");

        if (mMinimumDistance != value)
        {
          mMinimumDistance = value;
          // Larger distances give coarser steps; see RecalculateMarks.
          mMarks = RecalculateMarks();
          OnMinimumDistanceChanged(EventArgs.Empty);
          this.Invalidate();
        }
      }
    }

    /// <summary>
    /// Gibt das Intervall der Skala (oder des sichtbaren Teils der Skala) wieder.
    /// </summary>
    public MinMaxDouble RealInterval
    {
      get
      {
        return mRealInterval.ToDouble();
      }
    }

    /// <summary>
    /// Gibt das vorgegebene Intervall der Skala wieder, oder legt dieses fest.
    /// </summary>
    public MinMaxDouble Interval
    {
      get
      {
        return mInterval.ToDouble();
      }
      set
      {
        if (Double.IsNaN(value.Min))
          throw new ArgumentException("Min: Invalid value (NaN)");
        if (Double.IsNaN(value.Max))
          throw new ArgumentException("Max: Invalid value (NaN)");
        if (Double.IsInfinity(value.Min))
          throw new ArgumentException("Min: Invalid value (positive or negative infinity)");
        if (Double.IsInfinity(value.Max))
          throw new ArgumentException("Max: Invalid value (positive or negative infinity)");

        if (!mInterval.Equals(value))
        {
          // Stored as decimal, so mark positions add up without binary rounding drift.
          mInterval = value.ToDecimal();
          mMarks = RecalculateMarks();
          OnIntervalChanged(EventArgs.Empty);
          this.Invalidate();
        }
      }
    }

    /// <summary>
    /// Gibt den besten entsprechenden Markenabstand für das übergebene Intervall zurück.
    /// </summary>
    /// <param name="interval">Intervall, für das der Markenabstand bestimmt wird.</param>
    /// <returns>den ermittelten Markenabstand</returns>
    public double GetMarkDistanceForInterval(MinMaxDouble interval)
    {
      // Uses the derived class's rounding without changing this scale's own state.
      MinMaxDecimal dec = new MinMaxDecimal((decimal)interval.Min, (decimal)interval.Max);
      decimal markDist;
      GetBestFittingInterval(dec, out markDist);
      return (double)markDist;
    }

    /// <summary>
    /// Gibt den Markenabstand wieder.
    /// </summary>
    public double MarkDistance
    {
      get
      {
        return decimal.ToDouble(mMarkDistance);
      }
    }

    /// <summary>
    /// Gibt zurück, oder legt fest, welche Ausrichtung die Markenbeschriftungen auf der Skala haben.
    /// </summary>
    public StringAlignment MarkAlignment
    {
      get
      {
        return mMarkAlignment;
      }
      set
      {
        if (mMarkAlignment != value)
        {
          mMarkAlignment = value;
          OnMarkAlignmentChanged(EventArgs.Empty);
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Liefert, bzw. legt eine Zeichenkette fest, die festlegt, wie die Skalenmarken formatiert werden.<br/>
    /// Default-Wert: "F2".
    /// </summary>
    public string FormattingString
    {
      get
      {
        return mFormattingString;
      }
      set
      {
        // Change events are raised only if the value really changed.
        if (Helper.SetString(ref mFormattingString, value))
        {
          OnFormattingStringChanged(EventArgs.Empty);
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Liefert, wieviel Wert auf einen Pixel kommt. Falls diese Wert NaN ist, dann gibt es noch
    /// keine gültigen Intervalldaten.
    /// </summary>
    public double ValuePerPixel
    {
      get
      {
        return mValuePerPixel;
      }
    }

    /// <summary>
    /// gibt den Einzeltyp der Anzeige an
    /// </summary>
    public virtual UnitType UnitType
    {
      get
      {
        return mUnitType;
      }
      set
      {
        if (mUnitType != value)
        {
          mUnitType = value;
          // Before the handle exists there is nothing to repaint.
          if (this.Created)
          {
            this.Invalidate();
            this.InvalidateNonClientArea();
          }
        }
      }
    }

    /// <summary>
    /// Gibt den Markenabstand wieder.
    /// </summary>
    protected decimal InternalMarkDistance
    {
      get
      {
        return mMarkDistance;
      }
      set
      {
        if (mMarkDistance != value)
        {
          // Raised only from RecalculateMarks, and only when marks could be placed.
          mMarkDistance = value;
          OnMarkDistanceChanged(EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// Gibt das bestimmte tatsächliche Intervall wieder.
    /// </summary>
    protected MinMaxDecimal InternalRealInterval
    {
      get
      {
        return mRealInterval;
      }
    }

    /// <summary>
    /// Enthält alle Markenpositionen, die momentan dargestellt werden.
    /// </summary>
    protected decimal[] Marks
    {
      get
      {
        return mMarks;
      }
    }

    /// <summary>
    /// Die Skala soll auf Größenänderungen adäquat reagieren; die Marken werden bestimmt.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnResize(EventArgs e)
    {
      // The marks are rebuilt before base.OnResize, so Resize handlers already see the new marks.
      mMarks = RecalculateMarks();
      Invalidate();
      base.OnResize(e);
    }

    protected abstract MinMaxDecimal GetBestFittingInterval(
      MinMaxDecimal prop,
      out decimal markDistance
      );

    /// <summary>
    /// Gibt das Maximum wieder, entweder Breite, oder Höhe.
    /// </summary>
    protected abstract int ScaleExtent
    {
      get;
    }

    /// <summary>
    /// Berechnet den Skalierungsabstand, passt ihn im Rahmen der Vorgabe der Abstände
    /// in 1-2-5-(10)-Schritten an und gibt sie als sortierte Array der Größe nach wieder.
    /// </summary>
    /// <returns>die Markenpositionen</returns>
    protected virtual decimal[] RecalculateMarks()
    {
      // An empty result, not an exception, for a scale without pixels or a reversed interval.
      if (this.ScaleExtent < 1 || mInterval.Max < mInterval.Min)
        return new decimal[0];

      decimal[] marks;
      decimal markDistance;
      MinMaxDecimal theoRealInterval;

      if (mAutoLayout)
      {
        // gültigen Interval errechnen
        theoRealInterval = this.GetBestFittingInterval(
          new MinMaxDecimal(mInterval.Min, mInterval.Max),
          out markDistance);

        mRealInterval.Min = theoRealInterval.Min;
        mRealInterval.Max = theoRealInterval.Max;
      }
      else
      {
        mRealInterval.Min = mInterval.Min;
        mRealInterval.Max = mInterval.Max;
      }

      // tatsächlichen Intervallbereich errechnen
      decimal intervalRange = mRealInterval.Max - mRealInterval.Min;

      // A zero-width interval has no marks and leaves ValuePerPixel unchanged.
      if (intervalRange == 0.0m)
        return new decimal[0];

      // Worked numbers with AutoLayout off: interval 0..100 on 500 px gives 0.2 per pixel. With
      // minimum distance 20 that is 4 units.
      mValuePerPixel = (double)(intervalRange / (decimal)(this.ScaleExtent));
      double minDist = mValuePerPixel * mMinimumDistance;

      // Zehnerlog bestimmen, und von großer Potenz dividieren
      double basePow = Math.Pow(10.0e0,
        Math.Floor(Math.Log10(minDist)));
      double n = minDist / basePow;

      decimal actMarkDist;

      // Rounds up to a 2, 5 or 10 step, so marks are never closer than MinimumDistance pixels. n =
      // 4 gives a step of 5.
      if (n <= 2.0e0)
        actMarkDist = (decimal)(2.0e0 * basePow);
      else if (n <= 5.0e0)
        actMarkDist = (decimal)(5.0e0 * basePow);
      else
        actMarkDist = (decimal)(10.0e0 * basePow);

      // A step as wide as the whole interval would leave at most one mark, so no marks are drawn.
      if (actMarkDist < mRealInterval.Max - mRealInterval.Min)
      {
        // The first and last marks are rounded to multiples of the step and may lie slightly
        // outside the interval. For 0..100 with step 5: 0 to 100, (100 - 0) / 5 + 1 = 21 marks.
        decimal minMark = actMarkDist * Math.Round(mRealInterval.Min / actMarkDist);
        decimal maxMark = actMarkDist * Math.Round(mRealInterval.Max / actMarkDist);
        int markNo = (int)Math.Round((maxMark - minMark) / actMarkDist) + 1;

        marks = new decimal[markNo];
        for (int i = 0; i < markNo; i++)
          marks[i] = minMark + i * actMarkDist;

        InternalMarkDistance = actMarkDist;
      }
      else
        marks = new decimal[0];

      return marks;
    }

    #region -------------- On/Raise– Events -------------

    /// <summary>
    /// Each On* method raises its event; overrides should call the base method so that handlers
    /// still run.
    /// </summary>
    protected virtual void OnAutoLayoutChanged(EventArgs e)
    {
      if (this.AutoLayoutChanged != null)
        AutoLayoutChanged(this, e);
    }

    protected virtual void OnMinimumDistanceChanged(EventArgs e)
    {
      if (MinimumDistanceChanged != null)
        MinimumDistanceChanged(this, e);
    }

    protected virtual void OnMarkDistanceChanged(EventArgs e)
    {
      if (this.MarkDistanceChanged != null)
        MarkDistanceChanged(this, e);
    }

    protected virtual void OnIntervalChanged(EventArgs e)
    {
      if (this.IntervalChanged != null)
        IntervalChanged(this, e);
    }

    protected virtual void OnMarkAlignmentChanged(EventArgs e)
    {
      if (this.MarkAlignmentChanged != null)
        MarkAlignmentChanged(this, e);
    }

    protected virtual void OnFormattingStringChanged(EventArgs e)
    {
      if (this.FormattingStringChanged != null)
        FormattingStringChanged(this, e);
    }

    protected virtual void OnScaleClick(ScaleClickEventArgs e)
    {
      if (this.ScaleClick != null)
        ScaleClick(this, e);
    }

    #endregion

  }
}
