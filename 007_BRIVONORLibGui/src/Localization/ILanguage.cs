using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui.Localization
{
    /// <summary>
    /// Interface for a language instance.
    /// </summary>
    public interface ILanguage
    {
        /// <summary>
        /// Returns the list of the currently loaded languages.
        /// </summary>
        string[] AvailableLanguages { get; }

        /// <summary>
        /// Fires when the selected language changes.
        /// </summary>
        event System.EventHandler<LanguageChangedEventArgs> LanguageChanged;

        /// <summary>
        /// Gets or sets the selected language.
        /// </summary>
        string SelectedLanguage { get; set; }

        /// <summary>
        /// Sets the text of the given control instance according to the current language setting.
        /// If the translation fails, it sets the given default text.
        /// </summary>
        /// <param name="ctrl">The control instance the default text is meant for.</param>
        /// <param name="key">The key of the control instance today its control text is defined for.</param>
        /// <param name="def">The default control text.</param>
        void SetControlText(Control ctrl, string key, string def);

        /// <summary>
        /// Sets the text of the given control instance according to the current language setting.
        /// If the translation fails, it sets the control instance's current text.
        /// </summary>
        /// <param name="ctrl">The control instance the default text is meant for.</param>
        /// <param name="key">The key of the control instance today its control text is defined for.</param>
        void SetControlText(Control ctrl, string key);

        /// <summary>
        /// Translates the given key.
        /// If the translation fails, the key itself is returned.
        /// </summary>
        /// <param name="key">The key to translate.</param>
        /// <returns>The translated string.</returns>
        string this[string key] { get; }

        /// <summary>
        /// Returns the translation of the given key.
        /// If the translation fails, the key itself is returned.
        /// </summary>
        /// <param name="key">The key of the string to translate.</param>
        /// <param name="translateIfPossible">Specifies if the key above should be translated (true) or returned as to as it is (false).</param>
        /// <returns>The translation, if found; otherwise, the key itself.</returns>
        string this[string key, bool translateIfPossible] { get; }
    }
}
