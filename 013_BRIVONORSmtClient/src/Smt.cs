using System;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.Windows.Forms;
using BRIVONOR.ImageProcessing;

namespace BRIVONOR.Smt.Client
{
    #region enums
    /// <summary>
    /// Values for deciding if resource (img acq app, icm_com app, usb capture/detection) needs to be closed during SmtClass test
    /// </summary>
    [Flags]
    public enum Resource
    {
        /// <summary>
        /// Flag values are powers of two so several resources can be combined in one value.
        /// </summary>
        IcmCom = 1,
        ImgAcq = 2
    }

    /// <summary>
    /// Message type for SmtClass test report
    /// </summary>
    public enum MessageType
    {
        Standard,
        Headline,
        Error,
        Result,
        UserIntervention,
        Progress,
        Info
    }

    /// <summary>
    /// Type of illumination
    /// </summary>
    public enum IlluminationType
    {
        DarkField,
        BrightField,
        BackLight,
        /// <summary>Oblique light: the head's own setting 1, with no LED controller of its own</summary>
        Oblique
    }

    /// <summary>
    /// Type of shading reference
    /// </summary>
    public enum ShadingType
    {
        Black,
        Shading,
        /// <summary>The black reference, as the ICM's auto shading names it</summary>
        BlackAutoShading = Black
    }

    /// <summary>
    /// Job types sent to SMT client via web service
    /// </summary>
    public enum JobType
    {
        /// <summary>
        /// Jobs come from the web service; values follow declaration order, so reordering changes
        /// what each number means.
        /// </summary>
        WhiteBalance,
        BlackReference,
        ShadingReference,
        Snap,
        SystemInfo,
        DownloadSoftware,
        DownloadSetting,
        CalibrationCopy,
        Diagnostics
    }
    #endregion Enums

    /// <summary>
    /// Wpf feedback interface for SmtClass
    /// </summary>
    public interface ISmtFeedback
    {
        /// <summary>
        /// Retrieve current GUI values
        /// </summary>
        /// <returns></returns>
        GuiParams GetGuiParams();

        /// <summary>
        /// Show/Hide abort button
        /// </summary>
        /// <param name="enable"></param>
        void EnableAbort(bool enable);

        /// <summary>
        /// Report status or error related to test
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        void Report(string msg, MessageType type);

        /// <summary>
        /// Ask the user to do something and wait for OK/Cancel
        /// </summary>
        /// <param name="msg"></param>
        void UserIntervention(string msg);

        /// <summary>
        /// Show dialog to change application settings
        /// </summary>
        void SettingDialog(SystemInfo info);

        /// <summary>
        /// Update system info
        /// </summary>
        /// <param name="info"></param>
        /// <returns>Return true if system info has changed</returns>
        bool UpdateSystemInfo(SystemInfo info, bool init);

        /// <summary>
        /// Add image to image list
        /// </summary>
        /// <param name="img"></param>
        /// <param name="moduloWidth"></param>
        /// <param name="clear"></param>
        void AddImage(BrivonorImage img, int moduloWidth, bool clear);

        /// <summary>
        /// Update image display and scroll
        /// </summary>
        void UpdateImage();

        /// <summary>
        /// Add vectors to vector list
        /// </summary>
        /// <param name="vectors"></param>
        void AddVectors(BrivonorVector[] vectors);

        /// <summary>
        /// Job finished, any cleanup should be done here
        /// </summary>
        /// <param name="success"></param>
        void JobFinished(bool success);
    };
}
