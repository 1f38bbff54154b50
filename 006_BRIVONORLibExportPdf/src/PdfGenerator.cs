/*
 * Builds an encrypted PDF report from a ReportDataSource using PDFsharp. CreatePdf chooses the
 * event set, builds fonts, pens and localized strings, then writes a job-info page, an optional
 * reel overview, sensitivity and classification tables and a per-reel event table, and finally
 * stamps page numbers and saves. All drawing methods share three pieces of state: mPage, mGrfx
 * (the XGraphics bound to that page) and mCurrentY, a vertical cursor in points that each step
 * moves down after drawing. CreateNewPage is the only method that adds pages; it swaps the
 * graphics object and puts the cursor back at TopMargin. Each table is built in two passes: a
 * layout method measures every string to fix column widths and row heights, then drawing methods
 * place bordered cells at those sizes and use the private DrawString helper to wrap text. The
 * nested Configuration class holds margins, spacings, fonts, section switches and the logo bitmap.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BRIVONOR.Lib.Configuration;
using BRIVONOR.Lib.Gui;
using BRIVONOR.Lib.Gui.Localization;
using BRIVONOR.Lib.Report;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Security;

namespace BRIVONOR.Lib.Export.Pdf {
    
    /// <summary>
    /// Diese Klasse stellt die Funktionalität zur Verfügung mit dem eine PDF-Datei (Portable Document Format) auf Basis der <ref>ReportDataSource</ref> generiert werden kann. 
    /// </summary>
    /// <remarks>
    /// <para>
    /// Die einzelnen Elemente der PDF-Datei können mit der Eigenschaft <ref>Settings</ref> konfiguriert werden.
    /// </para>
    /// <para>
    /// Nach der Konfiguration können mit der Methode <ref>CreatePdf</ref> die Datei generiert werden.
    /// </para>
    /// </remarks>
    public class PdfGenerator {
        
        #region Class Attributes
        // -----------
        // Attributes
        // -----------

        // The source of the report data
        private ReportDataSource	    mDataSource;
        /// <summary>
        /// Rebuilt and analysed from the data source each time CreateReelOverview runs; nothing
        /// else in this class assigns it.
        /// </summary>
        private ReportStatistics	    mStatistics;
        /// <summary>
        /// Events listed in the event table. CreatePdf sets this before any section is drawn:
        /// either the reduced set, or the merged set with duplicate links cleared.
        /// GetEventTableLayout and CreateEventTable then both iterate it, so the measured and drawn
        /// rows come from the same sequence.
        /// </summary>
        private ReportEventSet		    mEvents;

        /// <summary>
        /// Shared configuration object. CreatePdf writes to it (it switches off two tables for one
        /// product), so those changes persist for later exports that reuse the same Configuration
        /// instance.
        /// </summary>
        private Configuration           mSettings;

        /// <summary>
        /// Replaced by a new PdfDocument in every CreatePdf call, so each call produces a document
        /// holding only its own pages.
        /// </summary>
        private PdfDocument             mDocument;
        /// <summary>
        /// The page being drawn on. CreateNewPage replaces it with each new page, and
        /// AddPageNumbers moves it across every page at the end; all widths and the bottom limit
        /// are read from it.
        /// </summary>
        private PdfPage                 mPage;

        /// <summary>
        /// Graphics bound to mPage. It has to be recreated whenever mPage changes, otherwise
        /// drawing would land on the previous page; CreateNewPage and AddPageNumbers both dispose
        /// the old object first.
        /// </summary>
        private XGraphics               mGrfx;

        /// <summary>
        /// Top edge in points of the next item, measured from the page top. CreateNewPage resets it
        /// to TopMargin; every section adds the height it drew, and the page-break checks compare
        /// it with mPage.Height minus BottomMargin.
        /// </summary>
        private double                  mCurrentY;

        // ************************************************************************************

        // Strings resource 

        /// <summary>
        /// Kopfzeile in den Informationen zum Bericht.
        /// </summary>
        private string mJobInfoJobOverviewString;
        /// <summary>
        /// Kurzbeschreibung in den Informationen zum Bericht.
        /// </summary>
        private string mJobInfoPrintReportString;
        /// <summary>
        /// Von Report ausgewählte Rolle.
        /// </summary>
        private string mJobInfoReelNumberString;
        /// <summary>
        /// CustomerName in JobOverview.
        /// </summary>
        private string mJobInfoCustomerString;
        /// <summary>
        /// JobDescription in den Informationen zum Bericht.
        /// </summary>
        private string mJobInfoJobDescriptionString;

        /// <summary>
        /// Kopfzeile in der Übersicht.
        /// </summary>
        private string mOverviewHeadingString;
        /// <summary>
        /// ReelNo in der Übersicht.
        /// </summary>
        private string mOverviewTableReelNoString;
        /// <summary>
        /// Number of Reels.
        /// </summary>
        private string mOverviewTableTotalReelString;
        /// <summary>
        /// StartTime in der Übersicht.
        /// </summary>
        private string mOverviewTableStartTimeString;
        /// <summary>
        /// Endzeit in der Übersicht.
        /// </summary>
        private string mOverviewTableStopTimeString;
        /// <summary>
        /// StartLength in der Übersicht.
        /// </summary>
        private string mOverviewTableStartLengthString;
        /// <summary>
        /// EndLength in der Übersicht.
        /// </summary>
        private string mOverviewTableEndLengthString;
        /// <summary>
        /// TotalLength in der Übersicht.
        /// </summary>
        private string mOverviewTableTotalLengthString;
        /// <summary>
        /// InspectedLength in der Übersicht.
        /// </summary>
        private string mOverviewTableInspectedLengthString;
        /// <summary>
        /// Beschriftung in der Übersicht.
        /// </summary>
        private string mOverviewTableQuantLabelTotalString;
        /// <summary>
        /// Beschriftung in der Übersicht.
        /// </summary>
        private string mOverviewTableQuantLabelGoodString;
        /// <summary>
        /// Beschriftung in der Übersicht.
        /// </summary>
        private string mOverviewTableQuantLabelBadString;
        /// <summary>
        /// DD_Flaws in der Übersicht.
        /// </summary>
        private string mOverviewTableDDFlawsString;
        /// <summary>
        /// Anzahl Done in der Übersicht.
        /// </summary>
        private string mOverviewTableTotalString;

        /// <summary>
        /// Kopfzeile in den Toleranztabellen.
        /// </summary>
        private string mToleranceLevelSettingsHeadingString;
        /// <summary>
        /// Level in den Toleranztabellen.
        /// </summary>
        private string mToleranceLevelSettingsLevelString;
        /// <summary>
        /// Low im Toleranztabellen.
        /// </summary>
        private string mToleranceLevelSettingsLevelLowString;
        /// <summary>
        /// Medium im Toleranztabellen.
        /// </summary>
        private string mToleranceLevelSettingsLevelMediumString;
        /// <summary>
        /// High im Toleranztabellen.
        /// </summary>
        private string mToleranceLevelSettingsLevelHighString;
        /// <summary>
        /// Structure Tabellen.
        /// </summary>
        private string mToleranceLevelSettingsStructureString;
        /// <summary>
        /// Splash Tabellen.
        /// </summary>
        private string mToleranceLevelSettingsSplashString;
        /// <summary>
        /// Hazing Tabelle
        /// </summary>
        private string mToleranceLevelSettingsHazingString;
        /// <summary>
        /// Farbvariationen Tabelle
        /// </summary>
        private string mToleranceLevelSettingsColourString;
        /// <summary>
        /// Streaks Tabellen.
        /// </summary>
        private string mToleranceLevelSettingsStreaksString;
        /// <summary>
        /// Min Tabelle
        /// </summary>
        private string mToleranceLevelSettingsMinString;
        /// <summary>
        /// Size in Tabellen
        /// </summary>
        private string mToleranceLevelSettingsSizeString;
        /// <summary>
        /// Max Tabelle
        /// </summary>
        private string mToleranceLevelSettingsMaxString;

        /// <summary>
        /// Contrast in Tabellen
        /// </summary>
        private string mToleranceLevelSettingsContrastString;

        /// <summary>
        /// Delta E Tabelle
        /// </summary>
        private string mToleranceLevelSettingsDeltaEString;
        /// <summary>
        /// Differential Tone Tabelle
        /// </summary>
        private string mToleranceLevelSettingsDiffToneString;
        /// <summary>
        /// Dimension Tabelle
        /// </summary>
        private string mToleranceLevelSettingsDimensionString;

        /// <summary>
        /// Kopfzeile in den Defektklassifizierungstabellen
        /// </summary>
        private string mDefectClassificationHeadingString;
        /// <summary>
        /// Defectgrösse
        /// </summary>
        private string mDefectClassificationDefectSizeString;
        /// <summary>
        /// Klasse
        /// </summary>
        private string mDefectClassificationString;
        /// <summary>
        /// Kleine Defekte
        /// </summary>
        private string mDefectClassificationSmallString;
        /// <summary>
        /// Mittelgrosser Defekt
        /// </summary>
        private string mDefectClassificationMediumString;
        /// <summary>
        /// große Defekt
        /// </summary>
        private string mDefectClassificationLargeString;
        /// <summary>
        /// Infinity-Zeichen
        /// </summary>
        private string mDefectClassificationInfinitySymbol;

        /// <summary>
        /// Rollen in der Ereignistabelle
        /// </summary>
        private string mEventTableOutlineReelsString;
        /// <summary>
        /// Rolle in der Ereignistabelle
        /// </summary>
        private string mEventTableHeadingReelString;
        /// <summary>
        /// Abstand vom Jobanfang in der Ereignistabelle
        /// </summary>
        private string mEventTableDistanceFromJobStartString;
        /// <summary>
        /// Abstand vom Rollenende in der Ereignistabelle
        /// </summary>
        private string mEventTableDistanceFromReelEndString;
        /// <summary>
        /// Zeit Tabellen
        /// </summary>
        private string mEventTableTimeString;
        /// <summary>
        /// Reihen und Wiederholungen Tabelle
        /// </summary>
        private string mEventTableRowString;
        /// <summary>
        /// Spur Tabelle
        /// </summary>
        private string mEventTableLaneString;
        /// <summary>
        /// Defekt in Tabelle
        /// </summary>
        private string mEventTableDefectString;
        /// <summary>
        /// Empfindlichkeit Tabelle
        /// </summary>
        private string mEventTableSensitivityString;
        /// <summary>
        /// Defektbild in Tabelle
        /// </summary>
        private string mEventTableDefectImageString;
        /// <summary>
        /// Gelesen in Ziffern im Tabellen
        /// </summary>
        private string mEventTableBarcodeReadString;
        /// <summary>
        /// Wiederholungslänge Tabellen
        /// </summary>
        private string mEventTableRepeatLengthReadString;

        /// <summary>
        /// Label shown before the measured colour values in a spectral event row; filled from the
        /// "current" text key.
        /// </summary>
        private string mEventTableSpectralReadString;

        /// <summary>
        /// Label shown before the expected value in barcode, pattern-break and repeat-length event
        /// rows.
        /// </summary>
        private string mEventTableExpectedString;

        /// <summary>
        /// Label shown before the reference colour values in spectral event rows; spectral rows use
        /// it instead of the expected label.
        /// </summary>
        private string mEventTableSpectralRefString;
        

        /// <summary>
        /// Decides whether the defect classification table is drawn. CreatePdf sets it to true only
        /// when the switch in Settings is on and both classification limits of the report are
        /// greater than zero. CreateSensitivitySettingsTable also reads it to choose one or two
        /// BeforeHeaderSpace gaps.
        /// </summary>
        private bool GenerateClassificationTable;
        #endregion

        #region Font Attributes
        // ----------------
        // Font Attributes
        // ----------------

        // Printreport Schriftfonts
        private XFont mPrintReportFont;
        // header font
        private XFont mHeaderFont;
        // job info font
        private XFont mJobInfoFont;
        // operator font
        private XFont mOperatorFont;
        // Tabellenüberschrift font
        private XFont mTableHeadingFont;
        // tabellen value font
        private XFont mTableValueFont;
        // table event value font
        private XFont mTableEventValueFont;
        // event values font
        private XFont mEventValueFont;
        // Seitenmarkierung font
        private XFont mPageMarkerFont;
        // Seitenzahl font
        private XFont mPageNumberFont;

        // Pdf font options
        private XPdfFontOptions mFontOptions;
        
        // Tabelle Pen
        private XPen mTableBorderPen;

        // Tabellenereignis Pen
        private XPen mTableEventBorderPen;
        #endregion

        #region Konstruktor
        /// <summary>
        /// Dieser Konstruktor initialisiert eine neue Instanz der <code>PdfGenerator</code> Klasse mit den Standardeinstellungen.
        /// </summary>
        public PdfGenerator() {
            // Runs the adapter's font setup before any XFont can exist; the fonts themselves are
            // only created later, inside CreatePdf.
            PdfSharpAdapter.UseLiberationFonts();
            // The defaults come from the field initialisers of Configuration. Its constructor also
            // tries to load the customer logo and shows an error box if that fails, so this
            // happens as soon as a PdfGenerator is created. Callers may replace the whole object
            // through Settings before CreatePdf.
            Settings = new PdfGenerator.Configuration();
        }
        #endregion

        #region Properties
        // ----------
        // Properties
        // ----------
        
        /// <summary>
        /// Mit dieser Eigenschaft werden die Einstellungen der PDF-Datei eingestellt.
        /// </summary>
        public PdfGenerator.Configuration Settings {
            // Every Init and Create method reads this object; none of them checks it for null.
            get {
                return mSettings;
            }
            set {
                mSettings = value;
            }
        }

        /// <summary>
        /// Mit dieser Eigenschaft wird die Datenquelle für den Bericht festgelegt.
        /// </summary>
        public ReportDataSource Source {
            // Must be set before CreatePdf. Almost every method dereferences mDataSource and its
            // Report without a null check.
            get {
                return mDataSource;
            }
            set {
                mDataSource = value;
            }
        }

        /// <summary>
        /// Diese Eigenschaft gibt die gewählte Einheitenart an.
        /// </summary>
        public UnitSystem UnitSystem {
            // Not stored in this class. It goes straight to the shared UnitConverters singleton,
            // so the value is global for every converter this class fetches and for any other user
            // of that singleton.
            get {
                return UnitConverters.Instance.SelectedUnitSystem;
            }
            // Changing the unit system between CreatePdf calls changes both the size labels chosen
            // in InitStrings and the conversions and decimal places used while drawing.
            set {
                UnitConverters.Instance.SelectedUnitSystem = value;
            }
        }
        #endregion

        #region Methoden
        // -------
        // Methoden
        // -------

        /// <summary>
        /// Mit dieser Methode werden die Texte initialisert.
        /// </summary>
        private void InitStrings() {

            // A ReelNumber of 0 means no reel was chosen, so the number of the first reel in
            // Report.Reels is used; reels 4, 5 and 6 give 4. With no reels it stays 0.
            // GetOverviewTableLayout, DrawOverviewTableHeading and DrawOverviewTableLines repeat
            // this same fallback, and all four copies must stay identical or the headings and the
            // drawn reel would differ.
            int reelNumber = mDataSource.ReelNumber;
            if( reelNumber == 0 ) {
                foreach( ReportReel ReportReel in mDataSource.Report.Reels ) {
                    reelNumber = ReportReel.ReelNumber;
                    break;
                }
            }

            // Job Info
            mJobInfoJobOverviewString = Language.Instance["Job Overview"];
            mJobInfoPrintReportString = Language.Instance["PRINT REPORT"];
            // Becomes, for example, the translated "Reel" followed by " 4". It serves as the
            // heading on both the job-info page and the overview page.
            mJobInfoReelNumberString = Language.Instance["Reel"] + " " + reelNumber;
            // The customer name from the report is appended after the translated label and a
            // colon; an empty name leaves just the label.
            mJobInfoCustomerString = Language.Instance["Customer"] + ": " + mDataSource.Report.Customer;
            mJobInfoJobDescriptionString = Language.Instance["Job Description"];

            // Job Overview
            mOverviewHeadingString = Language.Instance["Reel Overview"];
            mOverviewTableReelNoString = Language.Instance["Reel Number"];
            mOverviewTableTotalReelString = Language.Instance["Total Reels"];
            mOverviewTableStartTimeString = Language.Instance["Start Time"];
            mOverviewTableStopTimeString = Language.Instance["Stop Time"];
            mOverviewTableStartLengthString = Language.Instance["Start Length"];
            mOverviewTableEndLengthString = Language.Instance["Stop Length"];
            mOverviewTableTotalLengthString = Language.Instance["Total Length"];
            mOverviewTableInspectedLengthString = Language.Instance["Inspected Length"];
            mOverviewTableQuantLabelTotalString = Language.Instance["Quantity of Labels - total"];
            mOverviewTableQuantLabelGoodString = Language.Instance["Quantity of Labels - good"];
            mOverviewTableQuantLabelBadString = Language.Instance["Quantity of Labels - defected"];
            mOverviewTableDDFlawsString = Language.Instance["DD Flaws"];
            mOverviewTableTotalString = Language.Instance["Total"];

            // Tolerance Tables
            mToleranceLevelSettingsHeadingString = Language.Instance["Sensitivity Settings"];
            mToleranceLevelSettingsLevelString = Language.Instance["Level"];
            mToleranceLevelSettingsLevelLowString = Language.Instance["Low"];
            mToleranceLevelSettingsLevelMediumString = Language.Instance["Medium"];
            mToleranceLevelSettingsLevelHighString = Language.Instance["High"];
            mToleranceLevelSettingsStructureString = Language.Instance["Structure"];
            mToleranceLevelSettingsSplashString = Language.Instance["Splash"];
            mToleranceLevelSettingsHazingString = Language.Instance["Hazing"];
            mToleranceLevelSettingsColourString = Language.Instance["ColourVariation"];
            mToleranceLevelSettingsStreaksString = Language.Instance["Streaks"];
            mToleranceLevelSettingsMinString = Language.Instance["Min"];
            // The size label names the area unit matching the unit system at the time InitStrings
            // runs. The sensitivity and classification tables convert their values with the same
            // UnitSystem check, so label and numbers agree within one export.
            if( UnitSystem == UnitSystem.Metric )
                mToleranceLevelSettingsSizeString = Language.Instance["SizeMM2"];
            else
                mToleranceLevelSettingsSizeString = Language.Instance["SizeInch2"];
            mToleranceLevelSettingsMaxString = Language.Instance["Max"];
            mToleranceLevelSettingsContrastString = Language.Instance["Contrast"];
            mToleranceLevelSettingsDeltaEString = Language.Instance["Delta E"];
            mToleranceLevelSettingsDiffToneString = Language.Instance["Diff. Tone"];
            mToleranceLevelSettingsDimensionString = Language.Instance["Dimension"];

            // Defect Classification Tables
            mDefectClassificationHeadingString = Language.Instance["Defect Classification"];
            mDefectClassificationDefectSizeString = Language.Instance["Defect Size"];
            mDefectClassificationString = Language.Instance["Classification"];
            mDefectClassificationSmallString = Language.Instance["Small"];
            mDefectClassificationMediumString = Language.Instance["Medium"];
            mDefectClassificationLargeString = Language.Instance["Large"];
            mDefectClassificationInfinitySymbol = Language.Instance["Infinity"];

            // Event Table
            mEventTableOutlineReelsString = Language.Instance["Reels"];
            mEventTableHeadingReelString = Language.Instance["Reel"];
            mEventTableDistanceFromJobStartString = Language.Instance["Distance from Job Start"];
            mEventTableDistanceFromReelEndString = Language.Instance["Distance from Reel End"];
            mEventTableTimeString = Language.Instance["Time"];
            // Three product names, compared without regard to case, make the row column read
            // "Repeat"; every other product gets "Row". ProductName must not be null, because
            // Equals is called on it directly.
            if( mDataSource.Report.ProductName.Equals("Shark4000", StringComparison.OrdinalIgnoreCase) ||
                mDataSource.Report.ProductName.Equals("SHARK 4000", StringComparison.OrdinalIgnoreCase) ||
                mDataSource.Report.ProductName.Equals("QCenter", StringComparison.OrdinalIgnoreCase) )
                mEventTableRowString = Language.Instance["Repeat"];
            else
                mEventTableRowString = Language.Instance["Row"];
            mEventTableLaneString = Language.Instance["Lane"];
            mEventTableDefectString = Language.Instance["Defect"];
            
            // For this one product the sensitivity column is headed "Dimension".
            // GetEventTableLayout and DrawEventTableLine use the same case-insensitive comparison
            // and show defect area and contrast in that column instead of tolerance level and run
            // sensitivity.
            if (mDataSource.Report.ProductName.Equals("QCenter", StringComparison.OrdinalIgnoreCase))
                mEventTableSensitivityString = Language.Instance["Dimension"];
            else
                mEventTableSensitivityString = Language.Instance["Sensitivity"];
            // The last labels are used only by the barcode, pattern-break, repeat-length and
            // spectral rows of the event table, which show read and expected values in place of
            // the defect name and sensitivity cells.
            mEventTableDefectImageString = Language.Instance["Defect Image"];
            mEventTableBarcodeReadString = Language.Instance["read"];
            mEventTableRepeatLengthReadString = Language.Instance["deviation"];
            mEventTableExpectedString = Language.Instance["expected"];
            mEventTableSpectralReadString = Language.Instance["current"];
            mEventTableSpectralRefString = Language.Instance["Ref"];
        }

        /// <summary>
        /// Mit dieser Methode werden die Schriftfonts initialisiert.
        /// </summary>
        private void InitFonts() {

            // XFont needs XFontStyleEx, so each System.Drawing style is converted first.
            XFontStyleEx printReportFont = ToXFontStyle(mSettings.PrintReportFontDescription.Style);
            XFontStyleEx headerFont = ToXFontStyle(mSettings.HeadingFontDescription.Style);
            XFontStyleEx jobInfoFont = ToXFontStyle(mSettings.JobInfoFontDescription.Style);
            XFontStyleEx operatorFont = ToXFontStyle(mSettings.OperatorFontDescription.Style);
            XFontStyleEx tableHeadingFont = ToXFontStyle(mSettings.TableHeadingFontDescription.Style);
            XFontStyleEx tableValueFont = ToXFontStyle(mSettings.TableValueFontDescription.Style);
            XFontStyleEx tableEventValueFont = ToXFontStyle(mSettings.TableEventValueFontDescription.Style);
            XFontStyleEx eventValueFont = ToXFontStyle(mSettings.EventValueFontDescription.Style);
            XFontStyleEx pageMarkerFont = ToXFontStyle(mSettings.PageMarkerFontDescription.Style);
            XFontStyleEx pageNumberFont = ToXFontStyle(mSettings.PageNumberFontDescription.Style);

            // All ten fonts share these options: Unicode encoding and default embedding, so
            // translated labels with non-Latin characters can be written.
            mFontOptions = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.Default);

            // Each XFont takes name, height in points and converted style from the matching
            // FontDescription in Settings. The fonts are built once per CreatePdf, so
            // GenerateCompactDoc and any font changes have to be made on Settings before that call
            // to take effect.
            mPrintReportFont = new XFont(mSettings.PrintReportFontDescription.Name, mSettings.PrintReportFontDescription.Height, printReportFont, mFontOptions);
            mHeaderFont = new XFont(mSettings.HeadingFontDescription.Name, mSettings.HeadingFontDescription.Height, headerFont, mFontOptions);
            mJobInfoFont = new XFont(mSettings.JobInfoFontDescription.Name, mSettings.JobInfoFontDescription.Height, jobInfoFont, mFontOptions);
            mOperatorFont = new XFont(mSettings.OperatorFontDescription.Name, mSettings.OperatorFontDescription.Height, operatorFont, mFontOptions);
            mTableHeadingFont = new XFont(mSettings.TableHeadingFontDescription.Name, mSettings.TableHeadingFontDescription.Height, tableHeadingFont, mFontOptions);
            mTableValueFont = new XFont(mSettings.TableValueFontDescription.Name, mSettings.TableValueFontDescription.Height, tableValueFont, mFontOptions);
            mTableEventValueFont = new XFont(mSettings.TableEventValueFontDescription.Name, mSettings.TableEventValueFontDescription.Height, tableEventValueFont, mFontOptions);
            mEventValueFont = new XFont(mSettings.EventValueFontDescription.Name, mSettings.EventValueFontDescription.Height, eventValueFont, mFontOptions);
            mPageMarkerFont = new XFont(mSettings.PageMarkerFontDescription.Name, mSettings.PageMarkerFontDescription.Height, pageMarkerFont, mFontOptions);
            mPageNumberFont = new XFont(mSettings.PageNumberFontDescription.Name, mSettings.PageNumberFontDescription.Height, pageNumberFont, mFontOptions);
        }

        /// <summary>
        /// Mit dieser Methode dieser Methode werden die Stifte initialisiert. 
        /// </summary>
        private void InitPens() {
            // Overview, sensitivity and classification tables always get a 1-point black border.
            mTableBorderPen = new XPen(XColors.Black, 1);
            // In compact mode the event-table border is halved to 0.5 point, matching the 7-point
            // event fonts that GenerateCompactDoc switches to.
            if( mSettings.GenerateCompactDoc )
                mTableEventBorderPen = new XPen(XColors.Black, 0.5);
            else
                mTableEventBorderPen = new XPen(XColors.Black, 1);
        }

        /// <summary>
        /// Mit dieser Methode wird die PDF-Datei generiert.
        /// </summary>
        /// <remarks>
        /// Vor dem Aufruf der Methode, sollte die <ref>Source</ref>, und eventuell auch die
        /// <ref>Settings</ref> Eigenschaft initialisiert werden.</remarks>
        public void CreatePdf(string filename) 
        {
            // When duplicates are to be kept, the reduced and unreduced sets are both fetched and
            // InsertRangeEvents merges the reduced events into the unreduced set; the returned
            // array becomes the event list. Otherwise the reduced set is used as it is.
            if( !mDataSource.RemoveDuplicateDefects )
            {

                ReportEventSet ReducedEvents   = mDataSource.GetReducedEventSet();
                ReportEventSet UnreducedEvents = mDataSource.GetUnreducedEventSet();
				// The array returned here decides the row order of the event table, and so also
				// where the per-reel page breaks fall.
				ReportEvent[] duplicateRemovedEvents = UnreducedEvents.InsertRangeEvents( ReducedEvents );
                
                // In the unreduced events we might have some master defects which indicate
                // DUPLICATES. But after the merge they always correspond to duplicates. So
                // we must update the duplicates field of the referenced defect event!
                foreach( ReportEvent Event in duplicateRemovedEvents )
                {
                    // Only events that carry a defect object have their duplicate link and count
                    // reset; other events are left as they are.
                    if( Event.Defect != null )
                    {
                        Event.Defect.Duplicate         = null;
                        Event.Defect.DuplicateCount    = 0;
                    }
                }

                // The merged array is wrapped in a new ReportEventSet bound to the same data
                // source, so later code iterates it exactly like the reduced set.
                mEvents = new ReportEventSet( mDataSource, duplicateRemovedEvents );
            }
            else
                mEvents = mDataSource.GetReducedEventSet();

            // Fonts, pens and strings must exist before any page is drawn. InitStrings runs after
            // the event set is chosen and reads the current UnitSystem and ProductName.
            InitFonts();
            InitPens();
            InitStrings();

            // For this product the tolerance and classification switches are cleared on the shared
            // Settings object itself. They therefore stay off for any later export that reuses the
            // same Configuration.
            if( mDataSource.Report.ProductName.Equals("QCenter", StringComparison.OrdinalIgnoreCase) )
            {
                mSettings.GenerateToleranceTable = false;
                mSettings.GenerateClassificationTable = false;
            }

            // generate classification Table if small and medium limits are positiv 
            if( mSettings.GenerateClassificationTable && mDataSource.Report.DefectClassificationSmallLimit > 0.0 && mDataSource.Report.DefectClassificationMediumLimit > 0.0 )
                GenerateClassificationTable = true;

            // A new empty document is created here, so calling CreatePdf twice does not append to
            // the earlier file.
            CreateDocument();
            // The job-info page is always the first page. The following sections run only when
            // their switch is set, and each may add pages.
            CreateJobInfo();

            // The overview opens its own page; the sensitivity and classification tables go on the
            // current page when they fit.
            if( mSettings.GenerateReelOverview )
                CreateReelOverview();

            if( mSettings.GenerateToleranceTable )
                CreateSensitivitySettingsTable();

            // This reads the class field set a few lines above, not Settings, so both positive
            // limits are also required.
            if( GenerateClassificationTable )
                CreateDefectClassificationTable();

            // The event table starts a new page for each reel, so it never shares a page with the
            // earlier sections.
            if( mSettings.GenerateEventTable )
                CreateEventTable();

            // Page numbers need the final page count, so they can only be stamped after every
            // section has finished adding pages.
            AddPageNumbers();

            // 128-bit encryption with an owner password. The flags that follow allow printing at
            // full quality, annotations, form filling and content extraction, and deny modifying
            // the document and reassembling its pages.
            mDocument.SecurityHandler.SetEncryption( PdfDefaultEncryption.V2With128Bits );
            mDocument.SecuritySettings.OwnerPassword = "<OWNER_PASSWORD>";
            mDocument.SecuritySettings.PermitAnnotations = true;
            mDocument.SecuritySettings.PermitAssembleDocument = false;
            mDocument.SecuritySettings.PermitExtractContent = true;
            mDocument.SecuritySettings.PermitFormsFill = true;
            mDocument.SecuritySettings.PermitFullQualityPrint = true;
            mDocument.SecuritySettings.PermitModifyDocument = false;
            mDocument.SecuritySettings.PermitPrint = true;

            // and save the document...
            mDocument.Save(filename);
        }

        /// <summary>
        /// Mit dieser Methode wird ein neues Pdf-Dokument erzeigt.
        /// </summary>
        private void CreateDocument() {

            // Only CreatePdf calls this, right before the first page is created.
            mDocument = new PdfDocument();
        }

        /// <summary>
        /// Mit dieser Methode wird eine neue Seite im Pdf-Dokument erzeigt.
        /// </summary>
        private void CreateNewPage() {
            // AddPage uses PDFsharp's default page size. All horizontal layout is derived from
            // mPage.Width and the margins, so a different page size would reflow every table.
            mPage = mDocument.AddPage();

            // Only one graphics object is kept at a time; the one for the previous page is
            // released before the new page gets its own.
            if( mGrfx != null )
                mGrfx.Dispose();

            mGrfx = XGraphics.FromPdfPage(mPage);

            // Every section that starts a page begins drawing at the top margin.
            mCurrentY = mSettings.TopMargin;
        }

        /// <summary>
        /// Mit dieser Methode werden in der Pdf-Datei die Informationen zum Bericht generiert.
        /// </summary>
        public void CreateJobInfo() {

            // Public, but it depends on CreatePdf having already run CreateDocument, InitFonts and
            // InitStrings. Called alone, it would use null fonts, strings or document.
            CreateNewPage();

            // all items in information to report are aligned top left
            XStringFormat    XFormat = new XStringFormat();

            // Top-left alignment is used for every label and value on this page, and for all
            // measurements of them.
            XFormat.Alignment    = XStringAlignment.Near;
            XFormat.LineAlignment = XLineAlignment.Near;

            // The logo comes from Settings; the Configuration constructor loads it and leaves it
            // null when loading fails.
            Bitmap printersLogo = mSettings.PrintersLogo;
            
            // The logo is scaled to fit PrintersLogoMaxSize and centred, then shifted by
            // LeftMargin minus RightMargin, which is 0 with the default equal margins. For
            // example, on a 595-point-wide page a 200-point logo starts at 297.5 - 100 = 197.5.
            // Without a logo the full maximum height (150 by default) is still reserved, so the
            // title below starts at the same height either way.
            if( printersLogo != null ) {
                // resize printerLogo
                Size printersLogoNewSize = ShrinkSizeKeepingAspectRatio( printersLogo.Size, mSettings.PrintersLogoMaxSize );
            
                // create layout rect for printersLogo
                double x = mPage.Width / 2 - printersLogoNewSize.Width / 2 - mSettings.RightMargin + mSettings.LeftMargin;

                // draw printersLogo
                mGrfx.DrawImage( PdfSharpAdapter.ToXImage( printersLogo ), x, mCurrentY, printersLogoNewSize.Width, printersLogoNewSize.Height );
                // With a logo, the cursor moves by the scaled logo height, which may be less than
                // the reserved maximum.
                mCurrentY += printersLogoNewSize.Height;            
            }
            else 
                mCurrentY += mSettings.PrintersLogoMaxSize.Height;

            // This fixed gap comes on top of the logo height in both cases.
            mCurrentY += mSettings.PrintersLogoToPrintReportSpace;

            // place cursor				
            XSize printReportSize = mGrfx.MeasureString( mJobInfoPrintReportString, mPrintReportFont, XFormat );

            // The title is drawn across the full width between the margins with TopCenter, so it
            // is centred whatever XFormat says; the measured size only supplies the rectangle
            // height.
            mGrfx.DrawString( mJobInfoPrintReportString, mPrintReportFont, XBrushes.Black, 
                new XRect( mSettings.LeftMargin, mCurrentY, mPage.Width - mSettings.RightMargin - mSettings.LeftMargin, printReportSize.Height ), 
                XStringFormats.TopCenter );

            // report own reel number
            mCurrentY += mSettings.HeaderToHeaderSpace;
            
            // The cursor moved only by HeaderToHeaderSpace, not by the title's own height, so that
            // gap (40 by default) also has to cover the 22-point title line.
            XSize reelNumberSize = mGrfx.MeasureString( mJobInfoReelNumberString, mHeaderFont, XFormat );

            mGrfx.DrawString( mJobInfoReelNumberString, mHeaderFont, XBrushes.Black, 
                new XRect( mSettings.LeftMargin, mCurrentY, mPage.Width - mSettings.RightMargin - mSettings.LeftMargin, reelNumberSize.Height ), 
                XStringFormats.TopCenter );

            // report Kunde
            mCurrentY += mSettings.HeaderToHeaderSpace;

            // The customer line uses the same heading font and the same HeaderToHeaderSpace step
            // as the reel line.
            XSize customerSize = mGrfx.MeasureString( mJobInfoCustomerString, mHeaderFont, XFormat );

            mGrfx.DrawString( mJobInfoCustomerString, mHeaderFont, XBrushes.Black, 
                new XRect( mSettings.LeftMargin, mCurrentY, mPage.Width - mSettings.RightMargin - mSettings.LeftMargin, customerSize.Height ), 
                XStringFormats.TopCenter );

            // Only the customer line adds its own height, rounded up to a whole point, for example
            // 25.3 becomes 26.
            mCurrentY += Math.Ceiling( customerSize.Height );

            // labels on the left hand side
            string jobNameLabel = Language.Instance["Job Name"] + ":";
            // Every label ends in a colon. All of them are measured below, because the widest one
            // fixes the left column width.
            string jobNumberLabel = Language.Instance["Job Number"] + ":";
            string repeatWidthLabel = Language.Instance["Repeat Width"] + ":";
            string repeatHeightLabel = Language.Instance["Repeat Height"] + ":";
            string printingPressLabel = Language.Instance["Printing Press"] + ":";
            string defectDetectionSystemLabel = Language.Instance["Defect Detection System"] + ":";
            string generatedAtLabel = Language.Instance["Generated at"] + ":";
            string jobDescriptionLabel = Language.Instance["Job Description"] + ":";
            string operatorLabel = Language.Instance["Operator"] + ":";

            // Labels are measured with the job-info font. The operator label uses the operator
            // font, which is bold by default, because it is drawn with that font.
            XSize jobNameLabelSize = mGrfx.MeasureString( jobNameLabel, mJobInfoFont, XFormat );
            XSize jobNumberLabelSize = mGrfx.MeasureString( jobNumberLabel, mJobInfoFont, XFormat );
            XSize repeatWidthLabelSize = mGrfx.MeasureString( repeatWidthLabel, mJobInfoFont, XFormat );
            XSize repeatHeightLabelSize = mGrfx.MeasureString( repeatHeightLabel, mJobInfoFont, XFormat );
            XSize printingPressLabelSize = mGrfx.MeasureString( printingPressLabel, mJobInfoFont, XFormat );
            XSize defectDetectionSystemLabelSize = mGrfx.MeasureString( defectDetectionSystemLabel, mJobInfoFont, XFormat );
            XSize generatedAtLabelSize = mGrfx.MeasureString( generatedAtLabel, mJobInfoFont, XFormat );
            XSize jobDescriptionLabelSize = mGrfx.MeasureString( jobDescriptionLabel, mJobInfoFont, XFormat );
            // The operator label is measured in the font it is drawn with, so its bold width
            // counts toward the column width.
            XSize operatorLabelSize = mGrfx.MeasureString( operatorLabel, mOperatorFont, XFormat );

            // Size of the column on the left hand side
            XSize labelColumnSize = new XSize();
            // GetMaxWidthAndAccumulateHeight keeps the widest width seen so far; only that width
            // is used for positioning.
            labelColumnSize = GetMaxWidthAndAccumulateHeight( labelColumnSize, jobNameLabelSize );
            labelColumnSize = GetMaxWidthAndAccumulateHeight( labelColumnSize, jobNumberLabelSize );
            labelColumnSize = GetMaxWidthAndAccumulateHeight( labelColumnSize, repeatWidthLabelSize );
            labelColumnSize = GetMaxWidthAndAccumulateHeight( labelColumnSize, repeatHeightLabelSize );
            labelColumnSize = GetMaxWidthAndAccumulateHeight( labelColumnSize, printingPressLabelSize );
            labelColumnSize = GetMaxWidthAndAccumulateHeight( labelColumnSize, defectDetectionSystemLabelSize );
            labelColumnSize = GetMaxWidthAndAccumulateHeight( labelColumnSize, generatedAtLabelSize );
            labelColumnSize = GetMaxWidthAndAccumulateHeight( labelColumnSize, jobDescriptionLabelSize );
            labelColumnSize = GetMaxWidthAndAccumulateHeight( labelColumnSize, operatorLabelSize );
            // Two points of slack, because DrawString adds word widths one at a time and could
            // otherwise wrap a label measured to exactly the column width.
            labelColumnSize.Width += 2.0;

            // Repeat width and height go through the millimetre length converter with "g4"; the
            // other values are plain strings from the report.
            IUnitConverter unitConverter = UnitConverters.Instance[UnitType.LengthMilliMeter];

            string jobName = mDataSource.Report.JobName;
            string jobNumber = mDataSource.Report.JobNumber;
            string repeatWidth = unitConverter.ToUserString( mDataSource.Report.RepeatWidth, "g4" );
            string repeatHeight = unitConverter.ToUserString( mDataSource.Report.RepeatHeight, "g4" );
            string printingPress = mDataSource.Report.Machine;
            string defectDetectionSystem = mDataSource.Report.ProductName;
            // Taken from the local clock when the page is drawn, in the current culture's short
            // date and time patterns.
            string generatedAt = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
            string jobDescription = mDataSource.Report.JobDescription;
            string Operator = mDataSource.Report.Operator;

            // Size for columns on the right hand side
            XSize jobNameSize = mGrfx.MeasureString( jobName, mJobInfoFont, mSettings.MaxLineLengthInJobInfo );
            XSize jobNumberSize = mGrfx.MeasureString( jobNumber, mJobInfoFont, mSettings.MaxLineLengthInJobInfo );
            XSize repeatWidthSize = mGrfx.MeasureString( repeatWidth, mJobInfoFont, mSettings.MaxLineLengthInJobInfo );
            XSize repeatHeightSize = mGrfx.MeasureString( repeatHeight, mJobInfoFont, mSettings.MaxLineLengthInJobInfo );
            XSize printingPressSize = mGrfx.MeasureString( printingPress, mJobInfoFont, mSettings.MaxLineLengthInJobInfo );
            XSize defectDetectionSystemSize = mGrfx.MeasureString( defectDetectionSystem, mJobInfoFont, mSettings.MaxLineLengthInJobInfo );
            XSize generatedAtSize = mGrfx.MeasureString( generatedAt, mJobInfoFont, mSettings.MaxLineLengthInJobInfo );
            XSize jobDescriptionSize = mGrfx.MeasureString( jobDescription, mJobInfoFont, mSettings.MaxLineLengthInJobInfo );
            XSize operatorSize = mGrfx.MeasureString( Operator, mJobInfoFont, mSettings.MaxLineLengthInJobInfo );

            // Calculate row heights
            double jobNameHeight = Math.Max( jobNameLabelSize.Height, jobNameSize.Height );
            double jobNumberHeight = Math.Max( jobNumberLabelSize.Height, jobNumberSize.Height );
            double repeatWidthHeight = Math.Max( repeatWidthLabelSize.Height, repeatWidthSize.Height );
            double repeatHeightHeight = Math.Max( repeatHeightLabelSize.Height, repeatHeightSize.Height );
            double printingPressHeight = Math.Max( printingPressLabelSize.Height, printingPressSize.Height );
            double defectDetectionSystemHeight = Math.Max( defectDetectionSystemLabelSize.Height, defectDetectionSystemSize.Height );
            double jobDescriptionHeight = Math.Max( jobDescriptionLabelSize.Height, jobDescriptionSize.Height );
            double operatorHeight = Math.Max( operatorLabelSize.Height, operatorSize.Height );

            // Size of the column on the right hand side
            XSize valueColumnSize = new XSize();
            // The value column is as wide as the widest value; the accumulated height is not used
            // for layout.
            valueColumnSize = GetMaxWidthAndAccumulateHeight( valueColumnSize, jobNameSize );
            valueColumnSize = GetMaxWidthAndAccumulateHeight( valueColumnSize, jobNumberSize );
            valueColumnSize = GetMaxWidthAndAccumulateHeight( valueColumnSize, repeatWidthSize );
            valueColumnSize = GetMaxWidthAndAccumulateHeight( valueColumnSize, repeatHeightSize );
            valueColumnSize = GetMaxWidthAndAccumulateHeight( valueColumnSize, printingPressSize );
            valueColumnSize = GetMaxWidthAndAccumulateHeight( valueColumnSize, defectDetectionSystemSize );
            valueColumnSize = GetMaxWidthAndAccumulateHeight( valueColumnSize, generatedAtSize );
            valueColumnSize = GetMaxWidthAndAccumulateHeight( valueColumnSize, jobDescriptionSize );
            valueColumnSize = GetMaxWidthAndAccumulateHeight( valueColumnSize, operatorSize );
            valueColumnSize.Width += 2.0;

            // Calculate column positions
            double maxWidth1 = mPage.Width - mSettings.LeftMargin - mSettings.RightMargin - labelColumnSize.Width - valueColumnSize.Width - mSettings.JobInfoColumnSpace;

            // maxWidth1 is the width left over after both columns and the gap, and half of it goes
            // on the left, which centres the two-column block. Example: page 595, margins 30,
            // labels 150, values 200 and gap 10 leave 175, so the labels start at 30 + 87 = 117
            // and the values at 117 + 150 + 10 = 277. The int cast drops any fraction.
            int columnLeft1 = (int)( mSettings.LeftMargin + maxWidth1 / 2.0);
            // The value column starts after the label column plus JobInfoColumnSpace (10 by
            // default).
            int columnLeft2 = (int)(columnLeft1 + labelColumnSize.Width + mSettings.JobInfoColumnSpace);

            XRect layoutRect;

            // This gap (40 by default) sits between the customer line and the first info row.
            mCurrentY += mSettings.CustomerToJobInfoSpace;

            // draw texts

            // first line
            layoutRect = new XRect( columnLeft1, mCurrentY, labelColumnSize.Width, jobNameHeight );
            // This is the private wrapping DrawString, not XGraphics.DrawString, so text wider
            // than its column breaks at spaces within the row height computed above.
            DrawString( mGrfx, jobNameLabel, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );

            layoutRect = new XRect( columnLeft2, mCurrentY, valueColumnSize.Width, jobNameHeight );
            DrawString( mGrfx, jobName, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );
            
            // Each row advances by its own height, and the next row first adds JobInfoLineSpace (3
            // by default).
            mCurrentY += jobNameHeight;
            
            // second line
            mCurrentY += mSettings.JobInfoLineSpace;
            
            layoutRect = new XRect( columnLeft1, mCurrentY, labelColumnSize.Width, jobNumberHeight );
            DrawString( mGrfx, jobNumberLabel, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );

            layoutRect = new XRect( columnLeft2, mCurrentY, valueColumnSize.Width, jobNumberHeight );
            DrawString( mGrfx, jobNumber, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );
            
            mCurrentY += jobNumberHeight;
            
            // third line
            mCurrentY += mSettings.JobInfoLineSpace;
            
            layoutRect = new XRect( columnLeft1, mCurrentY, labelColumnSize.Width, repeatWidthHeight );
            DrawString( mGrfx, repeatWidthLabel, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );

            layoutRect = new XRect( columnLeft2, mCurrentY, valueColumnSize.Width, repeatWidthHeight );
            DrawString( mGrfx, repeatWidth, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );
            
            mCurrentY += repeatWidthHeight;
            
            // fourth line
            mCurrentY += mSettings.JobInfoLineSpace;
            
            layoutRect = new XRect( columnLeft1, mCurrentY, labelColumnSize.Width, repeatHeightHeight );
            DrawString( mGrfx, repeatHeightLabel, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );

            layoutRect = new XRect( columnLeft2, mCurrentY, valueColumnSize.Width, repeatHeightHeight );
            DrawString( mGrfx, repeatHeight, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );
            
            mCurrentY += repeatHeightHeight;
            
            // fifth line
            mCurrentY += mSettings.JobInfoLineSpace;
            
            layoutRect = new XRect( columnLeft1, mCurrentY, labelColumnSize.Width, printingPressHeight );
            DrawString( mGrfx, printingPressLabel, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );
            
            layoutRect = new XRect( columnLeft2, mCurrentY, valueColumnSize.Width, printingPressHeight );
            DrawString( mGrfx, printingPress, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );
            
            mCurrentY += printingPressHeight;
            
            // sixth line
            mCurrentY += mSettings.JobInfoLineSpace;
            
            layoutRect = new XRect( columnLeft1, mCurrentY, labelColumnSize.Width, defectDetectionSystemHeight );
            DrawString( mGrfx, defectDetectionSystemLabel, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );
            
            layoutRect = new XRect( columnLeft2, mCurrentY, valueColumnSize.Width, defectDetectionSystemHeight );
            DrawString( mGrfx, defectDetectionSystem, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );
            
            mCurrentY += defectDetectionSystemHeight;

            // seventh line
            mCurrentY += mSettings.JobInfoLineSpace;
            
            layoutRect = new XRect( columnLeft1, mCurrentY, labelColumnSize.Width, jobDescriptionHeight );
            DrawString( mGrfx, jobDescriptionLabel, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );
            
            layoutRect = new XRect( columnLeft2, mCurrentY, valueColumnSize.Width, jobDescriptionHeight );
            DrawString( mGrfx, jobDescription, mJobInfoFont, XBrushes.Black, layoutRect, XFormat );
            
            mCurrentY += jobDescriptionHeight;
            
            // eighth line; on extra line
            mCurrentY += mSettings.JobInfoToOperatorSpace;
            
            // The operator row follows the larger JobInfoToOperatorSpace gap, and both its label
            // and its value are drawn in the operator font.
            layoutRect = new XRect( columnLeft1, mCurrentY, labelColumnSize.Width, operatorHeight );
            DrawString( mGrfx, operatorLabel, mOperatorFont, XBrushes.Black, layoutRect, XFormat );

            layoutRect = new XRect( columnLeft2, mCurrentY, valueColumnSize.Width, operatorHeight );
            DrawString( mGrfx, Operator, mOperatorFont, XBrushes.Black, layoutRect, XFormat );
            
            // The cursor ends under the operator row; the repeat image below is placed relative to
            // this position.
            mCurrentY += operatorHeight;

            // draw repeat image
            Bitmap repeatImage = mDataSource.RepeatImage;

            // The repeat image is optional. It is scaled down to ReferenceImageMaxSize (300 by 250
            // by default) keeping its aspect ratio, and centred between the margins after
            // OperatorToRepeatImageSpace.
            if( repeatImage != null ) {
                // resize printerLogo
                Size repeatImageNewSize = ShrinkSizeKeepingAspectRatio( repeatImage.Size, mSettings.ReferenceImageMaxSize );

                // create layout rect for repeatImage
                double x = mSettings.LeftMargin + (mPage.Width - mSettings.LeftMargin - mSettings.RightMargin - repeatImageNewSize.Width) / 2.0;

                // draw repeatImage
                mCurrentY += mSettings.OperatorToRepeatImageSpace;
                // The bitmap is converted by PdfSharpAdapter and drawn at its scaled point size.
                // mCurrentY is not moved by the image height here.
                mGrfx.DrawImage( PdfSharpAdapter.ToXImage( repeatImage ), x, mCurrentY, repeatImageNewSize.Width, repeatImageNewSize.Height );
            }
        }

        /// <summary>
        /// Mit dieser Methode werden in der Pdf-Datei die Übersicht zu der gewählten Rolle generiert.
        /// </summary>
        public void CreateReelOverview() {
            
            // Statistics are rebuilt and analysed from the data source every time the overview is
            // produced.
            mStatistics = new ReportStatistics( mDataSource );
            mStatistics.Analyse();

            // The overview always starts its own page.
            CreateNewPage();

            XStringFormat    xFormat = new XStringFormat();

            // Headings on this page are centred horizontally and top-aligned in their rectangles.
            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Near;

            // report own reel number
            XSize xSize1 = mGrfx.MeasureString( mJobInfoReelNumberString, mHeaderFont, xFormat );

            // The same reel string as on the job-info page heads the page.
            mGrfx.DrawString( mJobInfoReelNumberString, mHeaderFont, XBrushes.Black, 
                new XRect( mSettings.LeftMargin, mCurrentY, mPage.Width - mSettings.LeftMargin - mSettings.RightMargin, xSize1.Height ), 
                xFormat );

            // Unlike on the job-info page, the heading's own height is added here together with
            // the gap.
            mCurrentY += xSize1.Height + mSettings.HeaderToHeaderSpace;
            
            // The three label-count rows appear only if the report's total, good and defected
            // counts are all non-zero; a single zero hides all three rows, both in the layout and
            // in the drawing.
            bool quantLabelExist = mDataSource.Report.QuantLabelTotal != 0 && mDataSource.Report.QuantLabelGood != 0 && mDataSource.Report.QuantLabelBad != 0;

            // Job Overview
            XSize xSize2 = mGrfx.MeasureString( mOverviewHeadingString, mHeaderFont, xFormat );

            // Second heading, placed below the reel line at HeaderToTableSpace (5 by default)
            // above the table.
            mGrfx.DrawString( mOverviewHeadingString, mHeaderFont, XBrushes.Black, 
                new XRect( mSettings.LeftMargin, mCurrentY, mPage.Width - mSettings.LeftMargin - mSettings.RightMargin, xSize2.Height ), 
                xFormat );

            mCurrentY += xSize2.Height + mSettings.HeaderToTableSpace;

            // The layout is computed with the same flag that DrawOverviewTableLines gets, so the
            // measured rows match the drawn rows.
            OverviewTableLayout layout = GetOverviewTableLayout( quantLabelExist );

            // The heading row must come first: it moves the cursor one row down before the data
            // rows are drawn.
            DrawOverviewTableHeading( layout );
            DrawOverviewTableLines( layout, quantLabelExist );
        }

        /// <summary>
        /// Mit dieser Methode wird das Tabellenlayout für die Übersichtstabelle generiert.
        /// </summary>
        private OverviewTableLayout GetOverviewTableLayout( bool quantLabelExist ) {

            // The table has three columns: row labels at X1, the selected reel at X2 and the job
            // totals at X3. The label column fits the widest row label; both data columns share
            // one width that fits every value and heading.
            OverviewTableLayout layout = new OverviewTableLayout();

            // Lengths are formatted through the metre converter with "F2", the same as in
            // DrawOverviewTableLines, so the measured widths match the drawn text.
            IUnitConverter unitConverter = UnitConverters.Instance[UnitType.LengthMeter];

            XSize xSize;
            XStringFormat   xFormat = new XStringFormat();

            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;

            // determine width
            xSize           = mGrfx.MeasureString( mOverviewTableStartTimeString, mTableValueFont, xFormat );
            // The first measurement starts the running maxima; each later one only raises
            // HeaderWidth and ItemHeight.
            layout.HeaderWidth  = xSize.Width;
            layout.ItemHeight    = xSize.Height;
            
            xSize           = mGrfx.MeasureString( mOverviewTableStopTimeString, mTableValueFont, xFormat );
            layout.HeaderWidth  = Math.Max( layout.HeaderWidth, xSize.Width );
            layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
            xSize           = mGrfx.MeasureString( mOverviewTableStartLengthString, mTableValueFont, xFormat );
            layout.HeaderWidth  = Math.Max( layout.HeaderWidth, xSize.Width );
            layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
            xSize           = mGrfx.MeasureString( mOverviewTableEndLengthString, mTableValueFont, xFormat );
            layout.HeaderWidth  = Math.Max( layout.HeaderWidth, xSize.Width );
            layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
            xSize           = mGrfx.MeasureString( mOverviewTableTotalLengthString, mTableValueFont, xFormat );
            layout.HeaderWidth  = Math.Max( layout.HeaderWidth, xSize.Width );
            layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
            xSize           = mGrfx.MeasureString( mOverviewTableInspectedLengthString, mTableValueFont, xFormat );
            layout.HeaderWidth  = Math.Max( layout.HeaderWidth, xSize.Width );
            layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );

            // do exist Quantlabel ?
            if( quantLabelExist ) {
                
                xSize           = mGrfx.MeasureString( mOverviewTableQuantLabelTotalString, mTableValueFont, xFormat );
                layout.HeaderWidth  = Math.Max( layout.HeaderWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                xSize           = mGrfx.MeasureString( mOverviewTableQuantLabelGoodString, mTableValueFont, xFormat );
                layout.HeaderWidth  = Math.Max( layout.HeaderWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                xSize           = mGrfx.MeasureString( mOverviewTableQuantLabelBadString, mTableValueFont, xFormat );
                layout.HeaderWidth  = Math.Max( layout.HeaderWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            }

            // The defect-percentage row label is always measured, because that row is always
            // drawn.
            xSize           = mGrfx.MeasureString( mOverviewTableDDFlawsString, mTableValueFont, xFormat );
            layout.HeaderWidth  = Math.Max( layout.HeaderWidth, xSize.Width );
            layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
            // DataWidth starts from the reel-number label. ItemHeight keeps growing through all
            // labels and values, so every row uses the height of the tallest text in the table.
            xSize           = mGrfx.MeasureString( mOverviewTableReelNoString, mTableValueFont, xFormat );
            layout.DataWidth    = xSize.Width;
            layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );

            // Same first-reel fallback as in InitStrings, so the measured reel is the reel that
            // gets drawn.
            int reelNumber = mDataSource.ReelNumber;
            if( reelNumber == 0 ) {
                foreach( ReportReel ReportReel in mDataSource.Report.Reels ) {
                    reelNumber = ReportReel.ReelNumber;
                    break;
                }
            }
            
            // loop reels
            foreach( ReportReel ReportReel in mDataSource.Report.Reels ) {
                // Only the selected reel is measured; DrawOverviewTableLines also draws only that
                // reel.
                if( reelNumber == ReportReel.ReelNumber) {
                    // JobOverView data
                    int reelNo = ReportReel.ReelNumber;
                    string reelNoText = reelNo.ToString();
                    // The column heading has the form "label: 4 of 12" (the label text and the
                    // word "of" are translated), so it is measured as one string.
                    string reelText = mOverviewTableReelNoString + @": " + reelNoText + @" " + Language.Instance["of"] + @" " + mDataSource.Report.TotalReels.ToString();
                    xSize           = mGrfx.MeasureString( reelText, mTableValueFont, xFormat );

                    layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                    layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );

                    // Date and time are joined with a space in the current culture's short
                    // patterns, the same way the drawing code builds them.
                    string startTimeText = ReportReel.StartTime.ToShortDateString() + " " + ReportReel.StartTime.ToShortTimeString();
                    xSize           = mGrfx.MeasureString( startTimeText, mTableValueFont, xFormat );
                    layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                    layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                    string endTimeText = ReportReel.EndTime.ToShortDateString() + " " + ReportReel.EndTime.ToShortTimeString();
                    xSize           = mGrfx.MeasureString( endTimeText, mTableValueFont, xFormat );
                    layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                    layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                    // Four length values are measured in the user's unit with two decimals.
                    string startLengthText = unitConverter.ToUserString( ReportReel.StartDistance, "F2" );
                    xSize           = mGrfx.MeasureString( startLengthText, mTableValueFont, xFormat );
                    layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                    layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                    string endLengthText = unitConverter.ToUserString( ReportReel.EndDistance, "F2" );
                    xSize           = mGrfx.MeasureString( endLengthText, mTableValueFont, xFormat );
                    layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                    layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                    string totalLengthText = unitConverter.ToUserString( ReportReel.TotalLength, "F2" );
                    xSize           = mGrfx.MeasureString( totalLengthText, mTableValueFont, xFormat );
                    layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                    layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                    string inspectedLengthText = unitConverter.ToUserString( ReportReel.InspectedLength, "F2" );
                    xSize           = mGrfx.MeasureString( inspectedLengthText, mTableValueFont, xFormat );
                    layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                    layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                    // Label-count values are measured only when the flag is set, matching the rows
                    // that get drawn.
                    if( quantLabelExist ) {

                        string labelTotalText = unitConverter.ToUserString( ReportReel.QuantLabelTotal, "g4" );
                        xSize           = mGrfx.MeasureString( labelTotalText, mTableValueFont, xFormat );
                        layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                        layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
                
                        string labelGoodText = unitConverter.ToUserString( ReportReel.QuantLabelGood, "g4" );
                        xSize           = mGrfx.MeasureString( labelGoodText, mTableValueFont, xFormat );
                        layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                        layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
                
                        string labelBadText = unitConverter.ToUserString( ReportReel.QuantLabelBad, "g4" );
                        xSize           = mGrfx.MeasureString( labelBadText, mTableValueFont, xFormat );
                        layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                        layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
                    }

                    string badPercText = string.Format( "{0:G3} %", ReportReel.ResultsBadPerc.ToString() );
                    xSize           = mGrfx.MeasureString( badPercText, mTableValueFont, xFormat );
                    layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                    layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
                }
            }
            
            {
                // Total
                xSize           = mGrfx.MeasureString( mOverviewTableTotalString, mTableValueFont, xFormat );
                // The totals column heading and every report-wide value are measured into the same
                // DataWidth, because both data columns are drawn with one shared width.
                layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );

                xSize           = mGrfx.MeasureString( mOverviewTableTotalReelString, mTableValueFont, xFormat );
                layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );

                // Report-wide start and end times use the same date-and-time format as the reel
                // values.
                string startTimeText = mDataSource.Report.StartTime.ToShortDateString() + " " + mDataSource.Report.StartTime.ToShortTimeString();
                xSize           = mGrfx.MeasureString( startTimeText, mTableValueFont, xFormat );
                layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                string endTimeText = mDataSource.Report.EndTime.ToShortDateString() + " " + mDataSource.Report.EndTime.ToShortTimeString();
                xSize           = mGrfx.MeasureString( endTimeText, mTableValueFont, xFormat );
                layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                string startLengthText = unitConverter.ToUserString( mDataSource.Report.StartDistance, "F2" );
                xSize           = mGrfx.MeasureString( startLengthText, mTableValueFont, xFormat );
                layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                string endLengthText = unitConverter.ToUserString( mDataSource.Report.EndDistance, "F2" );
                xSize           = mGrfx.MeasureString( endLengthText, mTableValueFont, xFormat );
                layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                string totalLengthText = unitConverter.ToUserString( mDataSource.Report.TotalLength, "F2" );
                xSize           = mGrfx.MeasureString( totalLengthText, mTableValueFont, xFormat );
                layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                string inspectedLengthText = unitConverter.ToUserString( mDataSource.Report.InspectedLength, "F2" );
                xSize           = mGrfx.MeasureString( inspectedLengthText, mTableValueFont, xFormat );
                layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
            
                if( quantLabelExist ) {
                    string labelTotalText = unitConverter.ToUserString( mDataSource.Report.QuantLabelTotal, "g4" );
                    xSize           = mGrfx.MeasureString( labelTotalText, mTableValueFont, xFormat );
                    layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                    layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
                
                    string labelGoodText = unitConverter.ToUserString( mDataSource.Report.QuantLabelGood, "g4" );
                    xSize           = mGrfx.MeasureString( labelGoodText, mTableValueFont, xFormat );
                    layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                    layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
                
                    string labelBadText = unitConverter.ToUserString( mDataSource.Report.QuantLabelBad, "g4" );
                    xSize           = mGrfx.MeasureString( labelBadText, mTableValueFont, xFormat );
                    layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                    layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
                }

                string badPercText = string.Format( "{0:G3} %", mDataSource.Report.ResultsBadPerc.ToString() );
                xSize           = mGrfx.MeasureString( badPercText, mTableValueFont, xFormat );
                layout.DataWidth = Math.Max( layout.DataWidth, xSize.Width );
                layout.ItemHeight    = Math.Max( layout.ItemHeight, xSize.Height );
                // Two AddSpaceY of vertical padding (6 points by default) are added once, after
                // the tallest text is known.
                layout.ItemHeight    += 2 * mSettings.AddSpaceY;

                // Ten AddSpaceX of horizontal padding per column, 30 points with the default of 3,
                // giving the centred text room on both sides.
                layout.DataWidth += 10 * mSettings.AddSpaceX;
                layout.HeaderWidth  += 10 * mSettings.AddSpaceX;
                // SpaceWidth spans all three columns and is used for the thin separator rows;
                // SpaceHeight is a quarter of a row. Example: label column 120, data 110 and row
                // 18 give separators 340 wide and 4.5 high.
                layout.SpaceWidth    = layout.HeaderWidth + 2.0 * layout.DataWidth;
                layout.SpaceHeight   = layout.ItemHeight / 4.0;

                //Center Table
                double width = mPage.Width - mSettings.LeftMargin - mSettings.RightMargin;
                // The whole table is centred between the margins: with 535 points of usable width
                // and a 340-point table it starts 97.5 points after the left margin.
                double x1 = mSettings.LeftMargin + ( width - layout.SpaceWidth ) / 2.0;

                // Column edges follow from the widths: X2 sits after the label column and X3 after
                // the reel column.
                layout.X1 = x1;
                layout.X2 = layout.X1 + layout.HeaderWidth;
                layout.X3 = layout.X2 + layout.DataWidth;

                // The only return is inside the totals block, after every width and the centring
                // are final.
                return layout;
            }
        }

        /// <summary>
        /// Mit dieser Methode wird in der Pdf-Datei die Tabellenüberschrift der Übersichtstabelle generiert. 
        /// </summary>
        private void DrawOverviewTableHeading( OverviewTableLayout layout ) {
            XRect layoutRect;

            //Print Empty cell
            XStringFormat xFormat = new XStringFormat();
            
            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;

            // The corner cell above the row labels holds only a single space, but it is still
            // drawn with a border so the heading row is closed on the left.
            layoutRect = new XRect( layout.X1, mCurrentY, layout.HeaderWidth, layout.ItemHeight );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            // Text rectangles are inset by AddSpaceX on each side within the drawn border, so
            // wrapped words stay clear of the lines.
            layoutRect.X += mSettings.AddSpaceX;
            layoutRect.Width -= 2 * mSettings.AddSpaceX;

            DrawString( mGrfx, " ", mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );

            // Must match the fallback in InitStrings and GetOverviewTableLayout; this block also
            // runs again after a page break in DrawOverviewTableLines.
            int reelNumber = mDataSource.ReelNumber;
            if( reelNumber == 0 ) {
                foreach( ReportReel ReportReel in mDataSource.Report.Reels ) {
                    reelNumber = ReportReel.ReelNumber;
                    break;
                }
            }
            {
                string reelNoText = reelNumber.ToString();
                
                // reel overview
                {
                    // number
                    {
                        // The reel column is headed with the same "n of total" text that
                        // GetOverviewTableLayout measured.
                        string reelText = mOverviewTableReelNoString + @": " + reelNoText + @" " + Language.Instance["of"] + @" " + mDataSource.Report.TotalReels.ToString();
                        layoutRect = new XRect( layout.X2, mCurrentY, layout.DataWidth, layout.ItemHeight );
                        mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                        layoutRect.X += mSettings.AddSpaceX;
                        layoutRect.Width -= 2 * mSettings.AddSpaceX;

                        DrawString( mGrfx, reelText, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );

                        // total reels
                        layoutRect = new XRect( layout.X3, mCurrentY, layout.DataWidth, layout.ItemHeight );
                        // The third column is headed with the total-reels label; its values below
                        // are report-wide totals.
                        mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                        layoutRect.X += mSettings.AddSpaceX;
                        layoutRect.Width -= 2 * mSettings.AddSpaceX;

                        DrawString( mGrfx, mOverviewTableTotalReelString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                        // The cursor moves down once, after both heading cells, because they share
                        // a row.
                        mCurrentY += layout.ItemHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Mit dieser Methode wird in der Pdf-Datei die Übersichtstabelle generiert. 
        /// </summary>
        private void DrawOverviewTableLines( OverviewTableLayout layout, bool quantLabelExists ) {
            XRect layoutRect;
            // Same metre converter and "F2" format as the layout pass.
            IUnitConverter unitConverter = UnitConverters.Instance[UnitType.LengthMeter];

            // Values are centred in their cells, while row labels are left-aligned with vertical
            // centring.
            XStringFormat xFormatData = new XStringFormat();
            
            xFormatData.Alignment    = XStringAlignment.Center;
            xFormatData.LineAlignment   = XLineAlignment.Center;

            XStringFormat xFormatHeader = new XStringFormat();

            xFormatHeader.Alignment    = XStringAlignment.Near;
            xFormatHeader.LineAlignment   = XLineAlignment.Center;

            // Same first-reel fallback again, so the rows shown belong to the reel named in the
            // heading.
            int reelNumber = mDataSource.ReelNumber;
            if( reelNumber == 0 ) {
                foreach( ReportReel ReportReel in mDataSource.Report.Reels ) {
                    reelNumber = ReportReel.ReelNumber;
                    break;
                }
            }
            {
                
                foreach( ReportReel ReportReel in mDataSource.Report.Reels ) {
                    // The loop draws only the block of the selected reel; all other reels are
                    // passed over.
                    if( reelNumber == ReportReel.ReelNumber && reelNumber == ReportReel.ReelNumber )
                    {//psm 29776: Print only selected reel
                        // If the first row would cross the bottom margin, a fresh page is started
                        // and the column heading is repeated. The check runs once per reel block,
                        // not per row, so a block that starts on a page is drawn there in full.
                        if( mCurrentY + layout.ItemHeight >= mPage.Height - mSettings.BottomMargin ) {
                            CreateNewPage();
                            DrawOverviewTableHeading( layout );
                        }
                        {
                            // start time
                            {
                                layoutRect = new XRect( layout.X1, mCurrentY, layout.HeaderWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                layoutRect.X += mSettings.AddSpaceX;
                                layoutRect.Width -= 2 * mSettings.AddSpaceX;
                                DrawString( mGrfx, mOverviewTableStartTimeString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormatHeader );
                                
                                // The reel value and the report-wide value of each row use the
                                // same formatting, so they line up when compared.
                                string reelText = ReportReel.StartTime.ToShortDateString() + @" " + ReportReel.StartTime.ToShortTimeString();
                                
                                layoutRect = new XRect( layout.X2, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                // Values use XGraphics.DrawString directly and are not wrapped;
                                // DataWidth was sized in the layout pass to fit the widest of
                                // them.
                                mGrfx.DrawString( reelText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );
                                
                                // The totals column takes its values straight from the report, not
                                // from the statistics object.
                                string totalText = mDataSource.Report.StartTime.ToShortDateString() + @" " + mDataSource.Report.StartTime.ToShortTimeString();
                                
                                layoutRect = new XRect( layout.X3, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( totalText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );
                                mCurrentY += layout.ItemHeight;
                            }
                            
                            // stop time
                            {
                                layoutRect = new XRect( layout.X1, mCurrentY, layout.HeaderWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                layoutRect.X += mSettings.AddSpaceX;
                                layoutRect.Width -= 2 * mSettings.AddSpaceX;
                                DrawString( mGrfx, mOverviewTableStopTimeString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormatHeader );
                                
                                string reelText = ReportReel.EndTime.ToShortDateString() + @" " + ReportReel.EndTime.ToShortTimeString();
                                
                                layoutRect = new XRect( layout.X2, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( reelText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );

                                string totalText = mDataSource.Report.EndTime.ToShortDateString() + @" " + mDataSource.Report.EndTime.ToShortTimeString();
                                
                                layoutRect = new XRect( layout.X3, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( totalText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );
                                mCurrentY += layout.ItemHeight;
                            }

                            // A thin separator row, a quarter of a row high, spans all three
                            // columns between the time rows and the length rows.
                            layoutRect = new XRect( layout.X1, mCurrentY, layout.SpaceWidth, layout.SpaceHeight );
                            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                            mCurrentY += layout.SpaceHeight;
                            
                            // from length
                            {
                                layoutRect = new XRect( layout.X1, mCurrentY, layout.HeaderWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                layoutRect.X += mSettings.AddSpaceX;
                                layoutRect.Width -= 2 * mSettings.AddSpaceX;
                                DrawString( mGrfx, mOverviewTableStartLengthString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormatHeader );
                                
                                // Each length row shows the reel value in the middle column and
                                // the job value on the right.
                                string valueText = unitConverter.ToUserString( ReportReel.StartDistance, "F2" );
                                
                                layoutRect = new XRect( layout.X2, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );

                                valueText = unitConverter.ToUserString( mDataSource.Report.StartDistance, "F2" );
                                
                                layoutRect = new XRect( layout.X3, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );
                                mCurrentY += layout.ItemHeight;
                            }

                            // to length
                            {
                                layoutRect = new XRect( layout.X1, mCurrentY, layout.HeaderWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                layoutRect.X += mSettings.AddSpaceX;
                                layoutRect.Width -= 2 * mSettings.AddSpaceX;
                                DrawString( mGrfx, mOverviewTableEndLengthString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormatHeader );
                                
                                string valueText = unitConverter.ToUserString( ReportReel.EndDistance, "F2" );
                                
                                layoutRect = new XRect( layout.X2, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );

                                valueText = unitConverter.ToUserString( mDataSource.Report.EndDistance, "F2" );
                                
                                layoutRect = new XRect( layout.X3, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );
                                mCurrentY += layout.ItemHeight;
                            }

                            // total length
                            {
                                layoutRect = new XRect( layout.X1, mCurrentY, layout.HeaderWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                layoutRect.X += mSettings.AddSpaceX;
                                layoutRect.Width -= 2 * mSettings.AddSpaceX;
                                DrawString( mGrfx, mOverviewTableTotalLengthString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormatHeader );
                                
                                string valueText = unitConverter.ToUserString( ReportReel.TotalLength, "F2" );
                                
                                layoutRect = new XRect( layout.X2, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );

                                valueText = unitConverter.ToUserString( mDataSource.Report.TotalLength, "F2" );
                                
                                layoutRect = new XRect( layout.X3, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );
                                mCurrentY += layout.ItemHeight;
                            }

                            // inspected length
                            {
                                layoutRect = new XRect( layout.X1, mCurrentY, layout.HeaderWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                layoutRect.X += mSettings.AddSpaceX;
                                layoutRect.Width -= 2 * mSettings.AddSpaceX;
                                DrawString( mGrfx, mOverviewTableInspectedLengthString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormatHeader );
                                
                                string valueText = unitConverter.ToUserString( ReportReel.InspectedLength, "F2" );
                                
                                layoutRect = new XRect( layout.X2, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );

                                valueText = unitConverter.ToUserString( mDataSource.Report.InspectedLength, "F2" );
                                
                                layoutRect = new XRect( layout.X3, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );
                                mCurrentY += layout.ItemHeight;
                            }

                            // empty row
                            {
                                layoutRect = new XRect( layout.X1, mCurrentY, layout.SpaceWidth, layout.SpaceHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mCurrentY += layout.SpaceHeight;
                            }

                            // The label-count rows and their trailing separator are drawn only
                            // under the same condition used in the layout.
                            if( quantLabelExists ) {
                                
                                // total quantlabel
                                {
                                    layoutRect = new XRect( layout.X1, mCurrentY, layout.HeaderWidth, layout.ItemHeight );
                                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                    layoutRect.X += mSettings.AddSpaceX;
                                    layoutRect.Width -= 2 * mSettings.AddSpaceX;
                                    DrawString( mGrfx, mOverviewTableQuantLabelTotalString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormatHeader );
                                
                                    // Counts are printed as plain integers in the current culture.
                                    int reelQuantity = ReportReel.QuantLabelTotal;
                                    string valueText = reelQuantity.ToString();
                                
                                    layoutRect = new XRect( layout.X2, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                    mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );

                                    int totalQuantity = mDataSource.Report.QuantLabelTotal;
                                    valueText = totalQuantity.ToString();
                                
                                    layoutRect = new XRect( layout.X3, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                    mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );
                                    mCurrentY += layout.ItemHeight;
                                }

                                // good quantlabel
                                {
                                    layoutRect = new XRect( layout.X1, mCurrentY, layout.HeaderWidth, layout.ItemHeight );
                                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                    layoutRect.X += mSettings.AddSpaceX;
                                    layoutRect.Width -= 2 * mSettings.AddSpaceX;
                                    DrawString( mGrfx, mOverviewTableQuantLabelGoodString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormatHeader );
                                
                                    int reelQuantity = ReportReel.QuantLabelGood;
                                    string valueText = reelQuantity.ToString();
                                    
                                    layoutRect = new XRect( layout.X2, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                    mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );

                                    int totalQuantity = mDataSource.Report.QuantLabelGood;
                                    valueText = totalQuantity.ToString();
                                    
                                    layoutRect = new XRect( layout.X3, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                    mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );
                                    mCurrentY += layout.ItemHeight;
                                }

                                // bad quantlabel
                                {
                                    layoutRect = new XRect( layout.X1, mCurrentY, layout.HeaderWidth, layout.ItemHeight );
                                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                    layoutRect.X += mSettings.AddSpaceX;
                                    layoutRect.Width -= 2 * mSettings.AddSpaceX;
                                    DrawString( mGrfx, mOverviewTableQuantLabelBadString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormatHeader );
                                
                                    int quantity = ReportReel.QuantLabelBad;
                                    string valueText = quantity.ToString();
                                
                                    layoutRect = new XRect( layout.X2, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                    mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );

                                    quantity = mDataSource.Report.QuantLabelBad;
                                    valueText = quantity.ToString();
                                
                                    layoutRect = new XRect( layout.X3, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                    mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );
                                    mCurrentY += layout.ItemHeight;
                                }
                                
                                // empty row
                                {
                                    layoutRect = new XRect( layout.X1, mCurrentY, layout.SpaceWidth, layout.SpaceHeight );
                                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                    mCurrentY += layout.SpaceHeight;
                                }
                            }

                            // flaws
                            {
                                layoutRect = new XRect( layout.X1, mCurrentY, layout.HeaderWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                layoutRect.X += mSettings.AddSpaceX;
                                layoutRect.Width -= 2 * mSettings.AddSpaceX;
                                DrawString( mGrfx, mOverviewTableDDFlawsString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormatHeader );
                                
                                // ResultsBadPerc holds a fraction: multiplying by 100 and
                                // formatting with "f2" turns 0.0123 into "1.23%". The current
                                // culture decides the decimal separator.
                                double resultPerc = ReportReel.ResultsBadPerc * 100.0;
                                string valueText = resultPerc.ToString( "f2" ) + "%";
                                
                                layoutRect = new XRect( layout.X2, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );

                                // The totals column shows the report-wide percentage with the same
                                // formatting as the reel column.
                                resultPerc = mDataSource.Report.ResultsBadPerc * 100.0;
                                valueText = resultPerc.ToString( "f2" ) + "%";
                           
                                layoutRect = new XRect( layout.X3, mCurrentY, layout.DataWidth, layout.ItemHeight );
                                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                                mGrfx.DrawString( valueText, mTableValueFont, XBrushes.Black, layoutRect, xFormatData );
                                mCurrentY += layout.ItemHeight;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mit dieser Methode wird in der Pdf-Datei die Tabelle mit der Einstellungen Empfindlichkeit generiert.
        /// </summary>
        private void CreateSensitivitySettingsTable() {
            
            // Every array has three slots indexed by tolerance level: 0 low, 1 medium, 2 high. The
            // "Level" key of each map decides the slot, not the map's position.
            int[] structureMin = { 0, 0, 0 };
            int[] structureMax = { 0, 0, 0 };
            int[] splashMin = {0,0,0};
            int[] splashMax = {0,0,0};
            int[] hazingDiff = { 0, 0, 0 };
            double[] colourVariation = { 0, 0, 0 };
            int[] streaksDiff = { 0, 0, 0 };
            int[] streaksDim = { 0, 0, 0 };

            // The second group of arrays holds size and contrast values; these are used when no
            // min/max-style key was found.
            double[] structureSize = { 0, 0, 0 };
            int[] structureContrast = { 0, 0, 0 };
            double[] splashSize = { 0, 0, 0 };
            int[] splashContrast = { 0, 0, 0 };
            int[] hazingContrast = { 0, 0, 0 };
            double[] streakSize = { 0, 0, 0 };
            int[] streakContrast = { 0, 0, 0 };

            // All slots start at zero, so a level missing from the report prints zeros in its row.
            int i;
            for( i = 0; i < 3; i++ ) {
                structureMin[i] = 0;
                structureMax[i] = 0;
                splashMin[i] = 0;
                splashMax[i] = 0;
                hazingDiff[i] = 0;
                colourVariation[i] = 0;
                streaksDiff[i] = 0;
                streaksDim[i] = 0;

                structureSize[i] = 0;
                structureContrast[i] = 0;
                splashSize[i] = 0;
                splashContrast[i] = 0;
                hazingContrast[i] = 0;
                streakSize[i] = 0;
                streakContrast[i] = 0;
            }

            // Decimal values in the tolerance maps are parsed with en-US rules, so "0.5" reads as
            // one half whatever the user's culture.
            IFormatProvider fp = CultureInfo.GetCultureInfo( "en-us" );

            // Set by any recognised key. When it stays false, the table and its heading are not
            // drawn at all.
            bool tolRangeSettingsExist = false;
            // Set only by the min/max, diff and dimension-style keys. It selects the min/max
            // layout and the first row overload; when it stays false, the size/contrast layout is
            // used.
            bool tolLevelSettingsExist = false;

            // loop over all elements in report data source
            for( int tolIndex = 0; tolIndex < 3; tolIndex++ ) {
                
                // get tolerances for low, medium, high
                int toleranceLevel = 0;
                // Reads Tolerances[0] to [2]. Each map should list its "Level" entry before its
                // value entries, because toleranceLevel starts at 0 for every map and only changes
                // when "Level" is read; values read earlier land in the low slot.
                foreach( KeyValuePair<string, string> keyValuePair in mDataSource.Report.Tolerances[tolIndex] ) {
                    // Example: a map whose Level is "H" fills slot 2 no matter which of the three
                    // maps it is.
                    if( keyValuePair.Key == @"Level" ) {
                        if( keyValuePair.Value == "H" ) {
                            // Only "H" and "M" are recognised; any other level text, including an
                            // empty one, selects slot 0.
                            toleranceLevel = 2;
                        }
                        else if( keyValuePair.Value == "M" ) {
                            toleranceLevel = 1;
                        }
                        else {
                            toleranceLevel = 0;
                        }
                    }

                    // Old Shark
                    else if( keyValuePair.Key == @"DD_ResultsDefTolDensRosseMin" || keyValuePair.Key == @"StructureLevelMin" ) {
                        // Either of two key names fills the same slot. Convert.ToInt32 throws on
                        // text that is not a whole number, which aborts the export.
                        structureMin[toleranceLevel] = Convert.ToInt32( keyValuePair.Value );
                        tolRangeSettingsExist = true;
                        tolLevelSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"DD_ResultsDefTolDensRosseMax" || keyValuePair.Key == @"StructureLevelMax" ) {
                        structureMax[toleranceLevel] = Convert.ToInt32( keyValuePair.Value );
                        tolRangeSettingsExist = true;
                        tolLevelSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"DD_ResultsDefTolDensBluMin" || keyValuePair.Key == @"SplashLevelMin" ) {
                        splashMin[toleranceLevel] = Convert.ToInt32( keyValuePair.Value );
                        tolRangeSettingsExist = true;
                        tolLevelSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"DD_ResultsDefTolDensBluMax" || keyValuePair.Key == @"SplashLevelMax" ) {
                        splashMax[toleranceLevel] = Convert.ToInt32( keyValuePair.Value );
                        tolRangeSettingsExist = true;
                        tolLevelSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"DD_ResultsDefTolUnifLievi" || keyValuePair.Key == "HazingLevel" ) {
                        // The hazing value is an integer here but a contrast percentage in the
                        // size/contrast set further down.
                        hazingDiff[toleranceLevel] = Convert.ToInt32( keyValuePair.Value );
                        tolRangeSettingsExist = true;
                        tolLevelSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"DD_ResultsDefTolColourVariation" ) {
                        // The colour value is the only double in the min/max set and is parsed
                        // with en-US rules.
                        colourVariation[toleranceLevel] = Convert.ToDouble( keyValuePair.Value, fp );
                        tolRangeSettingsExist = true;
                        tolLevelSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"DD_ResultsDefTolUnifElevate" || keyValuePair.Key == @"StreakLevel" ) {
                        streaksDiff[toleranceLevel] = Convert.ToInt32( keyValuePair.Value );
                        tolRangeSettingsExist = true;
                        tolLevelSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"DD_ResultsDefTolUnifElevateDim" || keyValuePair.Key == @"StreakDimension" ) {
                        streaksDim[toleranceLevel] = Convert.ToInt32( keyValuePair.Value );
                        tolRangeSettingsExist = true;
                        tolLevelSettingsExist = true;
                    }

                    //Shark LEX
                    else if( keyValuePair.Key == @"StructureDefectSize" ) {
                        // Sizes from this key set are areas. Under the imperial system they are
                        // divided by 645.16, so 1290.32 becomes 2.0, matching the inch² label
                        // chosen in InitStrings. These keys set only tolRangeSettingsExist, which
                        // selects the size/contrast layout.
                        structureSize[toleranceLevel] = Convert.ToDouble( keyValuePair.Value, fp );
                        if( UnitSystem == UnitSystem.Imperial ) 
                            structureSize[toleranceLevel] /= 645.16;
                        tolRangeSettingsExist = true;
                    }
                    else if( keyValuePair.Key == "StructureDefectContrastPerc" ) {
                        // Contrast arrives as a fraction and is rounded to a whole percent: 0.256
                        // × 100 + 0.5 = 26.1, and the int cast gives 26.
                        structureContrast[toleranceLevel] = (int)(Convert.ToDouble( keyValuePair.Value, fp ) * 100 + 0.5);
                        tolRangeSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"SplashDefectSize" ) {
                        splashSize[toleranceLevel] = Convert.ToDouble( keyValuePair.Value, fp );
                        if( UnitSystem == UnitSystem.Imperial ) 
                            splashSize[toleranceLevel] /= 645.16;
                        tolRangeSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"SplashDefectContrastPerc" ) {
                        splashContrast[toleranceLevel] = (int)(Convert.ToDouble( keyValuePair.Value, fp ) * 100 + 0.5);
                        tolRangeSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"HazingDefectContrastPerc" ) {
                        hazingContrast[toleranceLevel] = (int)(Convert.ToDouble( keyValuePair.Value, fp ) * 100 + 0.5);
                        tolRangeSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"StreakDefectSize" ) {
                        streakSize[toleranceLevel] = Convert.ToDouble( keyValuePair.Value, fp );
                        if( UnitSystem == UnitSystem.Imperial ) 
                            streakSize[toleranceLevel] /= 645.16;
                        tolRangeSettingsExist = true;
                    }
                    else if( keyValuePair.Key == @"StreakDefectContrastPerc" ) {
                        streakContrast[toleranceLevel] = (int)(Convert.ToDouble( keyValuePair.Value, fp ) * 100 + 0.5);
                        tolRangeSettingsExist = true;
                    }
                }
            }

            // The colour column is shown only when all three levels have a non-zero colour value;
            // one zero hides it for every row.
            bool colourVariationExist = colourVariation[0] != 0.0 && colourVariation[1] != 0.0 && colourVariation[2] != 0.0;

            // Layout an Größe der sensitivity Settings
            ToleranceLevelSettingsLayout layout = GetToleranceLevelSettingsLayout( colourVariationExist, tolLevelSettingsExist );
            
            // Table geometry
            double width = mPage.Width - mSettings.LeftMargin - mSettings.RightMargin;
            // The table is centred between the margins using the total width from the layout.
            double x = mSettings.LeftMargin + ( width - layout.TotalWidth ) / 2.0;

            XRect layoutRect;
            XStringFormat xFormat = new XStringFormat();
            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Near;

            // The heading is measured first because its height is part of the fit check below.
            XSize xSize = mGrfx.MeasureString( mToleranceLevelSettingsHeadingString, mHeaderFont, xFormat );
            // Once a page exists the cursor is at least TopMargin. The check adds the space above,
            // the heading and the whole table; if that would reach the bottom margin, the table
            // moves to a new page.
            if( mCurrentY >= mSettings.TopMargin ) {
                // Example: 50 of space, a 26-point heading and a 100-point table need 176 points
                // below the cursor.
                double tableHeight = mSettings.BeforeHeaderSpace + xSize.Height + layout.TotalHeight;

                if( mCurrentY + tableHeight >= mPage.Height - mSettings.BottomMargin ) {
                    CreateNewPage();
                }
            }

            // The space before the heading is one BeforeHeaderSpace (50 by default) when the
            // classification table also follows, and two (100) otherwise. The space is added even
            // on a fresh page.
            if( mCurrentY >= mSettings.TopMargin ) {
                if( GenerateClassificationTable )
                    mCurrentY += mSettings.BeforeHeaderSpace;
                else
                    mCurrentY += 2 * mSettings.BeforeHeaderSpace;
            }

            // heading
            if( tolRangeSettingsExist ) {
                // The heading and table are drawn only if at least one recognised key was found;
                // the space added above is kept either way.
                mGrfx.DrawString( mToleranceLevelSettingsHeadingString, mHeaderFont, XBrushes.Black, 
                    new XRect( mSettings.LeftMargin, mCurrentY, mPage.Width - mSettings.LeftMargin - mSettings.RightMargin, xSize.Height ), 
                    xFormat );
                
                // HeaderToTableSpace (5 by default) separates the heading from the first table
                // row.
                mCurrentY += xSize.Height + mSettings.HeaderToTableSpace;
            
                // heading line 1
                xFormat.Alignment    = XStringAlignment.Center;
                // From here on, cells centre their text both ways.
                xFormat.LineAlignment   = XLineAlignment.Center;

                // x1 moves right cell by cell; each step adds the width of the cell just drawn, so
                // the columns line up with the rows below.
                double x1 = x;

                // The level cell is as tall as both heading lines together, so it covers the place
                // where the sub-headings go.
                layoutRect = new XRect( x1, mCurrentY, layout.LevelSize.Width, layout.LevelSize.Height );
                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                mGrfx.DrawString( mToleranceLevelSettingsLevelString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                x1 += layoutRect.Width;

                // structure
                layoutRect = new XRect( x1, mCurrentY, layout.StructureSize.Width, layout.StructureSize.Height );
                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                mGrfx.DrawString( mToleranceLevelSettingsStructureString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                x1 += layoutRect.Width;

                // splash
                layoutRect = new XRect( x1, mCurrentY, layout.SplashSize.Width, layout.SplashSize.Height );
                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                mGrfx.DrawString( mToleranceLevelSettingsSplashString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                x1 += layoutRect.Width;

                // hazing
                layoutRect = new XRect( x1, mCurrentY, layout.HazingSize.Width, layout.HazingSize.Height );
                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                // Hazing and colour titles go through the wrapping helper, because the layout may
                // have given them two lines at a narrower width.
                DrawString( mGrfx, mToleranceLevelSettingsHazingString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                x1 += layoutRect.Width;

                // The colour group is drawn only when all three levels carry a colour value,
                // exactly as counted in TotalWidth.
                if( colourVariationExist ) {
                    
                    // farbvariation
                    layoutRect = new XRect( x1, mCurrentY, layout.ColourSize.Width, layout.ColourSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    DrawString( mGrfx, mToleranceLevelSettingsColourString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;
                }

                // streaks
                layoutRect = new XRect( x1, mCurrentY, layout.StreaksSize.Width, layout.StreaksSize.Height );
                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                mGrfx.DrawString( mToleranceLevelSettingsStreaksString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                x1 += layoutRect.Width;
                // The cursor drops by the height of the first heading line, taken from the last
                // cell drawn.
                mCurrentY += layoutRect.Height;

                // heading line 2
                x1 = x + layout.LevelSize.Width;

                // The second heading line starts after the level column. In the min/max layout the
                // structure and splash groups get Min and Max and hazing gets Diff. Tone;
                // otherwise the pairs are size and contrast and hazing gets contrast.
                if( tolLevelSettingsExist ) {
                    layoutRect = new XRect( x1, mCurrentY, layout.StructureMinSize.Width, layout.StructureMinSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    mGrfx.DrawString( mToleranceLevelSettingsMinString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;

                    layoutRect = new XRect( x1, mCurrentY, layout.StructureMaxSize.Width, layout.StructureMaxSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    mGrfx.DrawString( mToleranceLevelSettingsMaxString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;

                    layoutRect = new XRect( x1, mCurrentY, layout.SplashMinSize.Width, layout.SplashMinSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    mGrfx.DrawString( mToleranceLevelSettingsMinString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;

                    layoutRect = new XRect( x1, mCurrentY, layout.SplashMaxSize.Width, layout.SplashMaxSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    mGrfx.DrawString( mToleranceLevelSettingsMaxString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;

                    layoutRect = new XRect( x1, mCurrentY, layout.HazingDiffSize.Width, layout.HazingDiffSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    mGrfx.DrawString( mToleranceLevelSettingsDiffToneString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;
                }
                else {
                    // In the size/contrast layout the titles go through the wrapping helper,
                    // matching the layout that sized a multi-word label for two lines.
                    layoutRect = new XRect( x1, mCurrentY, layout.StructureMinSize.Width, layout.StructureMinSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    DrawString( mGrfx, mToleranceLevelSettingsSizeString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;

                    layoutRect = new XRect( x1, mCurrentY, layout.StructureMaxSize.Width, layout.StructureMaxSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    DrawString( mGrfx, mToleranceLevelSettingsContrastString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;

                    layoutRect = new XRect( x1, mCurrentY, layout.SplashMinSize.Width, layout.SplashMinSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    DrawString( mGrfx, mToleranceLevelSettingsSizeString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;

                    layoutRect = new XRect( x1, mCurrentY, layout.SplashMaxSize.Width, layout.SplashMaxSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    DrawString( mGrfx, mToleranceLevelSettingsContrastString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;

                    layoutRect = new XRect( x1, mCurrentY, layout.HazingDiffSize.Width, layout.HazingDiffSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    DrawString( mGrfx, mToleranceLevelSettingsContrastString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;
                }

                // The Delta E sub-column lies under the colour group and is shown under the same
                // condition.
                if( colourVariationExist ) {
                    layoutRect = new XRect( x1, mCurrentY, layout.DeltaESize.Width, layout.DeltaESize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    mGrfx.DrawString( mToleranceLevelSettingsDeltaEString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;
                }

                // The streaks group is split into Diff. Tone and Dimension, or into size and
                // contrast in the other layout.
                if( tolLevelSettingsExist ) {
                    layoutRect = new XRect( x1, mCurrentY, layout.StreaksDiffSize.Width, layout.StreaksDiffSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    mGrfx.DrawString( mToleranceLevelSettingsDiffToneString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;

                    layoutRect = new XRect( x1, mCurrentY, layout.StreaksDimensionSize.Width, layout.StreaksDimensionSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    mGrfx.DrawString( mToleranceLevelSettingsDimensionString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;
                }
                else {
                    layoutRect = new XRect( x1, mCurrentY, layout.StreaksDiffSize.Width, layout.StreaksDiffSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    DrawString( mGrfx, mToleranceLevelSettingsSizeString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;

                    layoutRect = new XRect( x1, mCurrentY, layout.StreaksDimensionSize.Width, layout.StreaksDimensionSize.Height );
                    mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                    DrawString( mGrfx, mToleranceLevelSettingsContrastString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
                    x1 += layoutRect.Width;
                }

                // The cursor drops by the sub-heading height, and x1 returns to the table's left
                // edge for the level rows.
                mCurrentY += layoutRect.Height;
                x1 = x;

                // Rows run high, medium, low from top to bottom, reading array slots 2, 1 and 0.
                if( tolLevelSettingsExist ) {
                    if( colourVariationExist ) {
                        DrawToleranceLevelSettingsTableHeadingLine( mToleranceLevelSettingsLevelHighString, layout, layout.LevelHighSize, x1,
                            structureMin[2], structureMax[2], splashMin[2], splashMax[2], hazingDiff[2], colourVariation[2], streaksDiff[2], streaksDim[2] );
                        DrawToleranceLevelSettingsTableHeadingLine( mToleranceLevelSettingsLevelMediumString, layout, layout.LevelMediumSize, x1,
                            structureMin[1], structureMax[1], splashMin[1], splashMax[1], hazingDiff[1], colourVariation[1], streaksDiff[1], streaksDim[1] );
                        DrawToleranceLevelSettingsTableHeadingLine( mToleranceLevelSettingsLevelLowString, layout, layout.LevelLowSize, x1,
                            structureMin[0], structureMax[0], splashMin[0], splashMax[0], hazingDiff[0], colourVariation[0], streaksDiff[0], streaksDim[0] );
                    }
                    else {
                        // -1.0 as the colour value tells the row method to leave out the Delta E
                        // cell, so the rows match a heading without a colour group.
                        DrawToleranceLevelSettingsTableHeadingLine( mToleranceLevelSettingsLevelHighString, layout, layout.LevelHighSize, x1,
                            structureMin[2], structureMax[2], splashMin[2], splashMax[2], hazingDiff[2], -1.0, streaksDiff[2], streaksDim[2] );
                        DrawToleranceLevelSettingsTableHeadingLine( mToleranceLevelSettingsLevelMediumString, layout, layout.LevelMediumSize, x1,
                            structureMin[1], structureMax[1], splashMin[1], splashMax[1], hazingDiff[1], -1.0, streaksDiff[1], streaksDim[1] );
                        DrawToleranceLevelSettingsTableHeadingLine( mToleranceLevelSettingsLevelLowString, layout, layout.LevelLowSize, x1,
                            structureMin[0], structureMax[0], splashMin[0], splashMax[0], hazingDiff[0], -1.0, streaksDiff[0], streaksDim[0] );
                    }
                }
                else {
                    // The size/contrast overload takes seven values and never draws a colour cell.
                    DrawToleranceLevelSettingsTableHeadingLine( mToleranceLevelSettingsLevelHighString, layout, layout.LevelHighSize, x1,
                        structureSize[2], structureContrast[2], splashSize[2], splashContrast[2], hazingContrast[2], streakSize[2], streakContrast[2] );
                    DrawToleranceLevelSettingsTableHeadingLine( mToleranceLevelSettingsLevelMediumString, layout, layout.LevelMediumSize, x1,
                        structureSize[1], structureContrast[1], splashSize[1], splashContrast[1], hazingContrast[1], streakSize[1], streakContrast[1] );
                    DrawToleranceLevelSettingsTableHeadingLine( mToleranceLevelSettingsLevelLowString, layout, layout.LevelLowSize, x1,
                        structureSize[0], structureContrast[0], splashSize[0], splashContrast[0], hazingContrast[0], streakSize[0], streakContrast[0] );
                }
            }
        }

        /// <summary>
        /// Diese Methode berechnet die Größe der Tabelle mit der Einstellungen Empfindlichkeit.
        /// </summary>
        private ToleranceLevelSettingsLayout GetToleranceLevelSettingsLayout( bool colourVariationExist, bool isSharkLEX ) {
            
            // The layout is returned by value, and its TotalWidth and TotalHeight feed the
            // centring and the page-fit check in the caller.
            ToleranceLevelSettingsLayout layout = new ToleranceLevelSettingsLayout();

            // Determine width and height of the cells
            // height: first heading line, height1: second heading line, height2: level lines
            double height = 0.0;
            // Zero starts are safe because every height is only raised by Math.Max and padded at
            // the end.
            double height1 = 0.0;
            double height2 = 0.0;
            XSize xSize;
            XStringFormat xFormat = new XStringFormat();

            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;

            // calc height and width of first column
            double width1 = 0.0;
            {
                // "level"
                {
                    // The level column fits the widest of the "Level" title and the three level
                    // names.
                    xSize           = mGrfx.MeasureString( mToleranceLevelSettingsLevelString, mTableHeadingFont, xFormat );
                    layout.LevelSize.Width  = xSize.Width;
                    layout.LevelSize.Height  = xSize.Height;
                    width1 = Math.Max( width1, layout.LevelSize.Width );
                }
                // low
                {
                    // Level rows take their height from the tallest level name, before padding.
                    xSize           = mGrfx.MeasureString( mToleranceLevelSettingsLevelLowString, mTableHeadingFont, xFormat );
                    layout.LevelLowSize.Width  = xSize.Width;
                    layout.LevelLowSize.Height  = xSize.Height;
                    width1 = Math.Max( width1, layout.LevelLowSize.Width );
                    height2 = Math.Max( height2, layout.LevelLowSize.Height );
                }
                // medium
                {
                    xSize           = mGrfx.MeasureString( mToleranceLevelSettingsLevelMediumString, mTableHeadingFont, xFormat );
                    layout.LevelMediumSize.Width  = xSize.Width;
                    layout.LevelMediumSize.Height  = xSize.Height;
                    width1 = Math.Max( width1, layout.LevelMediumSize.Width );
                    height2 = Math.Max( height2, layout.LevelMediumSize.Height );
                }
                // high
                {
                    xSize           = mGrfx.MeasureString( mToleranceLevelSettingsLevelHighString, mTableHeadingFont, xFormat );
                    layout.LevelHighSize.Width  = xSize.Width;
                    layout.LevelHighSize.Height  = xSize.Height;
                    width1 = Math.Max( width1, layout.LevelHighSize.Width );
                    height2 = Math.Max( height2, layout.LevelHighSize.Height );
                }

                // Four AddSpaceX of padding (12 points by default) are added, and all four level
                // cells get this one width.
                width1 += 4.0 * mSettings.AddSpaceX;
                layout.LevelSize.Width      = width1;
                layout.LevelLowSize.Width    = width1;
                layout.LevelMediumSize.Width = width1;
                layout.LevelHighSize.Width   = width1;
            }

            // width2 is the shared width of the structure and splash groups; the streaks group and
            // the hazing minimum also derive from it.
            double width2;
            // structureSplashHigh
            {
                // structure / Splash / hazing / color
                double width21 = 0.0;
                {
                    // In the min/max layout each sub-column must fit both Min and Max.
                    if( isSharkLEX ) {
                        // min
                        {
                            xSize           = mGrfx.MeasureString( mToleranceLevelSettingsMinString, mTableHeadingFont, xFormat );
                            width21 = Math.Max( width21, xSize.Width );
                            height1 = Math.Max( height1, xSize.Height );
                        }
                        
                        // max
                        {
                            xSize           = mGrfx.MeasureString( mToleranceLevelSettingsMaxString, mTableHeadingFont, xFormat );
                            width21 = Math.Max( width21, xSize.Width );
                            height1 = Math.Max( height1, xSize.Height );
                        }
                    }
                    else {
                        // In the size/contrast layout a label containing a space is expected to
                        // wrap onto two lines: only its first word is measured for width, and the
                        // sub-heading height is doubled. A label "Size (mm²)" would be measured as
                        // "Size" at twice the height.
                        string sizeLabel = mToleranceLevelSettingsSizeString;
                        string[] sizeLabelSplit = sizeLabel.Split( ' ' );
                        
                        if( sizeLabelSplit.Length > 1 ) {
                            xSize           = mGrfx.MeasureString( sizeLabelSplit[0], mTableHeadingFont, xFormat );
                            width21 = Math.Max( width21, xSize.Width );
                            // The doubled height only raises the shared sub-heading height, so
                            // every second-line cell gets the room for two lines.
                            height1 = Math.Max( height1, 2.0 * xSize.Height );
                        }
                        else {
                            xSize           = mGrfx.MeasureString( mToleranceLevelSettingsSizeString, mTableHeadingFont, xFormat );
                            width21 = Math.Max( width21, xSize.Width );
                            height1 = Math.Max( height1, xSize.Height );
                        }
                                    
                        string contrastLabel = mToleranceLevelSettingsContrastString;
                        string[] contrastLabelSplit = contrastLabel.Split( ' ' );
                        if( contrastLabelSplit.Length > 1 ) {
                            xSize           = mGrfx.MeasureString( contrastLabelSplit[0], mTableHeadingFont, xFormat );
                            width21 = Math.Max( width21, xSize.Width );
                            height1 = Math.Max( height1, 2.0 * xSize.Height );
                        }
                        else {
                            xSize           = mGrfx.MeasureString( mToleranceLevelSettingsContrastString, mTableHeadingFont, xFormat );
                            width21 = Math.Max( width21, xSize.Width );
                            height1 = Math.Max( height1, xSize.Height );
                        }
                    }

                    // 2 times width of the sub column strings
                    width2 = width21 * 2.0;

                    // Each of these groups is as wide as two sub-columns or its own title,
                    // whichever is wider.
                    xSize           = mGrfx.MeasureString( mToleranceLevelSettingsStructureString, mTableHeadingFont, xFormat );
                    width2 = Math.Max( width2, xSize.Width );
                    height = Math.Max( height, xSize.Height );
                    
                    xSize           = mGrfx.MeasureString( mToleranceLevelSettingsSplashString, mTableHeadingFont, xFormat );
                    width2 = Math.Max( width2, xSize.Width );
                    height = Math.Max( height, xSize.Height );
                }

                // In the size/contrast layout the streaks and hazing titles also count toward
                // width2, because the streaks group reuses width2 below.
                if( !isSharkLEX ) {
                    xSize = mGrfx.MeasureString( mToleranceLevelSettingsStreaksString, mTableHeadingFont, xFormat );
                    width2 = Math.Max( width2, xSize.Width );
                    height = Math.Max( height, xSize.Height );
                    xSize = mGrfx.MeasureString( mToleranceLevelSettingsHazingString, mTableHeadingFont, xFormat );
                    width2 = Math.Max( width2, xSize.Width );
                    height = Math.Max( height, xSize.Height );
                }

                // Padding is added once to the group width; each sub-column gets exactly half of
                // it.
                width2 += 4.0 * mSettings.AddSpaceX;
                layout.StructureSize.Width  = width2;
                layout.SplashSize.Width      = width2;
                // The halves keep min and max, or size and contrast, equal in width within each
                // group.
                layout.StructureMinSize.Width   = width2 / 2.0;
                layout.StructureMaxSize.Width   = width2 / 2.0;
                layout.SplashMinSize.Width       = width2 / 2.0;
                layout.SplashMaxSize.Width       = width2 / 2.0;
            }

            // hazing & color
            {
                // width3 covers hazing, colour, Diff. Tone and Delta E. How it is applied depends
                // on the layout.
                double width3 = 0.0;

                {
                    xSize = mGrfx.MeasureString( mToleranceLevelSettingsHazingString, mTableHeadingFont, xFormat );

                    if( isSharkLEX ) {
                        double minWidth = GetMinimumStringWidth( mToleranceLevelSettingsHazingString, mTableHeadingFont );
                        if( Math.Abs( minWidth - xSize.Width ) > minWidth / 4 ) {
                            xSize.Width = minWidth;
                            xSize.Height *= 2;
                        }

                        width3 = Math.Max( width3, xSize.Width );
                    }
                    else {
                        // In the other layout, a multi-word hazing title wider than two thirds of
                        // a group gets half a group width and two lines; otherwise it gets its own
                        // width plus padding.
                        string[] splitString = mToleranceLevelSettingsHazingString.Split( ' ' );
                        if( splitString.Length > 1 && xSize.Width > width2 * 2.0 / 3.0 /*Max width for one row*/) {
                            layout.HazingSize.Width = width2 / 2.0;
                            xSize.Height *= 2.0;
                        }
                        else {
                            layout.HazingSize.Width = Math.Max( layout.HazingSize.Width, xSize.Width + 2 * mSettings.AddSpaceX );
                        }
                        // The hazing sub-heading cell always matches the hazing title cell in this
                        // layout.
                        layout.HazingDiffSize.Width = layout.HazingSize.Width;
                    }

                    // A two-line title raises the height of the whole first heading line.
                    height = Math.Max( height, xSize.Height );
                }
                         
                // The colour title follows the same two-line rule as the hazing title.
                if( colourVariationExist ) {
                    xSize = mGrfx.MeasureString( mToleranceLevelSettingsColourString, mTableHeadingFont, xFormat );
                    double minWidth = GetMinimumStringWidth( mToleranceLevelSettingsColourString, mTableHeadingFont );
                    if( Math.Abs( minWidth - xSize.Width ) > minWidth / 4 ) {
                        xSize.Width = minWidth;
                        xSize.Height *= 2;
                    }

                    width3 = Math.Max( width3, xSize.Width );
                    height = Math.Max( height, xSize.Height );
                }

                // Diff. Tone is measured in both layouts and raises width3 and the sub-heading
                // height.
                xSize = mGrfx.MeasureString( mToleranceLevelSettingsDiffToneString, mTableHeadingFont, xFormat );
                width3 = Math.Max( width3, xSize.Width );
                height1 = Math.Max( height1, xSize.Height );

                // In the min/max layout hazing, Diff. Tone and Delta E share width3 plus padding
                // on both sides.
                if( isSharkLEX ) {
                    xSize = mGrfx.MeasureString( mToleranceLevelSettingsDeltaEString, mTableHeadingFont, xFormat );
                    width3 = Math.Max( width3, xSize.Width );
                    height1 = Math.Max( height1, xSize.Height );

                    width3 += 2 * mSettings.AddSpaceX;
                    layout.HazingSize.Width = width3;
                    layout.HazingDiffSize.Width = width3;
                    layout.DeltaESize.Width = width3;
                }
                else {
                    // In the other layout hazing is at least half a group wide, so its one
                    // sub-column matches a structure sub-column.
                    if( layout.HazingSize.Width < width2 / 2.0 ) {
                        layout.HazingSize.Width = width2 / 2.0;
                        layout.HazingDiffSize.Width = width2 / 2.0;
                    }
                    // Here width3 is padded only for the colour group that follows.
                    width3 += 2 * mSettings.AddSpaceX;
                }

                // The colour group gets width3 in both layouts; it adds to the total only when
                // shown.
                layout.ColourSize.Width = width3;
            }

            // width4 is the width of each streaks sub-column in the min/max layout.
            double width4 = 0.0;

            // streaks
            {
                // In the min/max layout each streaks sub-column fits the wider of Diff. Tone and
                // Dimension, and the pair together fits the streaks title.
                if( isSharkLEX ) {
                    xSize = mGrfx.MeasureString( mToleranceLevelSettingsDiffToneString, mTableHeadingFont, xFormat );
                    width4 = Math.Max( width4, xSize.Width );
                    height1 = Math.Max( height1, xSize.Height );
                    xSize = mGrfx.MeasureString( mToleranceLevelSettingsDimensionString, mTableHeadingFont, xFormat );
                    width4 = Math.Max( width4, xSize.Width );
                    height1 = Math.Max( height1, xSize.Height );

                    xSize = mGrfx.MeasureString( mToleranceLevelSettingsStreaksString, mTableHeadingFont, xFormat );
                    // Half the title width is compared because the title spans both sub-columns.
                    width4 = Math.Max( width4, xSize.Width / 2.0 );
                    height = Math.Max( height, xSize.Height );

                    width4 += 2 * mSettings.AddSpaceX;
                    layout.StreaksDiffSize.Width = width4;
                    layout.StreaksDimensionSize.Width = width4;
                    // The group is exactly the sum of its two sub-columns, so the heading lines
                    // close flush.
                    layout.StreaksSize.Width = layout.StreaksDiffSize.Width + layout.StreaksDimensionSize.Width;
                }
                else {
                    // In the other layout streaks reuse the structure width, split in two equal
                    // halves.
                    layout.StreaksSize.Width = width2;
                    layout.StreaksDiffSize.Width = width2 / 2.0;
                    layout.StreaksDimensionSize.Width = width2 / 2.0;
                }
            }


            // Two AddSpaceY of padding (6 points by default) go on each of the three row heights.
            height += 2 * mSettings.AddSpaceY;
            height1 += 2 * mSettings.AddSpaceY;
            height2 += 2 * mSettings.AddSpaceY;

            // The level title cell spans both heading lines, e.g. 20 + 20 = 40.
            layout.LevelSize.Height      = height + height1;
            // All level rows share the same height, so the value cells drawn at
            // levelCellSize.Height line up.
            layout.LevelLowSize.Height   = height2;
            layout.LevelMediumSize.Height = height2;
            layout.LevelHighSize.Height  = height2;

            // Group titles share the first heading height, and all sub-heading cells share
            // height1.
            layout.StructureSize.Height     = height;
            layout.SplashSize.Height         = height;
            layout.HazingSize.Height         = height;
            layout.ColourSize.Height         = height;
            layout.StreaksSize.Height        = height;
            // The Delta E sub-column gets a height even when it is not drawn.
            layout.StructureMinSize.Height      = height1;
            layout.StructureMaxSize.Height      = height1;
            layout.SplashMinSize.Height          = height1;
            layout.SplashMaxSize.Height          = height1;
            layout.HazingDiffSize.Height         = height1;
            layout.DeltaESize.Height             = height1;
            layout.StreaksDiffSize.Height        = height1;
            layout.StreaksDimensionSize.Height   = height1;

            // TotalWidth adds up the drawn groups; it matches what the heading draw code lays out.
            layout.TotalWidth = 0.0;
            layout.TotalWidth += layout.LevelSize.Width;
            layout.TotalWidth += layout.StructureSize.Width;
            layout.TotalWidth += layout.SplashSize.Width;
            layout.TotalWidth += layout.HazingSize.Width;
            // Colour is counted only under the same condition that draws it.
            if( colourVariationExist )
                layout.TotalWidth += layout.ColourSize.Width;
            layout.TotalWidth += layout.StreaksSize.Width;

            // TotalHeight is both heading lines plus the three level rows, which is what the
            // page-fit check needs.
            layout.TotalHeight = 0.0;
            layout.TotalHeight += layout.StructureSize.Height;
            layout.TotalHeight += layout.StructureMinSize.Height;
            layout.TotalHeight += layout.LevelLowSize.Height;
            layout.TotalHeight += layout.LevelMediumSize.Height;
            layout.TotalHeight += layout.LevelHighSize.Height;

            // The returned layout is used for both heading lines and all three rows.
            return layout;
        }

        /// <summary>
        /// Mit dieser Methode wird in der Pdf-Datei die Tabellenüberschrift der Toleranztabellen generiert.
        /// </summary>
        private void DrawToleranceLevelSettingsTableHeadingLine( string level, ToleranceLevelSettingsLayout layout, XSize levelCellSize, double x,
                                                                 int structureMin, int structureMax, int splashMin, int splashMax, int hazingDiff, double colourVariation, int streaksDiff, int streaksDim ) {

            // Draws one level row of the min/max layout and moves the cursor down by the row
            // height.
            XRect layoutRect;
            XStringFormat xFormat = new XStringFormat();
            
            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;

            // Every cell is as high as the level cell and as wide as its sub-column in the layout,
            // drawn left to right in heading order so the borders line up.
            layoutRect = new XRect( x, mCurrentY, levelCellSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( level, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            // The structure values sit under the Min and Max sub-headings.
            layoutRect = new XRect( x, mCurrentY, layout.StructureMinSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            // Integers are printed with plain ToString, without unit or percent sign.
            mGrfx.DrawString( structureMin.ToString(), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.StructureMaxSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( structureMax.ToString(), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.SplashMinSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( splashMin.ToString(), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.SplashMaxSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( splashMax.ToString(), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.HazingDiffSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( hazingDiff.ToString(), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            // -1.0 marks a table without a colour column. Any other value, including 0, draws the
            // Delta E cell with one decimal.
            if( colourVariation != -1.0 ) {
                layoutRect = new XRect( x, mCurrentY, layout.DeltaESize.Width, levelCellSize.Height );
                mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
                // "f1" follows the current culture, so 2.5 may print as 2,5.
                mGrfx.DrawString( colourVariation.ToString( "f1" ), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
                x += layoutRect.Width;
            }

            layoutRect = new XRect( x, mCurrentY, layout.StreaksDiffSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( streaksDiff.ToString(), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.StreaksDimensionSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( streaksDim.ToString(), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            // The last cell's height is the row height, because every cell shares
            // levelCellSize.Height.
            mCurrentY += layoutRect.Height;
        }

        /// <summary>
        /// Mit dieser Methode wird in der Pdf-Datei die Tabellenüberschrift der Toleranztabellen generiert.
        /// </summary>
        private void DrawToleranceLevelSettingsTableHeadingLine( string level,
                                                                 ToleranceLevelSettingsLayout layout, XSize levelCellSize, double x,
                                                                 double structureSize, int structureContrast, double splashSize, int splashContrast,
                                                                 int hazingContrast, double streakSize, int streakContrast ) {

            XRect layoutRect;
            XStringFormat xFormat = new XStringFormat();
            
            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;

            // Draws one level row of the size/contrast layout, reusing the min/max cell widths for
            // the size and contrast pairs.
            layoutRect = new XRect( x, mCurrentY, levelCellSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( level, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.StructureMinSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            // Areas get two decimals in metric and four in imperial, because imperial values are
            // small after the division: 0.5 mm² prints 0.50, while 0.5 / 645.16 ≈ 0.00078 prints
            // 0.0008.
            if( UnitSystem == UnitSystem.Metric )
                mGrfx.DrawString( structureSize.ToString( "f2" ), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            else
                mGrfx.DrawString( structureSize.ToString( "f4" ), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.StructureMaxSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            // Contrast is the whole percent rounded when the keys were read.
            mGrfx.DrawString( structureContrast.ToString(), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.SplashMinSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            if( UnitSystem == UnitSystem.Metric )
                mGrfx.DrawString( splashSize.ToString( "f2" ), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            else
                mGrfx.DrawString( splashSize.ToString( "f4" ), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.SplashMaxSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( splashContrast.ToString(), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.HazingDiffSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( hazingContrast.ToString(), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.StreaksDiffSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            // A streak size of zero or less prints "-" instead of a number.
            if( streakSize > 0.0 ) {
                if( UnitSystem == UnitSystem.Metric ) {
                    mGrfx.DrawString( streakSize.ToString( "f2" ), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
                }
                else {
                    mGrfx.DrawString( streakSize.ToString( "f4" ), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
                }
            }
            else {
                // The dash keeps the cell from showing 0.00 when no streak size was given.
                mGrfx.DrawString( "-", mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            }
            x += layoutRect.Width;

            layoutRect = new XRect( x, mCurrentY, layout.StreaksDimensionSize.Width, levelCellSize.Height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( streakContrast.ToString(), mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            x += layoutRect.Width;

            // Moves the cursor down one row for the next level.
            mCurrentY += layoutRect.Height;
        }
        /// <summary>
        /// Mit dieser Methode wird in der Pdf-Datei die Tabelle zur Unterteilung des Defektes in Klassen generiert.
        /// </summary>
        private void CreateDefectClassificationTable() {
            // Three range strings are built before any measuring, since their widths take part in
            // sizing the cells.
            string limitSmall;
            string limitMedium;
            string limitLarge;
            double smallValue;
            double largeValue;
            // Limits are converted with the same division as the sensitivity areas and printed
            // with three decimals in imperial and two in metric. Example (metric): limits 1.5 and
            // 4 give "0.00 - 1.50", "1.50 - 4.00" and "4.00 - " followed by the infinity text.
            if( UnitSystem == UnitSystem.Imperial ) {
                smallValue = mDataSource.Report.DefectClassificationSmallLimit / 645.16;
                largeValue = mDataSource.Report.DefectClassificationMediumLimit / 645.16;
                // The lower bound of the small class is always zero.
                limitSmall = "0.000 - " + smallValue.ToString( "f3" );
                limitMedium = smallValue.ToString( "f3" ) + " - " + largeValue.ToString( "f3" );
                limitLarge = largeValue.ToString( "f3" ) + " - " + mDefectClassificationInfinitySymbol;
            }
            else {
                // Metric values are used exactly as they come from the report.
                smallValue = mDataSource.Report.DefectClassificationSmallLimit;
                largeValue = mDataSource.Report.DefectClassificationMediumLimit;
                limitSmall = "0.00 - " + smallValue.ToString( "f2" );
                limitMedium = smallValue.ToString( "f2" ) + " - " + largeValue.ToString( "f2" );
                limitLarge = largeValue.ToString( "f2" ) + " - " + mDefectClassificationInfinitySymbol;
            }

            // size of defect classes
            XStringFormat xFormat = new XStringFormat();
            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;

            // One width and one height fit every class label, heading and range string, so both
            // columns are equal.
            XSize xSize = mGrfx.MeasureString( mDefectClassificationString, mTableHeadingFont, xFormat );
            double width = xSize.Width;
            double height = xSize.Height;

            xSize = mGrfx.MeasureString( mDefectClassificationSmallString, mTableHeadingFont, xFormat );
            width = Math.Max( width, xSize.Width );
            height = Math.Max( height, xSize.Height );

            xSize = mGrfx.MeasureString( mDefectClassificationMediumString, mTableHeadingFont, xFormat );
            width = Math.Max( width, xSize.Width );
            height = Math.Max( height, xSize.Height );

            xSize = mGrfx.MeasureString( mDefectClassificationLargeString, mTableHeadingFont, xFormat );
            width = Math.Max( width, xSize.Width );
            height = Math.Max( height, xSize.Height );

            xSize = mGrfx.MeasureString( mToleranceLevelSettingsSizeString, mTableHeadingFont, xFormat );
            width = Math.Max( width, xSize.Width );
            height = Math.Max( height, xSize.Height );

            // Range strings use the value font, headings the heading font, as drawn below.
            xSize = mGrfx.MeasureString( limitSmall, mTableValueFont, xFormat );
            width = Math.Max( width, xSize.Width );
            height = Math.Max( height, xSize.Height );

            xSize = mGrfx.MeasureString( limitMedium, mTableValueFont, xFormat );
            width = Math.Max( width, xSize.Width );
            height = Math.Max( height, xSize.Height );

            xSize = mGrfx.MeasureString( limitLarge, mTableValueFont, xFormat );
            width = Math.Max( width, xSize.Width );
            height = Math.Max( height, xSize.Height );

            // The "Defect Size" title spans both columns; if it is wider than two cells, each cell
            // widens to half of it.
            XSize xSize2 = mGrfx.MeasureString( mDefectClassificationDefectSizeString, mTableHeadingFont, xFormat );
            if( ( width * 2.0 ) < xSize2.Width )
                width = xSize2.Width / 2.0;
            height = Math.Max( height, xSize2.Height );

            // Four AddSpaceX (12 points) of horizontal and two AddSpaceY (6 points) of vertical
            // padding by default.
            width += 4.0 * mSettings.AddSpaceX;
            height += 2.0 * mSettings.AddSpaceY;

            // table geometry
            double width2 = mPage.Width - mSettings.LeftMargin - mSettings.RightMargin;
            // The two-column table is centred between the margins.
            double xStart = mSettings.LeftMargin + ( width2 - ( 2.0 * width ) ) / 2.0;

            // calc height
            XSize headingSize = mGrfx.MeasureString( mDefectClassificationHeadingString, mHeaderFont, xFormat );

            // check wether table fits on this page.
            if( mCurrentY >= mSettings.TopMargin ) {
                // Height estimate: space above, heading, gap, then five rows (title, column
                // headings and three classes).
                double tableHeight = mSettings.BeforeHeaderSpace + headingSize.Height + mSettings.HeaderToTableSpace + 5.0 * height;
                
                // If the table would reach the bottom margin it moves to a new page.
                if( mCurrentY + tableHeight >= mPage.Height - mSettings.BottomMargin ) {
                    CreateNewPage();
                }
            }

            // One BeforeHeaderSpace above the heading, even at the top of a fresh page.
            if( mCurrentY >= mSettings.TopMargin ) {
                mCurrentY += mSettings.BeforeHeaderSpace;
            }
            
            // The heading is centred across the full width between the margins.
            mGrfx.DrawString( mDefectClassificationHeadingString, mHeaderFont, XBrushes.Black, 
                new XRect( mSettings.LeftMargin, mCurrentY, mPage.Width - mSettings.LeftMargin - mSettings.RightMargin, headingSize.Height ), 
                xFormat );

            // The cursor moves past the heading and HeaderToTableSpace before the first row.
            mCurrentY += headingSize.Height + mSettings.HeaderToTableSpace;
            // The first row is one cell two columns wide holding the "Defect Size" title.
            XRect layoutRect = new XRect( xStart, mCurrentY, width * 2.0, height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( mDefectClassificationDefectSizeString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
            mCurrentY += layoutRect.Height;

            // Second row: the classification heading on the left, the size heading on the right.
            layoutRect = new XRect( xStart, mCurrentY, width, height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( mDefectClassificationString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
            layoutRect = new XRect( xStart + width, mCurrentY, width, height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( mToleranceLevelSettingsSizeString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
            mCurrentY += layoutRect.Height;

            // One row per class follows, each advancing the cursor by the shared height.
            layoutRect = new XRect( xStart, mCurrentY, width, height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( mDefectClassificationSmallString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
            layoutRect = new XRect( xStart + width, mCurrentY, width, height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( limitSmall, mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            mCurrentY += layoutRect.Height;

            layoutRect = new XRect( xStart, mCurrentY, width, height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( mDefectClassificationMediumString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
            layoutRect = new XRect( xStart + width, mCurrentY, width, height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( limitMedium, mTableValueFont, XBrushes.Black, layoutRect, xFormat );
            mCurrentY += layoutRect.Height;

            layoutRect = new XRect( xStart, mCurrentY, width, height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );
            mGrfx.DrawString( mDefectClassificationLargeString, mTableHeadingFont, XBrushes.Black, layoutRect, xFormat );
            // The border of the large-class range cell is drawn here, but its text is drawn in two
            // pieces below.
            layoutRect = new XRect( xStart + width, mCurrentY, width, height );
            mGrfx.DrawRectangle( mTableBorderPen, layoutRect );

            // The large range is not drawn from limitLarge: the lower bound with " -" is
            // right-aligned in the cell's left half plus AddSpaceX, and the infinity text follows
            // it in the larger heading font.
            double cellX = xStart + width;
            // The infinity text is moved down by three quarters of AddSpaceY (2.25 points by
            // default) and bottom-aligned, which lines its baseline up with the smaller value
            // font.
            double infinityY = mCurrentY + mSettings.AddSpaceY * 3 / 4;
            string mediumLimit;

            // This rectangle is half the cell plus AddSpaceX wide, so the right-aligned number
            // ends just past the middle of the cell.
            layoutRect = new XRect( cellX, mCurrentY, width / 2.0 + mSettings.AddSpaceX, height );
            xFormat.Alignment = XStringAlignment.Far;
            if( UnitSystem == UnitSystem.Imperial )
                mediumLimit = largeValue.ToString( "f3" ) + " -";
            else
                mediumLimit = largeValue.ToString( "f2" ) + " -";
            mGrfx.DrawString( mediumLimit, mTableValueFont, XBrushes.Black, layoutRect, xFormat );

            // The infinity text starts two AddSpaceX past the middle of the cell, just right of
            // the dash.
            layoutRect = new XRect( cellX + ( width / 2.0 ) + ( 2.0 * mSettings.AddSpaceX ), infinityY, width, height );
            xFormat.Alignment    = XStringAlignment.Near;
            xFormat.LineAlignment   = XLineAlignment.Far;
            string infinityChar = mDefectClassificationInfinitySymbol;
            // Drawn with XGraphics.DrawString, so the infinity text is not wrapped.
            mGrfx.DrawString( infinityChar, mHeaderFont, XBrushes.Black, layoutRect, xFormat );
        }

        /// <summary>
        /// Mit dieser Methode wird für jedes Defektereignis die entsprechende Zeile in der Ereignistabelle erzeugt.
        /// </summary>
        private void CreateEventTable() {
            // Column sizes are computed once over all events, so the columns have the same widths
            // on every page and for every reel.
            EventTableLayout layout = GetEventTableLayout();

            XStringFormat xFormat = new XStringFormat();
            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;

            // -1 as the starting value makes the first event open a page, unless its reel number
            // is -1.
            int currReel = -1;
            bool isQCenter = false;

            // The same case-insensitive product check as in InitStrings selects area and contrast
            // in the sensitivity column.
            if( mDataSource.Report.ProductName.Equals( "QCenter", StringComparison.OrdinalIgnoreCase ) ) {
                isQCenter = true;
            }

            
            // for each defect...
            foreach( ReportEvent reportEvent in mEvents ) {
        
                // Each change of reel number starts a new page with a reel heading and the column
                // heading. Events should therefore be grouped by reel: a reel that turns up again
                // later gets another page and heading.
                if( currReel != reportEvent.ReelNumber ) {
                    currReel = reportEvent.ReelNumber;
                    // The first table page of each reel has no page marker; only pages added by
                    // DrawEventTableLine get one.
                    CreateNewPage();
                    
                    // reel number
                    string heading = mEventTableHeadingReelString + " " + reportEvent.ReelNumber;
                    XSize headingSize = mGrfx.MeasureString( heading, mHeaderFont, xFormat );
                    mGrfx.DrawString( heading, mHeaderFont, XBrushes.Black,
                        new XRect( mSettings.LeftMargin, mCurrentY, mPage.Width - mSettings.LeftMargin - mSettings.RightMargin, headingSize.Height ), xFormat );
                    // HeaderToTableSpace separates the reel heading from the column heading.
                    mCurrentY += headingSize.Height + mSettings.HeaderToTableSpace;
                    // The column heading moves the cursor down by its own height before the first
                    // row.
                    DrawEventTableHeading( layout );
                }

                // Every event is passed on; DrawEventTableLine itself skips comments and, with
                // FilterDefectiveRange, label-count and density events.
                DrawEventTableLine( layout, reportEvent, isQCenter );
            }
        }

        /// <summary>
        /// Diese Methode berechnet die Größe der Ereignistabelle.
        /// </summary>
        private EventTableLayout GetEventTableLayout() {
            // Widths grow from the heading sizes through every event value; at the end, padding is
            // added and leftover page width is handed out.
            EventTableLayout layout = new EventTableLayout();

            // get datastructures
            IUnitConverter distanceConverter = UnitConverters.Instance[UnitType.LengthMeter];

            // Measurements are centred, matching how the cells are drawn.
            XStringFormat xFormat = new XStringFormat();
            
            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;
            
            XSize xSize;
            double height = 0.0;

            // first the headings in every column
            layout.DistanceFromJobStartSize = mGrfx.MeasureString( mEventTableDistanceFromJobStartString, mTableEventValueFont, mSettings.EventTableDistanceFromJobStartColumnWidth, xFormat );
            // The job-start heading above was measured with the configured column width (80 by
            // default) as an extra argument, and its height joins the shared heading height.
            height = Math.Max( height, layout.DistanceFromJobStartSize.Height );
            
            // The reel-end heading is measured the same way, with its own configured width.
            layout.DistanceFromReelEndSize = mGrfx.MeasureString( mEventTableDistanceFromReelEndString, mTableEventValueFont, mSettings.EventTableDistanceFromReelEndColumnWidth, xFormat );
            height = Math.Max( height, layout.DistanceFromReelEndSize.Height );
            
            // The remaining headings are measured on one line.
            layout.RowLabelSize = mGrfx.MeasureString( mEventTableRowString, mTableEventValueFont, xFormat );
            height = Math.Max( height, layout.RowLabelSize.Height );

            layout.TimeSize = mGrfx.MeasureString( mEventTableTimeString, mTableEventValueFont, xFormat );
            height = Math.Max( height, layout.TimeSize.Height );

            layout.LaneSize = mGrfx.MeasureString( mEventTableLaneString, mTableEventValueFont, xFormat );
            height = Math.Max( height, layout.LaneSize.Height );

            // A heading longer than 13 characters that contains spaces is sized by its widest
            // word, since the wrapping helper will break it; its height here is that of a single
            // word.
            if( mEventTableDefectString.Length > 13 ) {
                string[] headingSplit = mEventTableDefectString.Split( ' ' );
                
                // A long heading with no space is measured whole, because it cannot wrap.
                if( headingSplit.Length > 1 ) {
                    foreach( string item in headingSplit ) {
                        xSize = mGrfx.MeasureString( item, mTableEventValueFont, xFormat );
                        layout.DefectSize.Width = Math.Max( layout.DefectSize.Width, xSize.Width );
                        layout.DefectSize.Height = xSize.Height;
                    }
                }
                else {
                    // Without a space there is no break point, so the full string sets the width.
                    layout.DefectSize = mGrfx.MeasureString( mEventTableDefectString, mTableEventValueFont, xFormat );
                }
            }
            else {
                layout.DefectSize = mGrfx.MeasureString( mEventTableDefectString, mTableEventValueFont, xFormat );
            }

            // The defect heading's height raises the shared heading height like the others.
            height = Math.Max( height, layout.DefectSize.Height );

            // The sensitivity heading (or "Dimension" for one product) is measured on one line.
            layout.SensitivitySize = mGrfx.MeasureString( mEventTableSensitivityString, mTableEventValueFont, xFormat );
            height = Math.Max( height, layout.SensitivitySize.Height );

            {
                // The image heading follows the same long-text rule as the defect heading.
                if( mEventTableDefectImageString.Length > 13 ) {
                    string[] headingSplit = mEventTableDefectImageString.Split( ' ' );
                    
                    if( headingSplit.Length > 1 ) {
                        foreach( string item in headingSplit ) {
                            xSize = mGrfx.MeasureString( item, mTableEventValueFont, xFormat );
                            layout.DefectImageSize.Width = Math.Max( layout.DefectImageSize.Width, xSize.Width );
                            layout.DefectImageSize.Height = xSize.Height;
                        }
                    }
                    else {
                        layout.DefectImageSize = mGrfx.MeasureString( mEventTableDefectImageString, mTableEventValueFont, xFormat );
                    }
                }
                else {
                    layout.DefectImageSize = mGrfx.MeasureString( mEventTableDefectImageString, mTableEventValueFont, xFormat );
                }

                // After this the heading height is final apart from padding.
                height = Math.Max( height, layout.DefectImageSize.Height );

                // now the row for the values
                layout.ValueMultiLineHeight = 0.0;
                // Two row heights are tracked: single-line rows, and three-line rows for ranges
                // and read/expected values.
                layout.ValueLineHeight = 0.0;
                
                // loop over all events, to size of cells
                {
                    {
                        {
                            // Repeats the product check so this method can be used without
                            // CreateEventTable.
                            bool isQCenter = false;
                            if( mDataSource.Report.ProductName.Equals( "QCenter", StringComparison.OrdinalIgnoreCase ) ) {
                                isQCenter = true;
                            }
                            // Iterates mEvents, the same sequence CreateEventTable draws, so every
                            // drawn value was measured here.
                            foreach( ReportEvent reportEvent in mEvents ) {
                                // Comment events never produce a row and are not measured.
                                if( reportEvent.Type == ReportEventType.Comment )
                                    continue;

                                // Master defects and defects with more than one flaw need a
                                // three-line distance cell (start, "=>", end), so
                                // ValueMultiLineHeight sums the three heights.
                                if( reportEvent.IsMasterDefect || (reportEvent.Defect != null && reportEvent.Defect.TotalFlaws > 1) ) {
                                    string number;
                            
                                    // Each distance value is measured with AddSpaceX on both
                                    // sides, matching the inset used when the range is drawn.
                                    number = distanceConverter.ToUserString( reportEvent.DistanceFromJobStart, "F2" );
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.DistanceFromJobStartSize.Width = Math.Max( layout.DistanceFromJobStartSize.Width, xSize.Width + 2 * mSettings.AddSpaceX );
                                    double newValueMultiLineHeight = xSize.Height;
                                    
                                    // The arrow line counts toward the width as well as the
                                    // height.
                                    number = "=>";
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.DistanceFromJobStartSize.Width = Math.Max( layout.DistanceFromJobStartSize.Width, xSize.Width + 2 * mSettings.AddSpaceX );
                                    newValueMultiLineHeight += xSize.Height;
                                    
                                    number = distanceConverter.ToUserString( reportEvent.EndDistanceFromJobStart, "F2" );
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.DistanceFromJobStartSize.Width = Math.Max( layout.DistanceFromJobStartSize.Width, xSize.Width + 2 * mSettings.AddSpaceX );
                                    newValueMultiLineHeight += xSize.Height;
                            
                                    // The multi-line height keeps the largest three-line sum seen
                                    // over all events.
                                    layout.ValueMultiLineHeight = Math.Max( layout.ValueMultiLineHeight, newValueMultiLineHeight );

                                    // The reel-end distances are measured the same way.
                                    number = distanceConverter.ToUserString( reportEvent.DistanceFromReelEnd, "F2" );
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.DistanceFromReelEndSize.Width = Math.Max( layout.DistanceFromReelEndSize.Width, xSize.Width + 2 * mSettings.AddSpaceX );
                                    newValueMultiLineHeight = xSize.Height;
                                    
                                    number = "=>";
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.DistanceFromJobStartSize.Width = Math.Max( layout.DistanceFromJobStartSize.Width, xSize.Width + 2 * mSettings.AddSpaceX );
                                    newValueMultiLineHeight += xSize.Height;
                                    
                                    number = distanceConverter.ToUserString( reportEvent.EndDistanceFromReelEnd, "F2" );
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.DistanceFromReelEndSize.Width = Math.Max( layout.DistanceFromReelEndSize.Width, xSize.Width + 2 * mSettings.AddSpaceX );
                                    newValueMultiLineHeight += xSize.Height;
                            
                                    layout.ValueMultiLineHeight = Math.Max( layout.ValueMultiLineHeight, newValueMultiLineHeight );
                                    
                                    // Row and repeat numbers are both measured, since the drawn
                                    // cell shows whichever one is non-negative.
                                    number = reportEvent.RowNumber.ToString();
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.RowLabelSize.Width = Math.Max( layout.RowLabelSize.Width, xSize.Width );

                                    number = reportEvent.RepeatNumber.ToString();
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.RowLabelSize.Width = Math.Max( layout.RowLabelSize.Width, xSize.Width );

                                    // The arrow and end row are measured with padding, for the
                                    // range form of the row cell.
                                    number = "=>";
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.RowLabelSize.Width = Math.Max( layout.RowLabelSize.Width, xSize.Width + 2 * mSettings.AddSpaceX );

                                    number = reportEvent.EndRowFromJobStart.ToString();
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.RowLabelSize.Width = Math.Max( layout.RowLabelSize.Width, xSize.Width + 2 * mSettings.AddSpaceX );
                                }
                                else {
                                    string number;

                                    // Single-line rows measure each value without padding; padding
                                    // is added once at the end.
                                    number = distanceConverter.ToUserString(reportEvent.DistanceFromJobStart, "F2");
                                    xSize = mGrfx.MeasureString(number, mEventValueFont, xFormat);
                                    layout.DistanceFromJobStartSize.Width = Math.Max(layout.DistanceFromJobStartSize.Width, xSize.Width);
                                    // The single-line height follows the tallest value text.
                                    layout.ValueLineHeight = Math.Max(layout.ValueLineHeight, xSize.Height);

                                    // Barcode, pattern-break, repeat-length and spectral defects
                                    // draw title, read value and expected value on separate lines,
                                    // so they reserve three text lines. Events of type Defect must
                                    // carry a non-null Defect here.
                                    if( reportEvent.Type == ReportEventType.Defect ) {
                                        if( reportEvent.Defect.DefectType == ReportDefectType.Barcode ||
                                            reportEvent.Defect.DefectType == ReportDefectType.PatternBreak ||
                                            reportEvent.Defect.DefectType == ReportDefectType.RepeatLengthMonitoring ||
                                            reportEvent.Defect.DefectType == ReportDefectType.Spectral ) {
                                            // Three times a single text line, e.g. 3 × 9 = 27
                                            // before padding.
                                            layout.ValueMultiLineHeight = Math.Max( layout.ValueMultiLineHeight, 3 * xSize.Height );
                                        }
                                    }

                                    // The reel-end distance uses the same converter and format as
                                    // the job-start distance.
                                    number = distanceConverter.ToUserString( reportEvent.DistanceFromReelEnd, "F2" );
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.DistanceFromReelEndSize.Width = Math.Max( layout.DistanceFromReelEndSize.Width, xSize.Width );
                                    layout.ValueLineHeight = Math.Max(layout.ValueLineHeight, xSize.Height);
                                    
                                    number = reportEvent.RowNumber.ToString();
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.RowLabelSize.Width = Math.Max(layout.RowLabelSize.Width, xSize.Width);
                                    layout.ValueLineHeight = Math.Max(layout.ValueLineHeight, xSize.Height);

                                    number = reportEvent.RepeatNumber.ToString();
                                    xSize = mGrfx.MeasureString( number, mEventValueFont, xFormat );
                                    layout.RowLabelSize.Width = Math.Max(layout.RowLabelSize.Width, xSize.Width);
                                    layout.ValueLineHeight = Math.Max(layout.ValueLineHeight, xSize.Height);
                                }
                                
                                string valueText;
                                XSize xSize2;

                                // Time uses the current culture's long time pattern, e.g. with
                                // seconds.
                                valueText = reportEvent.Time.ToLongTimeString();

                                xSize2 = mGrfx.MeasureString( valueText, mEventValueFont, xFormat );
                                layout.TimeSize.Width = Math.Max( layout.TimeSize.Width, xSize2.Width );
                                layout.ValueLineHeight = Math.Max( layout.ValueLineHeight, xSize2.Height );

                                // Defect events take their lane from the defect object; other
                                // events take it from the event.
                                if( reportEvent.Type == ReportEventType.Defect ) {
                                    // The defect is cast to ReportEvent to read its lane number.
                                    valueText = ((ReportEvent)reportEvent.Defect).LaneNumber.ToString();

                                    xSize2 = mGrfx.MeasureString( valueText, mEventValueFont, xFormat );
                                    layout.LaneSize.Width = Math.Max( layout.LaneSize.Width, xSize2.Width );
                                    layout.ValueLineHeight = Math.Max( layout.ValueLineHeight, xSize2.Height );
                            
                                    // The defect name and sensitivity cells are measured only for
                                    // the types not listed here; the listed types either show
                                    // read/expected lines across those columns or are left out of
                                    // this sizing.
                                    if( reportEvent.Defect.DefectType != ReportDefectType.Barcode && 
                                        reportEvent.Defect.DefectType != ReportDefectType.ImageOnly &&
                                        reportEvent.Defect.DefectType != ReportDefectType.PatternBreak &&
                                        reportEvent.Defect.DefectType != ReportDefectType.RepeatLengthMonitoring && 
                                        reportEvent.Defect.DefectType != ReportDefectType.Spectral ) {
                                        
                                        // The defect type name is looked up as a translation key.
                                        valueText = Language.Instance[reportEvent.Defect.DefectType.ToString()];
                                        
                                        // Names over 15 characters that contain spaces count only
                                        // their widest word, relying on the wrapping helper to
                                        // break them.
                                        if( valueText.Length > 15 ) {
                                            string[] headingSplit = valueText.Split( ' ' );
                                            if( headingSplit.Length > 1) {
                                                double oldXSizeWidth = 0;
                                    
                                                foreach( string item in headingSplit ) {
                                                    xSize2 = mGrfx.MeasureString( item, mEventValueFont, xFormat );
                                                    oldXSizeWidth = Math.Max( oldXSizeWidth, xSize2.Width );
                                                }
                                    
                                                xSize2.Width = oldXSizeWidth;
                                            }
                                            else {
                                                xSize2 = mGrfx.MeasureString( valueText, mEventValueFont, xFormat );
                                            }
                                        }
                                        else {
                                            xSize2 = mGrfx.MeasureString( valueText, mEventValueFont, xFormat );
                                        }

                                        // For one product the sensitivity column shows area and
                                        // contrast instead of tolerance level.
                                        if( isQCenter ) {
                                            layout.DefectSize.Width = Math.Max( layout.DefectSize.Width, xSize2.Width );
                                            layout.ValueLineHeight = Math.Max( layout.ValueLineHeight, xSize2.Height );

                                            // The area is multiplied by 0.0015500031 under the
                                            // imperial system and printed with four decimals and "
                                            // in²", otherwise with two decimals and " mm²", the
                                            // same as in DrawEventTableLine.
                                            double length = reportEvent.Defect.DefectSize;
                                            if( UnitSystem == UnitSystem.Imperial ) {
                                                length *= 0.0015500031;
                                                valueText = length.ToString( "f4" ) + " in²";
                                            }
                                            else {
                                                valueText = length.ToString( "f2" ) + " mm²";
                                            }

                                            xSize2 = mGrfx.MeasureString( valueText, mEventValueFont, xFormat );
                                            layout.SensitivitySize.Width = Math.Max(layout.SensitivitySize.Width, xSize2.Width);
                                            layout.ValueLineHeight = Math.Max( layout.ValueLineHeight, xSize2.Height );

                                            // In compact mode the contrast joins the area on one
                                            // line, e.g. "12.50 mm²  35%". Otherwise it is drawn
                                            // on its own line, so only the percentage is measured
                                            // here.
                                            if( mSettings.GenerateCompactDoc ) {
                                                valueText = valueText + @"  " + reportEvent.Defect.DefectContrast.ToString() + @"%";
                                            }
                                            else {
                                                int contrastValue = reportEvent.Defect.DefectContrast;
                                                valueText = contrastValue.ToString() + @"%";
                                            }
                                        }
                                        else {
                                            // Dimensions other than Undefined and Inside are
                                            // appended after " - ", and the combined width is
                                            // measured, as DrawEventTableLine draws them as one
                                            // text.
                                            if( (reportEvent.Defect.Dimension!=ReportDefectDimension.Undefined) && 
                                                (reportEvent.Defect.Dimension!=ReportDefectDimension.Inside)) {
                                                valueText = @" - " + Language.Instance[reportEvent.Defect.Dimension.ToString()];

                                                XSize size2 = mGrfx.MeasureString( valueText, mEventValueFont, xFormat );
                                                xSize2.Width += size2.Width;
                                                xSize2.Height = Math.Max( size2.Height, xSize2.Height );
                                            }
                                        
                                            // The defect column fits the widest name, with
                                            // dimension where present.
                                            layout.DefectSize.Width = Math.Max( layout.DefectSize.Width, xSize2.Width );
                                            layout.ValueLineHeight = Math.Max(layout.ValueLineHeight, xSize2.Height);

                                            // Tolerance level name plus run sensitivity. Example:
                                            // level "Medium" with RunSensitivity -5 in percent
                                            // gives "Medium  -5%"; 3 not in percent gives "Medium
                                            // + 3".
                                            valueText = Language.Instance[reportEvent.Defect.ToleranceLevel.ToString()];

                                            // ImageOnly defects show just the level name, matching
                                            // the drawing code.
                                            if( reportEvent.Defect.DefectType != ReportDefectType.ImageOnly ) {
                                                if( reportEvent.Defect.RunSensitivityInPerc )
                                                    valueText += reportEvent.Defect.RunSensitivity < 0 ? "  -" + (-reportEvent.Defect.RunSensitivity) + "%" : "  +" + reportEvent.Defect.RunSensitivity + "%";
                                                else
                                                    valueText += reportEvent.Defect.RunSensitivity < 0 ? " - " + (-reportEvent.Defect.RunSensitivity) : " + " + reportEvent.Defect.RunSensitivity;
                                            }
                                        }

                                        xSize2 = mGrfx.MeasureString( valueText, mEventValueFont, xFormat );
                                        layout.SensitivitySize.Width = Math.Max( layout.SensitivitySize.Width, xSize2.Width );
                                        layout.ValueLineHeight = Math.Max( layout.ValueLineHeight, xSize2.Height );
                                    }
                                }
                                else {
                                    // Non-defect events only size the lane column here.
                                    valueText = reportEvent.LaneNumber.ToString();

                                    xSize2 = mGrfx.MeasureString( valueText, mEventValueFont, xFormat );
                                    layout.LaneSize.Width = Math.Max( layout.LaneSize.Width, xSize2.Width );
                                    layout.ValueLineHeight = Math.Max( layout.ValueLineHeight, xSize2.Height );
                                }
                            }

                            // minimum cell sizes
                            layout.DefectImageSize.Width = Math.Max( layout.DefectImageSize.Width, mSettings.EventTableDefectImageSize.Width );
                            // The image column is at least the configured image width (50 by
                            // default). Outside compact mode rows are also at least the image
                            // height, so the picture fits.
                            if( !mSettings.GenerateCompactDoc ) {
                                layout.ValueLineHeight = Math.Max( layout.ValueLineHeight, mSettings.EventTableDefectImageSize.Height );
                                layout.ValueLineHeight += 2 * mSettings.AddSpaceY;
                                layout.ValueMultiLineHeight += 2 * mSettings.AddSpaceY;
                            }
                            else {
                                // Compact rows get only one AddSpaceY of padding instead of two.
                                layout.ValueLineHeight += mSettings.AddSpaceY;
                                layout.ValueMultiLineHeight += mSettings.AddSpaceY;
                            }
                            // All heading cells share one height: the tallest heading plus
                            // padding.
                            height += 2 * mSettings.AddSpaceY;
                            // Every column gets two AddSpaceX (6 points by default) of padding.
                            layout.DistanceFromJobStartSize.Width += 2 * mSettings.AddSpaceX;
                            layout.DistanceFromJobStartSize.Height = height;
                            layout.DistanceFromReelEndSize.Width += 2 * mSettings.AddSpaceX;
                            layout.DistanceFromReelEndSize.Height = height;
                            layout.RowLabelSize.Width += 2 * mSettings.AddSpaceX;
                            layout.RowLabelSize.Height = height;
                            layout.TimeSize.Width += 2 * mSettings.AddSpaceX;
                            layout.TimeSize.Height = height;
                            layout.LaneSize.Width += 2 * mSettings.AddSpaceX;
                            layout.LaneSize.Height = height;
                            layout.DefectSize.Width += 2 * mSettings.AddSpaceX;
                            layout.DefectSize.Height = height;
                            layout.SensitivitySize.Width += 2 * mSettings.AddSpaceX;
                            layout.SensitivitySize.Height = height;
                            layout.DefectImageSize.Width += 2 * mSettings.AddSpaceX;
                            layout.DefectImageSize.Height = height;

                            // currWidth is the natural width of the whole table before any
                            // stretching.
                            double currWidth = layout.DistanceFromJobStartSize.Width;
                            currWidth += layout.DistanceFromReelEndSize.Width;
                            currWidth += layout.RowLabelSize.Width;
                            currWidth += layout.TimeSize.Width;
                            currWidth += layout.LaneSize.Width;
                            currWidth += layout.DefectSize.Width;
                            currWidth += layout.SensitivitySize.Width;
                            currWidth += layout.DefectImageSize.Width;

                            // adjust width of row and pos column to width of table
                            double width = ( mPage.Width - mSettings.LeftMargin - mSettings.RightMargin ) - currWidth;
                            
                            // Spare page width is split into fifths: one each for the row,
                            // sensitivity and image columns and two for the defect column.
                            // Example: 100 spare points give +20, +40, +20 and +20. If the columns
                            // already exceed the page width nothing shrinks.
                            if( width > 0.0 ) {
                                double value = width / 5.0;
                                layout.RowLabelSize.Width += value;
                                layout.DefectSize.Width += 2.0 * value;
                                layout.SensitivitySize.Width += value;
                                layout.DefectImageSize.Width += value;  
                            }
                            // The single return sits at the end of the nested blocks, after all
                            // sizes are final.
                            return layout;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mit dieser Methode wird die Tabellenüberschrift der Ereignistabelle generiert.
        /// </summary>
        private void DrawEventTableHeading( EventTableLayout layout) {
            // Draws the column heading at the cursor; it is called at the start of each reel and
            // after each page break.
            XRect layoutRect;
            XStringFormat xFormat = new XStringFormat();

            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;

            // The event table starts at the left margin instead of being centred, since the spare
            // width was already given to the columns.
            double x = mSettings.LeftMargin;
            // height ends as the tallest heading cell, which is how far the cursor moves.
            double height = 0.0;

            // first column
            layoutRect = new XRect( x, mCurrentY, layout.DistanceFromJobStartSize.Width, layout.DistanceFromJobStartSize.Height );
            mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
            DrawString( mGrfx, mEventTableDistanceFromJobStartString, mTableEventValueFont, XBrushes.Black, layoutRect, xFormat );

            height = Math.Max( height, layout.DistanceFromJobStartSize.Height );
            x += layout.DistanceFromJobStartSize.Width;

            // second column
            layoutRect = new XRect( x, mCurrentY, layout.DistanceFromReelEndSize.Width, layout.DistanceFromReelEndSize.Height );
            mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
            DrawString( mGrfx, mEventTableDistanceFromReelEndString, mTableEventValueFont, XBrushes.Black, layoutRect, xFormat );

            height = Math.Max( height, layout.DistanceFromReelEndSize.Height );
            x += layout.DistanceFromReelEndSize.Width;
    
            // time column
            layoutRect = new XRect( x, mCurrentY, layout.TimeSize.Width, layout.TimeSize.Height );
            // The column order here (distances, time, row, lane, defect, sensitivity, image) must
            // match the order in which DrawEventTableLine advances x.
            mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
            DrawString( mGrfx, mEventTableTimeString, mTableEventValueFont, XBrushes.Black, layoutRect, xFormat );

            height = Math.Max( height, layout.TimeSize.Height );
            x += layout.TimeSize.Width;
            
            // spur column
            layoutRect = new XRect( x, mCurrentY, layout.RowLabelSize.Width, layout.RowLabelSize.Height );
            mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
            DrawString( mGrfx, mEventTableRowString, mTableEventValueFont, XBrushes.Black, layoutRect, xFormat );

            height = Math.Max( height, layout.RowLabelSize.Height );
            x += layout.RowLabelSize.Width;
    
            // lane number column
            layoutRect = new XRect( x, mCurrentY, layout.LaneSize.Width, layout.LaneSize.Height );
            mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
            DrawString( mGrfx, mEventTableLaneString, mTableEventValueFont, XBrushes.Black, layoutRect, xFormat );

            height = Math.Max( height, layout.LaneSize.Height );
            x += layout.LaneSize.Width;
            
            // defect column
            layoutRect = new XRect( x, mCurrentY, layout.DefectSize.Width, layout.DefectSize.Height );
            mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
            DrawString( mGrfx, mEventTableDefectString, mTableEventValueFont, XBrushes.Black, layoutRect, xFormat );

            height = Math.Max( height, layout.DefectSize.Height );
            x += layout.DefectSize.Width;
                
            // sensitivity column
            layoutRect = new XRect( x, mCurrentY, layout.SensitivitySize.Width, layout.SensitivitySize.Height );
            mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
            DrawString( mGrfx, mEventTableSensitivityString, mTableEventValueFont, XBrushes.Black, layoutRect, xFormat );

            height = Math.Max( height, layout.SensitivitySize.Height );
            x += layout.SensitivitySize.Width;

            // defect image column
            layoutRect = new XRect( x, mCurrentY, layout.DefectImageSize.Width, layout.DefectImageSize.Height );
            mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
            DrawString( mGrfx, mEventTableDefectImageString, mTableEventValueFont, XBrushes.Black, layoutRect, xFormat );

            height = Math.Max( height, layout.DefectImageSize.Height );
            x += layout.DefectImageSize.Width;
            // The cursor moves below the heading row, ready for the first event row.
            mCurrentY += height;
        }

        /// <summary>
        /// Mit dieser Methode wird die Zeile in der Ereignistabelle für das gegebenen Ereignis generiert.
        /// </summary>
        private void DrawEventTableLine( EventTableLayout layout, ReportEvent evnt, bool isQCenter ) {
            // Comment events never get a row. With FilterDefectiveRange set, label-count and
            // density events are skipped as well.
            if( evnt.Type == ReportEventType.Comment || ( mDataSource.FilterDefectiveRange && (evnt.Type == ReportEventType.QuantityOfLabels || evnt.Type == ReportEventType.DefectDensity)) )
                return;

            // Inactive events are drawn in grey, active ones in black.
            XSolidBrush textColorBrush = XBrushes.Black;
            if( evnt.State == ReportEventState.Inactive )
                textColorBrush = XBrushes.Gray;

            // Distances are shown in metres with two decimals, as measured in the layout.
            IUnitConverter unitConverter = UnitConverters.Instance[UnitType.LengthMeter];

            double lineHeight;
            // In compact mode only range and read/expected rows get the tall height; outside
            // compact mode every row takes the larger of both heights, so all rows are equally
            // tall.
            if( mSettings.GenerateCompactDoc ) {
                if( evnt.IsMasterDefect || (evnt.Defect != null && evnt.Defect.TotalFlaws > 1) ||
                    (evnt.Type == ReportEventType.Defect && (evnt.Defect.DefectType == ReportDefectType.Barcode ||
                    evnt.Defect.DefectType == ReportDefectType.PatternBreak ||
                    evnt.Defect.DefectType == ReportDefectType.RepeatLengthMonitoring ||
                    evnt.Defect.DefectType == ReportDefectType.Spectral)) ) {
                    lineHeight = layout.ValueMultiLineHeight;
                }
                else {
                    lineHeight = layout.ValueLineHeight;
                }
            }
            else {
                // Outside compact mode the image minimum is already part of ValueLineHeight.
                lineHeight = Math.Max( layout.ValueLineHeight, layout.ValueMultiLineHeight );
            }

            // If the row would cross the bottom margin, a new page is started with a "Reel n"
            // marker at the top right and the column heading.
            if( mCurrentY + lineHeight >= mPage.Height - mSettings.BottomMargin ) {
                CreateNewPage();
                // Only continuation pages get this marker.
                DrawPageMarker(Language.Instance["Reel"] + " " + evnt.ReelNumber); 
                // The heading moves the cursor down, so the row is drawn below it.
                DrawEventTableHeading( layout );
            }
            
            // x moves right one column at a time; each branch must add exactly the widths it
            // draws.
            XRect layoutRect;
            XSize xSize2;
            double x = mSettings.LeftMargin;
            
            XStringFormat xFormat = new XStringFormat();
            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;

            // Defect events get their own cells; every other type goes to the generic branch at
            // the end.
            if( evnt.Type == ReportEventType.Defect ) {
                // Master defects show their distance as a start-to-end range in a single cell.
                if( evnt.IsMasterDefect ) {
                    XStringFormat xFormat2 = new XStringFormat();

                    // The cell border uses the full row height; only the text area is inset.
                    layoutRect = new XRect( x, mCurrentY, layout.DistanceFromJobStartSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                    // The inset is two AddSpaceX at the sides, and one or two AddSpaceY at top and
                    // bottom depending on compact mode.
                    if (mSettings.GenerateCompactDoc) {
                        layoutRect.Inflate(-2 * mSettings.AddSpaceX, -mSettings.AddSpaceY);
                    } else {
                        layoutRect.Inflate(-2 * mSettings.AddSpaceX, -2 * mSettings.AddSpaceY);
                    }

                    string startText = unitConverter.ToUserString(evnt.DistanceFromJobStart, "F2");
                    string arrow = "=>";
                    string endText = unitConverter.ToUserString(evnt.EndDistanceFromJobStart, "F2");

                    xFormat2.Alignment = XStringAlignment.Near;
                    xFormat2.LineAlignment = XLineAlignment.Near;
                    // Start at top left, arrow in the middle and end at bottom right inside the
                    // one cell, giving three visual lines.
                    DrawString( mGrfx, startText, mEventValueFont, textColorBrush, layoutRect, xFormat2 );

                    xFormat2.Alignment    = XStringAlignment.Center;
                    xFormat2.LineAlignment   = XLineAlignment.Center;
                    // Center on both axes places the arrow between the start and end values.
                    DrawString( mGrfx, arrow, mEventValueFont, textColorBrush, layoutRect, xFormat2 );

                    xFormat2.Alignment    = XStringAlignment.Far;
                    xFormat2.LineAlignment   = XLineAlignment.Far;
                    // The end value is right- and bottom-aligned so it does not overlap the start
                    // value.
                    DrawString( mGrfx, endText, mEventValueFont, textColorBrush, layoutRect, xFormat2 );
                    x += layout.DistanceFromJobStartSize.Width;

                    // The reel-end range is drawn the same way in the next column.
                    layoutRect = new XRect( x, mCurrentY, layout.DistanceFromReelEndSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                    if ( mSettings.GenerateCompactDoc ) {
                        layoutRect.Inflate(-2 * mSettings.AddSpaceX, -mSettings.AddSpaceY);
                    } else {
                        layoutRect.Inflate(-2 * mSettings.AddSpaceX, -2 * mSettings.AddSpaceY);
                    }

                    startText = unitConverter.ToUserString(evnt.DistanceFromReelEnd, "F2");
                    arrow = "=>";
                    endText = unitConverter.ToUserString(evnt.EndDistanceFromReelEnd, "F2");

                    xFormat2.Alignment    = XStringAlignment.Near;
                    xFormat2.LineAlignment   = XLineAlignment.Near;
                    DrawString( mGrfx, startText, mEventValueFont, textColorBrush, layoutRect, xFormat2 );

                    xFormat2.Alignment    = XStringAlignment.Center;
                    xFormat2.LineAlignment   = XLineAlignment.Center;
                    DrawString( mGrfx, arrow, mEventValueFont, textColorBrush, layoutRect, xFormat2 );

                    xFormat2.Alignment    = XStringAlignment.Far;
                    xFormat2.LineAlignment   = XLineAlignment.Far;
                    DrawString( mGrfx, endText, mEventValueFont, textColorBrush, layoutRect, xFormat2 );
                    x += layout.DistanceFromReelEndSize.Width;
                }
                else { 
                    // Non-master defects show single distances, centred.
                    string distanceText = unitConverter.ToUserString( evnt.DistanceFromJobStart, "F2" );
                    layoutRect = new XRect( x, mCurrentY, layout.DistanceFromJobStartSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                    // The text area is inset by one AddSpaceX and one AddSpaceY.
                    layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                    DrawString( mGrfx, distanceText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                    x += layout.DistanceFromJobStartSize.Width;

                    distanceText = unitConverter.ToUserString( evnt.DistanceFromReelEnd, "F2" );
                    layoutRect = new XRect( x, mCurrentY, layout.DistanceFromReelEndSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                    layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                    DrawString( mGrfx, distanceText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                    x += layout.DistanceFromReelEndSize.Width;
                }

                // time
                string cellText = evnt.Time.ToLongTimeString();

                // The time cell is the same for master and non-master defects.
                layoutRect = new XRect( x, mCurrentY, layout.TimeSize.Width, lineHeight );
                mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );

                DrawString( mGrfx, cellText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                x += layout.TimeSize.Width;
                

                // Master defects show the row or repeat range in the row column, laid out like the
                // distance ranges.
                if( evnt.IsMasterDefect ) {

                    // Spur
                    XStringFormat xFormat2 = new XStringFormat();

                    // The row-range cell uses the same inset as the distance ranges.
                    layoutRect = new XRect( x, mCurrentY, layout.RowLabelSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                    
                    // Compact rows are shorter, so the vertical inset is halved.
                    if ( mSettings.GenerateCompactDoc ) {
                        layoutRect.Inflate( -2 * mSettings.AddSpaceX, -mSettings.AddSpaceY );
                    } 
                    else {
                        layoutRect.Inflate( -2 * mSettings.AddSpaceX, -2 * mSettings.AddSpaceY );
                    }

                    string startText;
                    string endText;
                    // A row number wins over a repeat number. Negative values mean absent; if both
                    // are negative the side is empty.
                    if (evnt.RowNumber >= 0)
                    {
                        startText = evnt.RowNumber.ToString();
                    }
                    else if (evnt.RepeatNumber >= 0)
                    {
                        startText = evnt.RepeatNumber.ToString();
                    }
                    else
                    {
                        startText = "";
                    }
                    // The end side uses the same rule with the end row and end repeat numbers.
                    if (evnt.EndRowFromJobStart >= 0)
                    {
                        endText = evnt.EndRowFromJobStart.ToString();
                    }
                    else if (evnt.EndRepeatFromJobStart >= 0)
                    {
                        endText = evnt.EndRepeatFromJobStart.ToString();
                    }
                    else
                    {
                        endText = "";
                    }
                    string arrow;

                    // The arrow is shown only when at least one side has a number.
                    if( startText.Length > 0 || endText.Length > 0 )
                        arrow = "=>";
                    else
                        arrow = "";

                    xFormat2.Alignment    = XStringAlignment.Near;
                    xFormat2.LineAlignment   = XLineAlignment.Near;
                    // The three parts use the same top-left, centre and bottom-right placement as
                    // the distance ranges.
                    DrawString( mGrfx, startText, mEventValueFont, textColorBrush, layoutRect, xFormat2 );
                    
                    xFormat2.Alignment    = XStringAlignment.Center;
                    xFormat2.LineAlignment   = XLineAlignment.Center;
                    DrawString( mGrfx, arrow, mEventValueFont, textColorBrush, layoutRect, xFormat2 );
                    
                    xFormat2.Alignment    = XStringAlignment.Far;
                    xFormat2.LineAlignment   = XLineAlignment.Far;
                    DrawString( mGrfx, endText, mEventValueFont, textColorBrush, layoutRect, xFormat2 );

                }
                else {
                    // Non-master defects show a single row or repeat number, or nothing.
                    layoutRect = new XRect( x, mCurrentY, layout.RowLabelSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                    layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                    // The same row-before-repeat rule as for the range.
                    if (evnt.RowNumber >= 0)
                    {
                        DrawString( mGrfx, evnt.RowNumber.ToString(), mEventValueFont, textColorBrush, layoutRect, xFormat );
                    }
                    else if (evnt.RepeatNumber >= 0)
                    {
                        DrawString( mGrfx, evnt.RepeatNumber.ToString(), mEventValueFont, textColorBrush, layoutRect, xFormat );
                    }
                    else
                    {
                        DrawString( mGrfx, "", mEventValueFont, textColorBrush, layoutRect, xFormat );
                    }
                }
                // The row column is advanced whichever form was drawn.
                x += layout.RowLabelSize.Width;

                // Repeat-length rows have no lane cell; their info cell below widens over the
                // lane, defect, sensitivity and image columns instead. All other defects draw the
                // lane taken from the defect object.
                if( evnt.Defect.DefectType != ReportDefectType.RepeatLengthMonitoring ) {
                    
                    // lane number
                    string laneText = ((ReportEvent)evnt.Defect).LaneNumber.ToString();

                    layoutRect = new XRect( x, mCurrentY, layout.LaneSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                    layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                    
                    DrawString( mGrfx, laneText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                    x += layout.LaneSize.Width;
                }

                // infoText is filled only for spectral rows here, and later holds the count text
                // for master rows.
                string infoText = "";
                // These four types replace the defect and sensitivity cells with a title line, a
                // read line and an expected line.
                if( evnt.Defect.DefectType == ReportDefectType.Barcode ||
                    evnt.Defect.DefectType == ReportDefectType.PatternBreak ||
                    evnt.Defect.DefectType == ReportDefectType.RepeatLengthMonitoring ||
                    evnt.Defect.DefectType == ReportDefectType.Spectral ) {
                    
                    // "****" remains when the info text is empty or has too few parts.
                    string expectedValue = "****";
                    string readValue = "****";
                    double cellWidth;

                    // Repeat-length rows also cover the lane and image columns, because they draw
                    // neither.
                    if( evnt.Defect.DefectType == ReportDefectType.RepeatLengthMonitoring )
                        cellWidth = layout.DefectSize.Width + layout.LaneSize.Width + layout.SensitivitySize.Width + layout.DefectImageSize.Width;
                    else
                        cellWidth = layout.DefectSize.Width + layout.SensitivitySize.Width;

                    // One bordered cell spans the whole combined width.
                    layoutRect = new XRect( x, mCurrentY, cellWidth, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                    // The title is the translated defect type followed by a colon.
                    cellText = Language.Instance[evnt.Defect.DefectType.ToString()] + @":";

                    // Parsing is attempted only when the event carries info text.
                    if( evnt.Info.Length > 0 ) {
                        // Numbers inside the info text are parsed with en-US rules.
                        IFormatProvider formatProvider = CultureInfo.GetCultureInfo( "en-us" );

                        string[] infoParts;
                        // Pattern-break info is split at commas into exactly two parts. In each
                        // part, the text up to the first space found from index 1 is taken as a
                        // label and the rest as a value, filling five slots with read at [1] and
                        // expected at [4].
                        if( evnt.Defect.DefectType == ReportDefectType.PatternBreak ) {
                            string[] patternParts = evnt.Info.Split( ','.ToString().ToCharArray() );
                        
                            // Any other number of parts leaves a single empty slot, so the "****"
                            // values stay.
                            if( patternParts.Length == 2 ) {
                                string[] splitParts = new string[5];
                                int spaceIndex = patternParts[0].IndexOf( ' ', 1 );
                                splitParts[0] = patternParts[0].Substring( 0, spaceIndex );
                                splitParts[1] = patternParts[0].Substring( spaceIndex + 1, patternParts[0].Length - spaceIndex - 1 );
                                splitParts[2] = " ";
                                spaceIndex = patternParts[1].IndexOf( ' ', 1 );
                                splitParts[3] = patternParts[1].Substring( 1, spaceIndex );
                                splitParts[4] = patternParts[1].Substring( spaceIndex + 1, patternParts[1].Length - spaceIndex - 1 );
                                infoParts = splitParts;
                            }
                            else {
                                // With one slot the length check below fails and nothing is
                                // overwritten.
                                infoParts = new string[] { "" };
                            }
                        }
                        else {
                            // Other types split at both spaces and commas.
                            infoParts = evnt.Info.Split(new char[] { ' ', ',' });
                        }

                        // Barcode and pattern-break rows need at least five parts: read from [1],
                        // expected from [4].
                        if( evnt.Defect.DefectType == ReportDefectType.Barcode ||
                            evnt.Defect.DefectType == ReportDefectType.PatternBreak ) {
                            if( infoParts.Length >= 5 ) {
                                readValue = infoParts[1];
                                expectedValue = infoParts[4];
                                if( evnt.Defect.DefectType == ReportDefectType.PatternBreak) {
                                    // Pattern values longer than 27 characters are cut to 27 plus
                                    // "...", so a 30-character value prints as 27 characters and
                                    // an ellipsis.
                                    if( readValue.Length > 27 ) {
                                        readValue = readValue.Substring( 0, 27 ) + "...";
                                    }
                                    if( expectedValue.Length > 27 ) {
                                        expectedValue = expectedValue.Substring( 0, 27 ) + "...";
                                    }
                                }
                            }
                        }
                        else if( evnt.Defect.DefectType == ReportDefectType.Spectral ) {
                            // Spectral info needs at least 18 parts: delta from [1], level from
                            // [3], current values from [6], [8] and [10], reference values from
                            // [13], [15] and [17].
                            if( infoParts.Length >= 18 ) {
                                double deltaE;
                                // Every parse falls back to 0.0 when it fails, so a malformed part
                                // prints as 0.0 instead of stopping the export.
                                try
                                {
                                    deltaE = Convert.ToDouble( infoParts[1].Substring( 0, infoParts[1].Length ), formatProvider );
                                }
                                catch
                                {
                                    deltaE = 0.0;
                                }

                                double delteELevel;
                                try
                                {
                                    delteELevel = Convert.ToDouble( infoParts[3].Substring( 0, infoParts[3].Length ), formatProvider );
                                }
                                catch
                                {
                                    delteELevel = 0.0;
                                }

                                // Builds text like " DeltaE = 2.35  A-Level = 3.0" from translated
                                // labels; it appears next to the title.
                                infoText = " " + Language.Instance["DeltaE"] +" = ";
                                infoText = infoText + deltaE.ToString( "f2" ) + " ";
                                infoText = infoText + " " + Language.Instance["A-Level"]+" = ";
                                infoText += delteELevel.ToString( "f1" );

                                // The same three variables are reused for the current values and
                                // then for the reference values.
                                double lValue;
                                double aValue;
                                double bValue;
                                try
                                {
                                    lValue = Convert.ToDouble( infoParts[6].Substring( 0, infoParts[6].Length ), formatProvider );
                                }
                                catch
                                {
                                    lValue = 0.0;
                                }
                                try
                                {
                                    aValue = Convert.ToDouble( infoParts[8].Substring( 0, infoParts[8].Length ), formatProvider );
                                }
                                catch
                                {
                                    aValue = 0.0;
                                }
                                try
                                {
                                    bValue = Convert.ToDouble( infoParts[10].Substring( 0, infoParts[10].Length ), formatProvider );
                                }
                                catch
                                {
                                    bValue = 0.0;
                                }
                                // The current values are printed as "L*=… a*=… b*=…" with one
                                // decimal each.
                                readValue = "L*=" + lValue.ToString("f1");
                                readValue = readValue + " a*=" + aValue.ToString("f1");
                                readValue = readValue + " b*=" + bValue.ToString("f1");

                                // The reference values are parsed from the second group of parts.
                                try
                                {
                                    lValue = Convert.ToDouble( infoParts[13].Substring( 0, infoParts[13].Length ), formatProvider );
                                }
                                catch
                                {
                                    lValue = 0.0;
                                }
                                try
                                {
                                    aValue = Convert.ToDouble( infoParts[15].Substring( 0, infoParts[15].Length ), formatProvider );
                                }
                                catch
                                {
                                    aValue = 0.0;
                                }
                                try
                                {
                                    bValue = Convert.ToDouble( infoParts[17].Substring( 0, infoParts[17].Length ), formatProvider );
                                }
                                catch
                                {
                                    bValue = 0.0;
                                }
                                // The reference line uses the same form as the read line.
                                expectedValue = "L*=" + lValue.ToString("f1");
                                expectedValue = expectedValue + " a*=" + aValue.ToString("f1");
                                expectedValue = expectedValue + " b*=" + bValue.ToString("f1");
                            }
                        }
                        else
                        {
                            // Repeat-length info needs at least seven parts. Parts [3] and [6]
                            // lose their last two characters before parsing, and part [1] is
                            // appended after the read distance.
                            if( infoParts.Length >= 7 ) {
                                double readDistance;
                                double expectedDistance;
                                // A failed parse gives 0.0 for that distance.
                                try {
                                    readDistance = Convert.ToDouble( infoParts[3].Substring( 0, infoParts[3].Length - 2 ), formatProvider );
                                }
                                catch {
                                    readDistance = 0.0;
                                }
                                try {
                                    expectedDistance = Convert.ToDouble( infoParts[6].Substring( 0, infoParts[6].Length - 2 ), formatProvider );
                                }
                                catch {
                                    expectedDistance = 0.0;
                                }

                                // Metric shows the numbers with two decimals and " mm".
                                if( UnitSystem == UnitSystem.Metric ) {
                                    readValue = readDistance.ToString( "f2" ) + " mm = " + infoParts[1];
                                    expectedValue = expectedDistance.ToString( "f2" ) + " mm";
                                }
                                else {
                                    // Imperial passes the value through the millimetre converter's
                                    // ToUser, divides by 1000 and prints " inch".
                                    readDistance = UnitConverters.Instance[UnitType.LengthMilliMeter].ToUser( readDistance ) / 1000.0;
                                    expectedDistance = UnitConverters.Instance[UnitType.LengthMilliMeter].ToUser( expectedDistance ) / 1000.0;
                                    readValue = readDistance.ToString( "f2" ) + " inch = " + infoParts[1];
                                    expectedValue = expectedDistance.ToString( "f2" ) + " inch";
                                }
                            }
                        }
                    }
                    // Alignment on this format is changed several times below, so each draw call
                    // sets what it needs first.
                    XStringFormat xFormat2 = new XStringFormat();
                    xFormat2.Alignment    = XStringAlignment.Center;
                    xFormat2.LineAlignment   = XLineAlignment.Center;

                    XFont font;
                    // Pattern-break, spectral and master rows use a fixed 7-point regular font
                    // with Unicode encoding, created for each row; all others use the event value
                    // font.
                    if( evnt.Defect.DefectType == ReportDefectType.PatternBreak || evnt.Defect.DefectType == ReportDefectType.Spectral || evnt.IsMasterDefect ) {
                        XPdfFontOptions options = new XPdfFontOptions( PdfFontEncoding.Unicode, PdfFontEmbedding.Default );
                        // This font does not follow Settings, so it stays 7 points even outside
                        // compact mode.
                        font = new XFont( "Arial Unicode MS", 7.0, ToXFontStyle( System.Drawing.FontStyle.Regular ), options );
                    }
                    else {
                        font = mEventValueFont;
                    }

                    // The read label depends on the type: the barcode label, the spectral
                    // "current" label, or the deviation label for repeat length.
                    string readLabel;
                    if( evnt.Defect.DefectType == ReportDefectType.Barcode || evnt.Defect.DefectType == ReportDefectType.PatternBreak ) {
                        readLabel = mEventTableBarcodeReadString + @":";
                    }
                    else if( evnt.Defect.DefectType == ReportDefectType.Spectral ) {
                        readLabel = mEventTableSpectralReadString + @":  ";
                    }
                    else {
                        readLabel = mEventTableRepeatLengthReadString + @":";
                    }

                    // Spectral rows use the reference label; the others use "expected".
                    string expectedLabel;
                    if( evnt.Defect.DefectType == ReportDefectType.Spectral )
                    {
                        expectedLabel = mEventTableSpectralRefString + @":  ";
                    }
                    else
                    {
                        expectedLabel = mEventTableExpectedString + @":";
                    }
                    
                    // The label column fits the wider of the two labels and the value column the
                    // wider of the two values.
                    xSize2 = mGrfx.MeasureString( readLabel, font, xFormat2 );
                    double labelWidth = xSize2.Width;

                    xSize2 = mGrfx.MeasureString( expectedLabel, font, xFormat2 );
                    labelWidth = Math.Max( labelWidth, xSize2.Width );

                    // "****" placeholders are measured like real values.
                    xSize2 = mGrfx.MeasureString( readValue, font, xFormat2 );
                    double valueWidth = xSize2.Width;

                    xSize2 = mGrfx.MeasureString( expectedValue, font, xFormat2 );
                    valueWidth = Math.Max( valueWidth, xSize2.Width );

                    // Outside compact mode the vertical inset is three AddSpaceY, which pulls the
                    // three lines toward the middle.
                    if( mSettings.GenerateCompactDoc ) {
                        layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                    }
                    else {
                        layoutRect.Inflate( -mSettings.AddSpaceX, -( 3 * mSettings.AddSpaceY ) );
                    }

                    // The cell is split into a label part (right-aligned) and a value part. Half
                    // the spare width (cell minus labels minus values) is added to the label part
                    // to centre the pair. Example: cell 300, label 40 and value 100 give a label
                    // part of 40 + 80 = 120 and a value part of 180.
                    XRect layoutRectRef = new XRect( layoutRect.X, layoutRect.Y, labelWidth + ( ( cellWidth - ( labelWidth + valueWidth ) ) / 2.0 ), layoutRect.Height );
                    // The value part starts where the label part ends and takes the rest of the
                    // cell width.
                    XRect layoutRectVal = new XRect( layoutRectRef.Right, layoutRect.Y, cellWidth - layoutRectRef.Width, layoutRect.Height );
                    XRect layoutRectReport;

                    // Placement of the title: if it is wider than half the cell minus the label
                    // width, it gets a centred box over cell minus label width. Otherwise it is
                    // right-aligned to the label part, or to a narrower box when it is no wider
                    // than the labels.
                    xSize2 = mGrfx.MeasureString( cellText, font, xFormat2 );
                    // Example: cell 300 and label 40 give a limit of 110 points.
                    if( xSize2.Width > ( cellWidth / 2.0 ) - labelWidth ) {
                        layoutRectReport = new XRect( layoutRect.X, layoutRect.Y, cellWidth - labelWidth, layoutRect.Height );
                        xFormat2.Alignment = XStringAlignment.Center;
                    }
                    else {
                        // A title wider than the labels ends at the same edge as the labels.
                        if( xSize2.Width > labelWidth ) {
                            layoutRectReport = layoutRectRef;
                        }
                        else {
                            layoutRectReport = new XRect( layoutRect.X, layoutRect.Y, labelWidth / 2.0 + ( ( cellWidth - ( labelWidth + valueWidth ) ) / 2.0 ), layoutRect.Height );
                        }

                        // Right alignment puts a short title flush against the value column.
                        xFormat2.Alignment    = XStringAlignment.Far;
                    }

                    // All three boxes lose AddSpaceX on each side, keeping text off the borders.
                    layoutRectReport.Inflate( -mSettings.AddSpaceX, 0.0 );
                    layoutRectRef.Inflate( -mSettings.AddSpaceX, 0.0 );
                    layoutRectVal.Inflate( -mSettings.AddSpaceX, 0.0 );

                    // For pattern breaks the title box keeps its left edge and becomes 30 points
                    // wider: Inflate adds 15 on both sides and Offset moves it 15 back to the
                    // right. The title is then left-aligned.
                    XRect layoutRectHeading = layoutRectReport;
                    if( evnt.Defect.DefectType == ReportDefectType.PatternBreak ) {

                        // Inflate(15, 0) moves X by -15 and adds 30 to the width; the Offset below
                        // moves X back by +15.
                        layoutRectHeading.Inflate( 15.0, 0.0 );
                        layoutRectHeading.Offset( 15.0, 0.0 );
                        xFormat2.Alignment = XStringAlignment.Near;
                    }
                    // The title goes on the top line of the cell.
                    xFormat2.LineAlignment   = XLineAlignment.Near;

                    // Master and spectral rows show the title right-aligned up to the end of the
                    // label part. If the title is wider than that, its box grows and the info text
                    // box moves right by the same amount.
                    if( evnt.IsMasterDefect || evnt.Defect.DefectType == ReportDefectType.Spectral ) {
                        double newX = layoutRectVal.Left;
                        double newWidth = layoutRectVal.Width;
                        // headingWidth runs from the cell's left edge to the end of the label
                        // part.
                        double headingWidth = layoutRectRef.Right - layoutRect.X;
                        if( headingWidth < xSize2.Width ) {
                            newX += ( xSize2.Width - headingWidth );
                            newWidth -= ( xSize2.Width - headingWidth );
                            headingWidth = xSize2.Width;
                        }
                    
                        // The title box starts at the cell's left edge, so it can use the space
                        // before the labels.
                        XRect layoutRect2 = new XRect( layoutRect.X, layoutRectReport.Top, headingWidth, layoutRectReport.Height );
                        xFormat2.Alignment = XStringAlignment.Far;
                        DrawString( mGrfx, cellText, font, textColorBrush, layoutRect2, xFormat2 );
                        
                        // Master rows replace the info text with the duplicate count; spectral
                        // rows keep the delta text.
                        if( evnt.Defect.DefectType != ReportDefectType.Spectral ) {
                            infoText = "(" + Language.Instance["No. of defects:"] + " " + evnt.Defect.DuplicateCount + ")";
                        }

                        // The info text starts where the title box ends and is left-aligned.
                        XRect layoutRect3 = new XRect( newX, layoutRectReport.Top, newWidth, layoutRectRef.Height );
                        xFormat2.Alignment = XStringAlignment.Near;
                        DrawString( mGrfx, infoText, font, textColorBrush, layoutRect3, xFormat2 );
                        
                    }
                    else {
                        // Other rows draw the title in the event value font, not the fixed font.
                        DrawString( mGrfx, cellText, mEventValueFont, textColorBrush, layoutRectHeading, xFormat2 );
                    }

                    // The read label and value sit on the middle line, vertically centred.
                    xFormat2.LineAlignment = XLineAlignment.Center;
                    xFormat2.Alignment = XStringAlignment.Far;
                    DrawString( mGrfx, readLabel, font, textColorBrush, layoutRectRef, xFormat2 );

                    xFormat2.Alignment    = XStringAlignment.Near;
                    DrawString( mGrfx, readValue, font, textColorBrush, layoutRectVal, xFormat2 );

                    // The expected label and value go on the bottom line.
                    xFormat2.LineAlignment   = XLineAlignment.Far;
                    xFormat2.Alignment    = XStringAlignment.Far;
                    DrawString( mGrfx, expectedLabel, font, textColorBrush, layoutRectRef, xFormat2 );

                    xFormat2.Alignment    = XStringAlignment.Near;
                    DrawString( mGrfx, expectedValue, font, textColorBrush, layoutRectVal, xFormat2 );

                    // The info cell covers several columns, so x skips the whole cell width.
                    x += cellWidth;

                }
                else {
                    // Defect
                    if( evnt.Defect.Dimension == ReportDefectDimension.Undefined || 
                        evnt.Defect.Dimension == ReportDefectDimension.Inside ) {
                        // Plain defects show the translated type name, followed by " - " and the
                        // translated dimension when the dimension is neither Undefined nor Inside.
                        infoText = Language.Instance[evnt.Defect.DefectType.ToString()];
                    }
                    else {
                        // Matches the combined text measured in GetEventTableLayout.
                        infoText = Language.Instance[evnt.Defect.DefectType.ToString()] + @" - " + Language.Instance[evnt.Defect.Dimension.ToString()];
                    }
                    
                    // From here, defect and sensitivity cells are drawn separately, sized from the
                    // layout.
                    layoutRect = new XRect( x, mCurrentY, layout.DefectSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );

                    // Master defects and defects with several flaws show the name at the top and a
                    // count at the bottom of the cell.
                    if( evnt.IsMasterDefect || evnt.Defect.TotalFlaws > 1 ) {
                        if( mSettings.GenerateCompactDoc ) {
                            layoutRect.Inflate( -mSettings.AddSpaceX, -(2 * mSettings.AddSpaceY ) );
                        }
                        else {
                            layoutRect.Inflate( -mSettings.AddSpaceX, -( 3 * mSettings.AddSpaceY ) );
                        }
                        
                        XStringFormat xFormat2 = new XStringFormat();
                        xFormat2.Alignment    = XStringAlignment.Center;
                        xFormat2.LineAlignment   = XLineAlignment.Near;
                        DrawString( mGrfx, infoText, mEventValueFont, textColorBrush, layoutRect, xFormat2 );
                        
                        // The flaw count takes precedence over the duplicate count.
                        if(evnt.Defect.TotalFlaws > 1) {
                            // Fewer than 99 flaws prints the number; 99 or more prints a fixed
                            // text instead.
                            if(evnt.Defect.TotalFlaws < 99) {
                                infoText = "(" + Language.Instance["Other defects:"] + " " + evnt.Defect.TotalFlaws + ")";
                            }
                            else {
                                infoText = "(" + Language.Instance["Multiple other defects"] + ")";
                            }
                        }
                        else {
                            infoText = "(" + Language.Instance["No. of defects:"] + " " + evnt.Defect.DuplicateCount + ")";
                        }
                        
                        // Far alignment puts the count on the bottom line.
                        xFormat2.LineAlignment   = XLineAlignment.Far;
                        DrawString( mGrfx, infoText, mEventValueFont, textColorBrush, layoutRect, xFormat2 );
                    }
                    else {
                        // Single defects get one centred line.
                        layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                        DrawString( mGrfx, infoText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                    }
                    // The defect column is always followed by the sensitivity column on this path.
                    x += layout.DefectSize.Width;

                    // The sensitivity cell holds either area and contrast or tolerance and run
                    // sensitivity, depending on the product.
                    layoutRect = new XRect(x, mCurrentY, layout.SensitivitySize.Width, lineHeight);
                    mGrfx.DrawRectangle(mTableEventBorderPen, layoutRect);

                    // For one product this cell shows the defect area and contrast, as measured in
                    // the layout.
                    if( isQCenter ) {
                        double defectSize = evnt.Defect.DefectSize;

                        // Same conversion and decimals as the layout, so the measured width holds.
                        if( UnitSystem == UnitSystem.Imperial ) {
                            defectSize = defectSize * 0.0015500031;
                            infoText = defectSize.ToString( "f4" ) + " in²";
                        }
                        else {
                            infoText = defectSize.ToString( "f2" ) + " mm²";
                        }

                        // Compact mode puts area and contrast on one line.
                        if( mSettings.GenerateCompactDoc ) {
                            layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                            infoText = infoText + "  " + evnt.Defect.DefectContrast.ToString() + "%";
                            DrawString( mGrfx, infoText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                        }
                        else {
                            XStringFormat xFormat2 = new XStringFormat();
                            xFormat2.Alignment    = XStringAlignment.Center;
                            xFormat2.LineAlignment   = XLineAlignment.Near;

                            // Otherwise area and contrast go on two lines, inset by four AddSpaceY
                            // (12 points by default) so they sit near the middle.
                            layoutRect.Inflate( -mSettings.AddSpaceX, -( 4 * mSettings.AddSpaceY ) );
                            DrawString( mGrfx, infoText, mEventValueFont, textColorBrush, layoutRect, xFormat2 );

                            // The contrast is printed as a whole number followed by "%".
                            infoText = evnt.Defect.DefectContrast.ToString() + "%";
                            xFormat2.LineAlignment   = XLineAlignment.Far;
                            DrawString( mGrfx, infoText, mEventValueFont, textColorBrush, layoutRect, xFormat2 );
                        }
                    }
                    else {
                        // Other products show the tolerance level name with a signed run
                        // sensitivity, as in the layout.
                        infoText = Language.Instance[evnt.Defect.ToleranceLevel.ToString()];

                        // ImageOnly defects show only the level name.
                        if( evnt.Defect.DefectType != ReportDefectType.ImageOnly ) {
                            if( evnt.Defect.RunSensitivityInPerc )
                                infoText += evnt.Defect.RunSensitivity < 0 ? "  -" + (-evnt.Defect.RunSensitivity) + "%" : "  +" + evnt.Defect.RunSensitivity + "%";
                            else
                                infoText += evnt.Defect.RunSensitivity < 0 ? " - " + (-evnt.Defect.RunSensitivity) : " + " + evnt.Defect.RunSensitivity;
                        }
                        
                        // The text area is inset by one AddSpaceX and one AddSpaceY.
                        layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                        DrawString( mGrfx, infoText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                    }
                    x += layout.SensitivitySize.Width;
                }

                // DefectImage
                if( evnt.Defect.DefectType != ReportDefectType.RepeatLengthMonitoring ) {
                    // The image cell border is drawn even when there is no image or the document
                    // is compact.
                    layoutRect = new XRect( x, mCurrentY, layout.DefectImageSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );

                    // Images are fetched only outside compact mode, one per row, and disposed
                    // after drawing.
                    if( !mSettings.GenerateCompactDoc ) {
                        // GetDefectImage may return null; the cell then stays empty.
                        Bitmap defectImage = mDataSource.GetDefectImage( evnt.Defect );
                        
                        if( defectImage != null ) {
                            XImage xImage = PdfSharpAdapter.ToXImage( defectImage );
                            double imageWidth = xImage.PointWidth;
                            double imageHeight = xImage.PointHeight;
                            // scale is width divided by height and keeps the aspect ratio in both
                            // steps below.
                            double scale = imageWidth / imageHeight;

                            // Example: a 100×40 image with a 50-point limit becomes 50×20. If the
                            // row then leaves less than 20 points inside the padding, the height
                            // is reduced again and the width recomputed.
                            if( imageWidth > mSettings.EventTableDefectImageSize.Width ) {
                                imageWidth = mSettings.EventTableDefectImageSize.Width;
                                imageHeight = imageWidth / scale;
                            }

                            // The height limit is the row height minus two AddSpaceY.
                            if( imageHeight > ( lineHeight - ( 2.0 * mSettings.AddSpaceY ) ) ) {
                                imageHeight = lineHeight - ( 2.0 * mSettings.AddSpaceY );
                                imageWidth = imageHeight * scale;
                            }

                            // The scaled image is centred horizontally and vertically in its cell.
                            layoutRect.X = x + ( layout.DefectImageSize.Width - imageWidth ) / 2.0;
                            layoutRect.Y = mCurrentY + ( ( lineHeight - imageHeight ) / 2.0 );
                            layoutRect.Width = imageWidth;
                            layoutRect.Height = imageHeight;

                            mGrfx.DrawImage( xImage, layoutRect );
                            // The bitmap is released as soon as it has been drawn.
                            defectImage.Dispose();
                        }
                    }
                }
            }
            else {
                // other event type
                string cellText = unitConverter.ToUserString( evnt.DistanceFromJobStart, "F2" );

                // Other event types show distances, time, an optional row cell, an optional lane
                // cell, a wide info cell and, for two types, an image.
                layoutRect = new XRect( x, mCurrentY, layout.DistanceFromJobStartSize.Width, lineHeight );
                mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                DrawString( mGrfx, cellText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                x += layout.DistanceFromJobStartSize.Width;

                cellText = unitConverter.ToUserString(evnt.DistanceFromReelEnd, "F2");
                
                layoutRect = new XRect( x, mCurrentY, layout.DistanceFromReelEndSize.Width, lineHeight );
                mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                DrawString( mGrfx, cellText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                x += layout.DistanceFromReelEndSize.Width;

                cellText = evnt.Time.ToLongTimeString();
                
                layoutRect = new XRect( x, mCurrentY, layout.TimeSize.Width, lineHeight );
                mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                DrawString( mGrfx, cellText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                x += layout.TimeSize.Width;

                // The info cell starts as defect plus sensitivity width and takes over every
                // column this event type does not draw, so each row fills the full table width.
                double infoWidth = layout.DefectSize.Width + layout.SensitivitySize.Width;

                // Label-count and density events have no row cell; their info cell takes that
                // width instead.
                if ( evnt.Type != ReportEventType.QuantityOfLabels && evnt.Type != ReportEventType.DefectDensity ) {
                    layoutRect = new XRect( x, mCurrentY, layout.RowLabelSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                    layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                    if (evnt.RowNumber >= 0)
                    {
                        DrawString( mGrfx, evnt.RowNumber.ToString(), mEventValueFont, textColorBrush, layoutRect, xFormat );
                    }
                    else if (evnt.RepeatNumber >= 0)
                    {
                        DrawString( mGrfx, evnt.RepeatNumber.ToString(), mEventValueFont, textColorBrush, layoutRect, xFormat );
                    }
                    else
                    {
                        DrawString( mGrfx, "", mEventValueFont, textColorBrush, layoutRect, xFormat );
                    }

                    x += layout.RowLabelSize.Width;
                }
                else {
                    // Folding the row width into the info cell keeps the right edge aligned.
                    infoWidth += layout.RowLabelSize.Width;
                }

                // Only these four types show a lane number.
                if ( evnt.Type == ReportEventType.Clipping || evnt.Type == ReportEventType.Scratch || evnt.Type == ReportEventType.Remark ||  evnt.Type == ReportEventType.ColorCheck ) {
                    cellText = evnt.LaneNumber.ToString();

                    layoutRect = new XRect( x, mCurrentY, layout.LaneSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );
                    layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                    DrawString( mGrfx, cellText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                    x += layout.LaneSize.Width;

                    // Scratch and remark events fold the image column into the info cell; clipping
                    // and colour-check events keep it for their image.
                    if( evnt.Type != ReportEventType.Clipping && evnt.Type != ReportEventType.ColorCheck)
                        infoWidth += layout.DefectImageSize.Width;
                }
                else {
                    // Types without a lane cell fold both lane and image columns into the info
                    // cell.
                    infoWidth += layout.LaneSize.Width + layout.DefectImageSize.Width;
                }

                // The wide info cell starts right after the last drawn column.
                layoutRect = new XRect( x, mCurrentY, infoWidth, lineHeight );
                mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );

                // Translated type name, plus ": " and the info text passed through Language with a
                // second argument of true when info is present.
                cellText = Language.Instance[evnt.Type.ToString()];

                // An empty info string adds nothing.
                if( evnt.Info != "" )
                    cellText = cellText + ": " + Language.Instance[evnt.Info, true];

                layoutRect.Inflate( -mSettings.AddSpaceX, -mSettings.AddSpaceY );
                DrawString( mGrfx, cellText, mEventValueFont, textColorBrush, layoutRect, xFormat );
                x += infoWidth;

                // Only clipping and colour-check events draw an image cell after the info cell.
                if ( evnt.Type == ReportEventType.Clipping || evnt.Type == ReportEventType.ColorCheck) {
                    layoutRect = new XRect( x, mCurrentY, layout.DefectImageSize.Width, lineHeight );
                    mGrfx.DrawRectangle( mTableEventBorderPen, layoutRect );

                    if( !mSettings.GenerateCompactDoc ) {
                        // Event images go through GetEventImage and the same scaling as defect
                        // images.
                        Bitmap eventImage = mDataSource.GetEventImage( evnt );

                        if( eventImage != null ) {
                            XImage xImage = PdfSharpAdapter.ToXImage( eventImage );
                            double imageWidth = xImage.PointWidth;
                            double imageHeight = xImage.PointHeight;
                            double scale = imageWidth / imageHeight;

                            if( imageWidth > mSettings.EventTableDefectImageSize.Width ) {
                                imageWidth = mSettings.EventTableDefectImageSize.Width;
                                imageHeight = imageWidth / scale;
                            }

                            // The image must fit inside the row minus the vertical padding.
                            if( imageHeight > ( lineHeight - ( 2 * mSettings.AddSpaceY ) ) ) {
                                imageHeight = lineHeight - ( 2 * mSettings.AddSpaceY );
                                imageWidth = imageHeight * scale;
                            }

                            layoutRect.X = x + ( layout.DefectImageSize.Width - imageWidth ) / 2.0;
                            layoutRect.Y = mCurrentY + ( ( lineHeight - imageHeight ) / 2.0 );
                            layoutRect.Width = imageWidth;
                            layoutRect.Height = imageHeight;
                            mGrfx.DrawImage( xImage, layoutRect );
                            eventImage.Dispose();
                        }
                    }
                }
            }

            // Each drawn row moves the cursor down by the height chosen at the top of the method.
            mCurrentY += lineHeight;
        }

        /// <summary>
        /// Mit dieser Methode werden die Seitenzähler generiert.
        /// </summary>
        private void AddPageNumbers() {
            // Runs after all content is drawn, so pageCount is final and every page gets "n /
            // total".
            int pageCounter = 1;
            int pageCount = mDocument.PageCount;
            
            // Each page gets a fresh XGraphics, and the footer is drawn on top of the content
            // already there.
            foreach( PdfPage page in mDocument.Pages ) {
                mPage = page;
                // The graphics object of the last drawn page is released before revisiting page
                // one.
                if( mGrfx != null )
                    mGrfx.Dispose();
                
                // mPage is updated too, because DrawPageNumber reads its width and height.
                mGrfx = XGraphics.FromPdfPage(mPage);
                // Numbers start at 1 and grow with each page in document order.
                DrawPageNumber( pageCounter++, pageCount );
            }
        }

        /// <summary>
        /// Mit dieser Methode werden die Aufzählungstypen der Schriftfonts initialisiert.
        /// </summary>
        private XFontStyleEx ToXFontStyle(System.Drawing.FontStyle style) {
            // Each System.Drawing style flag is mapped to the matching PDFsharp flag, so
            // Bold|Italic becomes Bold|Italic; a style with no flags stays Regular.
            XFontStyleEx result = XFontStyleEx.Regular;

            // Flags are tested one at a time, so any combination of the four carries over.
            if( ( style & System.Drawing.FontStyle.Bold ) != 0 )
                result = result | XFontStyleEx.Bold;
            
            if( ( style & System.Drawing.FontStyle.Italic ) != 0 )
                result = result | XFontStyleEx.Italic;

            if( ( style & System.Drawing.FontStyle.Strikeout ) != 0 )
                result = result | XFontStyleEx.Strikeout;
            
            if( ( style & System.Drawing.FontStyle.Underline ) != 0 )
                result = result | XFontStyleEx.Underline;

            // Used for every font built in InitFonts and for the fixed 7-point event font.
            return result;
        }

        /// <summary>
        /// Scales a size down to fit maxSize while keeping its width-to-height ratio; it never
        /// enlarges. Height is capped first, then width, and both are rounded down. Example with
        /// limit 200×150: 400×300 becomes 200×150, and 1000×100 becomes 200×20.
        /// </summary>
        private System.Drawing.Size ShrinkSizeKeepingAspectRatio(System.Drawing.Size size, System.Drawing.Size maxSize) {
            double width = size.Width;
            double height = size.Height;
            double scale = width / height;

            // Capping the height first and then the width guarantees both limits hold after two
            // steps.
            if( height > maxSize.Height ) {
                height = maxSize.Height;
                width = scale * height;
            }

            // If the width still exceeds the limit after the height step, the height shrinks again
            // by the same ratio.
            if( width > maxSize.Width ) {
                width = maxSize.Width;
                height = width / scale;
            }
            
            // Floored to whole pixels for the integer Size, so the result can be one point smaller
            // than the exact ratio.
            width = Math.Floor(width);
            height = Math.Floor(height);

            return new System.Drawing.Size((int) width, (int) height);
        }
        /// <summary>
        /// Returns the larger width and the larger height of two sizes, as a bounding size for
        /// both.
        /// </summary>
        private XSize GetMaxSize(XSize size1, XSize size2) {
            double width = Math.Max(size1.Width, size2.Width);
            double height = Math.Max(size1.Height, size2.Height);
            return new XSize(width, height);
        }
        /// <summary>
        /// Width is the wider of the two and height the sum, for stacking rows: (100, 15) and (80,
        /// 15) give (100, 30).
        /// </summary>
        private XSize GetMaxWidthAndAccumulateHeight(XSize size1, XSize size2) {
            double width = Math.Max(size1.Width, size2.Width);
            double height = size1.Height + size2.Height;
            return new XSize(width, height);
        }

        /// <summary>
        /// Keeps the first width and takes the taller height.
        /// </summary>
        private XSize GetSizeWithMaximumHeight(XSize size1, XSize size2) {
            return new XSize(size1.Width, Math.Max(size1.Height, size2.Height));
        }

        /// <summary>
        /// Draws text right-aligned to the right margin, TopToPageMarkerSpace below the top edge
        /// (10 by default), which is above the default top margin of 30.
        /// </summary>
        private void DrawPageMarker(string text) {
            XStringFormat xFormat = new XStringFormat();
            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;

            XSize xSize = mGrfx.MeasureString(text, mPageMarkerFont, xFormat);

            XRect layoutRect = new XRect();
            // The rectangle is exactly the text size, placed so the text ends at the right margin.
            layoutRect.X    = mPage.Width - mSettings.RightMargin - xSize.Width;
            // Measured from the page edge, not from TopMargin.
            layoutRect.Y    = mSettings.TopToPageMarkerSpace;
            layoutRect.Size = xSize;

            mGrfx.DrawString( text, mPageMarkerFont, XBrushes.Black, layoutRect, xFormat );
        }

        /// <summary>
        /// Draws "current / max" centred between the margins, TopToPageMarkerSpace above the bottom
        /// edge.
        /// </summary>
        private void DrawPageNumber(int current, int max) {
            XStringFormat xFormat = new XStringFormat();
            xFormat.Alignment    = XStringAlignment.Center;
            xFormat.LineAlignment   = XLineAlignment.Center;

            string pageNumber = current.ToString() + " / " + max.ToString();
            XSize xSize = mGrfx.MeasureString( pageNumber, mPageNumberFont, xFormat );

            XRect layoutRect = new XRect();
            // Centred in the width left between the margins after the text.
            layoutRect.X = mSettings.LeftMargin + ( ( mPage.Width - mSettings.LeftMargin - mSettings.RightMargin - xSize.Width ) / 2.0 );
            // The same distance as the top marker is reused for the footer, measured from the
            // bottom edge.
            layoutRect.Y = mPage.Height - mSettings.TopToPageMarkerSpace - xSize.Height;
            layoutRect.Size = xSize;

            mGrfx.DrawString( pageNumber, mPageNumberFont, XBrushes.Black, layoutRect, xFormat );
        }

        /// <summary>
        /// Returns the width of the longest single word over all lines, i.e. the narrowest width
        /// the text can wrap to. Lines split at Environment.NewLine and words at single spaces.
        /// </summary>
        private double GetMinimumStringWidth( string text, XFont font ) {
            // Explicit line breaks in a translation count as separate lines.
            string[] heading = text.Split( new string[] { System.Environment.NewLine }, StringSplitOptions.None );
            double width = 0.0;
            foreach( string headingLine in heading ) {
                string[] headings = headingLine.Split( new string[] { " " }, StringSplitOptions.None );
                foreach( string heading2 in headings ) {
                    // Empty pieces from double spaces are measured as one space.
                    string  text2       = heading2 == "" ? " " : heading2;
                    XSize     xSize2      = mGrfx.MeasureString( text2, font );
                    width           = Math.Max( width, xSize2.Width );
                }
            }
            return width;
        }

        /// <summary>
        /// Word-wraps text to layoutRect.Width and draws it line by line with the caller's format.
        /// The vertical alignment is applied to the whole block, not to each line.
        /// </summary>
        private void DrawString( XGraphics mGrfx, string text, XFont font, XSolidBrush brush, XRect layoutRect, XStringFormat stringFormat ) {
            // Explicit line breaks always start new lines; words are wrapped inside each of them.
            string[] headingRows = text.Split( new string[] { System.Environment.NewLine }, StringSplitOptions.None );
            string lineText        = "";
            double height           = 0;
            double fontWidth       = 0.0;
            double headingHeight   = 0.0;
            List<string> textList          = new List<string>();
            List<double> heightList        = new List<double>();

            // The caller's format object is used as it is. PDFsharp measures trailing spaces, so a
            // measured "word " includes the width of its space.
            foreach( string headingLine in headingRows ) {
                // Splits at single spaces, so two spaces produce an empty word.
                string[] headings   = headingLine.Split( new string[] { " " }, StringSplitOptions.None );

                fontWidth = 0;
                headingHeight = 0;
                lineText = "";
            
                foreach( string item in headings ) {
                    // An empty word is measured as one space so it still takes some width.
                    string word     = item == "" ? " " : item;
                    XSize wordSize = mGrfx.MeasureString( word, font, stringFormat );
                    
                    // Example: words 40 and 25 wide in a 60-wide rectangle. The first fits (0 + 40
                    // ≤ 60) and the line width becomes the width of "word " (say 43); for the
                    // second, 43 + 25 = 68 > 60, so the line closes and the word starts the next
                    // line.
                    double newWidth = fontWidth + wordSize.Width;
                    // if the new string fit in the width, add it
                
                    if( newWidth <= layoutRect.Width ) {
                        // After a word is added, the width grows by the word plus its trailing
                        // space, so later words are laid out after that space.
                        XSize wordSpaceSize = mGrfx.MeasureString( item + " ", font, stringFormat );
                        lineText = lineText + item + " ";
                        fontWidth = fontWidth + wordSpaceSize.Width;
                        headingHeight = Math.Max( headingHeight, wordSpaceSize.Height );
                    }
                    else {
                        // A word that doesn't fit closes the current line, trimmed of its trailing
                        // space, and starts the next line; a single word wider than the rectangle
                        // is never split.
                        headingHeight = Math.Max( headingHeight, wordSize.Height );
                        lineText = lineText.Trim();
                        heightList.Add( headingHeight );
                        textList.Add( lineText );
                        height += headingHeight;

                        // The new line starts with this word and its trailing space.
                        XSize newLineSize = mGrfx.MeasureString( item + " ", font, stringFormat );
                        lineText = item + " ";
                        fontWidth = newLineSize.Width;
                        headingHeight = newLineSize.Height;
                    }
                }

                // The last line of each paragraph is stored only if it is not empty after
                // trimming.
                lineText = lineText.Trim();
                if(lineText != "")
                {
                    heightList.Add( headingHeight );
                    textList.Add( lineText );
                }
                // The total height is used for vertical alignment below.
                height += headingHeight;
            }

            // calc start alignment
            double xPos;
            // Despite its name, xPos is the vertical offset of the first line. Center gives (rect
            // height - text height) / 2 and Far gives rect height - text height: a 30-high rect
            // with two 12-point lines gives 3 and 6.
            switch( stringFormat.LineAlignment ) {
                default: xPos = 0.0; break;
                case XLineAlignment.Center: xPos = ( layoutRect.Height - height ) / 2.0; break;
                case XLineAlignment.Far: xPos = layoutRect.Height - height; break;
            }

            // draw heading
            for( int i = 0; i < textList.Count; i++ ) {
                lineText = textList[i];
                headingHeight = heightList[i];
                // Each line gets its own rectangle exactly one line high, so the caller's format
                // only aligns text within that line.
                XRect layoutRect2 = new XRect( layoutRect.X, layoutRect.Y + xPos, layoutRect.Width, headingHeight );
                mGrfx.DrawString( lineText, font, brush, layoutRect2, stringFormat );
                // The offset moves down by the line's own height, so lines of different heights
                // stack without gaps.
                xPos += headingHeight;
            }
        }
        #endregion

        /// <summary>
        /// Diese Klasse stellt die Einstellungen der PDF-Datei zur Verfügung.
        /// </summary>
        public class Configuration {

            #region Attribute
            // --------
            // Attribute
            // --------

            private int mTopMargin = 30;
            /// <summary>
            /// Margins are in points, 30 on every side by default; all layout widths subtract
            /// LeftMargin and RightMargin.
            /// </summary>
            private int mBottomMargin = 30;
            private int mLeftMargin = 30;
            private int mRightMargin = 30;

            /// <summary>
            /// All four sections are on by default; CreatePdf may clear two of them for one
            /// product.
            /// </summary>
            private bool mGenerateOverview = true;
            private bool mGenerateToleranceTable = true;
            private bool mGenerateClassificationTable = true;
            private bool mGenerateEventTable = true;
            /// <summary>
            /// Off by default. Its setter also changes the event fonts.
            /// </summary>
            private bool mGenerateCompactDoc;

            /// <summary>
            /// Loaded by the constructor; stays null if loading fails.
            /// </summary>
            private Bitmap mPrintersLogo;
            /// <summary>
            /// Default limits: logo 200×150 and repeat image 300×250; images are only scaled down,
            /// never up.
            /// </summary>
            private Size mPrintersLogoMaxSize = new Size( 200, 150 );
            private Size mReferenceImageMaxSize = new Size( 300, 250 );
            /// <summary>
            /// The job-info gaps between logo, title, customer line, info rows and operator row.
            /// </summary>
            private int mPrintersLogoToPrintReportSpace = 20;
            private int mCustomerToJobInfoSpace = 40;
            private int mJobInfoColumnSpace = 10;
            private int mJobInfoLineSpace = 3;
            private int mJobInfoToOperatorSpace = 10;
            /// <summary>
            /// Passed to the job-info value measurements in CreateJobInfo.
            /// </summary>
            private int mMaxLineLengthInJobInfo = 200;
            private int mOperatorToRepeatImageSpace = 25;

            /// <summary>
            /// HeaderToHeaderSpace separates the job-info heading lines; HeaderToTableSpace
            /// separates a heading from its table.
            /// </summary>
            private int mHeaderToHeaderSpace = 40;
            private int mHeaderToTableSpace = 5;
            /// <summary>
            /// Exposed as BeforeHeaderSpace; it is the space above the sensitivity and
            /// classification headings.
            /// </summary>
            private int mTableToHeaderSpace = 50;
            /// <summary>
            /// Cell padding used throughout: AddSpaceX horizontally and AddSpaceY vertically, 3
            /// points each.
            /// </summary>
            private int mAddSpaceX = 3;
            private int mAddSpaceY = 3;
            private int mLineToHeadingSpace = 15;
            private int mDefectImageBorderSpace = 8;
            /// <summary>
            /// Distance of the page marker from the top edge and of the page number from the bottom
            /// edge.
            /// </summary>
            private int mTopToPageMarkerSpace = 10;
            /// <summary>
            /// Used when measuring the two distance headings in the event table.
            /// </summary>
            private int mEventTableDistanceFromJobStartColumnWidth = 80;
            private int mEventTableDistanceFromReelEndColumnWidth = 80;
            /// <summary>
            /// The minimum width of the image column, and outside compact mode the minimum row
            /// height.
            /// </summary>
            private Size mEventTableDefectImageSize = new Size( 50, 50 );
            
            /// <summary>
            /// Every font shares one family name. Titles are 22 points, job info 14, and tables,
            /// events, markers and page numbers 10; compact mode changes the two event fonts to 7.
            /// </summary>
            private FontDescription mPrintReportFontDescription = 
                new FontDescription("Arial Unicode MS", 22f, System.Drawing.FontStyle.Regular );

            private FontDescription mHeadingFontDescription = 
                new FontDescription("Arial Unicode MS", 22f, System.Drawing.FontStyle.Bold );

            private FontDescription mJobInfoFontDescription = new FontDescription("Arial Unicode MS", 14f, System.Drawing.FontStyle.Regular );

            private FontDescription mOperatorFontDescription = new FontDescription("Arial Unicode MS", 14f, System.Drawing.FontStyle.Bold );

            private FontDescription mTableHeadingFontDescription =
                new FontDescription("Arial Unicode MS", 10f, System.Drawing.FontStyle.Bold );

            private FontDescription mTableValuesFontDescription =
                new FontDescription("Arial Unicode MS", 10f, System.Drawing.FontStyle.Regular );

            private FontDescription mTableEventValueFontDescription =
                new FontDescription("Arial Unicode MS", 10f, System.Drawing.FontStyle.Regular );
            
            /// <summary>
            /// The value font used for every event row cell.
            /// </summary>
            private FontDescription mEventValuesFontDescription =
                new FontDescription("Arial Unicode MS", 10f, System.Drawing.FontStyle.Regular );

            /// <summary>
            /// The page marker is bold and italic, and the page number is bold.
            /// </summary>
            private FontDescription mPageMarkerFontDescription =
                new FontDescription("Arial Unicode MS", 10f, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic );
            
            private FontDescription mPageNumberFontDescription =
                new FontDescription("Arial Unicode MS", 10f, System.Drawing.FontStyle.Bold );
            #endregion

            #region Konstruktor
            // ------------
            // Konstruktor
            // ------------

            /// <summary>
            /// Dieses Konstruktor initalisiert ein neue Instanz der <code>Configuration</code> Klasse. 
            /// </summary>
            public Configuration() {
                // The logo bitmap is built from an in-memory copy of the file bytes, loaded from
                // the images folder.
                try {
                    // Read through a stream, which takes the backslash path on every host.
                    mPrintersLogo = new Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(BRIVONORPath.Images + @"\ReportCustomerLogo.bmp")));
                }
                catch(Exception) {
                    // Any failure leaves PrintersLogo null, which CreateJobInfo handles by
                    // reserving the maximum logo space. A translated error message is shown
                    // through the library's MessageBox.
                    string errorMsg = Language.Instance["Loading customer logo failed."];
                    string errorTitle = Language.Instance["Error"];
                    // The error is reported, and the rest of the configuration keeps its defaults.
                    BRIVONOR.Lib.Gui.MessageBox.Show(errorMsg, errorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            #endregion

            #region Properties

            /// <summary>
            /// Mit dieser Eigenschaft wird die Einstellung zur Generierung der kompakten Rollenansichten PDF-Datei eingestellt.
            /// Diese Einstellung bewirkt einen kompakteren Export, der nur die notwendigsten Informationen enthält.
            /// Das Defektbild der einzelnen Defektereignisse wird nicht mehr im Defektereignisverzeichnis exportiert.
            /// </summary>
            public bool GenerateCompactDoc {
                get { 
                    return mGenerateCompactDoc;
                }
                // Setting true replaces both event font descriptions with 7-point regular ones;
                // setting false leaves them as they are. Set this before CreatePdf, because the
                // fonts are built there.
                set {
                    mGenerateCompactDoc = value;
                    // The change also thins the event-table border in InitPens and shortens rows
                    // in the event table.
                    if( mGenerateCompactDoc ) {
                        mTableEventValueFontDescription = 
                            new FontDescription("Arial Unicode MS", 
                                                7f,
                                                System.Drawing.FontStyle.Regular );

                        mEventValuesFontDescription =
                            new FontDescription("Arial Unicode MS", 
                                                7f,
                                                System.Drawing.FontStyle.Regular );
                    }
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Schriftfont zurück, mit dem der Text "PRINT REPORT" dargestellt wird.
            /// </summary>
            public FontDescription PrintReportFontDescription {
                // The font of the title text on the job-info page.
                get {
                    return mPrintReportFontDescription;
                }
                set {
                    mPrintReportFontDescription = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Schriftfont für die Überschriften zurück.
            /// </summary>
            public FontDescription HeadingFontDescription {
                // Used for page and section headings and for the infinity text in the
                // classification table.
                get {
                    return mHeadingFontDescription;
                }
                set {
                    mHeadingFontDescription = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Schriftfont für die Informationen zum Druckbeleg zurück.
            /// </summary>
            public FontDescription JobInfoFontDescription {
                // Used for the job-info labels and values except the operator row.
                get {
                    return mJobInfoFontDescription;
                }
                set {
                    mJobInfoFontDescription = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Schriftfont für die Ziffer des Operators zurück.
            /// </summary>
            public FontDescription OperatorFontDescription {
                // Used for the operator label and value.
                get {
                    return mOperatorFontDescription;
                }
                set {
                    mOperatorFontDescription = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Schriftfont für die Tabellenüberschriften zurück.
            /// </summary>
            public FontDescription TableHeadingFontDescription {
                // Used for row labels, column headings and level names in the three summary
                // tables.
                get {
                    return mTableHeadingFontDescription;
                }
                set {
                    mTableHeadingFontDescription = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Schriftfont für die Tabellenzahlen zurück.
            /// </summary>
            public FontDescription TableValueFontDescription {
                // Used for overview and sensitivity values and the classification ranges.
                get {
                    return mTableValuesFontDescription;
                }
                set {
                    mTableValuesFontDescription = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Schriftfont für die Ereignistabelleziffern In in der Ereignistabelle zurück.
            /// </summary>
            public FontDescription TableEventValueFontDescription {
                // Used for the event-table column headings.
                get {
                    return mTableEventValueFontDescription;
                }
                set {
                    mTableEventValueFontDescription = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Schriftfont für die Zahlen zurück.
            /// </summary>
            public FontDescription EventValueFontDescription {
                // Used for event row values and for their measurements in the layout.
                get {
                    return mEventValuesFontDescription;
                }
                set {
                    mEventValuesFontDescription = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Schriftfont für die Seitenmarkierung zurück.
            /// </summary>
            public FontDescription PageMarkerFontDescription {
                // Used for the "Reel n" marker on event-table continuation pages.
                get {
                    return mPageMarkerFontDescription;
                }
                set {
                    mPageMarkerFontDescription = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Schriftfont für die Seitennummer zurück.
            /// </summary>
            public FontDescription PageNumberFontDescription {
                // Used for the "n / total" footer.
                get {
                    return mPageNumberFontDescription;
                }
                set {
                    mPageNumberFontDescription = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt die Einstellung zur Generierung der Rollenübersicht in der PDF-Datei zurück.
            /// </summary>
            public bool GenerateReelOverview {
                // Read by CreatePdf to decide whether the overview page is produced.
                get {
                    return mGenerateOverview;
                }
                set {
                    mGenerateOverview = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt die Einstellung zur Generierung der Toleranz-Tabelle in der PDF-Datei zurück.
            /// </summary>
            public bool GenerateToleranceTable {
                // Read by CreatePdf; cleared there for one product.
                get {
                    return mGenerateToleranceTable;
                }
                set {
                    mGenerateToleranceTable = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt die Einstellung zur Generierung der Klassifizierung-Tabelle in der PDF-Datei zurück.
            /// </summary>
            public bool GenerateClassificationTable {
                // Only one of the two conditions for the classification table; both report limits
                // must also be positive.
                get {
                    return mGenerateClassificationTable;
                }
                set {
                    mGenerateClassificationTable = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt die Einstellung zur Generierung der Ereignistabellen-Tabelle in der PDF-Datei zurück.
            /// </summary>
            public bool GenerateEventTable {
                // When false, no event pages are produced at all.
                get {
                    return mGenerateEventTable;
                }
                set {
                    mGenerateEventTable = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt das Maximumsgröße des in der PDF-Datei angezeigten Bildes des Lichtdruckers zurück.
            /// </summary>
            public Size PrintersLogoMaxSize {
                // The limit used to scale the logo; its height is also reserved when there is no
                // logo.
                get {
                    return mPrintersLogoMaxSize;
                }
                set {
                    mPrintersLogoMaxSize = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt das Maximumsgröße des in der PDF-Datei angezeigten Skizzenbildes zurück.
            /// </summary>
            public Size ReferenceImageMaxSize {
                // The limit used to scale the repeat image on the job-info page.
                get {
                    return mReferenceImageMaxSize;
                }
                set {
                    mReferenceImageMaxSize = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Abstand zwischen den Bild des Lichtdruckers und der Kopfzeile "PRINT REPORT" zurück.
            /// </summary>
            public int PrintersLogoToPrintReportSpace {
                // The gap between the logo area and the title.
                get {
                    return mPrintersLogoToPrintReportSpace;
                }
                set {
                    mPrintersLogoToPrintReportSpace = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Abstand zwischen die Zeile mit den Namen des Kunden und den Informationen zum Druckbeleg zurück.
            /// </summary>
            public int CustomerToJobInfoSpace {
                // The gap between the customer line and the first job-info row.
                get {
                    return mCustomerToJobInfoSpace;
                }
                set {
                    mCustomerToJobInfoSpace = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt die Tabulation, auch als Spaltenabstand bekannt, zwischen den Feldern der Informationen zum Druckbeleg.
            /// </summary>
            public int JobInfoColumnSpace {
                // The gap between the label and value columns on the job-info page.
                get {
                    return mJobInfoColumnSpace;
                }
                set {
                    mJobInfoColumnSpace = value;
                }
            }

            /// <summary>
            /// Diese gibt den Zeilenabstand zwischen den Informationen zum Druckbeleg in der PDF-Datei zurück.
            /// </summary>
            public int JobInfoLineSpace {
                // The gap added before each job-info row after the first.
                get {
                    return mJobInfoLineSpace;
                }
                set {
                    mJobInfoLineSpace = value;
                }
            }

            /// <summary>
            /// Diese gibt den Zeilenabstand zwischen den Informationen zum Druckberiche und die Ziffer des Operators zurück.
            /// </summary>
            public int JobInfoToOperatorSpace {
                // The gap before the operator row, larger than JobInfoLineSpace by default.
                get {
                    return mJobInfoToOperatorSpace;
                }
                set {
                    mJobInfoToOperatorSpace = value;
                }
            }

            /// <summary>
            /// Diese gibt die die maximale Textlänge in der Informationen zum Druckbeleg.
            /// </summary>
            public int MaxLineLengthInJobInfo {
                // Passed to the job-info value measurements in CreateJobInfo.
                get {
                    return mMaxLineLengthInJobInfo;
                }
                set {
                    mMaxLineLengthInJobInfo = value;
                }
            }
        
            /// <summary>
            /// Diese Eigenschaft gibt den Abstand zwischen der Abschnitt der Informationen zum Druckbeleg und die Skizze zurück.
            /// </summary>
            public int OperatorToRepeatImageSpace {
                // The gap between the operator row and the repeat image.
                get {
                    return mOperatorToRepeatImageSpace;
                }
                set {
                    mOperatorToRepeatImageSpace = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Abstand zwischen der Tabellenüberschrift zurück.
            /// </summary>
            public int HeaderToTableSpace {
                // The gap between a heading and the first row of its table.
                get {
                    return mHeaderToTableSpace;
                }
                set {
                    mHeaderToTableSpace = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Abstand zwischen dem Titel der Abschnitten und weiteren Überschriften zurück.
            /// </summary>
            public int HeaderToHeaderSpace {
                // The gap used between heading lines on the job-info and overview pages.
                get {
                    return mHeaderToHeaderSpace;
                }
                set {
                    mHeaderToHeaderSpace = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt den Abstand vor die Toleranzeinstellungstabelle zurück, wenn die Klassifizierungstabelle nicht generiert wird.
            /// </summary>
            public int BeforeHeaderSpace {
                // Backed by mTableToHeaderSpace. It is used once or twice above the sensitivity
                // heading and once above the classification heading, including in their fit
                // checks.
                get {
                    return mTableToHeaderSpace;
                }
                set {
                    mTableToHeaderSpace = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der horizontalen Abstand zurück.
            /// </summary>
            public int AddSpaceX {
                // Horizontal cell padding; many widths add multiples of it, e.g. ten per overview
                // column.
                get {
                    return mAddSpaceX;
                }
                set {
                    mAddSpaceX = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der vertikale Abstand zurück.
            /// </summary>
            public int AddSpaceY {
                // Vertical cell padding; row heights add two of it, or one in compact event rows.
                get {
                    return mAddSpaceY;
                }
                set {
                    mAddSpaceY = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der Abstand zwischen der grafischen Trennungselemeten und der Tabellenüberschriften zurück.
            /// </summary>
            public int LineToHeadingSpace {
                // Not read by the PdfGenerator code here.
                get {
                    return mLineToHeadingSpace;
                }
                set {
                    mLineToHeadingSpace = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der vertikale Rand für das Defektbild zurück.
            /// </summary>
            public int DefectImageBorder {
                // Not read by the PdfGenerator code here.
                get {
                    return mDefectImageBorderSpace;
                }
                set {
                    mDefectImageBorderSpace = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der Abstand zwischen dem oberen Seitenrand und der Seitenmarkierung zurück.
            /// </summary>
            public int TopToPageMarkerSpace {
                // Used for both the top page marker and the bottom page number.
                get {
                    return mTopToPageMarkerSpace;
                }
                set {
                    mTopToPageMarkerSpace = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der Textspaltenbreite für die Spalte Abstand von Jobanfang in der Ereignistabelle zurück.
            /// </summary>
            public int EventTableDistanceFromJobStartColumnWidth {
                // The heading width passed when measuring the job-start distance heading.
                get {
                    return mEventTableDistanceFromJobStartColumnWidth;
                }
                set {
                    mEventTableDistanceFromJobStartColumnWidth = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der Textspaltenbreite für die Spalte Abstand von Rollenende in der Ereignistabelle zurück.
            /// </summary>
            public int EventTableDistanceFromReelEndColumnWidth {
                // The heading width passed when measuring the reel-end distance heading.
                get {
                    return mEventTableDistanceFromReelEndColumnWidth;
                }
                set {
                    mEventTableDistanceFromReelEndColumnWidth = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der Textspaltenbreite für die Defektbild in der Ereignistabelle zurück.
            /// </summary>
            public Size EventTableDefectImageSize {
                // Its width caps event images and sets the minimum image column; its height sets
                // the minimum row height outside compact mode.
                get {
                    return mEventTableDefectImageSize;
                }
                set {
                    mEventTableDefectImageSize = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der obere Seitenrand in PDF-Datei zurück.
            /// </summary>
            public int TopMargin {
                // Where the cursor starts on each page, and the value the fit checks compare
                // against.
                get {
                    return mTopMargin;
                }
                set {
                    mTopMargin = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der untere Seitenrand in PDF-Datei zurück.
            /// </summary>
            public int BottomMargin {
                // Rows and tables that would reach Page.Height minus this value go to a new page.
                get {
                    return mBottomMargin;
                }
                set {
                    mBottomMargin = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der linker Seitenrand in PDF-Datei zurück.
            /// </summary>
            public int LeftMargin {
                // Every section's left edge and every centring calculation start here.
                get {
                    return mLeftMargin;
                }
                set {
                    mLeftMargin = value;
                }
            }

            /// <summary>
            /// Diese Eigenschaft gibt der rechter Seitenrand in PDF-Datei zurück.
            /// </summary>
            public int RightMargin {
                // Subtracted with LeftMargin from the page width in every layout.
                get {
                    return mRightMargin;
                }
                set {
                    mRightMargin = value;
                }
            }
            

            /// <summary>
            /// Diese Eigenschaft zurück das Bild des Lichtdruckers.
            /// </summary>
            public Bitmap PrintersLogo {
                // May be set to null; the job-info page then leaves the logo space empty.
                get {
                    return mPrintersLogo;
                }
                set {
                    mPrintersLogo = value;
                }
            }

            #endregion
        }
    }
}
