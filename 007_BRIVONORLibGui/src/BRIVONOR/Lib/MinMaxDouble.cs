namespace BRIVONOR.Lib
{
  /// <summary>
  /// Struktur für Minima und Maxima, hier speziell für double.
  /// </summary>
  public struct MinMaxDouble
  {
    #region ------- Mitglieder ---------------

    /// <summary>
    /// Minimum.
    /// </summary>
    private double mMin;

    /// <summary>
    /// Maximum.
    /// </summary>
    private double mMax;

    #endregion

    #region ------- Ctors --------------------

    /// <summary>
    /// Initialisiert Minima und Maxima mit den übergebenen Werten.
    /// </summary>
    /// <param name="min">Minimum.</param>
    /// <param name="max">Maximum.</param>
    public MinMaxDouble(double min, double max)
    {
      mMin = min;
      mMax = max;
    }

    #endregion



    #region ------- Properties ---------------

    /// <summary>
    /// Gibt das Minimum wieder.
    /// </summary>
    public double Min
    {
      get 
      { 
        return mMin; 
      }
      set 
      { 
        mMin = value; 
      }
    }

    /// <summary>
    /// Gibt das Maximum wieder.
    /// </summary>
    public double Max
    {
      get 
      { 
        return mMax; 
      }
      set 
      { 
        mMax = value; 
      }
    }

    #endregion



    #region ------- Öffentliche Methoden -----

    /// <summary>
    /// Konvertiert in MinMaxDecimal-Struktur.
    /// </summary>
    /// <returns>hier umgewandlete Daten</returns>
    public MinMaxDecimal ToDecimal()
    {
      // The cast to decimal throws OverflowException for NaN, infinity or values beyond decimal
      // range, about ±7.9e28.
      return new MinMaxDecimal((decimal)mMin, (decimal)mMax);
    }

    #endregion
  }
}
